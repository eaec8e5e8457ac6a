/*
 * Interpolates local Euler angles component by component as the tween value runs from 0 to 1, and
 * unregisters when the transform is null or destroyed.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control transform rotation interpolation.
    /// </summary>
    public class TweenRotation : TweenBase
    {
        private readonly Vector3 _endEulerAngles;
        private readonly Vector3 _startEulerAngles;

        public TweenRotation(Transform target, Vector3 startEulerAngles, Vector3 endEulerAngles) : base(target)
        {
            _startEulerAngles = startEulerAngles;
            _endEulerAngles = endEulerAngles;
        }

        protected override void SetValue(float value)
        {
            var target = (Transform) Target;
            if (target == null || target.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }

            // Angles are not wrapped: going from 350 to 10 degrees on y, value 0.5 gives 180, so
            // the rotation turns the long way.
            target.localEulerAngles = _startEulerAngles + (_endEulerAngles - _startEulerAngles) * value;
        }
    }
}
