using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Copies a target's world position plus Offset onto the chosen axes of this object, then
	/// shifts those axes by LocalOffset in local space. It runs in Update, LateUpdate or both. It
	/// does nothing when there is no target or no axis is chosen. With SetPositionOnlyOnce, it
	/// stops after the first placement.
	/// </summary>
	public class FollowTransform : MonoBehaviour
	{

		public Transform Target;
		public bool FollowX;
		public bool FollowY;
		public bool FollowZ;
		public Vector3 Offset;
		public Vector3 LocalOffset;
		// When to follow: every Update, every LateUpdate, and whether only the first placement counts.
		public bool UseUpdate = true;
		public bool UseLateUpdate;
		public bool SetPositionOnlyOnce;

		private bool _positionSet;

		private void Update()
		{
			if (UseUpdate)
				Follow();
		}

		private void LateUpdate()
		{
			if (UseLateUpdate)
				Follow();
		}

		private void Follow()
		{
			if (Target == null || (SetPositionOnlyOnce && _positionSet))
				return;

			if (!FollowX && !FollowY && !FollowZ)
				return;

			transform.position = new Vector3(FollowX ? Target.position.x + Offset.x : transform.position.x,
												FollowY ? Target.position.y + Offset.y : transform.position.y,
												FollowZ ? Target.position.z + Offset.z : transform.position.z);

			// Followed axes are reset from the target on each call before this is added, so
			// LocalOffset does not pile up from frame to frame.
			transform.localPosition += new Vector3(FollowX ? LocalOffset.x : 0, 
				FollowY ? LocalOffset.y : 0,
				FollowZ ? LocalOffset.z : 0);
			_positionSet = true;
		}
	}
}
