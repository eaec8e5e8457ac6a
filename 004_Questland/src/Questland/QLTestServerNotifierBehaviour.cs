/*
 * Deactivates its own GameObject in Start, so the label is hidden as soon as the component starts.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland {
    public class QLTestServerNotifierBehaviour : MonoBehaviour {
        /// <summary>
        /// Takes nine arguments, {0} to {8}, where {8} is used as the colour value of the first
        /// color tag.
        /// </summary>
        private const string TEXT_FORMAT = "<color={8}>#{7} </color><color=#7CFF5BFF>[{6}|{5}|{3}] {0}</color> {1} {2} <color=#E1BD5FFF>{4}</color>";
        private const string ASSETS_COLOR = "#ACBBD3FF";
        private const string LOAD_COLOR = "#FF0000FF";

        [SerializeField] private TextMeshProUGUI _label;

        private void Start() {
            gameObject.Deactivate();
        }

        private bool ShouldMoveAnchor() {
            return false;
        }
    }
}
