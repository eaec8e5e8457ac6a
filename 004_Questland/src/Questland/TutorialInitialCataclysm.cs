/*
 * Builds the ordered list of tutorial steps for the initial cataclysm tutorial, choosing which
 * segments to include from saved settings when the object is constructed. A player with no created
 * hero, or with the whole-started setting already true, gets the full run: city intro and barber
 * shop, then chests and gear, then one of two battle sequences chosen by a game flag. Any other
 * player gets only the original battle sequence and a different analytics name. Each step is a
 * declarative TutorialStep naming its start screen, highlighted element, ending event and optional
 * start or end callbacks. The builders share no state, so the constructor alone fixes their order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Questland;
using Tornelia.Questland.Battle;

namespace Questland
{
    /// <summary>
    /// Tutorial subclass whose only per-instance state is the old-player flag. All step content is
    /// fixed inside the constructor, so changing the flow means editing the builder methods below,
    /// not any later code path.
    /// </summary>
    public class TutorialInitialCataclysm : Tutorial
    {
        /// <summary>
        /// Set to true only in the constructor's battle-only branch and false otherwise;
        /// AnalyticsTutorialName reads it to prefix the reported name.
        /// </summary>
        readonly bool _onlyForOldPlayer;

        /// <summary>
        /// Chooses the step list exactly once; nothing in this class reassigns Steps afterwards, so
        /// the settings read here decide the whole run for this instance.
        /// </summary>
        public TutorialInitialCataclysm()
        {
            // Type is assigned before anything else because AnalyticsTutorialName builds the
            // reported name from it.
            Type = TutorialType.InitialCataclysm;
            // A hero counts as created only when the saved HeroCreated flag is true and the hero's
            // ID is nonzero. With the flag true but ID 0, wasHeroCreated is false and the player
            // goes down the full path.
            var wasHeroCreated = GameplaySettings.HeroCreated.Get() && GameMaster.Hero.ID != 0;
            GLog.Info("starting initial cataclysm tutorial: wasHeroCreated=" + wasHeroCreated);
            // Full path when no hero exists, or when InitialCataclysmTutorialWholeStarted is
            // already true, so that setting forces the full list even for a player who has a hero.
            // Example: HeroCreated true, ID 42, WholeStarted false gives battle only; ID 0 gives
            // the full list whatever WholeStarted holds.
            if (!wasHeroCreated || GameplaySettings.InitialCataclysmTutorialWholeStarted.Get())
            {
                GLog.Info("starting initial cataclysm tutorial: full");
                // GetInitialSteps returns a new list, so the AddRange calls below append into it,
                // and the final order is initial steps, then before-battle steps, then one battle
                // list.
                Steps = GetInitialSteps();
                Steps.AddRange(GetBeforeBattleSteps());
                // The flag only picks the battle segment. GetBattleStepsV2 runs the first fight on
                // full auto with no guided dot moves, while GetBattleSteps walks the player
                // through the cataclysm panels and four forced dot merges.
                if (GameMaster.Flags.SecondTutorialVersionEnabled)
                {
                    Steps.AddRange(GetBattleStepsV2());
                }
                else
                {
                    Steps.AddRange(GetBattleSteps());
                }
            }
            else
            {
                GLog.Info("starting initial cataclysm tutorial: battle only");
                // The battle-only branch ignores SecondTutorialVersionEnabled and always uses
                // GetBattleSteps. Setting the flag here is what makes the analytics name carry the
                // OldUsers prefix.
                _onlyForOldPlayer = true;
                // The list starts at the Quests button highlight in the city, so the intro, barber
                // shop, chest and gear steps are all skipped for this player.
                Steps = GetBattleSteps();
            }
        }

        /// <summary>
        /// Returns a constant to the base Tutorial through this override; nothing in this class
        /// reads the number itself.
        /// </summary>
        protected override int Version()
        {
            return 14;
        }

        protected override string AnalyticsTutorialName()
        {
            // Example: on the battle-only path the result is "OldUsers" joined with the enum's
            // name, "OldUsersInitialCataclysm"; on the full path it is "InitialCataclysm". String
            // concatenation calls the enum's ToString implicitly.
            return _onlyForOldPlayer ? "OldUsers" + this.Type : this.Type.ToString();
        }

        /// <summary>
        /// Event handler taking the GearItem from gameEvent.Parameter. The as cast gives null when
        /// the parameter is some other type, and that null is passed on as Pet.
        /// </summary>
        void OnGetEquippedTalent(GameEvent gameEvent)
        {
            // Opens the talent hold popup with CloseOnUpdate false and null for the two trailing
            // ShowPopup arguments.
            PopupManager.Instance.ShowPopup(PopupType.TalentSkillsHoldPopup, new QLPetSkillsPopupBehaviour.Config()
            {
                Pet = gameEvent.Parameter as GearItem,
                CloseOnUpdate = false
            }, null, null);
            // Raises ShowEqippedBattleTalent with a parameter naming slot TalentThree and Show
            // true, so whatever listens receives both the slot and the visibility in one object.
            GameMaster.Events.Rise(GameEventType.ShowEqippedBattleTalent, new BattleEquippedTalentEventParam() { Slot = GearItem.EquipSlot.TalentThree, Show = true });
            // Removal of this handler is queued as a job that runs one frame later on the Update
            // loop, with this tutorial as owner, not done inline during the handler's own call.
            // Until that frame passes, the handler stays registered.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                GameMaster.Events.RemoveDelegate(OnGetEquippedTalent);
            }, this, Job.ExecuteType.Update));
        }

        /// <summary>
        /// Static because it reads no instance state. The //N markers in the list match the
        /// positions 0 to 7 of the returned steps.
        /// </summary>
        static List<TutorialStep> GetInitialSteps()
        {
            return new List<TutorialStep>()
            {   //0
                new TutorialStep {
                    // Step 0 has no highlighted element; it ends only on TutorialCustomEvent, and
                    // the callback passed to UseCustomFade below is what raises that event. Its
                    // length therefore follows the fade, not player input.
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    OnStepStart = () => {
                        // Called with false, 3f and a callback; the callback is the only place in
                        // this step that raises TutorialCustomEvent.
                        QLTutorialManager.Instance.UseCustomFade(false, 3f, () => {
                            GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
                        });

                        // When the city screen element cannot be found, the tutorial is broken off
                        // and the camera pan is skipped. The fade above has already been started
                        // by then, because it comes first in this callback.
                        var cityScreen = QLTutorialManager.GetElement(TutorialElementType.GameScreenCity);
                        if (cityScreen == null)
                        {
                            GLog.Warning("tutorial: cannot find city game screen");
                            QLTutorialManager.BreakTutorial();
                            return;
                        }
                        var move = cityScreen.transform;
                        // Resets the screen to the origin first, so the pan always runs from
                        // (0,0,0) to (-0.05,0,0) whatever position an earlier visit left behind.
                        move.localPosition = Vector3.zero;
                        // The start point is read after the reset, so it is the zero vector. The
                        // tween lasts 5 seconds and its easing is built from a curve supplied by
                        // the tutorial manager.
                        var tween = new TweenPosition(move, move.localPosition, new Vector3(-0.05f, 0f, 0f)){Time = 5f,Easing = TweenEasing.CreateFromCurve(QLTutorialManager.Instance.GetCameraEasing())};
                        tween.Play();
                    },
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    SaveAs = 0
                },
                //1
                new TutorialStep {
                    StartDelay = 1f,
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.GetByTextTag("TUTORIAL_NEW_TARA_01"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_01"), QLNPCBehaviour.NPCPosition.Left),
                    }
                },
                //2
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BarberShopButtonWrapper,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                },
                //3
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    EndScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.ScreenChanged,
                },
                //4
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    BlockInput = false
                },
                //5
                new TutorialStep {
                    OnStepStart = ()=>
                    {
                        // When BarberShopPanel returns null, the name panel is not shown and the
                        // step still waits for TutorialCustomEvent with input unblocked.
                        var barberShop = GameMaster.Switcher.BarberShopPanel();
                        if (barberShop != null)
                        {
                            barberShop.ShowHeroNamePanel();
                        }
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    BlockInput = false,
                    SaveAs = 1
                },
                //6
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndScreen = SceneSwitcher.GameplayScreen.City,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = 1
                },
                //7
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_02"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.GetByTextTag("TUTORIAL_NEW_TARA_02"), QLNPCBehaviour.NPCPosition.Left),
                    },
                    SaveAs = 15
                },
            };
        }

        /// <summary>
        /// Guided first battle, quest reward claim and return to the battle map. The full path uses
        /// it when the V2 flag is off, and the battle-only path always uses it. It is an instance
        /// method but touches no fields.
        /// </summary>
        List<TutorialStep> GetBattleSteps()
        {
            return new List<TutorialStep>() {
                new TutorialStep {
                    // This first step carries SaveAs 1, the same value the barber shop steps use,
                    // while the matching first step in GetBattleStepsV2 carries none.
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                    SaveAs = 1
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestsGroupSummaryQuestGoButton,
                    ElementUserData = 230119,
                    OnStepEnd = () => {
                        // Cleared when the quest Go step ends, which is before the next step waits
                        // for the screen to change to BattleMap.
                        QLBattleMapBehaviour.ShowLastBattleStage = false;
                    },
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                    OnStepEnd = () => {
                        // Opens the stage info popup for stage 1 on Normal of the Ruins location,
                        // looking up the location ID when the step ends. GetBattleLocationByType
                        // must return a location for Ruins, because .ID is read without a null
                        // check.
                        var param = new QLStageListInfoPopup.Config {
                            LocationID = GameMaster.World.BattleLocations.GetBattleLocationByType(BattleLocationType.Ruins).ID,
                            StageNumber = 1,
                            Difficulty = BattleDifficulty.Normal
                        };
                        // The following step waits for this popup through PopupOpened with
                        // WaitForPopup BattleStageInfo, so these two steps must stay adjacent and
                        // in this order.
                        PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, param);
                    }
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.BattleStageInfo
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    ElementType = TutorialElementType.StageDetailsFightButton,
                    ElementUserData = 1
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_03"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_01"), QLNPCBehaviour.NPCPosition.Left),
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_04"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_02"), QLNPCBehaviour.NPCPosition.Left)
                    }
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIAreaCataclysm,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S11"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIAreaCataclysmHP,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S12"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIAreaCataclysmShield,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S13"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUISprites,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S16"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    OnStepStart = () => {
                        // First of four guided moves, with ElementUserData 1 to 4. Each raises
                        // ForceNextDotsMerge with its own fixed integer on start, highlights dot
                        // selection, and ends on the first BattleDotsMove.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 8224);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 1,
                    EndingEvent = GameEventType.BattleDotsMove
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIEnemyPanel,
                    ElementUserData = -1,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S18"),
                    TxtPosition = TextPosition.Top
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIEnemyAttackInfo,
                    ElementUserData = -1,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S19"),
                    TxtPosition = TextPosition.Top
                },
                new TutorialStep {
                    OnStepStart = () => {
                        // Second guided move. It follows the same pattern with a different
                        // constant and adds bottom-positioned custom text.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 24576);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 2,
                    EndingEvent = GameEventType.BattleDotsMove,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S20"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S23"), QLNPCBehaviour.NPCPosition.Right)
                    }
                },
                new TutorialStep {
                    OnStepStart = () => {
                        // Third guided move, with no custom text. The step after it highlights the
                        // four-spirits area and waits for the highlight to close.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 8192);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 3,
                    EndingEvent = GameEventType.BattleDotsMove
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsShow4Spirits,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S26"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep {
                    OnStepStart = () => {
                        // Fourth and last guided move. Afterwards the list waits for the next
                        // BattlePlayerDecisionStart, shows a single dialogue and then waits for
                        // the victory popup to open and close.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 24672);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 4,
                    EndingEvent = GameEventType.BattleDotsMove
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S28"), QLNPCBehaviour.NPCPosition.Right)
                    }
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupOpened,
                    BlockInput = false
                },
                new TutorialStep {
                    SaveAs = 2,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupClosed,
                    BlockInput = false
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                    SaveAs = 13
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlotClaimButton,
                    ElementUserData = 23,
                    EndingEvent = GameEventType.QuestsGroupRewardClaimed,
                    SaveAs = 3
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    ElementType = TutorialElementType.LevelUpButton,
                    ElementUserData = 1 // claim rewards button
                },
                new TutorialStep {
                    BlockInput = false,
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    WaitForPopup = PopupType.ClaimRewards,
                    SaveAs = 3
                },
                new TutorialStep {
                    OnStepStart = ()=>
                    {
                        // Closes every open popup at step start, so anything left from the claim
                        // steps is gone before the campaign button is highlighted. The step ends
                        // when the screen changes to BattleMap.
                        PopupManager.Instance.CloseAllPopups();
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.ScreenChanged,
                    ElementType = TutorialElementType.BottomMenuCampaginButton,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattleMapShowed
                },
                new TutorialStep {
                    OnStepStart = ()=> {
                        // Sets the map's remembered location to Ruins and opens the stage list at
                        // stage 0 on Normal, which appears under the closing dialogue. SaveAs 16
                        // on this step is the last value in the list.
                        QLBattleMapBehaviour.LastLocationType = BattleLocationType.Ruins;
                        var param = new QLStageListBehaviour.Config {
                            LocationType = BattleLocationType.Ruins,
                            LocationDifficulty = BattleDifficulty.Normal,
                            StageNumber = 0
                        };
                        PopupManager.Instance.ShowPopup(PopupType.BattleStages, param);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.GetByTextTag("TUTORIAL_NEW_TARA_04"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_03"), QLNPCBehaviour.NPCPosition.Left)
                    },
                    SaveAs = 16
                },
            };
        }

        /// <summary>
        /// Chest and gear segment. The player opens three free chests in turn, each through a pair
        /// of chest-opening steps that share one SaveAs value (4, 5, then 6). Then items in slots
        /// 2, 3 and 4 are equipped from the hero gear tab, each ending on HeroStatsChanged with
        /// SaveAs 7, before the stats and hero power highlights.
        /// </summary>
        List<TutorialStep> GetBeforeBattleSteps()
        {
            return new List<TutorialStep>
            {
                new TutorialStep {
                    // Ends when the screen changes to ChestShop after the highlighted shop button
                    // is pressed.
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuShopButton,
                    EndingEvent = GameEventType.ScreenChanged,
                    EndScreen = SceneSwitcher.GameplayScreen.ChestShop
                },
                new TutorialStep {
                    EndingEvent = GameEventType.ChestShopLoaded,
                    OnStepEnd = ()=>
                    {
                        // This step has no StartScreen and ends on ChestShopLoaded; at its end the
                        // switcher is sent to Place.ChestShop before the free chest button is
                        // highlighted.
                        GameMaster.Switcher.GoToPlace(Place.ChestShop);
                    }
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestShop,
                    EndingEvent = GameEventType.ScreenChanged,
                    ElementType = TutorialElementType.ChestScreenOpenFreeSilverChest
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = 4,
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = 4
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.ChestScreenOpenFreeGoldenChest
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = 5,
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = 5
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.ChestScreenOpenFreeEthernalChest
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = 6,
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = 6
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    ElementType = TutorialElementType.BottomMenuHeroButton,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = 6
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.HeroScreenGearTabButton
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemIconButton,
                    ElementUserData = 2,
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.ItemComaprison
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemDetailsPopupEquipButton,
                    ElementUserData = 2
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.HeroStatsChanged,
                    SaveAs = 7
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemIconButton,
                    ElementUserData = 3
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.ItemComaprison
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemDetailsPopupEquipButton,
                    ElementUserData = 3
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.HeroStatsChanged,
                    SaveAs = 7
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemIconButton,
                    ElementUserData = 4
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.ItemComaprison
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemDetailsPopupEquipButton,
                    ElementUserData = 4,
                    OnStepEnd = ()=>
                    {
                        // After the third equip is pressed, switches the hero panel back to its
                        // Hero tab when the panel exists. The stats highlight two steps later
                        // switches again by a second route.
                        var panel = GameMaster.Switcher.MainHeroPanel();
                        if (panel != null)
                            panel.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Hero);
                    }
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.HeroStatsChanged,
                    SaveAs = 7
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.MainHeroStatsArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    OnStepStart = ()=>
                    {
                        // Reaches the panel through the current panel's QLMainHeroPanelBehaviour
                        // component instead of MainHeroPanel. It returns quietly if either lookup
                        // is null, and the highlight then runs on whatever is showing.
                        var curPanel = GameMaster.Switcher.GetCurrentPanel();
                        if (curPanel == null) return;

                        var mainPanel = curPanel.GetComponent<QLMainHeroPanelBehaviour>();
                        if (mainPanel == null) return;

                        mainPanel.SwitchToHero();
                    },
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_10)
                },
                new TutorialStep {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.HeroPower,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUTORIAL_HERO_POWER")
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.GetByTextTag("TUTORIAL_NEW_TARA_03"), QLNPCBehaviour.NPCPosition.Right),
                    },
                }
            };
        }
        /// <summary>
        /// Same entry and exit steps as GetBattleSteps, but the whole guided fight is replaced by
        /// one step. That step sets auto battle to FullAuto, raises BattleAutoAttackChanged and
        /// waits for the victory popup with input unblocked. Shared steps are copied, not reused,
        /// so an edit to one list does not reach the other.
        /// </summary>
        List<TutorialStep> GetBattleStepsV2()
        {
            return new List<TutorialStep>() {
                new TutorialStep {
                    // No SaveAs here, unlike the first step of GetBattleSteps; the first saved
                    // value in this list is SaveAs 2 on the victory popup close.
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestsGroupSummaryQuestGoButton,
                    ElementUserData = 230119,
                    OnStepEnd = () => {
                        QLBattleMapBehaviour.ShowLastBattleStage = false;
                    },
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                    OnStepEnd = () => {
                        // Identical to the matching step in GetBattleSteps: stage 1, Normal, Ruins
                        // location looked up by type, with the same reliance on that lookup
                        // returning a location.
                        var param = new QLStageListInfoPopup.Config {
                            LocationID = GameMaster.World.BattleLocations.GetBattleLocationByType(BattleLocationType.Ruins).ID,
                            StageNumber = 1,
                            Difficulty = BattleDifficulty.Normal
                        };
                        PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, param);
                    }
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.BattleStageInfo
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    ElementType = TutorialElementType.StageDetailsFightButton,
                    ElementUserData = 1
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_03"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_01"), QLNPCBehaviour.NPCPosition.Left),
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.GetByTextTag("TUTORIAL_NEW_HOLGER_04"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_02"), QLNPCBehaviour.NPCPosition.Left)
                    }
                },
                new TutorialStep {
                    OnStepStart = ()=>
                    {
                        // Writes FullAuto into the stored AutoBattle setting, then raises
                        // BattleAutoAttackChanged with true. Nothing in this class restores the
                        // previous mode afterwards.
                        GameplaySettings.AutoBattle.Set(BattleAttackMode.FullAuto);
                        GameMaster.Events.Rise(GameEventType.BattleAutoAttackChanged, true);

                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupOpened,
                    BlockInput = false
                },
                new TutorialStep {
                    SaveAs = 2,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupClosed,
                    BlockInput = false
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                    SaveAs = 13
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlotClaimButton,
                    ElementUserData = 23,
                    EndingEvent = GameEventType.QuestsGroupRewardClaimed,
                    SaveAs = 3
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    ElementType = TutorialElementType.LevelUpButton,
                    ElementUserData = 1 // claim rewards button
                },
                new TutorialStep {
                    BlockInput = false,
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    WaitForPopup = PopupType.ClaimRewards,
                    SaveAs = 3
                },
                new TutorialStep {
                    OnStepStart = ()=>
                    {
                        // Same as in GetBattleSteps: any popup still open after the claim steps is
                        // closed before the campaign button is highlighted.
                        PopupManager.Instance.CloseAllPopups();
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.ScreenChanged,
                    ElementType = TutorialElementType.BottomMenuCampaginButton,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap
                },
                new TutorialStep {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattleMapShowed
                },
                new TutorialStep {
                    OnStepStart = ()=> {
                        // Same closing step as in GetBattleSteps: Ruins is remembered as the last
                        // location and the stage list opens at stage 0 on Normal under the final
                        // dialogue.
                        QLBattleMapBehaviour.LastLocationType = BattleLocationType.Ruins;
                        var param = new QLStageListBehaviour.Config {
                            LocationType = BattleLocationType.Ruins,
                            LocationDifficulty = BattleDifficulty.Normal,
                            StageNumber = 0
                        };
                        PopupManager.Instance.ShowPopup(PopupType.BattleStages, param);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    Dialogs = new List<QLNPCDialogue.Dialogue> {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.GetByTextTag("TUTORIAL_NEW_TARA_04"), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUTORIAL_NEW_PERCIVAL_03"), QLNPCBehaviour.NPCPosition.Left)
                    },
                    SaveAs = 16
                },
            };
        }
    }
}
