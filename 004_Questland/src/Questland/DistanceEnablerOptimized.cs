/*
 * Shows or hides many sprite objects from one component, with the same distance rules as
 * DistanceEnabler and its shared camera. Start gathers every SpriteRenderer object under the
 * target list and scales FarDistance by the quest-battle draw-distance multiplier. Update then
 * checks each object on its own. It does nothing while the static DoUpdate flag is false. Unlike
 * DistanceEnabler, it toggles only the object's renderer and animator, not its children.
 */
using System.Linq;
using UnityEngine;

namespace Questland
{
    public class DistanceEnablerOptimized : MonoBehaviour
    {
        /// <summary>
        /// Shared gate for all instances: false until outside code turns updating on.
        /// </summary>
        public static bool DoUpdate = false;
        /// <summary>
        /// Pairs a gathered object with the visibility last applied to it.
        /// </summary>
        private class Rend
        {
            public GameObject Renderer;
            /// <summary>
            /// Starts true to match objects that begin visible, so the first far check can hide
            /// them.
            /// </summary>
            public bool Enabled = true;
        }

        [SerializeField] private GameObject[] _targets = null;
        [SerializeField] public float FarDistance = 100f;
        [SerializeField] private bool _disableFar = true;

        private Rend[] _renderers;

        [SerializeField] private bool _randomizeAnimatorStartTime = true;

        private void Start()
        {
            CollectRenderers();

            for (int i = 0, c = _renderers.Length; i < c; i++)
            {
                EnableAnimator(_renderers[i].Renderer, true);
            }

            // With the default 100 and a multiplier of 1.5, objects hide at 150 z units ahead.
            FarDistance = FarDistance * GameMaster.Optimization.Current.Questbattle.DrawDistanceMultiplier;
        }

        private void CollectRenderers()
        {
            _renderers = FaceCameraBehaviourOptimized.GetRenderers(_targets).Select(x => new Rend() {Renderer = x}).ToArray();            
        }


        /// <summary>
        /// Destroys DistanceEnabler components left on the gathered sprite objects, so they don't
        /// duplicate this component's work.
        /// </summary>
        public void ClearInEditor()
        {
            FaceCameraBehaviourOptimized.Clear<DistanceEnabler>(FaceCameraBehaviourOptimized.GetRenderers(_targets));
        }

        public void Update()
        {
            if (DistanceEnabler._camera == null || DoUpdate == false) return;

            for (int i = 0, c = _renderers.Length; i < c; i++)
            {
                var go = _renderers[i].Renderer;
                float distance = go.transform.position.z - DistanceEnabler._camera.transform.position.z;

                // More than 5 units behind the camera, the object is deactivated and this loop
                // skips no further work for it.
                if (distance < -5f)
                {
                    go.gameObject.SetActive(false);
                    continue;
                }

                if (!_disableFar) continue;

                bool newEnabled = distance < FarDistance;
                // Only a change of state touches the renderer and animator.
                if (newEnabled == _renderers[i].Enabled) continue;

                _renderers[i].Enabled = newEnabled;

                var renderer = go.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.enabled = _renderers[i].Enabled;
                }

                EnableAnimator(go, _renderers[i].Enabled);
            }
        }

        private void EnableAnimator(GameObject target, bool enabled)
        {
            Animator animator = target.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = enabled;
                if (_randomizeAnimatorStartTime && animator.enabled)
                {
                    animator.Play(0, 0, Random.Range(0f, 1f));
                }
            }
        }
    }
}
