/*
 * Writes the tween value straight into one local-position axis and leaves the other two as they
 * are, so separate tweens can drive x and y of the same transform.
 */
using UnityEngine;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control transform single properties. [0..1]
    /// </summary>
    public class TweenPositionProperty : TweenBase
    {
		// FIELDS: -------------------------------------------------------------------------------
		
		private readonly TransformProperty _property;



		// INIT: ---------------------------------------------------------------------------------
		
        public TweenPositionProperty(Transform target, TransformProperty property, float startingValue, float endingValue) : base(target, startingValue, endingValue) {
            _property = property;
        }

        protected override void SetValue(float value)
        {
            var target = (Transform) Target;
            // There is only a null check here; a destroyed transform also compares equal to null
            // under Unity's overloaded ==.
            if (target == null)
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            var pos = target.localPosition;
            switch (_property)
            {
                case TransformProperty.x:
                    pos.x = value;
                    break;
                case TransformProperty.y:
                    pos.y = value;
                    break;
                case TransformProperty.z:
                    pos.z = value;
                    break;
            }

            // localPosition returns a struct copy, so the edited copy must be assigned back for
            // the change to take effect.
            target.localPosition = pos;
        }


        // PUBLIC: -------------------------------------------------------------------------------
        public enum TransformProperty
        {
            x, y, z
        }
    }
}
