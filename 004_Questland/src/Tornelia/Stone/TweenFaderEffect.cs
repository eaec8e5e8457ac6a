/*
 * Tweens the Offset of a FaderEffect from the start offset to the end offset; once the fader is
 * null or reported destroyed, SetValue calls TweensManager.RemoveAnimation instead of writing.
 */
using Tornelia.Stone.Extensions;
using Questland;

namespace Tornelia.Stone
{
    public class TweenFaderEffect : TweenBase
    {
        public TweenFaderEffect(FaderEffect target, float startOffset, float endOffset) : base(target, startOffset, endOffset)
        {
            
        }

        protected override void SetValue(float value)
        {
            var fader = (FaderEffect)Target;

            if (fader == null || fader.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            fader.Offset = value;
        }
    }
}
