/*
 * Runs event boss battles. The static entry method checks the chosen boss, its currency cost,
 * whether the event is still running and whether the inventory has room. It stores the boss and
 * fight type in static fields, then switches through an empty screen to the battle screen. The
 * behaviour on that screen reads those statics to start the battle and pick the location. On
 * finish it sends the player log, retries guild boss reports that come back with a failed status,
 * and then shows the guild result, victory or defeat popup.
 */
using System.Collections.Generic;

using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;
using static Questland.Audio;
using Tornelia.Stone;

namespace Questland
{
    public class QLEventBossBattleBehaviour : QLBattleBehaviour
    {
        /// <summary>
        /// These are static so the values set by PrepareAndStartBattle survive the screen switch
        /// and can be read by the instance created for the battle screen.
        /// </summary>
        private static BossFightType _fightType = BossFightType.NONE;
        private static Boss _activeBoss = null;

        /// <summary>
        /// This is the upper bound on end-request responses counted for a guild boss before giving
        /// up. The counter itself belongs to each instance.
        /// </summary>
        private const int MAX_BATTLE_END_REQUEST_RETRIES = 5;
        private int _bossBattleRequestsCount = 0;

        public static void PrepareAndStartBattle(Boss chosenBoss, BossFightType fightType)
        {
            // Both statics are stored before any check, so a rejected call still replaces the
            // previously chosen boss and fight type.
            _fightType = fightType;
            _activeBoss = chosenBoss;
            if (_activeBoss == null)
            {
                GLog.Warning("Cannot start boss battle _active boss is null");
                return;
            }

            if (_activeBoss.BossType == BossType.BOSS_None)
            {
                GLog.Warning("Cannot start boss battle unknown boss type");
                return;
            }

            uint fightCost = _activeBoss.GetFightCost(_fightType);
            // Compares the currency held with the cost for this fight type, and any shortfall
            // stops here with an alert.
            if (GameMaster.World.Items.ItemAmount(_activeBoss.CurrencyTplId) < fightCost)
            {
                AlertManager.Instance.ShowAlert("I_NOT_ENOUGH_ITEMS");
                return;
            }

            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                AlertManager.Instance.ShowAlert("I_EVENTS_EVENT_ENDED");
                return;
            }

            SingleEventMode bossEventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses);
            // Refuses to start with 5 seconds or less left in the boss mode: 5 is rejected and 6
            // proceeds.
            if (bossEventMode == null || bossEventMode.SecondsLeftToEnd() <= 5)
            {
                AlertManager.Instance.ShowAlert("I_EVENTS_EVENT_ENDED");
                return;
            }
            
            // Returns without starting, and without its own alert, when the inventory cannot take
            // another item.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }

            PopupManager.Instance.CloseAllPopups();
            
            // Shows the empty screen first and opens the battle screen only from its completion
            // callback.
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty, null, () =>
                {
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.EventBossBattle, null, null);
                }
            );
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            GameMaster.Hero.Stats.SaveStatsBeforeBattle();
        }

        protected override void OnBattleExpired()
        {
            GameMaster.Switcher.GoToPlace(Place.EventBossesList, BattleLocationType.Unknown, null, null);
        }

        protected override void RequestBattle()
        {
            // Passes the cost for the chosen fight type, and the battle flow is created only
            // inside the callback.
            GameMaster.Hero.Activity.StartEventBossBattle(_activeBoss.Kind,
                _activeBoss.GetFightCost(_fightType),
                () =>
                {
                    // For a guild boss the start status in the response is checked. On failure the
                    // player is sent back to the boss list and no battle is created.
                    if (_activeBoss.IsGuildBoss && !DataRoot.HandleReturnStatus(null, "data", "battle_event_guild_boss_start_status"))
                    {
                        AlertManager.Instance.ShowAlert("I_ALERT_BOSS_STATE_CHANGED_WHILE_BATTLE_STARTING");
                        GameMaster.Switcher.GoToPlace(Place.EventBossesList, BattleLocationType.Unknown, null, null);
                        return;   
                    }
                    
                    
                    CreateBattleFlow();
                    StartBattle();
                }
            );
        }

        protected override List<string> GetGenericUIAssets()
        {
            return new List<string>
            {
                GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_History",
                GameplaySettings.TestDots.Get() ? "UUIBattleGUI_AttackNumbersDots" : "UUIBattleGUI_AttackNumbers",
                "UUIBattleGUI_FightInfo",
                GameplaySettings.TestDots.Get() ? string.Empty : "UUIBattleGUI_Passives",
                "UUIBattleGUI_AutoAttackMode",
                "UUIBattleGUI_EventBossTopBar",
            };
        }

        protected override BattleLocation GetBattleLocation()
        {
            // When there is no boss location, builds one that reuses the Ruins location's
            // graphics. It returns null when no Ruins location exists.
            if (_activeBoss == null || _activeBoss.BossLocation == null)
            {
                var ruins = GameMaster.World.BattleLocations.GetBattleLocationByType(BattleLocationType.Ruins);
                
                if(ruins == null)
                    return null;
                
                var location = DataObject<BattleLocationData>.Create<BattleLocation>(new BattleLocationData()
                {
                    Type = BattleLocationType.BattleEventBossLocation,
                    Name = "BattleEventBossLocation",
                    GraphicsID = ruins.Data.GraphicsID,
                });

                return location;
            }
            else
            {
                return _activeBoss.BossLocation;
            }
        }

        protected override void HandleBattleFinished(BattleResultType result)
        {
            // Stops repeated finishes, so the end request chain starts once per battle.
            if (BattleFinished)
            {
                return;
            }

            BattleFinished = true;
            ClearControllers();
            Timer.RemoveTimer(TimerType.BattleFight);
            GameMaster.Events.Rise(GameEventType.BattleEnded);

            // Boss HP and level are captured before the request so the popups can show what the
            // boss had before this fight.
            long healthBeforeBattle = _activeBoss.CurrentHp;

            int levelBeforeBattle = _activeBoss.Level;

            // Resets the retry counter so each battle end starts counting from zero.
            _bossBattleRequestsCount = 0;
            SendBattleEndRequest(healthBeforeBattle, levelBeforeBattle, result);
        }

        private void SendBattleEndRequest(long bossHealthBeforeBattle, int levelBeforeBattle, BattleResultType result)
        {
            // An expired battle skips the report entirely, including on a retry, and just leaves
            // to the boss list.
            if (BattleExpired)
            {
                OnBattleExpired();
                return;
            }

            // Copies the boss reward before the request so the victory popup shows the reward as
            // it stood before the response.
            BossReward oldReward = new BossReward(_activeBoss.GetReward());   

            GameMaster.Network.SendRequest
            (
                new EventBossFightEndRequest(BattlePlayerLog.Get(BattleFlow.BattleInfo())),
                (EventBossFightEndRequest requst) =>
                {
                    // Counted once per response. Counts 1 to 4 with a failed guild status each
                    // schedule another attempt, and the fifth failure gives up.
                    _bossBattleRequestsCount++;

                    if (_activeBoss.IsGuildBoss)
                    {   
                        if (!DataRoot.HandleReturnStatus(null, "data", "battle_event_guild_boss_end_status"))
                        {
                            if (_bossBattleRequestsCount >= MAX_BATTLE_END_REQUEST_RETRIES)
                            {
                                AlertManager.Instance.ShowAlert("I_ALERT_BOSS_STATE_CHANGED_WHILE_BATTLE_FINISHING");
                                GameMaster.Switcher.GoToPlace(Place.EventBossesList, BattleLocationType.Unknown, null, null);
                                _bossBattleRequestsCount = 0;
                                return;
                            }

                            // Retries after half a second with the same captured HP, level and
                            // result.
                            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.5f, () => 
                            {
                                SendBattleEndRequest(bossHealthBeforeBattle, levelBeforeBattle, result);
                            }, this));
                            return;
                        }
                    
                        // A guild boss whose end status succeeds gets the guild result popup
                        // whether the battle was won or lost.
                        PopupManager.Instance.ShowPopup(PopupType.EventGuildBossBattleResultPopup, _activeBoss);
                        return;
                    }

                    // For other bosses, a win shows the victory popup with the pre-battle level
                    // and reward copy. Any other result shows the defeat popup with the pre-battle
                    // HP.
                    if (result == BattleResultType.Win)
                    {
                        PopupManager.Instance.ShowPopup(PopupType.EventBossVictory, new QLEventBossVictoryPopup.Config()
                        {
                            activeBoss = _activeBoss,
                            levelBeforeBattle = levelBeforeBattle,
                            reward = oldReward
                        });
                    }
                    else
                    {
                        PopupManager.Instance.ShowPopup(PopupType.EventBossDefeat, new QLEventBossDefeatPopup.Config()
                        {
                            activeBoss = _activeBoss,
                            healthBeforeBattle = bossHealthBeforeBattle
                        });
                    }
                }
            );
        }
        protected override void PlayMusic()
        {
            Audio.PlayBattleBossMusic();
        }
        
        
    }
}
