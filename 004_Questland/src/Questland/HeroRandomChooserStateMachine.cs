/*
 * Picks a weighted random idle index for the animator's idle_index parameter on each state entry,
 * and uses index 0 to start a face animation. While face_anim_in_progress is true, entry forces
 * index 0 without rolling. Otherwise, a roll that lands on 0 sets that flag and fires
 * trigger_face_animation. Nothing here clears the flag.
 */
using UnityEngine;

namespace Questland {
	public class HeroRandomChooserStateMachine : StateMachineBehaviour {
		private const string FACE_ANIM_IN_PROGRESS = "face_anim_in_progress";
		private const string TRIGGER_FACE_ANIM = "trigger_face_animation";
		private const string IDLE_INDEX_NAME = "idle_index";

		public int[] Chances;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			if (animator.GetBool(FACE_ANIM_IN_PROGRESS)) {
				SetIdleAnimation(animator, 0);
				return;
			}

			int[] chancesTmp = new int[Chances.Length];

			for (int i = 0; i < Chances.Length; i++) {
				chancesTmp[i] = Chances[i];
				if (i > 0) {
					chancesTmp[i] += chancesTmp[i - 1];
				}
			}

			// Same weighted roll as the running totals above: Range's upper bound is exclusive, so
			// the roll covers 0 to the weight total inclusive.
			int random = Random.Range(0, chancesTmp[Chances.Length - 1] + 1);

			for (int i = 0; i < Chances.Length; i++) {
				if (random <= chancesTmp[i]) {
					SetIdleAnimation(animator, i);
					return;
				}
			}
			SetIdleAnimation(animator, 0);
		}

		private static void SetIdleAnimation(Animator animator, int index) {
			animator.SetInteger(IDLE_INDEX_NAME, index);

			// Fires the face trigger only when no face animation is already flagged, so entries
			// during one do not trigger it again.
			if (index == 0 && !animator.GetBool(FACE_ANIM_IN_PROGRESS)) {
				animator.SetBool(FACE_ANIM_IN_PROGRESS, true);
				animator.SetTrigger(TRIGGER_FACE_ANIM);
			}
		}
	}
}
