/*
 * Shows campaign battle progress in a top bar: a row of wave slots and a row of star icons. Game
 * events drive the wave slots: BattleBegin shows one slot per defender wave, marking the first as
 * current and possibly the last as boss, BattleMoveToNextEnemy marks earlier waves finished, and
 * BattleEnded hides the bar. Attack hits drive the stars: once an attack's turn passes a star's
 * required turn count, that star pulses up and back down and then takes the inactive color. Star
 * tweens are kept per icon index in one dictionary, so starting a pulse on an icon first stops the
 * old one, and enabling or disabling the bar clears them all.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;

namespace Questland
{
    /// <summary>
    /// Implements IAttackView, so besides the game events from its base class it also receives
    /// attack callbacks, of which only HandleAttackHit does any work.
    /// </summary>
    public class QLBattleGuiCampaignTopBarBehaviour : QLBattleGuiBehaviour, IAttackView
    {
        [Header("Waves")]
        [SerializeField] private HorizontalLayoutGroup _group;
        /// <summary>
        /// Fixed pool of wave slots; only the first wavesCount are shown, so a battle with more
        /// waves than slots gets no slot for the extra waves.
        /// </summary>
        [SerializeField] private QLProgressBarSlotBehaviour[] _slots;

        [Header("Turns")]
        [SerializeField] private TextMeshProUGUI _turnsText;

        [Header("Stars")]
        [SerializeField] private List<Image> _starIcons;

        [SerializeField] private Color _activeStarColor;

        [SerializeField] private Color _inactiveStarColor;

        /// <summary>
        /// Set back to 0 by ResetStars; AnimateStars returns early when the incoming turn equals
        /// this value.
        /// </summary>
        private int _turns;

        /// <summary>
        /// Running star tween per icon index; there is at most one per index because each new tween
        /// first stops and removes the previous one.
        /// </summary>
        private readonly Dictionary<int, TweenBase> _activeTweens = new Dictionary<int, TweenBase>();

        #region Base events

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.BattleBegin,
                GameEventType.BattleMoveToNextEnemy,
                GameEventType.BattleEnded
            );

            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Clears star tweens left over from an earlier battle before every star is set back to
            // the active color.
            RemoveAllAnimations();

            ResetStars();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleBegin:

                    BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
                    // With no current battle info the wave count is 0, which hides every slot.
                    ResetQuestProgressInfo(battleInfo != null ? battleInfo.DefenderWavesCount : 0);

                    break;
                case GameEventType.BattleMoveToNextEnemy:

                    // The parameter is used as a zero-based slot index for the wave now being
                    // fought.
                    SetCurrentQuestProgress((int)gameEvent.Parameter);

                    break;
                case GameEventType.BattleEnded:

                    gameObject.SetActive(false);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        #endregion

        #region Waves

        /// <summary>
        /// Example with 3 waves and 5 slots: slots 0 to 2 are shown and slots 3 and 4 hidden; slot
        /// 0 is current, slot 1 not finished, and slot 2 is the boss slot if the stage counts as a
        /// boss at the battle's difficulty, otherwise not finished.
        /// </summary>
        private void ResetQuestProgressInfo(int wavesCount)
        {
            for (int i = 0; i < _slots.Length; i++)
            {
                QLProgressBarSlotBehaviour slot = _slots[i];
                slot.gameObject.SetActive(i + 1 <= wavesCount);

                // Reads activeSelf right after setting it, so this skips exactly the slots just
                // hidden.
                if (!slot.gameObject.activeSelf)
                {
                    continue;
                }

                if (i == 0)
                {
                    slot.SetCurrent();
                }
                else
                {
                    // Only the last shown wave can get the boss mark; with a single wave, slot 0
                    // takes the i == 0 branch and stays current.
                    if (i + 1 == wavesCount)
                    {
                        BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
                        if (battleInfo != null)
                        {
                            BattleStage stage = battleInfo.GetStage();
                            if (stage != null && stage.IsBoss((BattleDifficulty)battleInfo.Config.Difficulty))
                            {
                                slot.SetBoss();

                                continue;
                            }
                        }
                    }

                    slot.SetNotFinished();
                }
            }

            // Recomputes the horizontal layout at once, so the visible slots are repositioned
            // right after their active states changed.
            _group.CalculateLayoutInputHorizontal();
            _group.SetLayoutHorizontal();
        }

        /// <summary>
        /// Example with wave 2: slots 0 and 1 become finished, slot 2 current, and later slots keep
        /// their state; slots are never shown or hidden here.
        /// </summary>
        private void SetCurrentQuestProgress(int wave)
        {
            for (int i = 0; i < _slots.Length; i++)
            {
                if (i < wave)
                {
                    _slots[i].SetFinished();
                }
                else if (i == wave)
                {
                    _slots[i].SetCurrent();
                }
            }
        }

        #endregion

        #region Stars

        private void ResetStars()
        {
            for (int i = 0; i < _starIcons.Count; i++)
            {
                _starIcons[i].color = _activeStarColor;
            }

            _turns = 0;
        }

        /// <summary>
        /// A star is lost when the turn exceeds its required turns: if star 1 needs 5, a hit on
        /// turn 6 pulses icon 0. Icons already in the inactive color are skipped, so a lost star is
        /// not pulsed again once its pulse has finished.
        /// </summary>
        private void AnimateStars(int turns)
        {
            if (_turns == turns)
            {
                return;
            }

            BattleInfo battleInfo = GameMaster.World.CurrentBattleInfo;
            if (battleInfo == null)
            {
                return;
            }

            BattleStage stage = battleInfo.GetStage();
            if (stage == null)
            {
                return;
            }

            // i indexes the icon list and star is the one-based star number passed to the stage;
            // both advance together.
            for (int i = 0, star = 1; i < _starIcons.Count; i++, star++)
            {
                int requiredTurnsForStars = stage.GetRequiredTurnsForStars((BattleDifficulty)battleInfo.Config.Difficulty, star);

                if (_starIcons[i].color == _activeStarColor && requiredTurnsForStars < turns)
                {
                    AnimateScaleUp(i);
                }
            }
        }

        private void AnimateScaleUp(int index)
        {
            // The star list may be changed or the component destroyed before a tween callback
            // runs, so the index and objects are checked before use.
            if (this == null || this.Destroyed() || _starIcons == null || _starIcons.Count <= index || _starIcons[index] == null || _starIcons[index].Destroyed())
            {
                return;
            }

            // Drops any tween on this icon so two scale tweens never act on the same transform.
            StopAndRemoveAnimationForIndex(index);

            // Grows the star from 1 to 1.5 over 0.45 s and chains into AnimateScaleDown for the
            // same index, so a full pulse takes 0.9 s; Creator ties it to this component for
            // removal by creator.
            TweenScale tween = new TweenScale(_starIcons[index].transform, Vector3.one, new Vector3(1.5f, 1.5f, 1.5f))
            {
                Time = 0.45f,
                OnFinish = () => AnimateScaleDown(index),
                Easing = TweenEasing.CreateSimple(EasingType.EaseOut),
                Creator = this
            };

            // Recorded under the index so a later pulse or RemoveAllAnimations can stop it.
            _activeTweens[index] = tween;

            tween.Play();
        }

        private void StopAndRemoveAnimationForIndex(int index)
        {
            if (_activeTweens.ContainsKey(index))
            {
                _activeTweens[index].Stop();
                TweensManager.RemoveAnimation(_activeTweens[index]);
                _activeTweens.Remove(index);
            }
        }

        /// <summary>
        /// Only indices below the current icon count are cleared.
        /// </summary>
        private void RemoveAllAnimations()
        {
            for (int i = 0, stabCount = _starIcons.Count; i < stabCount; i++)
            {
                StopAndRemoveAnimationForIndex(i);
            }
        }

        /// <summary>
        /// Second half of the pulse, started from AnimateScaleUp's OnFinish; it shrinks the star
        /// back from 1.5 to 1 over 0.45 s.
        /// </summary>
        private void AnimateScaleDown(int index)
        {
            if (this == null || this.Destroyed() || _starIcons == null || _starIcons.Count <= index || _starIcons[index] == null || _starIcons[index].Destroyed())
            {
                return;
            }

            StopAndRemoveAnimationForIndex(index);

            TweenScale tween = new TweenScale(_starIcons[index].transform, new Vector3(1.5f, 1.5f, 1.5f), Vector3.one)
            {
                Time = 0.45f,
                OnFinish = () =>
                {
                    // The same guard as at the method start, repeated because this callback runs
                    // 0.45 s later.
                    if (this == null || this.Destroyed() || _starIcons == null || _starIcons[index] == null || _starIcons[index].Destroyed())
                    {
                        return;
                    }

                    // Only here does the star take the inactive color, which is what AnimateStars
                    // checks to skip it.
                    _starIcons[index].color = _inactiveStarColor;
                },
                Creator = this,
                Easing = TweenEasing.CreateSimple(EasingType.EaseIn)
            };

            _activeTweens[index] = tween;

            tween.Play();
        }

        #endregion

        protected override void OnDisable()
        {
            // In Unity the enabled flag is still true here when the GameObject is deactivated, and
            // false when the component itself is disabled; cleanup also needs a GameMaster
            // instance to exist.
            if (enabled && GameMaster.IsInstanceCreated())
            {
                RemoveAllAnimations();

                // Also removes tweens created by this component that are no longer in the
                // dictionary.
                TweensManager.RemoveAllAnimationsByCreator(this);
            }

            base.OnDisable();
        }

        public void Clear()
        {
        }

        public void HandleAttackPerforming(object sender, AttackEventArgs e)
        {
        }

        /// <summary>
        /// Hits without attack data are ignored; otherwise the attack's turn is checked against the
        /// star thresholds.
        /// </summary>
        public void HandleAttackHit(object sender, AttackEventArgs e)
        {
            if (e == null || e.Attack == null)
            {
                return;
            }

            AnimateStars(e.Attack.Turn);
        }
    }
}
