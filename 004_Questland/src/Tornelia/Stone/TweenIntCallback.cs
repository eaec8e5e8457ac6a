/*
 * Tweens a number and passes it to an int callback, truncating toward zero, so 2.9 arrives as 2.
 */
using System;

namespace Tornelia.Stone
{
    public class TweenIntCallback : TweenBase
    {
        public TweenIntCallback(Action<int> callback, int startValue, int endValue) : base(callback, startValue, endValue)
        {
        }

        protected override void SetValue(float value)
        {
            ((Action<int>)Target)((int)value);
        }
    }
}
