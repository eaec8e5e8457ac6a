/*
 * Animator state machine behaviour that picks a weighted random posture index and writes it to the
 * animator integer named by _triggerName. It rolls again on state machine entry, on state entry
 * and on state exit.
 */
using System;
using UnityEngine;

namespace Questland {
	public class HeroPostureRandomStateMachine : StateMachineBehaviour {
		[SerializeField] int[] _chances;
		[SerializeField] string _triggerName;

		private void ChooseRandomAnimation(Animator animator) {
			// Builds running totals of the weights; for example, {2, 3, 5} becomes {2, 5, 10}.
			int[] chancesTmp = new int[_chances.Length];

			for (int i = 0; i < _chances.Length; i++) {
				chancesTmp[i] = _chances[i];
				if (i > 0) {
					chancesTmp[i] += chancesTmp[i - 1];
				}
			}

			// The int Range excludes its upper bound, so the roll runs from 0 to the total
			// inclusive; with {2, 5, 10}, rolls 0–2 pick 0, 3–5 pick 1 and 6–10 pick 2.
			int random = UnityEngine.Random.Range(0, chancesTmp[_chances.Length - 1] + 1);

			for (int i = 0; i < _chances.Length; i++) {
				if (random <= chancesTmp[i]) {
					SetAnimation(animator, i);
					return;
				}
			}
			// Fallback for when no running total reaches the roll.
			SetAnimation(animator, 0);
		}

		override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash) {
			ChooseRandomAnimation(animator);
		}

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			ChooseRandomAnimation(animator);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			ChooseRandomAnimation(animator);
		}

		private void SetAnimation(Animator animator, int index) {
			animator.SetInteger(_triggerName, index);
		}
	}
}
