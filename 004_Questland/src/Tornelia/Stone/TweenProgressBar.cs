/*
 * Feeds the tween value to a QLProgressBar's Value. When the bar is null it just skips the write
 * and, unlike the other tweens, stays registered.
 */
namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to tween with QLProgressBar control
    /// </summary>
    public class TweenProgressBar : TweenBase
    {
        private readonly QLProgressBar _target;

        public TweenProgressBar(QLProgressBar target, float startValue, float endValue) : base(target, startValue, endValue)
        {
            _target = target;
        }

        protected override void SetValue(float value)
        {
            if (_target != null)
            {
                _target.Value = value;
            }
        }
    }
}
