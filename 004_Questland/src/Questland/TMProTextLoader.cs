/*
 * On Awake, copies the serialized string into the TextMeshProUGUI on the same object. A null or
 * empty string leaves the existing text as it is.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMProTextLoader : MonoBehaviour
    {
        #region Private fields

        [SerializeField] private string _text;
        #endregion

        #region Methods

        private void Awake()
        {
            var componentToLoadText = GetComponent(typeof(TextMeshProUGUI)) as TextMeshProUGUI;
            if (componentToLoadText != null && !string.IsNullOrEmpty(_text))
            {
                componentToLoadText.text = _text;
            }
        }
        #endregion
    }
}
