/*
 * Blends an Image's color between two fixed colors using the eased progress, calling
 * TweensManager.RemoveAnimation once the image is null or reported destroyed.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Tornelia.Stone
{
    public class TweenImageColor : TweenBase
    {
        private Color _startColor;
        private Color _endColor;
        
        public TweenImageColor(Image target, Color startColor, Color endColor) : base(target)
        {
            _startColor = startColor;
            _endColor   = endColor;
        }

        protected override void SetValue(float value)
        {
            var image = (Image)Target;
            
            if (image == null || image.IsDestroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }

            // Color.Lerp clamps its factor, so overshooting easings hold at the end colors.
            image.color = Color.Lerp(_startColor, _endColor, value);
        }
    }
}
