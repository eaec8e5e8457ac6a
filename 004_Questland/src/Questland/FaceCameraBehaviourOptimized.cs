/*
 * Turns groups of sprite objects to the cached camera yaw from FaceCameraBehaviour, with one
 * component per group. Start gathers every SpriteRenderer object under the target list. Update
 * rewrites their y angle only when the cached rotation has changed since this component last
 * applied it. The static helpers for gathering and for removing per-object components are shared
 * with DistanceEnablerOptimized.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Questland
{
    public class FaceCameraBehaviourOptimized : MonoBehaviour
    {
        /// <summary>
        /// Static gate for all instances; nothing turns until it is set true.
        /// </summary>
        public static bool DoUpdate = false;

        [SerializeField] private GameObject[] _targets = null;

        private GameObject[] _renderers;
        private Vector3 _lastUsedLookRotation;

        private void Start()
        {
            CollectRenderers();
        }

        private void CollectRenderers()
        {
            _renderers = GetRenderers(_targets);
        }

        public void ClearInEditor()
        {
            Clear<FaceCameraBehaviour>(GetRenderers(_targets));
        }

        /// <summary>
        /// GetComponentsInChildren includes each target itself and, by default, leaves out inactive
        /// objects. Null targets are skipped.
        /// </summary>
        public static GameObject[] GetRenderers(GameObject[] targets)
        {
            List<GameObject> renderers = new List<GameObject>();
            foreach (var target in targets)
            {
                if (target == null) continue;
                renderers.AddRange(target.GetComponentsInChildren<SpriteRenderer>().Select(x => x.gameObject));
            }

            return renderers.ToArray();
        }

        /// <summary>
        /// Removes component T from each object at once with DestroyImmediate, which also works in
        /// the editor, and logs how many were removed.
        /// </summary>
        public static void Clear<T>(GameObject[] renderers) where T: Object
        {
            int n = 0;
            foreach (var r in renderers)
            {
                var bhv = r.GetComponent<T>();
                if (bhv != null)
                {
                    DestroyImmediate(bhv);
                    n++;
                }
            }

            GLog.Info("Removed " + n + " enablers");
        }

        public void Update()
        {
            if (!DoUpdate) return;

            Vector3 lookRotation = FaceCameraBehaviour._cachedLookRotation;
            // Unity's Vector3 equality is approximate, so tiny changes in the cached rotation are
            // treated as no change.
            if (_lastUsedLookRotation == lookRotation) return;
            _lastUsedLookRotation = lookRotation;

            float angle = lookRotation.y;
            if (FaceCameraBehaviour._battleCamera != null)
            {
                for (int i = 0; i < _renderers.Length; i++)
                {
                    GameObject renderer = _renderers[i];
                    // Objects switched off by distance culling are not turned.
                    if (!renderer.activeSelf) continue;

                    Vector3 eulerAngles = renderer.transform.eulerAngles;
                    eulerAngles.y = angle;
                    renderer.transform.eulerAngles = eulerAngles;
                }
            }
        }
    }
}
