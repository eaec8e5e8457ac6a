/*
 * Keeps this object at a target transform's position plus a fixed offset, updated every frame;
 * with no target set it stays where it is.
 */
using UnityEngine;

namespace Questland {

	public class QLRectFollower: MonoBehaviour {

		[SerializeField]
		private Transform _transformToFollow = null;
		[SerializeField]
		private Vector3 _offset = Vector3.zero;

		public void Set(Transform transformToFollow) {
			_transformToFollow = transformToFollow;
		}

		private void Update() {
			if (_transformToFollow == null)
				return;

			transform.position = _transformToFollow.position + _offset;
		}
	}
}
