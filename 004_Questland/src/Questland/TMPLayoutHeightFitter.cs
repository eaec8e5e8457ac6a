/*
 * Fits a LayoutElement's preferred height to its text component's preferred height plus an offset,
 * through the width-fitting hooks it overrides from its base class. The first fit saves the
 * element's original preferred height in StartSize, which SetStartSize writes back.
 */
namespace Questland
{
    using Tornelia.Stone.Extensions;
    using UnityEngine;
    using UnityEngine.UI;
    
    [RequireComponent(typeof(LayoutElement))]
    public class TMPLayoutHeightFitter : TMPLayoutWidthFitter
    {
        /// <summary>
        /// Added to the measured text height: a text height of 40 with an offset of 8 gives a
        /// preferred height of 48.
        /// </summary>
        [SerializeField] private float _offset;

        protected override void SetStartSize()
        {
            if (LayoutElement != null && StartSize != null)
            {
                LayoutElement.preferredHeight = StartSize.Value;
            }
        }

        protected override void SetWidth()
        {
            if (this == null || this.Destroyed() || LayoutElement == null || TextComponent == null)
            {
                return;
            }

            // Captured only once, so later fits never replace the original height that
            // SetStartSize restores.
            if (StartSize == null)
            {
                StartSize = LayoutElement.preferredHeight;
            }

            var height = TextComponent.preferredHeight;

            // A height of zero or less leaves the element unchanged and hands off to
            // TryOneMoreTime.
            if (height > 0f)
            {
                LayoutElement.preferredHeight = height + _offset;
            }
            else
            {
                TryOneMoreTime();
            }
        }
    }
}
