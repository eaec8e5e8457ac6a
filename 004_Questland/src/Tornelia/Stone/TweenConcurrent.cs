/*
 * Runs a list of child tweens side by side as one tween: each Update advances every remaining
 * child by the same delta and drops the ones that report completion. The group finishes once the
 * list is empty.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Tornelia.Stone
{
    public class TweenConcurrent : TweenBase
    {
        private readonly List<TweenBase> _animations;

        public TweenConcurrent(List<TweenBase> animations)
        {
            // The caller's list is stored, not copied, and is emptied as children finish.
            _animations = animations;
            
            SetInitialValues();
        }

        private void SetInitialValues()
        {
            // Time becomes the largest child Delay plus Time: children (0.5, 1) and (0, 2) give 2.
            // The overridden Update does not read it.
            Delay = 0.0f;
            Time = 0.0f;
            
            if (_animations == null) 
                return;
            
            foreach (var animation in _animations.Each())
            {
                var sum = animation.Delay + animation.Time;

                if (sum > Time)
                {
                    Time = sum;
                }
            }
        }

        public override bool Update(float deltaTime)
        {
            // A paused group returns true so it stays registered without advancing its children.
            if (!ShouldUpdate())
                return IsPlaying();
            
            // The group calls OnFinish once and returns false; after the last child finishes, this
            // happens on the following Update.
            if (_animations == null || _animations.Count == 0)
            {
                ResetDestroyAction();
                
                if (OnFinish != null)
                {
                    OnFinish();
                    OnFinish = null;
                }

                return false;
            }
            
            // Iterating backwards stops RemoveAt from shifting unvisited children; a looping child
            // never returns false, so its group never finishes.
            for (var i = _animations.Count - 1; i >= 0; --i)
            {
                var animation = _animations[i];

                if (animation.Update(deltaTime)) continue;
                animation.DisablePlaying();
                _animations.RemoveAt(i);
            }

            return true;
        }
        
        protected override void SetValue(float value)
        {
        }
    }
}
