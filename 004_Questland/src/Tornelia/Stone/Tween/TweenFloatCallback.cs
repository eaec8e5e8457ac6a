/*
 * Tweens a float and hands each eased value to the callback stored as Target, with no
 * destroyed-target check.
 */
using System;

namespace Tornelia.Stone.Tween
{
    public class TweenFloatCallback : TweenBase
    {
        public TweenFloatCallback(Action<float> callback, float startValue, float endValue) : base(callback, startValue, endValue)
        {
        }

        protected override void SetValue(float value)
        {
            ((Action<float>)Target)(value);
        }
    }
}
