/*
 * Animates a currency number: a new value counts from the shown value to the target over one
 * second, then the text flashes an increase or decrease color that fades back to its base color,
 * and increases also bump the icon's scale a set number of times. The first call, or any call with
 * instant set, shows the value directly and records the text's current color as the base color.
 * Game events pause and resume all three tweens; a value arriving while paused is stored and
 * animated on resume. AnimationInfo entries, chosen by the size of the change, set bump count,
 * bump spacing and fade time.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLCurrencyCounter : ExtendedMonoBehaviour
    {
        [Header("Currency Counter Colors")]
        [SerializeField]
        private Color _incrementColor;

        [SerializeField] private Color _decrementColor;
        [SerializeField] private RectTransform _iconRect;
        /// <summary>
        /// Searched in list order: the first entry whose MaximalValue is at least the change is
        /// used, and the last entry covers larger changes.
        /// </summary>
        [SerializeField] private List<AnimationInfo> _animationInfos;

        [SerializeField] private TextMeshProUGUI _currencyValue;

        public float BumpShowAnimTime = 0.1f;
        public float BumpHideAnimTime = 0.1f;
        public float BumpXScale = 1.1f;
        public float BumpYScale = 1.05f;
        
        private int _targetValue;
        /// <summary>
        /// -1 marks that nothing has been shown yet, which makes the first CurrencyUpdate instant.
        /// </summary>
        private int _lastValue = -1;

        /// <summary>
        /// Captured on each instant update; the color fade always returns to it.
        /// </summary>
        private Color _initColor;
        private bool _isPaused;
        private TweenBase _bumpAnimation;
        private TweenBase _valueAnimation;
        private TweenBase _colorAnimation;
        /// <summary>
        /// Only one pending action is kept, so later calls overwrite it, and _targetValue already
        /// holds the newest value.
        /// </summary>
        private System.Action _onUnpaused;

        /// <summary>
        /// Composite format for the shown text; {0} receives the symbolicated number.
        /// </summary>
        public string Format = "{0}";

        const float MAX_FONT_SIZE = 16;
        const float MIN_FONT_SIZE = 12;
        
        protected override void Awake()
        {
            ListenToEvents(GameEventType.PauseCurrencyUpdateAnimations, GameEventType.UnPauseCurrencyUpdateAnimations);
            base.Awake();
            SetupTextSettings();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.PauseCurrencyUpdateAnimations:
                    PauseCurrentAnimations();
                    break;
                case GameEventType.UnPauseCurrencyUpdateAnimations:
                    PauseCurrentAnimations(false);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        void SetupTextSettings()
        {
            if (_currencyValue == null)
            {
                return;
            }
            
            // Auto sizing lets TextMeshPro shrink long numbers between 16 and 12 points.
            _currencyValue.enableAutoSizing = true;
            _currencyValue.fontSizeMax = MAX_FONT_SIZE;
            _currencyValue.fontSizeMin = MIN_FONT_SIZE;
        }
        
        private void PauseCurrentAnimations(bool pause = true)
        {
            _isPaused = pause;
            if (!_isPaused && _onUnpaused != null)
            {
                // Cleared before the call so the pending update runs only once.
                var onUnpaused = _onUnpaused;
                _onUnpaused = null;
                onUnpaused();
            }

            if (_bumpAnimation != null)
            {
                if (pause)
                {
                    _bumpAnimation.Pause();
                }
                else
                {
                    _bumpAnimation.Resume();
                }
            }

            if (_colorAnimation != null)
            {
                if (pause)
                {
                    _colorAnimation.Pause();
                }
                else
                {
                    _colorAnimation.Resume();
                }
            }

            if (_valueAnimation != null)
            {
                if (pause)
                {
                    _valueAnimation.Pause();
                }
                else
                {
                    _valueAnimation.Resume();
                }
            }
        }
        
        public void CurrencyUpdate(int value, bool instant = false)
        {
            if (_lastValue < 0 || instant)
            {
                RemoveBumpAnimation();
                // The base color is restored only if a flash was running, so _initColor below
                // captures the base color and not a mid-fade tint.
                if (_colorAnimation != null)
                {
                    _currencyValue.color = _initColor;
                }
                RemoveColorAnimaton();
                RemoveValueAnimation();
                _lastValue = value;
                _targetValue = value;
                _initColor = _currencyValue.color;

                OnValueChanged(_lastValue);
                return;
            }

            _targetValue = value;

            if (_isPaused)
            {
                _onUnpaused = UpdateAnimation;
                return;
            }

            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            // Equal values, such as a change undone during a pause, finish through an instant
            // update, which also stops any running tweens.
            if (_targetValue == _lastValue)
            {
                CurrencyUpdate(_targetValue, true);
                return;
            }

            var diff = _targetValue - _lastValue;

            AnimationInfo info = GetAnimationInfo(Mathf.Abs(diff));

            CreateValueAnimation(info);
            //BUMP animation makes sense only when value raises
            if (diff > 0)
            {
                // Starts with hiding false, so each bump first grows the icon to BumpXScale by
                // BumpYScale and then shrinks it back.
                CreateBumpAnimation(info, info.BumpNumber, false, true);
            }
        }

        private AnimationInfo GetAnimationInfo(int diff)
        {
            if (_animationInfos.Count <= 0)
            {
                // Fallback with no configured entries: one bump, no delay, half-second fade.
                return new AnimationInfo { BumpNumber = 1, Time = 0.5f };
            }
            
            for (int i = 0, to = _animationInfos.Count; i < to; ++i)
            {
                var info = _animationInfos[i];
                
                if (info.MaximalValue < diff)
                {
                    continue;
                }

                return info;
            }

            // Reached when the change exceeds every MaximalValue; with maxima 100 and 1000, a
            // change of 5000 uses the 1000 entry.
            return _animationInfos[_animationInfos.Count - 1];
        }

        private void CreateBumpAnimation(AnimationInfo info, int bumpsLeft, bool hiding, bool first = false)
        {
            // Any running bump is dropped first, so a new increase restarts the sequence.
            RemoveBumpAnimation();
            if (this == null || this.Destroyed() || _iconRect == null)
            {
                return;
            }

            if (bumpsLeft == 0)
            {
                return;
            }

            // Each bump is a grow tween followed through OnFinish by a hiding tween, after which
            // bumpsLeft drops by one; BumpNumber 2 plays grow, hide, grow, hide and then stops at
            // zero.
            _bumpAnimation = new TweenScale(_iconRect, Vector3.one,
                    hiding ? _iconRect.localScale : new Vector3(BumpXScale, BumpYScale))
                {
                    Time = hiding ? BumpHideAnimTime : BumpShowAnimTime,
                    Creator = this,
                    Delay = hiding || (first && info.FirstBumpWithoutDelay) ? 0 : info.DelayBetweenBumps,
                    UnscaledTime = true,
                    Reversed = hiding,
                    OnFinish = () =>
                    {
                        RemoveBumpAnimation();
                        if (this == null || this.Destroyed())
                        {
                            return;
                        }

                        if (hiding)
                        {
                            CreateBumpAnimation(info, bumpsLeft - 1, false);
                        }
                        else
                        {
                            CreateBumpAnimation(info, bumpsLeft, true);
                        }
                    }
                };

            _bumpAnimation.Play();
        }

        private void RemoveBumpAnimation()
        {
            if (_bumpAnimation != null)
            {
                _bumpAnimation.Stop();
                TweensManager.RemoveAnimation(_bumpAnimation);
                _bumpAnimation = null;
            }
        }

        private void RemoveValueAnimation()
        {
            if (_valueAnimation != null)
            {
                _valueAnimation.Stop();
                TweensManager.RemoveAnimation(_valueAnimation);
                _valueAnimation = null;
            }
        }

        private void RemoveColorAnimaton()
        {
            if (_colorAnimation != null)
            {
                _colorAnimation.Stop();
                TweensManager.RemoveAnimation(_colorAnimation);
                _colorAnimation = null;
            }
        }

        private void CreateValueAnimation(AnimationInfo info)
        {
            RemoveValueAnimation();
            // Chosen now, because the tween moves _lastValue to the target and the two values
            // would then be equal.
            var color = _targetValue > _lastValue ? _incrementColor : _decrementColor;
            // Each tween step calls OnValueChanged, which stores the rounded value in _lastValue,
            // so a later update starts from whatever is currently shown.
            _valueAnimation = new Tornelia.Stone.Tween.TweenFloatCallback(OnValueChanged, _lastValue, _targetValue)
                {
                    Time = 1,
                    Creator = this,
                    OnFinish = () =>
                    {
                        CreateColorAnimation(color, info);
                    }
                };

            _valueAnimation.Play();
        }

        private void OnValueChanged(float value)
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            // A tween value of 12.6 is stored and shown as 13.
            _lastValue = GMath.Round(value);
            _currencyValue.text = string.Format(Format, StringFormatter.BigNumberSymbolicated(_lastValue));
        }

        private void CreateColorAnimation(Color color, AnimationInfo info)
        {
            RemoveColorAnimaton();

            // Jumps to the flash color at once, then fades to _initColor over info.Time.
            _currencyValue.color = color;
            _colorAnimation = new TweenTMProColorFade(_currencyValue, color, _initColor)
            {
              Time  = info.Time,
              Creator = this,
              OnFinish = () =>
              {
                  if (this == null || this.Destroyed())
                  {
                      return;
                  }

                  // Sets the base color exactly at the end of the fade.
                  _currencyValue.color = _initColor;
              }
            };

            _colorAnimation.Play();
        }

        [System.Serializable]
        private struct AnimationInfo
        {
            public float Time;
            public float DelayBetweenBumps;
            public bool FirstBumpWithoutDelay;
            public int BumpNumber;
            public int MaximalValue;
        }
    }
}
