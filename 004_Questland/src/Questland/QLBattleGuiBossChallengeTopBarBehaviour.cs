/*
 * Top bar for a boss challenge. It fades in when the battle begins, hides when the battle ends,
 * and hides its lower widgets while the battle log is open. Every frame it reads the fight timer,
 * but it rewrites the text only when the second changes. The warrior callbacks refresh the
 * currency, the score and a progress row counting attacks toward the next bonus selection. That
 * row also feeds a reward counter, which grows once enough Bonus attacks have been seen.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class
    QLBattleGuiBossChallengeTopBarBehaviour : QLBattleGuiBehaviour,
    IWarriorListenerView
    {
        [SerializeField]
        private CanvasGroup
        _canvasGroup;
        [SerializeField]
        private TextMeshProUGUI
        _timer;
        [SerializeField]
        private TextMeshProUGUI
        _score;
        [SerializeField]
        private QLProgressBarSlotBehaviour[]
        _progressSlots;
        [SerializeField]
        private TextMeshProUGUI
        _currency;
        [SerializeField]
        private TextMeshProUGUI
        _rewards;
        [SerializeField]
        private GameObject[]
        _lowerUI;

        private int
        _rewardCount;
        /// <summary>
        /// The number of Bonus attacks seen so far. It is compared with the loot threshold in
        /// UpdateAttacks.
        /// </summary>
        private int
        _possibleRewads;
        /// <summary>
        /// The progress value last drawn. It keeps the row from emptying when the count wraps,
        /// until the next Bonus attack resets it.
        /// </summary>
        private int
        _prevAttackCount;
        
        /// <summary>
        /// Starts at -1 so the first assignment of a non-negative value always writes the timer
        /// text.
        /// </summary>
        private int
        _cachedSecondsLeft = -1;
        private int
        SecondsLeft
        {
            set
            {
                if (value == _cachedSecondsLeft)
                    return;

                _cachedSecondsLeft = value;
                _timer.text = StringFormatter.TimeWithSymbols(value);
            }
        }

        protected override void
        Awake()
        {
            ListenToEvents(new GameEventType[]
            {
                GameEventType.BattleBegin,
                GameEventType.BattleEnded,
                GameEventType.BattleLogShowed,
            });
            base.Awake();
        }

        protected override void
        OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleBegin:
                    Show();
                    break;
                case GameEventType.BattleEnded:
                    gameObject.Deactivate();
                    break;
                case GameEventType.BattleLogShowed:
                    // The event parameter is true while the log is shown, which hides the lower
                    // widgets.
                    EnableLowerUI(!(bool)gameEvent.Parameter);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void
        EnableLowerUI(bool enable)
        {
            for (int i = 0; i < _lowerUI.Length; i++)
                _lowerUI[i].ChangeActive(enable);
        }

        private void
        Update()
        {
            SecondsLeft = Timer.GetSecondsLeft(TimerType.BattleFight);
        }

        private void
        Show()
        {
            // Fades from the current alpha to fully visible over 0.5 s of unscaled time, so a
            // paused time scale does not stop it.
            new TweenCanvasGroupAlpha(_canvasGroup, _canvasGroup.alpha, 1.0f)
            {
                Time = 0.5f,
                UnscaledTime = true,
                Creator = this
            }.Play();
        }

        #region IWarriorListenerView
        public void
        Clear() { }

        public void
        HandleInit(object sender, WarriorEventArgs e)
        {
            UpdateData(e);
            // Shows the current reward count, which is 0 until a Bonus attack has been counted.
            _rewards.text = _rewardCount.ToString();
            UpdateAttacks(e);
        }

        public void
        HandleAttack(object sender, WarriorEventArgs e)
        {
            UpdateData(e);
        }

        public void
        HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            UpdateData(e);
            UpdateAttacks(e);
        }

        public void
        HandleDefense(object sender, WarriorEventArgs e)
        {
            UpdateData(e);
        }
        #endregion IWarriorListenerView

        private void UpdateData(WarriorEventArgs e)
        {
            _currency.text = e.Warrior.BonusPoints.ToString();
            if(e.Attack != null)
            {
                List<Attack.DefenderInfo>
                defenders = e.Attack.GetAllDefenders();
                // Only the first defender is checked. The score changes only when that defender is
                // a MobBoss.
                Attack.DefenderInfo
                defender = defenders != null && defenders.Count > 0 ? defenders[0] : null;
                if (defender != null)
                {
                    IWarriorModel
                    warrior = e.Flow.BattleInfo().GetWarrior(defender.ID);
                    if (warrior != null && warrior.InitialStats.AI == WarriorAI.MobBoss)
                        _score.text = (warrior.InitialStats.HPInitial - warrior.HPCurrent).StatNumber();
                }
            }
        }

        private void
        SetAttacks(int maxAttacks, int performedAttacks)
        {
            for (int i = 0; i < _progressSlots.Length; i++)
            {
                if (i >= maxAttacks)
                {
                    _progressSlots[i].gameObject.Deactivate();
                    continue;
                }

                _progressSlots[i].gameObject.Activate();
                // Fills the first performedAttacks slots. For example, with 4 slots and 2
                // performed, indices 0 and 1 are current and 2 and 3 are not finished.
                if (i < performedAttacks)
                {
                    _progressSlots[i].SetCurrent();
                }
                else
                {
                    _progressSlots[i].SetNotFinished();
                }
            }
        }

        private void
        UpdateAttacks(WarriorEventArgs e)
        {
            BattleInfo
            info = e.Flow.BattleInfo();

            if (e.Attack != null && e.Attack.Type == AttackType.Bonus)
            {
                _possibleRewads++;
                // Integer division. For example, with LootTurns 6 and TurnsSelectBonus 3, loot is
                // 2: the first Bonus attack gives no reward, the second gives reward 1, and every
                // later one adds one more.
                int
                loot = GameMaster.World.BossChallenge.LootTurns / info.Config.TurnsSelectBonus;
                if (loot <= _possibleRewads)
                    _rewardCount++;
                _rewards.text = _rewardCount.ToString();
                _prevAttackCount = 0;
            }

            IWarriorModel
            warrior = e.Warrior;
            // The progress within the current cycle. For example, with TurnsSelectBonus 3 and 5
            // attacks, this is 2.
            int
            showAttacks = warrior.AttacksPerformed % info.Config.TurnsSelectBonus;
            // A count that is not lower than the last one is drawn directly.
            if (showAttacks >= _prevAttackCount)
            {
                _prevAttackCount = showAttacks;
                SetAttacks(info.Config.TurnsSelectBonus, showAttacks);
            }
            else if (showAttacks == 0 && showAttacks < _prevAttackCount)
            {
                SetAttacks(info.Config.TurnsSelectBonus, info.Config.TurnsSelectBonus);
            }
        }
    }
}
