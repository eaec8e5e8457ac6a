/*
 * Plays a show or hide animation for a passive notification icon, then hands its GameObject back
 * to a caller-supplied callback when the animation reports it has finished.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLPassiveNotificationBehaviour : MonoBehaviour
	{
		[SerializeField]
		private Image _icon = default(Image);

		[SerializeField]
		private Animator _animator = default(Animator);

        private const string TAG_SHOW = "show";
        private const string TAG_HIDE = "hide";

        private System.Action<GameObject> _onFinish;

        public void Setup(Sprite icon, bool show, System.Action<GameObject> onFinish)
        {
            _icon.sprite = icon;
            _onFinish = onFinish;

            // Rebind resets the animator before the trigger, so a reused notification starts the
            // new animation from its default state.
            _animator.Rebind();
            _animator.SetTrigger(show ? TAG_SHOW : TAG_HIDE);
        }

        /// <summary>
        /// Calls the callback at most once per Setup; clearing it makes any further calls do
        /// nothing.
        /// </summary>
        public void AnimationFinished()
        {
            if (_onFinish == null)
            {
                return;
            }

            _onFinish(this.gameObject);
            _onFinish = null;
        }
    }
}
