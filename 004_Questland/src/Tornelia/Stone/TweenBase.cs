/*
 * Holds the shared timing for every tween. Each Update adds the frame delta to CurrentTime, waits
 * out Delay, maps the elapsed fraction of Time through Easing, and passes StartValue plus that
 * share of the range to the subclass's SetValue. Play registers the tween with TweensManager and,
 * for Unity object targets, with a DestroyActionGuard that calls Stop on destroy. Update returns
 * false when the tween is done, stopped or has lost its target. On normal completion it writes the
 * final value, releases the guard and calls OnFinish once.
 */
using System;
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    public abstract class TweenBase
    {
        public TweenEasing Easing = TweenEasing.CreateSimple(EasingType.Linear);
        
        public object Target { get; protected set; }
        
        protected float StartValue;
        protected float EndValue;
        
        public float Delay;
        public float Time;
        
        /// <summary>
        /// Counts from zero including the delay, so progress is measured as CurrentTime minus
        /// Delay.
        /// </summary>
        protected float CurrentTime;
        
        public bool Reversed;

        public object Creator;
        
        public bool UnscaledTime;
        public bool FPSTime;

        public bool Loop;

        private bool _playing = true;
        
        public Action OnFinish;

        private DestroyActionGuard _destroyActionGuard;

        private bool _isPaused;

        protected TweenBase()
        {
            Target     = null;
            StartValue = 0.0f;
            EndValue   = 1.0f;
            Delay      = 0.0f;
            Time       = 1.0f;
            OnFinish   = null;
        }

        protected TweenBase(object target) : this()
        {
            Target = target;
        }

        protected TweenBase(object target, float startValue, float endValue) : this()
        {
            Target     = target;
            StartValue = startValue;
            EndValue   = endValue;
        }
        
        protected TweenBase(float startValue, float endValue, float delay, float time, Action onFinish)
        {
            StartValue = startValue;
            EndValue   = endValue;
            Delay      = delay;
            Time       = time;
            OnFinish   = onFinish;
        }

        public void Play()
        {
            AddDestroyGuard();
            TweensManager.AddAnimation_Internal(this);
        }

        public bool IsPlaying()
        {
            return _playing;
        }

        public void Pause()
        {
            _isPaused = true;
        }

        public void Resume()
        {
            _isPaused = false;
        }

        public void Stop()
        {   
            DisablePlaying();
            TweensManager.RemoveAnimation(this);
        }

        public void DisablePlaying()
        {
            _playing = false;
        }

        protected bool ShouldUpdate()
        {
            return _playing  && !_isPaused;
        }

        public virtual bool Update(float deltaTime)
        {
            // Target is typed object, so this is a plain reference check, not Unity's
            // destroyed-object comparison; subclasses recheck after casting.
            if (Target == null)
            {
                Stop();
                return false;
            }

            if (_isPaused)
            {
                return true;
            }
            
            if (!ShouldUpdate())
            {
                return false;
            }

            CurrentTime += deltaTime;
            
            // Non-looping example: with Delay 0.5 and Time 2 the tween finishes on the first frame
            // where CurrentTime reaches 2.5; a Time of zero finishes on the first frame past the
            // delay.
            if (CurrentTime - Delay >= Time)
            {
                if (!Loop)
                {
                    if (Target != null)
                    {
                        // The final value is written without easing, so a reversed tween ends
                        // exactly on StartValue.
                        SetValue(Reversed ? StartValue : EndValue);
                    }

                    ResetDestroyAction();

                    if (OnFinish != null)
                    {
                        OnFinish();
                        OnFinish = null;
                    }
                    
                    return false;
                }

                // Looping wraps the elapsed time without replaying the delay: Delay 0.5, Time 2
                // and CurrentTime 2.7 become 0.5 plus 0.2, which is 0.7.
                CurrentTime = Delay + (CurrentTime - Delay) % Time;
            }

            if (Target != null && CurrentTime >= Delay)
            {
                // Example: StartValue 0, EndValue 10, linear easing and 0.5 s into a 2 s tween
                // give 2.5, or 7.5 when Reversed; overshooting easings can leave the range.
                SetValue(StartValue + (EndValue - StartValue) * TimeNormalized());
            }

            return true;
        }

        protected void ResetDestroyAction()
        {
            // On completion this drops the target's actions from the guard, so destroying the
            // object later no longer calls Stop.
            if (_destroyActionGuard == null || Target == null)
                return;
            
            _destroyActionGuard.Reset(Target);
        }

        private void AddDestroyGuard()
        {
            if (_destroyActionGuard == null && Target != null)
                _destroyActionGuard = DestroyActionGuard.AddToObject(Target, Stop);
        }
        
        private float TimeNormalized()
        {
            if (CurrentTime < Delay)
                return 0.0f;

            float normalized = (CurrentTime - Delay) / Time;

            if (Reversed)
            {
                normalized = 1.0f - normalized;
            }
            
            return Easing.EasedValue(normalized);
        }

        protected abstract void SetValue(float value);
    }
}
