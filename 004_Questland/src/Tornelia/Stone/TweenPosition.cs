/*
 * Moves a transform's local position linearly from start to end as the tween value runs from 0 to
 * 1, and unregisters itself when the transform is null or destroyed.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control transform position interpolation. [0..1]
    /// </summary>
    public class TweenPosition : TweenBase
    {
        private readonly Vector3 _endPosition;

        private readonly Vector3 _startPosition;

        public TweenPosition(Transform target, Vector3 startPosition, Vector3 endPosition) : base(target)
        {
            _startPosition = startPosition;
            _endPosition = endPosition;
        }

        protected override void SetValue(float value)
        {
            var target = (Transform) Target;
            if (target == null || target.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }

            // The result is not clamped: value 0.5 between (0,0,0) and (4,2,0) gives (2,1,0),
            // while 1.5 would overshoot to (6,3,0).
            target.localPosition = _startPosition + (_endPosition - _startPosition) * value;
        }
    }
}
