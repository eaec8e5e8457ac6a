using UnityEngine;

namespace Questland {
	/// <summary>
	/// Script for calling set trigger out of animator
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class TriggerEnabler : MonoBehaviour {
		private Animator _animator;

		/// <summary>
		/// The Animator is cached once; SetTrigger does nothing if it is missing.
		/// </summary>
		private void Awake() {
			_animator = GetComponent<Animator>();
		}

		public void SetTrigger(string name) {
			if (_animator == null) {
				return;
			}
			_animator.SetTrigger(name);
		}
	}
}
