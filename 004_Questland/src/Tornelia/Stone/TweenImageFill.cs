/*
 * Tweens an Image's fillAmount from the start value to the end value; a null or destroyed image
 * makes SetValue call TweensManager.RemoveAnimation instead of writing.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Tornelia.Stone
{
    public class TweenImageFill : TweenBase
    {
        public TweenImageFill(Image image, float start, float end) : base(image, start, end)
        {
            
        }

        protected override void SetValue(float value)
        {
            var image = (Image)Target;
			
            if (image == null || image.IsDestroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            image.fillAmount = value;
        }
    }
}
