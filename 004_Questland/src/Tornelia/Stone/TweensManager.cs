/*
 * Steps every registered tween once per frame from one scene component, which the static methods
 * reach through _instance; with no such component in the scene, adds and removals are silently
 * ignored. New tweens wait in _tweensToAdd until the next Update merges them. Removals collect in
 * _tweensToRemove and are applied after the stepping loop, so a tween can unregister itself from
 * inside its own update without changing the list being walked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animations manager. Please add it to the scene to be able to use tweens.
    /// </summary>
    internal class TweensManager : MonoBehaviour
    {
        // FIELDS: -------------------------------------------------------------------------------
        
        private static TweensManager _instance;

        private readonly List<TweenBase> _tweens = new List<TweenBase>();
        private readonly List<TweenBase> _tweensToAdd = new List<TweenBase>();
        private readonly List<TweenBase> _tweensToRemove = new List<TweenBase>();
        private readonly List<int> _invalideIndexes = new List<int>();



        // INIT: ---------------------------------------------------------------------------------
        
        private void Awake()
        {
            // The most recently awakened manager becomes the one that all static calls use.
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        private void Update()
        {
            if (_tweensToAdd.Count > 0)
            {
                _tweens.AddRange(_tweensToAdd);
                _tweensToAdd.Clear();
            }

            _invalideIndexes.Clear();

            for (var i = 0; i < _tweens.Count; i++)
            {
                var tween = _tweens[i];
                if (tween == null)
                {
                    _invalideIndexes.Add(i);
                    continue;
                }

                // With FPSTime the step is fixed at one target frame: at 60 fps and a timeScale of
                // 0.5, a scaled tween advances 1/60 × 0.5 ≈ 0.0083 s.
                var delta = tween.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                if (tween.FPSTime)
                {
                    delta = 1f / Application.targetFrameRate;
                    if (!tween.UnscaledTime)
                    {
                        delta *= Time.timeScale;
                    }
                }

                // A false return from Update ends the tween: it stops playing and is queued for
                // removal after the loop.
                if (!tween.Update(delta))
                {
                    tween.DisablePlaying();
                    _tweensToRemove.Add(tween);
                }
            }
            
            // Null entries are only recorded inside the loop and removed afterwards, so the loop's
            // indexes stay valid while it iterates.
            if (_invalideIndexes.Count > 0) {
                for (int i = 0 , count = _invalideIndexes.Count; i < count; i++) { // do not use for-each here to prevent memory allocations.
                    var index = _invalideIndexes[i];
                    if (index >= 0 && index < _tweens.Count) {
                        _tweens.RemoveAt(index);
                    }
                }
            }

            if (_tweensToRemove.Count > 0)
            {
                for (var i = 0; i < _tweensToRemove.Count; i++)
                {
                    _tweens.Remove(_tweensToRemove[i]);
                }

                _tweensToRemove.Clear();
            }
        }


        // PRIVATE: ------------------------------------------------------------------------------
        
        private void AddTween(TweenBase tween)
        {
            // Duplicates are checked only against the pending list.
            if (tween != null && !_tweensToAdd.Contains(tween))
            {
                _tweensToAdd.Add(tween);
            }
        }

        private void RemoveTween(TweenBase tween)
        {
            if (tween == null)
            {
                return;
            }

            // The tween is paused at once, while its removal from _tweens waits for the end of an
            // Update pass.
            tween.Pause();

            // It is queued only if already active; a tween that is still pending is simply dropped
            // from _tweensToAdd.
            if (_tweens.Contains(tween) && !_tweensToRemove.Contains(tween))
            {
                _tweensToRemove.Add(tween);
            }

            _tweensToAdd.Remove(tween);
        }

        public void RemoveAllTweensByCreator(object creator)
        {
            if (creator == null)
            {
                return;
            }
            
            // Forward iteration works here because RemoveAnimation only queues the tween and
            // leaves _tweens itself unchanged.
            for (var i = 0; i < _tweens.Count; i++)
            {
                var tween = _tweens[i];
                // Creator is compared by reference.
                if (tween != null && tween.Creator == creator) {
                    RemoveAnimation(tween);
                }
            }

            // Tweens still waiting to be added are dropped as well.
            for (var i = _tweensToAdd.Count - 1; i >= 0; i--)
            {
                // The walk runs backward because RemoveAnimation removes the matching entry from
                // _tweensToAdd, which shifts the later items.
                var tween = _tweensToAdd[i];
                if (tween != null && tween.Creator == creator) {
                    RemoveAnimation(tween);
                }
            }
        }


        // INTERNAL: -----------------------------------------------------------------------------
        
        internal static void AddAnimation_Internal(TweenBase animation)
        {
            if (animation == null || _instance == null) {
                return;
            }
            
            _instance.AddTween(animation);
        }
        
        public static void RemoveAnimation(TweenBase animation)
        {
            if (animation == null || _instance == null) {
                return;
            }
            
            _instance.RemoveTween(animation);
        }
        
        public static void RemoveAllAnimationsByCreator(object creator)
        {
            if (_instance == null || creator == null)
            {
                return;
            }
            
            _instance.RemoveAllTweensByCreator(creator);
        }
    }
}
