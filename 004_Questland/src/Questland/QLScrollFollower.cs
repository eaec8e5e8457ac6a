/*
 * Each LateUpdate sets this element's local x to the negated anchored x of the scroll content,
 * cancelling the content's horizontal scrolling while keeping y and z.
 */
using UnityEngine;

namespace Questland {
public class QLScrollFollower : MonoBehaviour {
    [SerializeField] private RectTransform _scrollContent;
    private RectTransform _rectTransform;

    protected void Awake() {
        _rectTransform = ( RectTransform )GetComponent( typeof( RectTransform ) );
    }

    protected void LateUpdate() {
        if ( _rectTransform == null || _scrollContent == null ) {
            return;
        }

        var localPos = _rectTransform.localPosition;
        localPos.x = -_scrollContent.anchoredPosition.x;
        _rectTransform.localPosition = localPos;
    }
}
}
