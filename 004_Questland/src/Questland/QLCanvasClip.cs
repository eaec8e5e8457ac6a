/*
 * Each frame, switches every listed canvas, and every canvas beneath it, on or off to match
 * whether its world position is inside the screen range reported by QLUIUtils.IsInScreenRange.
 */
using UnityEngine;

namespace Questland
{
    public class QLCanvasClip : MonoBehaviour
    {
        [SerializeField]
        private Canvas[] _targets;

        protected void Update()
        {
            if (_targets == null)
                return;

            for (int i = 0; i < _targets.Length; i++)
            {
                var target = _targets[i];
                bool is_in_screen_range = QLUIUtils.IsInScreenRange(target.transform.position);

                // Children are only touched when the state flips, so an unchanged canvas costs one
                // range check per frame.
                if (target.enabled == is_in_screen_range)
                    continue;

                target.enabled = is_in_screen_range;

                var canvases = target.GetComponentsInChildren(typeof(Canvas));
                for (int j = 0; j < canvases.Length; j++)
                    ((Canvas)canvases[j]).enabled = is_in_screen_range;
            }
        }
    }
}
