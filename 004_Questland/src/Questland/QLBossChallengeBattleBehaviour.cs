/*
 * Runs the boss challenge battle. On enable it subscribes to the reward event, saves the hero's
 * stats and clears any old reward, and the battle starts only after the hero activity call
 * returns. Update shows a single alert when the fight timer drops under a minute. When the battle
 * ends it tears down the controllers, reports the player log to the server and, in the response,
 * opens the damage popup. That popup is built from values captured at battle end plus the reward
 * kept from the event.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Questland.Items;
using Tornelia.Stone.Network;
using UnityEngine;


namespace Questland
{
    public class QLBossChallengeBattleBehaviour : QLBattleBehaviour
    {
        private Reward _reward;
        /// <summary>
        /// Set once the one-minute warning has been shown, so Update stops checking the timer and
        /// the alert is not repeated.
        /// </summary>
        private bool _battleTimerWarningShowed = false;
        
        protected override void OnEnable()
        {
            ListenToEvents(GameEventType.BossChallengeBattleReward);
        
            base.OnEnable();

            GameMaster.Hero.Stats.SaveStatsBeforeBattle();

            // Clears a reward kept from an earlier battle, so the end popup only shows a reward
            // delivered for this battle.
            _reward = null;
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BossChallengeBattleReward:
                    // The as cast leaves _reward null when the event parameter is not a Reward.
                    _reward = gameEvent.Parameter as Reward;
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }
        
        protected override void OnBattleExpired()
        {
            // Leaves the battle with unknown location and difficulty and no callbacks.
            GameMaster.Switcher.ExitBattle(BattleModeType.BossChallenge, BattleLocationType.Unknown,
                BattleDifficulty.Unknown, null, null);
        }

        protected void Update()
        {
            if(_battleTimerWarningShowed)
                return;
            
            if (Timer.HasTimer(TimerType.BattleFight))
            {
                long seconds = Timer.GetSecondsLeft(TimerType.BattleFight);
                
                // The comparison is strict: with 60 seconds left nothing happens, and at 59 the
                // alert shows.
                if (seconds < 60)
                {
                    _battleTimerWarningShowed = true;
                    AlertManager.Instance.ShowAlert("I_BOSS_CH_TIME_WARNING");
                }
            }
        }
        
        protected override void RequestBattle()
        {
            GameMaster.Hero.Activity.StartBossChallengeBattle(() =>
            {
                // The battle flow is built and started only in the callback, after the challenge
                // start call completes.
                CreateBattleFlow();
                StartBattle();
            });
        }

        protected override List<string> GetGenericUIAssets()
        {
            // In TestDots mode the unused entries become empty strings instead of being dropped,
            // so the list always keeps four entries.
            return new List<string>()
            {
                GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_History",
                GameplaySettings.TestDots.Get() ? "UUIBattleGUI_AttackNumbersDots" : "UUIBattleGUI_AttackNumbers",
                "UUIBattleGUI_FightInfo",
                GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_Passives",
            };
        }

        protected override List<string> GetDefenderUIAssets()
        {
            var assets = new List<string>()
            {
                "UUIBattleGUI_EnemyMarker",
                "UUIBattleGUI_Boss",
            };
            
            // TestDots mode swaps the enemy marker for the enemy selection asset, which then ends
            // up last in the list.
            if(GameplaySettings.TestDots.Get())
            {
                assets.Remove("UUIBattleGUI_EnemyMarker");
                assets.Add("UUIBattleGUI_EnemySelection");    
            }    
            
            return assets;
        }

        protected override List<string> GetHeroUIAssets()
        {
            return new List<string>
            {
                GameplaySettings.TestDots.Get() ? "UUIBattleGUI_HeroDots" : "UUIBattleGUI_Hero",
                "UUIBattleGUI_MeleeAnimator",
                "UUIBattleGUI_Blood",
                "UUIBattleGUI_Bonuses",
                "UUIBattleGUI_BossChallengeBattleTopBar",
            };
        }
        
        protected override BattleLocation GetBattleLocation()
        {
            // Builds a new location object from the config's asset id instead of looking one up
            // among the world's battle locations.
            var location = DataObject<BattleLocationData>.Create<BattleLocation>(new BattleLocationData()
            {
                Type = BattleLocationType.BossChallenge,
                Name = "BossChallengeArena",
                GraphicsID = GameMaster.World.Config.BossChallengeLocationAssetId,
            });

            return location;
        }
        
        protected override void HandleBattleFinished(BattleResultType result)
        {
            // Guards against a second finish, so the timer removal, controller cleanup, event and
            // server request happen once per battle.
            if (BattleFinished)
                return;

            BattleFinished = true;

            Timer.RemoveTimer(TimerType.BattleFight);

            ClearControllers();

            GameMaster.Events.Rise(GameEventType.BattleEnded);

            // These values are read before the request is sent, so the popup compares against the
            // state at battle end, whatever the response handler later sees.
            var previousDamage = (int) GameMaster.World.BossChallenge.InflictedDamage;

            // This is integer division. With 7 loot turns and 3 turns per bonus selection, 2 bonus
            // attacks count as loot, so 5 bonus attacks leave 3 rewards. A negative result is
            // clamped to 0 in the popup config.
            var lootBonusesCount = GameMaster.World.BossChallenge.LootTurns / BattleFlow.BattleInfo().Config.TurnsSelectBonus;
            var rewardsCount = BattleFlow.BattleInfo().GetAttacksCount(AttackType.Bonus) - lootBonusesCount;
            var prevAllTimeBest = (int)GameMaster.World.BossChallenge.InflictedDamageMax;

            GameMaster.Network.SendRequest
            (
                new BossChallengeFightEndRequest(BattlePlayerLog.Get(BattleFlow.BattleInfo()), result),
                (BossChallengeFightEndRequest requst) =>
                {
                    var defenders = BattleFlow.BattleInfo().GetAllDefenders();
                    
                    // The first defender is taken as the boss, and an empty or null list gives
                    // null.
                    var boss = defenders is {Count: > 0} ? defenders[0] : null;

                    if (boss == null)
                    {
                        Log.Message(MessageType.Warning, "null boss after battle finished");
                    }

                    // With no boss the popup falls back to level 1 and 0 damage. Otherwise damage
                    // is initial HP minus current HP, for example 10000 - 6500 = 3500. Closing the
                    // popup returns to the boss challenge screen.
                    PopupManager.Instance.ShowPopup(PopupType.BossChallengeDamage, new QLBossChallengeDamagePopupBehaviour.Config
                    {
                        BossLevel = boss?.Level ?? 1,
                        Damage = boss == null ? 0 : boss.InitialStats.HPInitial - boss.HPCurrent,
                        PreviousDamage = previousDamage,
                        OnClose = GameMaster.Switcher.ShowBossChallenge,
                        BossName = GameMaster.World.BossChallenge.Name,
                        RewardsCount = Mathf.Max(0, rewardsCount),
                        Reward = _reward,
                        PrevAllTimeBest = prevAllTimeBest,
                    });
                }
            );
        }
        
        protected override BattleAttackMode GetAttackMode()
        {
            return BattleAttackMode.Manual;
        }
         
        protected override void PlayMusic()
        {
            Audio.PlayBattleBossMusic();
        }  
    }
}
