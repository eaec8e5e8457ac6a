/*
 * Sizes a text label to fit its content. The method must run as a coroutine: it sets the text and
 * forces a mesh update, then waits one frame. After that it applies the alignment and sets both
 * the rect height and the layout element's preferred height to the measured height of the text
 * bounds.
 */
using System.Collections;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLVipPerkInfoLabelBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _perkInfo;
        [SerializeField] private LayoutElement _layoutElement;

        public IEnumerator Setup(string info, TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft)
        {
            gameObject.SetActive(true);
            _perkInfo.text = info;
            _perkInfo.ForceMeshUpdate();
            yield return null;
            _perkInfo.alignment = alignment;
            _perkInfo.rectTransform.SetUIHeight(_perkInfo.bounds.size.y);
            _layoutElement.preferredHeight = _perkInfo.bounds.size.y;
        }
    }
}
