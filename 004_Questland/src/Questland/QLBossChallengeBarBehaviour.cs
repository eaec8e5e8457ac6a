/*
 * Rotates boss-kill entries through two strips stacked at the same anchored position under this
 * object. Every five seconds one bar entry is dequeued from the world's container. When one is
 * present, it is assigned to the idle strip, the visible strip fades out, the two swap active
 * state, and the new strip fades in. The current index advances only after that fade-in finishes,
 * so _current and _next keep referring to the visible and idle strips.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// General behaviour displaying little bars showing who killed what boss with what damage on boss preview page in boss challenge.
    /// It loads a little bit of battle data that's needed to diplay so called "bosskills".
    /// </summary>
    public class QLBossChallengeBarBehaviour : ExtendedMonoBehaviour
    {
        private const int POOL_SIZE = 2;

        [SerializeField] private QLBossChallengeStripBehaviour _bossChallengeStripPrefab;

        private QLBossChallengeStripBehaviour[] _pool { get; set; }
        private int _currentStripIndex { get; set; }

        private QLBossChallengeStripBehaviour _current { get { return _pool[_currentStripIndex]; } }
        /// <summary>
        /// Wraps around the pool: with two strips, the strip after index 1 is index 0.
        /// </summary>
        private QLBossChallengeStripBehaviour _next { get { return _pool[(_currentStripIndex + 1) % _pool.Length]; } }

        protected void Start()
        {
            _pool = new QLBossChallengeStripBehaviour[POOL_SIZE];

            // Create all strips
            for (int i = 0; i < POOL_SIZE; ++i)
            {
                QLBossChallengeStripBehaviour strip = Instantiate(_bossChallengeStripPrefab);
                strip.CachedRectTransform.SetParent(transform, false);
                strip.CachedRectTransform.anchoredPosition = Vector2.zero;
                _pool[i] = strip;
            }

            _currentStripIndex = 0;

            // The method is invoked by name, so renaming TryShowNextStrip stops the rotation
            // without a compile error; the first call runs immediately, then every five seconds.
            InvokeRepeating("TryShowNextStrip", 0f, 5f);
        }

        private void TryShowNextStrip()
        {
            BossChallengeBar bar = GameMaster.World.BossChallengeBarDataContainer.Dequeue();
            // An empty queue leaves the current strip in place until a later tick.
            if (bar != null)
            {
                _next.Assign(bar);

                // Animation
                TweenBase tween = new TweenCanvasGroupAlpha(_current.CachedCanvasGroup, 1f, 0f); ;
                // Both fades last 0.2 seconds, well inside the five-second interval between ticks.
                SetupTween(tween);
                tween.OnFinish = ShowNextStrip;
                tween.Play();
            }
        }

        private void ShowNextStrip()
        {
            _next.gameObject.Activate();
            _current.gameObject.Deactivate();

            TweenBase tween = new TweenCanvasGroupAlpha(_next.CachedCanvasGroup, 0f, 1f);
            SetupTween(tween);
            tween.OnFinish = TweenFinished;
            tween.Play();
        }

        private void SetupTween(TweenBase tween)
        {
            tween.UnscaledTime = true;
            tween.Time = 0.2f;
        }

        private void TweenFinished()
        {
            _currentStripIndex++;
            // Keeps the index inside the pool, e.g. 1 + 1 = 2 becomes 0 with two strips.
            _currentStripIndex %= _pool.Length;
        }
    }
}
