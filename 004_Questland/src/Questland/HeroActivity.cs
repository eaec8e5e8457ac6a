/*
 * Runs the hero's activities against shared game state reached through GameMaster: journey
 * missions, manual, automatic, boss and event battles, currency and item checks and spending,
 * inventory extension and recurring timers. Manual and automatic battle starts run
 * CheckBeforeBattle first, then deduct energy or event tickets locally and snapshot stats with
 * SaveStatsBeforeBattle before sending the network request, so local state changes before the
 * server answers. A journey mission is tied to the JourneyMission timer, whose expiry runs
 * FinishJourneyFromTimer. Instance members reach the hero through the wrapper built in the
 * constructor, while the static helpers use GameMaster.Hero directly.
 */
using System;

namespace Questland
{
    public class HeroActivity
    {
        /// <summary>
        /// Built from the hero in the constructor; instance methods call Get() on it at each use
        /// instead of keeping the hero in a field.
        /// </summary>
        private readonly HeroWeakReference _heroRef;

        /// <summary>
        /// Public holder for a pending battle's parameters, shaped by the nested
        /// ScheduledBattleInfo class.
        /// </summary>
        public ScheduledBattleInfo ScheduledBattle;

        public HeroActivity(Hero hero)
        {
            _heroRef = new HeroWeakReference(hero);
        }

        /// <summary>
        /// An unknown id only logs an error and returns, so nothing changes. Otherwise the mission
        /// is made current, its timer is armed and the change event is raised, all before the start
        /// request is sent, so listeners see the new mission immediately.
        /// </summary>
        public void StartJourneyMission(uint missionId)
        {
            Mission mission = GameMaster.World.JourneyMissions.GetMissionById(missionId);

            if (mission == null)
            {
                Log.Message(MessageType.Error, $"cannot find mission with id: {missionId}");
                return;
            }

            Log.Message(MessageType.Debug, $"hero going on mission: {mission.Name}");
            GameMaster.World.JourneyMissions.SetCurrentMission(mission.ID);
            SetJourneyMission(mission);
            GameMaster.Events.Rise(GameEventType.CurrentJourneyMissionChanged);
            // The response callback does not check request.IsSucces(); it always refreshes the
            // watch connector and re-arms the timer from the same mission object, picking up
            // whatever EndTime it holds by then.
            GameMaster.Network.SendRequest(new JourneyStartRequest(mission.ID), request =>
            {
                AppleWatchConnector.SendJourneyRefresh();
                SetJourneyMission(mission);
            });
        }

        /// <summary>
        /// Timers are keyed by TimerType.JourneyMission, so each call re-targets the journey timer
        /// to mission.EndTime and hands it FinishJourneyFromTimer as its expiry action.
        /// </summary>
        public void SetJourneyMission(Mission mission)
        {
            Timer.AddOrUpdateTimer(TimerType.JourneyMission, mission.EndTime, FinishJourneyFromTimer);
        }

        /// <summary>
        /// Static because it runs as a timer action; it reads the current mission at fire time
        /// rather than capturing one, and returns silently when none is set.
        /// </summary>
        public static void FinishJourneyFromTimer()
        {
            Mission mission = GameMaster.World.JourneyMissions.CurrentMission;

            if (mission == null)
            {
                return;
            }

            Audio.PlaySound("journey_end");
            
            // The mission's flags are changed before the timer and current mission are cleared, so
            // the mission object stays marked completed after it is no longer current.
            mission.Data.Current = false;
            mission.Data.Completed = true;
            mission.Data.EndTime = -100;
            // Removing the timer and clearing the current mission happen before JourneyFinished is
            // raised, so handlers see no current mission.
            Timer.RemoveTimer(TimerType.JourneyMission);
            GameMaster.World.JourneyMissions.SetCurrentMission(null);
            GameMaster.Events.Rise(GameEventType.JourneyFinished);
        }

        /// <summary>
        /// Returns false when there is no current mission, when premium payment is requested but no
        /// journey timer exists, or when premium is short; otherwise it returns true. The sound
        /// plays before the payment checks, so it also plays when payment then fails.
        /// </summary>
        public bool FinishJourneyMission(bool payWithPremiumToFinish)
        {
            if (GameMaster.World.CurrentMission == null)
            {
                Log.Message(MessageType.Error, "cannot finish mission, mission is null by premium");
                return false;
            }

            Audio.PlaySound("journey_end");

            if (payWithPremiumToFinish)
            {
                if (!Timer.HasTimer(TimerType.JourneyMission))
                {
                    Log.Message(MessageType.Warning, "Trying to finish journey for premium but timer is null");
                    return false;
                }

                // The finish-now price is derived from the seconds still left on the journey
                // timer, so it is computed at the moment of the call.
                int journeyFinishNowPrice = GameMaster.World.Config.GetJourneyFinishNowPrice(Timer.GetSecondsLeft(TimerType.JourneyMission));

                // An equal balance is enough: with 50 premium and a price of 50 the hero spends
                // down to 0 and the finish goes on.
                if (_heroRef.Get().Stats.Money.Premium >= journeyFinishNowPrice)
                {
                    _heroRef.Get().Stats.SpendPremium(journeyFinishNowPrice);
                }
                else
                {
                    Log.Message(MessageType.Error, $"not enough premium currency\nyou have: {_heroRef.Get().Stats.Money.Premium}\nrequired: {journeyFinishNowPrice}");
                    return false;
                }
            }

            Log.Message(MessageType.Debug, $"hero finishing mission: {GameMaster.World.CurrentMission.Name}");

            // Marks completion on JourneyMissions.CurrentMission and sends the buy request with no
            // callback. Unlike FinishJourneyFromTimer, it neither removes the journey timer nor
            // clears the current mission.
            if (GameMaster.World.CurrentMission != null)
            {
                GameMaster.World.JourneyMissions.CurrentMission.Data.Completed = true;
                GameMaster.Network.SendRequest(new JourneyBuyRequest(GameMaster.World.CurrentMission.ID));
            }
            
            return true;
        }

        /// <summary>
        /// A negative BossChallengeEnergy returns without any request; zero or more sends it.
        /// onSuccess runs only after a successful response.
        /// </summary>
        public void StartBossChallengeBattle(Action onSuccess)
        {
            if (GameMaster.Hero.Stats.BossChallengeEnergy < 0)
            {
                return;
            }

            GameMaster.Network.SendRequest(new BossChallengeFightStartRequest(), request =>
            {
                if (request.IsSucces())
                {
                    onSuccess?.Invoke();
                }
            });
        }

        /// <summary>
        /// No local checks or deductions happen here; the request is sent as given and onSuccess
        /// runs only when the response succeeds.
        /// </summary>
        public void StartEventBossBattle(string bossKind, uint ticketCost, Action onSuccess)
        {
            GameMaster.Network.SendRequest(new EventBossFightStartRequest(bossKind, ticketCost), request =>
            {
                if (request.IsSucces())
                {
                    onSuccess?.Invoke();
                }
            });
        }

        /// <summary>
        /// Checks run in a fixed order: the maintenance timer, then CheckBeforeBattle; only when
        /// both pass are costs deducted and the request sent.
        /// </summary>
        public void StartNewBattle(int locationID, int stageNo, BattleMode mode, BattleDifficulty difficulty, Action onSuccess, bool isEvent = false)
        {
            if (IsMaintenanceScheduled())
                return;

            // The lambda re-enters StartNewBattle with the same arguments and is passed to
            // CheckBeforeBattle as its onFinish action.
            if (!CheckBeforeBattle(locationID, stageNo, difficulty, mode == BattleMode.Auto, () =>
            {
                StartNewBattle(locationID, stageNo, mode, difficulty, onSuccess, isEvent);
            }, isEvent))
            {
                return;
            }

            BattleStage stage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(locationID, stageNo);

            if (!isEvent)
            {
                // A missing stage falls back to a cost of 0. Auto mode spends the auto-battle
                // energy cost, other modes the battle cost: with battle cost 6 and auto cost 10,
                // an Auto start spends 10.
                int battleCost = stage != null ? stage.GetBattleCost(difficulty) : 0;
                int energyCost = stage != null ? stage.GetEnergyCostAutoBattle(difficulty) : 0;
                GameMaster.Hero.Stats.SpendEnergy(mode == BattleMode.Auto ? energyCost : battleCost);
            }
            else
            {
                // The event path builds an item of the ticket template with its current amount and
                // subtracts the stage's battle cost from it, then schedules ticket recovery
                // because the count has dropped.
                GearItem ticketsItem = GearItem.CreateItem(GameMaster.World.Config.BattleEventMapTickets, GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets));
                GameMaster.World.Items.ChangeItemAmount(ticketsItem, -(stage == null ? 0 : stage.GetBattleCost(difficulty)));
                GameMaster.Hero.Stats.ScheduleEventTicketRecover();
            }

            // Stats are saved after the deduction and before the request, so the snapshot already
            // reflects the spent energy or tickets.
            GameMaster.Hero.Stats.SaveStatsBeforeBattle();
            GameMaster.Network.SendRequest(new BattleBeginRequest(locationID, stageNo, mode, difficulty), request =>
            {
                if (request.IsSucces())
                {
                    onSuccess?.Invoke();
                }
            });
        }

        /// <summary>
        /// Internal static overload sharing the name of the network-based StartEventBossBattle; it
        /// hands the boss and fight type straight to the battle behaviour.
        /// </summary>
        internal static void StartEventBossBattle(Boss activeBoss, BossFightType fightType)
        {
            QLEventBossBattleBehaviour.PrepareAndStartBattle(activeBoss, fightType);
        }

        /// <summary>
        /// Unlike StartNewBattle, there is no maintenance check here. The Loading input block is
        /// ended both on the early exit and in the response callback, whether or not the request
        /// succeeded.
        /// </summary>
        public void StartNewAutoBattle(int locationID, int stageNo, BattleDifficulty difficulty, bool isEvent = false)
        {
            if (!CheckBeforeBattle(locationID, stageNo, difficulty, true, () =>
            {
                StartNewAutoBattle(locationID, stageNo, difficulty, isEvent);
            }, isEvent))
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);

                return;
            }

            BattleStage stage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(locationID, stageNo);

            if (!isEvent)
            {
                int energyCost = stage != null ? stage.GetEnergyCostAutoBattle(difficulty) : 0;
                GameMaster.Hero.Stats.SpendEnergy(energyCost);
            }
            else
            {
                GearItem autobattleTicketItem = GearItem.CreateItem(GameMaster.World.Config.BattleEventMapAutoBattleTickets, GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapAutoBattleTickets));
                GearItem ticketsItem = GearItem.CreateItem(GameMaster.World.Config.BattleEventMapTickets, GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets));
                // An event auto battle consumes one auto-battle ticket plus the stage's battle
                // cost in regular tickets: with a cost of 3, auto tickets drop by 1 and regular
                // tickets by 3.
                GameMaster.World.Items.ChangeItemAmount(autobattleTicketItem, -1);
                GameMaster.World.Items.ChangeItemAmount(ticketsItem, -(stage == null ? 0 : stage.GetBattleCost(difficulty)));
                GameMaster.Hero.Stats.ScheduleEventTicketRecover();
            }

            GameMaster.Hero.Stats.SaveStatsBeforeBattle();
            GameMaster.Network.SendRequest(new StageAutoBattleRequest(locationID, stageNo, difficulty), request =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
            });
        }

        /// <summary>
        /// The monthly card counts as active exactly while a MonthlyCardExpireIn timer exists.
        /// </summary>
        public bool HasMonthlyCard()
        {
            return Timer.HasTimer(TimerType.MonthlyCardExpireIn);
        }

        public Perks VipStatus()
        {
            // The perks list is resolved from the container on each call rather than stored.
            PerksList perksList = Di.Resolve<PerksList>();

            return perksList.GetPerksOfType("vip_status");
        }

        /// <summary>
        /// Checks run in this order and the first failure returns false: location, stage, then for
        /// non-event battles the daily limit and energy, inventory space, for non-event battles the
        /// lower difficulty, and for event battles availability and mode unlock. Only when all pass
        /// does it return true.
        /// </summary>
        public static bool CheckBeforeBattle(int locationID, int stageNo, BattleDifficulty difficulty, bool autobattle, Action onFinish, bool isEvent = false)
        {
            BattleLocation location = GameMaster.World.BattleLocations.GetLocationById(locationID);

            if (location == null)
            {
                Log.Message(MessageType.Error, $"cannot find location, location id: {locationID}");
                return false;
            }

            if (GameMaster.World.BattleLocations.GetStageByLocationAndNumber(locationID, stageNo) == null)
            {
                Log.Message(MessageType.Error, $"cannot find stage, stage number: {stageNo}");
                return false;
            }

            // The stage is looked up a second time after the null check, so it is non-null for the
            // rest of the method.
            BattleStage stage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(locationID, stageNo);

            if (!isEvent)
            {
                int battleCost = stage.GetBattleCost(difficulty);
                int energyCost = stage.GetEnergyCostAutoBattle(difficulty);

                // Reaching the limit blocks the battle: with DailyLimit 5 and 5 daily wins it is
                // refused. Pressing OK on the alert switches to the battle map.
                if (stage.GetDailyWonBattles(difficulty) >= stage.DailyLimit)
                {
                    GameMaster.Alerts.AddAlert(Lexicon.Get(LexiconTags.I_DAILY_LIMIT_REACHED), Lexicon.Get(LexiconTags.I_ALERT_TRY_AGAIN_LATER), Lexicon.Get(LexiconTags.B_OK),
                        btn =>
                        {
                            GameMaster.Switcher.ShowBattleMap();
                        }, null
                    );
                    return false;
                }

                // Energy is checked against the auto or manual cost, matching the cost
                // StartNewBattle and StartNewAutoBattle later spend.
                if (!GameMaster.Hero.Stats.HasEnoughEnergy(autobattle ? energyCost : battleCost))
                {
                    GameMaster.Alerts.AddAlert(Lexicon.Get(LexiconTags.I_ALERT_NO_ENERGY_TITLE), Lexicon.Get(LexiconTags.I_ALERT_NO_ENERGY_CONTENT), Lexicon.Get(LexiconTags.B_OK), btn => { GameMaster.Switcher.ShowBattleMap(); }, null);
                    return false;
                }
            }

            // Runs for both event and non-event battles and returns false with no alert of its
            // own.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(false))
            {
                return false;
            }

            // The lower-difficulty rule applies to non-event battles only; stage is known to be
            // non-null here from the earlier check.
            if (!isEvent && !stage.IsLowerDifficultyBattleFinished(difficulty))
            {
                AlertManager.Instance.ShowAlert("I_LOWER_DIFFICULTY_NOT_FINISHED");
                return false;
            }

            if (isEvent)
            {
                BattleEvent eventModel = GameMaster.World.BattleEvent;

                // A missing event model and an unavailable event both show the same ended alert,
                // as does a missing or locked event mode below.
                if (eventModel == null || !eventModel.IsEventAvailable())
                {
                    AlertManager.Instance.ShowAlert("I_EVENT_LOCATION_HAS_ENDED_ALERT");
                    return false;
                }

                SingleEventMode eventMode = eventModel.GetModeByType(EventMode.EventLocation);

                if (eventMode == null || !eventMode.IsUnlocked())
                {
                    AlertManager.Instance.ShowAlert("I_EVENT_LOCATION_HAS_ENDED_ALERT");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Callback for rejection is optional, because callback for accepting has the same as not receiving any in this case.
        /// </summary>
        private static void NotEnoughMoney(Action onFinish, Action onCancel, string storeOrigin)
        {
            // An empty origin is only logged; the store's buy origin is set only for a non-empty
            // value.
            if (string.IsNullOrEmpty(storeOrigin))
            {
                Log.Message(MessageType.Warning, "store origin is null or empty");
            }
            else
            {
                GameMaster.Store.SetBuyOrigin(storeOrigin);
            }

            var alert = new AlertInfo
            {
                Title = Lexicon.Get(LexiconTags.T_ALERT_TITLE_NOT_ENOUGH_GEMS),
                Message = Lexicon.Get(LexiconTags.I_ALERT_CONTENT_NOT_ENOUGH_GEMS),
                Buttons = new[] { Lexicon.Get(LexiconTags.B_BUY), Lexicon.Get(LexiconTags.B_CANCEL) },
                ButtonColors = new[] { PaletteColors.Button_Confirm, PaletteColors.Button_Cancel },
                AlertDelegate = buyButtonIndex =>
                {
                    // Button1 opens the gems tab of the premium shops, Button2 calls onCancel if
                    // one was given; any other button index does nothing.
                    switch (buyButtonIndex)
                    {
                        case AlertButtonType.Button1:
                            {
                                GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Gems, true);
                                break;
                            }
                        case AlertButtonType.Button2:
                            {
                                onCancel?.Invoke();
                                break;
                            }
                    }
                }
            };

            GameMaster.Alerts.AddAlert(alert);
        }

        /// <summary>
        /// Basic and premium are checked separately and basic first, so a price short in both shows
        /// only the gold message. Example: price (100, 5) with 80 basic returns false after the
        /// gold popup or alert.
        /// </summary>
        public static bool HasEnoughMoney(Currency price, Action onFinish, Action onCancel, string storeOrigin)
        {
            if (!GameMaster.Hero.Stats.Money.IsEnough(new Currency(price.Basic, 0)))
            {
                if (GameMaster.Flags.NotEnoughResourcesPopupEnabled)
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, GameMaster.World.Config.GoldTplId);
                else
                    AlertManager.Instance.ShowAlert(LexiconTags.I_NOT_ENOUGH_MONEY);
                    
                return false;
            }

            if (!GameMaster.Hero.Stats.Money.IsEnough(new Currency(0, price.Premium)))
            {
                PopupManager.Instance.ShowPopup(PopupType.NotEnoughGems);
                return false;
            }

            return true;
        }

        public static bool HasEnoughItems(uint itemTemplateId, int amount)
        {
            // Gold and premium templates go through HasEnoughMoney, so they get the money popups
            // rather than the item popup.
            if (itemTemplateId == GameMaster.World.Config.GoldTplId)
            {
                return HasEnoughMoney(new Currency(amount, 0), null, null, "not_enough_items");
            }

            if (itemTemplateId == GameMaster.World.Config.PremiumTplId)
            {
                return HasEnoughMoney(new Currency(0, amount), null, null, "not_enough_items");
            }

            // Other templates compare the stored item amount; an equal amount passes.
            if (GameMaster.World.Items.ItemAmount(itemTemplateId) < amount)
            {
                if (GameMaster.Flags.NotEnoughResourcesPopupEnabled)
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughResourcesPopup, itemTemplateId);
                else
                    AlertManager.Instance.ShowAlert("I_NOT_ENOUGH_ITEMS");
                    
                return false;
            }

            return true;
        }

        /// <summary>
        /// Paid in premium only. On a shortage it shows the not-enough-gems alert, passing a lambda
        /// that retries with the same arguments, and returns.
        /// </summary>
        public static void ExtendInventory(InventoryType inventoryType, Action onSuccess)
        {
            int extendInventoryPrice = GameMaster.World.Config.GetExtendInventoryPrice();

            if (!GameMaster.Hero.Stats.Money.IsEnough(new Currency(0, extendInventoryPrice)))
            {
                NotEnoughMoney(() => ExtendInventory(inventoryType, onSuccess), null, "inventory_extend");
                return;
            }

            // The premium is spent and MaxInventorySize grows by the configured slot count
            // locally, and onSuccess runs, all before the request is sent.
            GameMaster.Hero.Stats.SpendPremium(extendInventoryPrice);
            GameMaster.Hero.Data.MaxInventorySize += GameMaster.World.Config.ConstantExtendInventorySlots;
            onSuccess?.Invoke();
            GameMaster.Network.SendRequest(new UserExtendInventoryRequest());
        }

        /// <summary>
        /// Returns true and shows the remaining time in an alert while a ScheduledMaintenance timer
        /// exists; otherwise it returns false with no alert.
        /// </summary>
        public static bool IsMaintenanceScheduled()
        {
            if (Timer.HasTimer(TimerType.ScheduledMaintenance))
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_BEFORE_BATTLE_SCHEDULED_MAINTANANCE,
                    StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(TimerType.ScheduledMaintenance)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The timer type's enum value indexes the update array; a null or too-short array logs an
        /// error, and a false flag leaves that timer untouched.
        /// </summary>
        private static void SetupTimer(TimerType type, bool[] update, int seconds, Action action)
        {
            int id = (int)type;

            if (update == null || id >= update.Length)
            {
                Log.Message(MessageType.Error, "cannot update timer: ", type);
                return;
            }

            if (!update[id])
            {
                return;
            }

            Timer.AddOrUpdateTimer(type, seconds, action);
        }

        //================================================
        // SETUP TIMERS

        public void SetupTimers(bool[] updateTimers)
        {
            if (updateTimers == null || updateTimers.Length != (int)TimerType.SIZE)
            {
                Log.Message(MessageType.Error, "wrong size of timers update array");
                return;
            }

            HeroStats stats = _heroRef.Get().Stats;

            // The four recovering resources are removed first and rescheduled only below their
            // maximum: with energy 30 and a maximum of 40 recovery is rescheduled, at 40 the timer
            // stays removed.
            if (updateTimers[(int)TimerType.HeroEnergy])
            {
                Timer.RemoveTimer(TimerType.HeroEnergy);
                if (stats.Energy < GameMaster.World.Config.EnergyMax)
                {
                    stats.ScheduleEnergyRecover();
                }
            }
            
            if (updateTimers[(int)TimerType.EventMapTicketRecover])
            {
                Timer.RemoveTimer(TimerType.EventMapTicketRecover);
                if (GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets) < GameMaster.World.Config.EventMapTicketsMax)
                {
                    stats.ScheduleEventTicketRecover();
                }
            }

            if (updateTimers[(int)TimerType.HeroStamina])
            {
                Timer.RemoveTimer(TimerType.HeroStamina);
                if (stats.Stamina < GameMaster.World.Config.StaminaMax)
                {
                    stats.ScheduleStaminaRecover();
                }
            }

            if (updateTimers[(int)TimerType.ArenaFightRenew])
            {
                Timer.RemoveTimer(TimerType.ArenaFightRenew);
                if (stats.PvpPossibleLeagueBattles < GameMaster.World.Config.MaximumPossiblePvpFightPoints)
                {
                    stats.ScheduleArenaFightsRecover();
                }
            }

            // The remaining timers go through SetupTimer, which arms each from the stats value in
            // seconds only when its flag is set.
            SetupTimer(TimerType.ShipRent, updateTimers, stats.ShipRentSecondsLeft, () =>
            {
                GameMaster.Network.SendRequest(new UserStatisticsRequest());
            });

            SetupTimer(TimerType.ChestBronze, updateTimers, stats.NextFreeBronzeChestTime, () => { GameMaster.Events.Rise(GameEventType.NewChests); });

            SetupTimer(TimerType.ChestEvent, updateTimers, stats.NextFreeEventChestTime, () =>
            {
                // The event chest time is zeroed before NewChests is raised, so listeners see the
                // chest as free.
                GameMaster.Hero.Data.NextFreeEventChestTime = 0;
                GameMaster.Events.Rise(GameEventType.NewChests);
            });

            SetupTimer(TimerType.ChestGold, updateTimers, stats.NextFreeGoldChestTime, () => { GameMaster.Events.Rise(GameEventType.NewChests); });

            SetupTimer(TimerType.ChestSilver, updateTimers, stats.NextFreeSilverChestTime, () => { GameMaster.Events.Rise(GameEventType.NewChests); });

            SetupTimer(TimerType.AutoBattle, updateTimers, stats.NextAutoBattleTime, () => { GameMaster.Events.Rise(GameEventType.AutoBattleActive); });

            // DailyBonus is armed with no action, so its expiry runs nothing here.
            SetupTimer(TimerType.DailyBonus, updateTimers, _heroRef.Get().Data.NextDailyBonusRewardTime, null);

            SetupTimer(TimerType.DailyFeaturesReset, updateTimers, stats.DailyResetTime, () => { GameMaster.Network.SendRequest(new ClientInitRequest()); });

            SetupTimer(TimerType.MonthlyCardExpireIn, updateTimers, stats.MonthlyCardExpireIn, () => { GameMaster.Events.Rise(GameEventType.MonthlyCardExpired); });
        }

        /// <summary>
        /// HasEnoughItems runs first and shows the matching popup or alert on a shortage. Gold and
        /// premium are spent through the stats; any other template is taken from the hero's gear,
        /// and false is returned when no such gear item is found.
        /// </summary>
        public static bool SpendCurrency(uint currencyTemplateID, int amount)
        {
            if (!HasEnoughItems(currencyTemplateID, amount))
            {
                return false;
            }

            if (currencyTemplateID == GameMaster.World.Config.GoldTplId)
            {
                GameMaster.Hero.Stats.SpendBasic(amount);
                return true;
            }

            if (currencyTemplateID == GameMaster.World.Config.PremiumTplId)
            {
                GameMaster.Hero.Stats.SpendPremium(amount);
                return true;
            }

            GearItem item = GameMaster.Hero.Gear.GetItemByTemplateId(currencyTemplateID);

            if (item != null)
            {
                GameMaster.World.Items.ChangeItemAmount(item, -amount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain data describing one battle: location, stage number, mode, difficulty and whether
        /// it is an event battle.
        /// </summary>
        public class ScheduledBattleInfo
        {
            public int LocationID;
            public int StageNumber;
            public BattleMode Mode;
            public BattleDifficulty Difficulty;
            public bool IsEvent;
        }
    }
}
