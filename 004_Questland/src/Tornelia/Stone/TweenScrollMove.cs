/*
 * Scrolls a ScrollRect by interpolating its horizontal and vertical normalized positions together,
 * and unregisters when the scroll rect is null or destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control transform position interpolation.
    /// </summary>
    public class TweenScrollMove : TweenBase
    {
        private readonly float _endX;
        private readonly float _endY;
        private readonly float _startX;
        private readonly float _startY;

        public TweenScrollMove(ScrollRect target, float startX, float endX, float startY, float endY) : base(target)
        {
            _startX = startX;
            _endX = endX;
            _startY = startY;
            _endY = endY;
        }

        protected override void SetValue(float value)
        {
            var target = (ScrollRect) Target;
            if (target == null || target.IsDestroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }

            // Normalized positions run from 0 to 1 on each axis; with start X 0 and end X 1, value
            // 0.25 sets the horizontal position to 0.25, and Y moves in the same step.
            target.horizontalNormalizedPosition = _startX + (_endX - _startX) * value;
            target.verticalNormalizedPosition = _startY + (_endY - _startY) * value;
        }
    }
}
