/*
 * Each frame, hides each listed canvas group and blocks its input while its RectTransform position
 * is outside the screen range, using alpha 0 or 1 and the interactable flag.
 */
using UnityEngine;

namespace Questland
{
    public class QLCanvasGroupClip : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup[] _targets;
        private RectTransform[] _transforms;

        protected void Awake()
        {
            // The cached transforms share indices with _targets, and Update walks _transforms
            // while indexing _targets, so the two arrays must stay the same length.
            _transforms = new RectTransform[_targets.Length];
            for (int i = 0; i < _targets.Length; i++)
                _transforms[i] = _targets[i].GetComponent(typeof(RectTransform)) as RectTransform;
        }

        protected void Update()
        {
            for (int i = 0; i < _transforms.Length; i++)
            {
                bool is_in_screen_range = QLUIUtils.IsInScreenRange(_transforms[i].position);

                _targets[i].alpha = is_in_screen_range ? 1.0f : 0.0f;
                _targets[i].interactable = is_in_screen_range;
            }
        }
    }
}
