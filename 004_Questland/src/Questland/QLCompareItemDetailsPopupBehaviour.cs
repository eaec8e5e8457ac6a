/*
 * Drives a side-by-side comparison of two gear items. SetupItems picks one shared stat scale for
 * both sides and gives each side its item plus the other side's item to compare against. It also
 * syncs the two switches and the colour legend with the static flags, then shows or hides the
 * switches. The static flags are shared by every instance and persist between openings. The stats
 * switch and the basic-gear switch exclude each other, and either one rebuilds the view with an
 * animated scale change. Show and Hide fade the panel through a single alpha tween that is
 * replaced on each call.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    public class QLCompareItemDetailsPopupBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// These are static, so the chosen tab outlives the popup. After a switch click, at most
        /// one of the two is true.
        /// </summary>
        public static bool AreStatisticDetailsEnabled;
        public static bool AreBasicGearsEnabled;
        
        /// <summary>
        /// Candidate scale maxima. SetScale takes the first entry that is larger than an item's
        /// best stat, so keep the entries ascending. The list must not be empty.
        /// </summary>
        [SerializeField] private List<int> _possibleScales;

        [SerializeField] private QLSingleItemCompareDetailsBehaviour _leftItemBehaviour;
        [SerializeField] private QLSingleItemCompareDetailsBehaviour _rightItemBehaviour;
        
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private SwitchBehaviour _areBasicGearsEnabledSwitch;
        [SerializeField] private SwitchBehaviour _areStatisticDetailsEnabledSwitch;
            
        [Header("Color Legend")]
        [SerializeField] private CanvasGroup _legendCanvasGroup;

        [Header("Compare Specifics popup")]
        [SerializeField] private QLCompareSpecificationPopupBehaviour _specificationPopup;

        [Header("Scale behaviour")]
        [SerializeField] private QLStatScaleBehaviour _scaleBehaviour;
        
        [Header("Animation Values")]
        [SerializeField] private float        _showHideTime       = 0.25f;
        [SerializeField] private float        _showHideLegendTime = 0.25f;
        
        [Header("Disabling of the switches")]
        [SerializeField] private CanvasGroup _switchesCanvasGroup;
        
        private GearItem _leftItem;
        private GearItem _rightItem;
        
        private TweenBase _showHideAnimation;
        private TweenBase _legendAnimation;

        private int _currentScale;
        /// <summary>
        /// Set while the combined-effects popup is opening, to block a second one. The popup's
        /// callback clears it.
        /// </summary>
        private bool _isOpeningEffectsPopup;
        private bool _areSwitchesVisible;
        
        public void SetupItems(GearItem leftItem, GearItem rightItem, bool animateScale = false, bool areSwitchesVisible = true)
        {
            _leftItem = leftItem;
            _rightItem = rightItem;
            _areSwitchesVisible = areSwitchesVisible;
            // The scale is computed before the item views are set up, because both views receive
            // _currentScale.
            SetScale(animateScale);

            // Each side compares against the other side. A missing item passes user ID 0.
            _leftItemBehaviour.Setup(_leftItem, _leftItem != null ? _leftItem.UserID : 0, _currentScale, _rightItem);
            _rightItemBehaviour.Setup(_rightItem, _rightItem != null ? _rightItem.UserID : 0, _currentScale, _leftItem);
            SetupSwitches();
            SetupLegend();
            
            SetupSwithesVisibility();
        }

        private void SetupSwithesVisibility()
        {
            if (_switchesCanvasGroup == null)
            {
                return;
            }

            if (_areSwitchesVisible)
            {
                _switchesCanvasGroup.Enable();
            }
            else
            {
                _switchesCanvasGroup.Disable();
            }
        }

        /// <summary>
        /// For each item, takes the first scale greater than its best stat, which depends on the
        /// basic-gear flag. If no entry is greater, the first entry is used. The larger of the two
        /// results then applies to both sides. For example, scales 100, 500 and 1000 with best
        /// stats 320 and 900 give 500 and 1000, so 1000 is used. A best stat of 1000 or more gets
        /// 100, because the comparison is strict.
        /// </summary>
        private void SetScale(bool animateScale)
        {
            int leftItemScale = _possibleScales[0];
            if (_leftItem != null)
            {
                float leftBestStat = _leftItem != null ? _leftItem.GetBestStat(AreBasicGearsEnabled) : 0;
                for (int i = 0, c = _possibleScales.Count; i < c; i++)
                {
                    if (_possibleScales[i] > leftBestStat)
                    {
                        leftItemScale = _possibleScales[i];
                        break;
                    }
                }
            }
            
            int rightItemScale = _possibleScales[0];
            if (_rightItem != null)
            {
                float rightBestStat = _rightItem != null ? _rightItem.GetBestStat(AreBasicGearsEnabled) : 0;
                for (int i = 0, c = _possibleScales.Count; i < c; i++)
                {
                    if (_possibleScales[i] > rightBestStat)
                    {
                        rightItemScale = _possibleScales[i];
                        break;
                    }
                }
            }

            _currentScale = Math.Max(leftItemScale, rightItemScale);
            _scaleBehaviour.SetScale(_currentScale, animateScale);
        }

        private void SetupSwitches()
        {
            if (_areStatisticDetailsEnabledSwitch != null)
            {
                _areStatisticDetailsEnabledSwitch.Value = AreStatisticDetailsEnabled;    
            }
            
            if (_areBasicGearsEnabledSwitch != null)
            {
                _areBasicGearsEnabledSwitch.Value = AreBasicGearsEnabled;    
            }
        }

        /// <summary>
        /// instant skips the fade. The animated path makes the panel clickable at once and enables
        /// the group when the fade to full alpha ends. In both cases the specification popup is
        /// hidden immediately.
        /// </summary>
        public void Show(bool instant = false)
        {
            if (instant)
            {
                SetupSwitches();
                SetupLegend();
                RemoveShowHideAnimation();
                _canvasGroup.Enable();
                _specificationPopup.Hide(true);
                return;
            }
            
            _canvasGroup.interactable   = true;
            _canvasGroup.blocksRaycasts = true;
            SetupSwitches();
            SetupLegend();
            _specificationPopup.Hide(true);
            
            AnimateCanvasGroup(OnAnimationShowFinished, 1f, EasingType.EaseOut);
        }

        public void Hide(bool instant = false)
        {
            if (instant)
            {
                RemoveShowHideAnimation();
                _canvasGroup.Disable();
                _specificationPopup.Hide(true);
                return;
            }
            
            // Input is cut off before the fade starts, so the fading panel takes no clicks.
            _canvasGroup.interactable   = false;
            _canvasGroup.blocksRaycasts = false;
            _specificationPopup.Hide(true);
            
            AnimateCanvasGroup(OnAnimationHideFinished, 0f, EasingType.EaseIn);
        }

        /// <summary>
        /// Any running fade is dropped first so that only one tween drives the alpha. The new tween
        /// starts from the current alpha, so a show that interrupts a hide carries on from where
        /// the hide stopped.
        /// </summary>
        private void AnimateCanvasGroup(Action onFinish, float toValue, EasingType easing)
        {
            RemoveShowHideAnimation();
            _showHideAnimation = new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, toValue)
            {
                Time     = _showHideTime, 
                Creator  = this,
                Easing   = TweenEasing.CreateSimple(easing),
                OnFinish = onFinish
            };
            _showHideAnimation.Play();
        }

        private void OnAnimationShowFinished()
        {
            // Unity's overloaded == makes this compare equal to null once the object is destroyed,
            // and the tween can finish after that.
            if (this == null || this.Destroyed() || _canvasGroup == null)
            {
                return;
            }
            _canvasGroup.Enable();
        }

        private void OnAnimationHideFinished()
        {
            if (this == null || this.Destroyed() || _canvasGroup == null)
            {
                return;
            }
            _canvasGroup.Disable();
        }

        private void RemoveShowHideAnimation()
        {
            if (_showHideAnimation != null)
            {
                _showHideAnimation.Stop();
                TweensManager.RemoveAnimation(_showHideAnimation);
                _showHideAnimation = null;
            }
        }

        private void RemoveLegendAnimation()
        {
            if (_legendAnimation != null)
            {
                _legendAnimation.Stop();
                TweensManager.RemoveAnimation(_legendAnimation);
                _legendAnimation = null;
            }
        }

        /// <summary>
        /// Turning stats on forces basic gear off. The rebuild recomputes the scale with animation.
        /// </summary>
        public void OnClickStatsSwitch()
        {
            AreBasicGearsEnabled        = false;
            AreStatisticDetailsEnabled  = !AreStatisticDetailsEnabled;
            OnTabSwitched();
        }

        /// <summary>
        /// Toggles basic gear and turns stats off. GetBestStat receives this flag, so the shared
        /// scale can change.
        /// </summary>
        public void OnClickBasicGearSwitch()
        {
            AreStatisticDetailsEnabled  = false;
            AreBasicGearsEnabled        = !AreBasicGearsEnabled;
            OnTabSwitched();
        }
        
        private void OnTabSwitched()
        {
            SetupItems(_leftItem, _rightItem, true, true);
        }
        
        /// <summary>
        /// Fades the legend in when statistic details are on and out when they are off. If the
        /// alpha is already within 0.001 of the target, no tween is made. Any legend fade in
        /// progress is cancelled first, so a quick double toggle reverses from the current alpha.
        /// </summary>
        public void SetupLegend()
        {
            RemoveLegendAnimation();
            bool isEnabled = AreStatisticDetailsEnabled;
            
            if (isEnabled && _legendCanvasGroup.alpha.AlmostEquals(1f, 0.001f))
            {
                return;
            }
            
            if (!isEnabled && _legendCanvasGroup.alpha.AlmostEquals(0f, 0.001f))
            {
                return;
            }

            _legendAnimation = new TweenCanvasGroupAlpha(_legendCanvasGroup, _legendCanvasGroup.alpha, isEnabled ? 1f : 0f)
            {
                Time     = _showHideLegendTime, 
                Creator  = this,
                Easing   = TweenEasing.CreateSimple(isEnabled ? EasingType.EaseIn : EasingType.EaseOut)
            };
            _legendAnimation.Play();
        }

        public void OnClickInfoButton()
        {
            if (_specificationPopup != null)
            {
                // The specification popup receives the right item as its first argument and the
                // left item as its second.
                _specificationPopup.Show(_rightItem, _leftItem, false);
            }
        }

        public void ShowCombinedEffectsLeft()
        {
            // The flag is shared by both sides, so until the popup's callback clears it, further
            // clicks on either side are ignored.
            if (!_isOpeningEffectsPopup && _leftItem != null)
            {
                _isOpeningEffectsPopup = true;
                PopupManager.Instance.ShowPopup(PopupType.ItemCombinedEffects, _leftItem, null, () => { _isOpeningEffectsPopup = false; });
            }
        }
        
        public void ShowCombinedEffectsRight()
        {
            if (!_isOpeningEffectsPopup && _rightItem != null)
            {
                _isOpeningEffectsPopup = true;
                PopupManager.Instance.ShowPopup(PopupType.ItemCombinedEffects, _rightItem, null, () => { _isOpeningEffectsPopup = false; });
            }
        }
    }
}
