/*
 * Fades an Image or RawImage by tweening only the alpha channel of its color; red, green and blue
 * are read back each frame, so changes made elsewhere are kept. Both constructors store the target
 * as object, and SetValue casts it to their shared Graphic base.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Tornelia.Stone
{
    public class TweenImageAlpha : TweenBase
    {
        public TweenImageAlpha(Image target, float startAlpha, float endAlpha) : base(target, startAlpha, endAlpha)
        {
            
        }
        
        public TweenImageAlpha(RawImage target, float startAlpha, float endAlpha) : base(target, startAlpha, endAlpha)
        {
            
        }

        protected override void SetValue(float value)
        {
            var image = (Graphic)Target;
			
            if (image == null || image.IsDestroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
			
            var color = image.color;
            color.a = value;

            image.color = color;

        }
    }
}
