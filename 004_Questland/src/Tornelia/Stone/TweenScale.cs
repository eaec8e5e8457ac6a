/*
 * Scales a transform linearly between two local scales as the tween value runs from 0 to 1, and
 * unregisters when the transform is null or destroyed.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
	/// <inheritdoc />
	/// <summary>
	/// Animation to control transform scale interpolation. [0..1]
	/// </summary>
	public class TweenScale : TweenBase
	{
		// FIELDS: -------------------------------------------------------------------------------
		
		private readonly Vector3 _endScale;

		private readonly Vector3 _startScale;



		// INIT: ---------------------------------------------------------------------------------
		
		public TweenScale(Transform target, Vector3 startScale, Vector3 endScale) : base(target) {
			_startScale = startScale;
			_endScale = endScale;
		}

		



		// PROTECTED: ----------------------------------------------------------------------------

		protected override void SetValue(float value) {
			var target = (Transform) Target;
			if (target == null || target.Destroyed())
			{
				TweensManager.RemoveAnimation(this);
			} else {
				// Works per axis: from (1,1,1) to (2,3,1), value 0.5 gives (1.5,2,1), and values
				// beyond 0..1 extrapolate.
				target.localScale = _startScale + (_endScale - _startScale) * value;
			}
		}
	}
}
