/*
 * Sets a layout element's preferred and/or minimum width to the canvas root's width minus a fixed
 * offset, on enable and whenever the base class calls SetLayout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(LayoutElement))]
    public class HorizontalLayoutElementScreenFitter : ResizeableRectTransformBehaviour
    {
        [SerializeField] private bool _setMinWidth;

        [SerializeField] private bool _setPreferredWidth = true;

        [SerializeField] private int _constantOffset;

        private LayoutElement _cachedLayoutElement;

        /// <summary>
        /// Unity's object null check makes the lookup run again if the cached component has been
        /// destroyed.
        /// </summary>
        private LayoutElement LayoutElement => !_cachedLayoutElement
            ? _cachedLayoutElement = GetComponent(typeof(LayoutElement)) as LayoutElement
            : _cachedLayoutElement;
        
        private void OnEnable()
        {
            SetLayout();
        }

        protected override void SetLayout()
        {
            // Falls back to 640 when there is no canvas root; a 1080-wide root with an offset of
            // 40 gives 1040.
            var width = CanvasRootRect != null ? CanvasRootRect.rect.width : 640f;
            width -= _constantOffset;
            var layoutElement = LayoutElement;
            if (layoutElement != null)
            {
                if (_setPreferredWidth)
                {
                    layoutElement.preferredWidth = width;
                }
                if (_setMinWidth)
                {
                    layoutElement.minWidth = width;
                }
            }
        }
    }
}
