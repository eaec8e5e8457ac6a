/*
 * Coroutine that shows a paragraph: it sets the text, forces TextMeshPro to rebuild its mesh,
 * waits one frame, then sizes this rect and its layout element to the text's bounds height. If the
 * object is destroyed during the wait, it stops without resizing.
 */
using System.Collections;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewsParagraphContainer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private RectTransform _myRectTransform;
        [SerializeField]
        private LayoutElement _layoutElement;

        public IEnumerator Setup(string info)
        {
            if (this == null || this.Destroyed())
                yield break;
            
            gameObject.SetActive(true);
            _text.text = info;
            _text.ForceMeshUpdate();
            yield return null;

            if (this == null || this.Destroyed())
                yield break;
            
            // The same bounds height drives both the rect and the layout, so parent layouts see
            // the new size.
            _myRectTransform.SetUIHeight(_text.bounds.size.y);
            _layoutElement.preferredHeight = _text.bounds.size.y;
        }
    }
}
