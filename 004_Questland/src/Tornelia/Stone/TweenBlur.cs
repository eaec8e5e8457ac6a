/*
 * Drives the blurStrength of a BlurStrength component from the start value to the end value,
 * calling TweensManager.RemoveAnimation instead of writing once the component is null or reported
 * destroyed.
 */
using Tornelia.Stone.Extensions;
using Questland;
using UnityStandardAssets.ImageEffects;

namespace Tornelia.Stone
{
    public class TweenBlur : TweenBase
    {
        public TweenBlur(BlurStrength blur, float startValue, float endValue) : base(blur, startValue, endValue)
        {
            
        }

        protected override void SetValue(float value)
        {
            var blur = (BlurStrength)Target;
            
            if (blur == null || blur.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            blur.blurStrength = value;
        }
    }
}
