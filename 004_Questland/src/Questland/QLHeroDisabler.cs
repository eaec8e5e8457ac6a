/*
 * Hides the main hero's renderers while a target transform is off screen, and restores them when
 * it comes back or when this component is disabled. Only renderers that were enabled at hide time
 * are remembered, so ones already off stay off after a restore.
 */
using UnityEngine;

namespace Questland
{
    public class QLHeroDisabler : MonoBehaviour
    {
        [SerializeField]
        private Transform _target;
        private GameObject _heroObject;
        private Renderer[] _heroRenderers;
        /// <summary>
        /// Starts true, so the first off-screen frame triggers a hide.
        /// </summary>
        private bool _heroEnabled = true;

        protected void OnDisable()
        {
            _heroEnabled = true;
            EnableHero(true);
        }

        protected void Update()
        {
            if (_target == null)
                return;

            bool is_in_screen = QLUIUtils.IsInScreenRange(_target.position);
            if (_heroEnabled != is_in_screen)
            {
                _heroEnabled = is_in_screen;
                EnableHero(_heroEnabled);
            }
        }

        private void EnableHero(bool enable)
        {
            if (enable)
            {
                if (_heroRenderers == null)
                    return;

                for (int i = 0; i < _heroRenderers.Length; i++)
                {
                    if (_heroRenderers[i] != null)
                        _heroRenderers[i].enabled = true;
                }

                // Cleared so that a second restore does nothing and the next hide collects
                // renderers afresh.
                _heroRenderers = null;
            }
            else
            {
                _heroRenderers = HeroBodiesManager.MainHeroBody.transform.GetComponentsInChildren<Renderer>(false);

                for (int i = 0; i < _heroRenderers.Length; i++)
                {
                    // Renderers that were already disabled are nulled out, so the restore loop
                    // skips them.
                    if (!_heroRenderers[i].enabled)
                        _heroRenderers[i] = null;
                    else
                        _heroRenderers[i].enabled = false;
                }
            }
        }
    }
}
