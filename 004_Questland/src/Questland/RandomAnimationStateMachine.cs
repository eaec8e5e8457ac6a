/*
 * Sets the animator's random_anim_index on state and state machine entry, either to a uniform
 * random value from 0 to _animsCount - 1 or, when _forceIndex lies in that range, always to that
 * index.
 */
using UnityEngine;

namespace Questland {
	public class RandomAnimationStateMachine : StateMachineBehaviour {
		private const string RANDOM_ANIM_INDEX_NAME = "random_anim_index";

		[SerializeField] private int _animsCount;
		[SerializeField] private int _forceIndex = -1;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			ChooseRandomAnimation(animator);
		}

		override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash) {
			ChooseRandomAnimation(animator);
		}

		private void ChooseRandomAnimation(Animator animator) {
			int randomIndex = 0;

			// Example: with _animsCount 3, a _forceIndex of 5 is out of range, so a random 0, 1 or
			// 2 is used; the default -1 also means random.
			if (_forceIndex >= 0 && _forceIndex < _animsCount) {
				randomIndex = _forceIndex;
			} else {
				randomIndex = Random.Range(0, _animsCount);
				if (randomIndex == _animsCount && randomIndex > 0) {
					randomIndex--;
				}
			}
			animator.SetInteger(RANDOM_ANIM_INDEX_NAME, randomIndex);
		}
	}
}
