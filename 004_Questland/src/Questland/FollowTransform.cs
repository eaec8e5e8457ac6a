using UnityEngine;

namespace Questland
{
	public class FollowTransform : MonoBehaviour
	{

		public Transform Target;
		public bool FollowX;
		public bool FollowY;
		public bool FollowZ;
		public Vector3 Offset;
		public Vector3 LocalOffset;

		private void Update()
		{
			if (Target == null)
				return;

			if (!FollowX && !FollowY && !FollowZ)
				return;

			// Unfollowed axes keep their current world position.
			transform.position = new Vector3(FollowX ? Target.position.x + Offset.x : transform.position.x,
												FollowY ? Target.position.y + Offset.y : transform.position.y,
												FollowZ ? Target.position.z + Offset.z : transform.position.z);

			// LocalOffset is added after the world position is set, on followed axes only.
			transform.localPosition += new Vector3(FollowX ? LocalOffset.x : 0, 
				FollowY ? LocalOffset.y : 0,
				FollowZ ? LocalOffset.z : 0);
		}
	}
}
