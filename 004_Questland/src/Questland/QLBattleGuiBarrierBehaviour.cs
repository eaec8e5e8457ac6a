/*
 * Shows a warrior's shield as a progress bar and a text value, and redraws them whenever an init,
 * attack, attack-hit or defense event arrives. Each handler drops null events and forwards the
 * warrior to UpdateBarrier. UpdateBarrier sets the bar fraction and the label, then either snaps
 * the bar (on init) or tweens it from where it was. The last shown shield value is kept in
 * _previous, so an unchanged value skips the animation and the on/off shield animation fires only
 * when the shield crosses zero. Every tween is tagged with this component as its creator, so
 * OnDisable and each new update can cancel stale ones.
 */
using Tornelia.Questland;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLBattleGuiBarrierBehaviour : MonoBehaviour, IWarriorListenerView
    {
        [SerializeField]
        private QLProgressBar _progressBar;

        [Tooltip(@"Place for sprite asset")]
        [SerializeField] private string _infoTextBeforeValue;

        [SerializeField] private TMP_Text _valueText;

        [SerializeField] private bool _hideMaxValue;

        [Header("Animation")]
        [SerializeField] private float _animationTime = 0.2f;
        [Tooltip("Separation characters between current and max values")]
        [SerializeField] private string _separationText = "/";
        [SerializeField] private GameObject _shieldStateGO;
        [Tooltip("Set animation time for fading in/out the valuetText field")]
        [SerializeField] private float _valueTextAnimTime = 1f;

        /// <summary>
        /// Shield value shown last. It is reset to 0 on init and compared against to skip repeated
        /// tweens and to decide whether the shield has just come back on.
        /// </summary>
        private long _previous;
        private Animator _shieldAnimator;
        private CanvasGroup _barrierTextCanvasGroup;

        /// <summary>
        /// Caches both components once. GetComponent returns null when the component is absent, and
        /// later code checks for that null.
        /// </summary>
        private void Awake()
        {
            _shieldAnimator = _shieldStateGO.GetComponent<Animator>();
            _barrierTextCanvasGroup = _valueText.GetComponent<CanvasGroup>();
        }

        private void OnDisable()
        {
            // Stops every tween this component created, so none keeps driving the bar or the text
            // fade while it is disabled.
            TweensManager.RemoveAllAnimationsByCreator(this);
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Resets _previous and redraws instantly, so the first value shown never animates from an
        /// old bar position.
        /// </summary>
        public void HandleInit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            _previous = 0;
            UpdateBarrier(e.Warrior, true);
        }

        /// <summary>
        /// Attack, attack-hit and defense all animate the bar toward the warrior's current shield.
        /// </summary>
        public void HandleAttack(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            UpdateBarrier(e.Warrior, false);
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            UpdateBarrier(e.Warrior, false);
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            UpdateBarrier(e.Warrior, false);
        }

        /// <summary>
        /// Redraw barrier bar.
        /// </summary>
        private void UpdateBarrier(IWarriorModel warrior, bool instant)
        {
            if (warrior == null)
            {
                return;
            }

            var shieldValue = warrior.Shield;
            var shieldMaxValue = warrior.ShieldMax;
            // Fraction of the shield left, floored at 0. For example, a shield of 30 with a
            // maximum of 120 gives 0.25.
            var value = Mathf.Max(0f, (float)shieldValue / shieldMaxValue);

            // The bar value is read before it is overwritten, so the tween below can start from
            // the old position.
            var startBarValue = _progressBar.Value;
            _progressBar.Value = value;

            if (_valueText != null)
            {
                if (!_hideMaxValue)
                {
                    // The label is built from the prefix, current value, separator, maximum and a
                    // rounded-up percentage, e.g. 30/120 (25%). Because of the ceiling, a ratio of
                    // 0.251 shows as 26%.
                    _valueText.text = $"{_infoTextBeforeValue}{StringFormatter.StatNumber(shieldValue, false)}{_separationText}{StringFormatter.StatNumber(shieldMaxValue, false)} ({(int)Mathf.Ceil(value * 100f)}%)";
                }
                else
                {
                    _valueText.text = _infoTextBeforeValue + StringFormatter.StatNumber(shieldValue, false);
                }
            }

            // Ratio used for the bar itself. Unlike value, it is not floored at 0.
            var progressBarValue = (float)shieldValue / shieldMaxValue;

            // Instant mode cancels running tweens and snaps the bar. It only sets the text alpha
            // (1 with shield, 0 without) and plays no shield-state animation.
            if (instant)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);
                _progressBar.Value = progressBarValue;
                _previous = shieldValue;

                SetupTextCanvasGroupAlpha(shieldValue, true);
                return;
            }

            // Same shield as last time means nothing new to animate, and any tween already running
            // keeps going.
            if (shieldValue == _previous) { return; }
            TweensManager.RemoveAllAnimationsByCreator(this);

            // Tweens from the bar value before this update to the new ratio over _animationTime,
            // with UnscaledTime off.
            new TweenProgressBar(_progressBar, startBarValue, progressBarValue)
            {
                Time = _animationTime,
                Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 4f),
                Creator = this,
                UnscaledTime = false
            }.Play();

            //If the entity should be dead (without shield left), the shield state animation is not shown, only the battle log about the hit resolution
            if (warrior.HPCurrent <= 0)
            {
                // _previous keeps its old value on this path, so a later event with the same
                // shield still tweens.
                return;
            }

            SetupTextCanvasGroupAlpha(shieldValue);
            _previous = shieldValue;
        }

        /// <summary>
        /// Drives the text fade and the shield-state animator. With modifyOnlyAplha set, it only
        /// sets alpha. Otherwise a shield at or below 0 plays off, and a positive shield plays on
        /// only if the previous value was empty or the text is not fully visible. It reads the old
        /// _previous, so UpdateBarrier calls it before storing the new value.
        /// </summary>
        private void SetupTextCanvasGroupAlpha(long shieldValue, bool modifyOnlyAplha = false)
        {
            if (_barrierTextCanvasGroup != null)
            {
                if (modifyOnlyAplha)
                {
                    _barrierTextCanvasGroup.alpha = (shieldValue > 0L ? 1 : 0);
                    return;
                }
                if (shieldValue <= 0L)
                {
                    ShowShieldChangeToOn(false);
                }
                //If the shield counter value was decreased by heavy hit (passing through the shield counter) and was not changed under 0, no animation shout be played
                else if (_previous <= 0 || _barrierTextCanvasGroup.alpha < 1f)
                {
                    if (shieldValue > 0L)
                    {
                        ShowShieldChangeToOn(true);
                    }
                }
            }
            else
            {
                //Inform widget after 3 frames that _barrierTextCanvasGroup should be set up and if not the default value will appear
                if (shieldValue > 0)
                {
                    // The closure captures shieldValue and modifyOnlyAplha. When the job runs
                    // three frames later, it acts only if the canvas group now exists and is not
                    // fully visible.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(3, delegate
                    {
                        if (_barrierTextCanvasGroup != null)
                        {
                            if (_barrierTextCanvasGroup.alpha < 1f && shieldValue > 0L)
                            {
                                if (modifyOnlyAplha)
                                {
                                    _barrierTextCanvasGroup.alpha = (shieldValue > 0L ? 1 : 0);
                                    return;
                                }
                                ShowShieldChangeToOn(true);
                            }
                        }
                    }, this, Job.ExecuteType.Update));
                }
            }
        }

        /// <summary>
        /// Activates the shield-state object, fires its on or off animator trigger and fades the
        /// value text to alpha 1 or 0 over _valueTextAnimTime. The fade is tagged with this
        /// creator, so RemoveAllAnimationsByCreator cancels it too.
        /// </summary>
        private void ShowShieldChangeToOn(bool on)
        {
            if (_shieldStateGO == null)
            {
                GLog.Warning($"GO for showing the shield change state animation was not found!");
                return;
            }

            if (_shieldAnimator == null)
            {
                GLog.Warning("Animator component of the shield change state GO was not found!");
                return;
            }

            _shieldStateGO.gameObject.Activate();
            _shieldAnimator.SetTrigger(on ? "on" : "off");

            if (_barrierTextCanvasGroup != null)
            {
                new TweenCanvasGroupAlpha(_barrierTextCanvasGroup, _barrierTextCanvasGroup.alpha, on ? 1 : 0)
                {
                    Creator = this,
                    Time = _valueTextAnimTime
                }.Play();
            }
            else
            {
                GLog.Warning("Canvas Group Component for the valueText was not found!");
            }
        }
    }
}
