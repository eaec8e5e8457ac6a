/*
 * Builds the first-run tutorial as one ordered list of TutorialStep records, all created in the
 * constructor and stored in the inherited _steps list. Each step names the screen it starts on and
 * may add NPC dialog lines, a UI element to highlight with tip text, the game event or popup that
 * ends it, and a SaveAs checkpoint from SaveableStep. A few steps attach OnStepStart or OnStepEnd
 * lambdas that act directly on the game: a fade and camera pan, opening the hero name panel,
 * showing the menus, marking items as seen, switching hero tabs, closing popups and notifying
 * achievements. The flow runs through the city intro, hero creation in the barber shop, a first
 * quest with a guided battle, claiming that quest, three free chests, equipping and upgrading an
 * item, and claiming a second quest before returning to the battle map.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using UnityEngine;
using Zenject;

namespace Questland
{
    /// <summary>
    /// Declares no members beyond two nested enums and the constructor, which sets Type and fills
    /// _steps. Any change to the tutorial is therefore a change to the step list below.
    /// </summary>
    public class TutorialInitial : Tutorial
    {
        /// <summary>
        /// Cast to int for a step's Marker property. In this list only the action-points highlight
        /// in the first battle carries UsingFirstSpellInfo. Unknown (0) is never assigned
        /// explicitly.
        /// </summary>
        public enum Marker
        {
            /// <summary>
            /// Zero is the enum's default, so a step that never sets Marker holds the same int as
            /// Unknown.
            /// </summary>
            Unknown = 0,
            UsingFirstSpellInfo = 1
        }

        /// <summary>
        /// Checkpoint values cast to int for SaveAs. Only TutorialStarted has an explicit number;
        /// the rest take 1 through 9 by position. Reordering or inserting members therefore changes
        /// the ints written into SaveAs, including any already recorded elsewhere. The values
        /// appear in the step list in ascending order, and several are reused on consecutive steps.
        /// </summary>
        public enum SaveableStep
        {
            /// <summary>
            /// Set only on the opening fade-and-pan step.
            /// </summary>
            TutorialStarted = 0,
            /// <summary>
            /// Used on three steps: the name-entry step in the barber shop, the city dialog after
            /// returning, and the first dialog on the Quests screen.
            /// </summary>
            HeroCreated,
            /// <summary>
            /// Used on two steps: closing the battle victory popup, and Tara's first dialog back on
            /// the Quests screen.
            /// </summary>
            FirstBattleEnded,
            /// <summary>
            /// Used on two steps: the HeroStatsChanged wait after the first claim, and Tara's
            /// follow-up dialog.
            /// </summary>
            FirstQuestClaimed,
            /// <summary>
            /// Used on both ChestOpening steps that follow the free silver chest: the inventory
            /// change and then the screen change.
            /// </summary>
            SilverChestOpened,
            /// <summary>
            /// Same two-step pattern as the silver chest, for the golden chest.
            /// </summary>
            GoldenChestOpened,
            /// <summary>
            /// Used on both ChestOpening steps after the third chest and again on Holger's dialog
            /// back in the shop, three steps in all.
            /// </summary>
            EthernalChestOpened,
            /// <summary>
            /// Used on one step only: the HeroStatsChanged wait after the equip button.
            /// </summary>
            ItemEquipped,
            /// <summary>
            /// Used on the inventory-change wait after the upgrade and on the later quest-button
            /// highlight on the hero screen.
            /// </summary>
            ItemUpgraded,
            /// <summary>
            /// Used on three steps: the LevelUp popup opening, the ClaimRewards popup closing, and
            /// the final battle-map dialog.
            /// </summary>
            SecondQuestClaimed
        }
        
        //--------------------------------------------------------------------------------------------------+-----------
        public TutorialInitial()
        {
            // Type is set before the list is built, so both inherited members are filled by the
            // time construction ends.
            Type = TutorialType.Initial;

            // The list order is the tutorial's sequence. StartScreen values move through City,
            // BarberShop, City, Quests, BattleMap, Battle, Empty, BattleMap, Quests, then
            // PremiumShops alternating with ChestOpening, then MainHero, Quests and finally
            // BattleMap. Screen switches are mostly their own steps, each with an EndScreen and
            // EndingEvent ScreenChanged. Steps that leave BlockInput false let the player act
            // freely while waiting for a popup or event. Inserting or removing an entry shifts
            // every later step, so the neighbouring StartScreen and EndScreen pairs have to keep
            // matching.
            _steps = new List<TutorialStep>
            {
                new TutorialStep
                {
                    // The opening step has no dialog or highlight. It starts a fade and a camera
                    // pan, then waits for its own custom event.
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    OnStepStart = () =>
                    {
                        // UseCustomFade gets false and a duration of 3. Its callback raises
                        // TutorialCustomEvent, which is also this step's EndingEvent, so the step
                        // is closed by that callback rather than by a player tap. The fade is
                        // requested before the city screen lookup below, so it is started even
                        // when that lookup fails.
                        QLTutorialManager.Instance.UseCustomFade(false, 3f, () =>
                        {
                            // The same event is the EndingEvent of three later steps (the barber
                            // shop button and two barber shop waits). Raising it here only counts
                            // for whichever step is active when the callback fires.
                            GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
                        });

                        // The city screen is fetched as a registered tutorial element; its
                        // transform is what the pan moves.
                        var behaviour = QLTutorialManager.GetElement(TutorialElementType.GameScreenCity);
                        // Without the city screen there is nothing to pan. The tutorial is broken
                        // off and the lambda returns before any tween is built. This is the only
                        // lookup in the list whose failure ends the tutorial; the later null
                        // checks just skip their action.
                        if (behaviour == null)
                        {
                            // Logs the missing element before breaking, so the reason shows up in
                            // logs.
                            GLog.Warning("tutorial: cannot find city game screen");
                            QLTutorialManager.BreakTutorial();
                            return;
                        }

                        var trans = behaviour.transform;
                        // Resets the screen to its local origin first, so the tween always starts
                        // from zero whatever position an earlier visit left. The start argument on
                        // the next line reads localPosition after this reset, giving (0,0,0).
                        trans.localPosition = Vector3.zero;
                        // Pans from (0,0,0) to (-0.05,0,0) in local units with Time 5. The easing
                        // is built from the camera curve supplied by the tutorial manager.
                        var anim = new TweenPosition(trans, trans.localPosition, new Vector3(-0.05f, 0, 0))
                        {
                            Time = 5,
                            Easing = TweenEasing.CreateFromCurve(QLTutorialManager.Instance.GetCameraEasing())
                        };
                        
                        // anim is a local that nothing keeps after Play. The step's end is
                        // governed only by the fade callback, not by the pan finishing.
                        anim.Play();
                    },
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    SaveAs = (int)SaveableStep.TutorialStarted
                },

                new TutorialStep
                {
                    StartDelay = 1,
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_TARA_01), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_TARA_02), QLNPCBehaviour.NPCPosition.Right)
                    }
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BarberShopButtonWrapper,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    EndScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.ScreenChanged,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_02), QLNPCBehaviour.NPCPosition.Right)
                    }
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    BlockInput = false
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_03), QLNPCBehaviour.NPCPosition.Right)
                    },
                    OnStepEnd = () =>
                    {
                        // Runs when Holger's third dialog ends. It opens the hero name panel so
                        // that the following step, which unblocks input, ends on
                        // TutorialCustomEvent and saves HeroCreated, covers the player's naming.
                        var barberShop = GameMaster.Switcher.BarberShopPanel();
                        // If no barber shop panel is returned, the name panel is not shown. Unlike
                        // the city-screen lookup in the first step, the tutorial carries on rather
                        // than breaking.
                        if (barberShop != null)
                        {
                            barberShop.ShowHeroNamePanel();
                        }
                    }
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndingEvent = GameEventType.TutorialCustomEvent,
                    BlockInput = false,
                    SaveAs = (int)SaveableStep.HeroCreated
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BarberShop,
                    EndScreen = SceneSwitcher.GameplayScreen.City,
                    EndingEvent = GameEventType.ScreenChanged
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_04), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_08), QLNPCBehaviour.NPCPosition.Right),
                    },
                    OnStepEnd = () =>
                    {
                        // Shown after Holger's city dialog because the very next step highlights
                        // BottomMenuQuestButton, which sits in the bottom menu.
                        GameMaster.Switcher.ShowTopMenu();
                        // Both menus are shown in the same callback, so the quest step starts with
                        // the full menu frame in place.
                        GameMaster.Switcher.ShowBottomMenu();
                    },
                    SaveAs = (int)SaveableStep.HeroCreated,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.City,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                    EndingEvent = GameEventType.ScreenChanged,
                    OnStepStart = () =>
                    {
                        // Runs at the start of the quest-button step. It resolves ItemsIndex
                        // through Di each time rather than holding a reference, and marks every
                        // item it knows as seen.
                        Di.Resolve<ItemsIndex>().MarkAllItemsAsSeen();
                    },
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_09), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.HeroCreated,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlot,
                    ElementUserData = 1,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.QuestDetails
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestDetailsGoButton
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.BattleStageInfo,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    ElementType = TutorialElementType.StageDetailsFightButton,
                    ElementUserData = 1
                },

                new TutorialStep  // For loading tutorial in BattleMap - we have to wait for battle to continue
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_10), QLNPCBehaviour.NPCPosition.Right),
                    },
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_1),
                    TxtPosition = TextPosition.Bottom
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleEnemyHealthBar,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    ElementUserData = -1,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_2),
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleEnemy,
                    EndingEvent = GameEventType.BattlePlayerDecisionEnd,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_4)
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.BattleMoveToNextEnemy,
                    BlockInput = false
                },

                new TutorialStep  // For loading tutorial in Battle - we have to wait for the battle to continue (new enemy that will be used from now on)
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart,
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleSpellButtonsArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_5),
                    TxtPosition = TextPosition.Bottom
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleActionPoints,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_6),
                    Marker = (int)Marker.UsingFirstSpellInfo,
                    TxtPosition = TextPosition.Bottom
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.GUI_AttackSelected,
                    ElementType = TutorialElementType.BattleSpellButton,
                    ElementUserData = 0
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleEnemy,
                    EndingEvent = GameEventType.BattlePlayerDecisionEnd,
                    ElementUserData = 0,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_7),
                },
            
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.BattleMoveToNextEnemy
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    ElementType = TutorialElementType.BattleTopStageProgressArea,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_8),
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_11), QLNPCBehaviour.NPCPosition.Right)
                    },
                    BlockInput = false,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupOpened,
                    BlockInput = false
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_12), QLNPCBehaviour.NPCPosition.Right)
                    },
                    BlockInput = false,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    WaitForPopup = PopupType.BattleVictory,
                    EndingEvent = GameEventType.PopupClosed,
                    BlockInput = false,
                    SaveAs = (int)SaveableStep.FirstBattleEnded,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndScreen = SceneSwitcher.GameplayScreen.Empty,
                    EndingEvent = GameEventType.ScreenChanged,
                    BlockInput = false,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Empty,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    ElementType = TutorialElementType.BottomMenuQuestButton
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_TARA_33), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.FirstBattleEnded,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlotClaimButton,
                    ElementUserData = 1,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.HeroStatsChanged,
                    SaveAs = (int)SaveableStep.FirstQuestClaimed,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    WaitForPopup = PopupType.ClaimRewards,
                    EndingEvent = GameEventType.PopupClosed,
                    BlockInput = false
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Tara, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_TARA_35), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.FirstQuestClaimed,
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlot,
                    ElementUserData = 575,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.QuestDetails
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestDetailsGoButton
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndScreen = SceneSwitcher.GameplayScreen.ChestShop,
                    EndingEvent = GameEventType.ScreenChanged
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_13), QLNPCBehaviour.NPCPosition.Right)
                    },
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.ChestScreenOpenFreeSilverChest
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = (int)SaveableStep.SilverChestOpened,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = (int)SaveableStep.SilverChestOpened,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.ChestScreenOpenFreeGoldenChest
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = (int)SaveableStep.GoldenChestOpened,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = (int)SaveableStep.GoldenChestOpened,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.ChestScreenOpenFreeEthernalChest
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = (int)SaveableStep.EthernalChestOpened,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ChestOpening,
                    BlockInput = false,
                    EndingEvent = GameEventType.ScreenChanged,
                    SaveAs = (int)SaveableStep.EthernalChestOpened,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_14), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.EthernalChestOpened,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.PremiumShops,
                    ElementType = TutorialElementType.BottomMenuHeroButton,
                    EndingEvent = GameEventType.ScreenChanged,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_15), QLNPCBehaviour.NPCPosition.Right)
                    },
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.HeroScreenGearTabButton,
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemIconButton,
                    ElementUserData = 804
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.ItemComaprison
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemDetailsPopupEquipButton,
                    ElementUserData = 4,
                    OnStepEnd = () =>
                    {
                        // Runs after the equip button step ends. It switches the hero panel back
                        // to its Hero tab so that the stats-area highlight two steps later has the
                        // stats on screen.
                        var heroScreen = GameMaster.Switcher.MainHeroPanel();
                        // If the hero panel is not found, the tab switch is skipped without
                        // breaking the tutorial. The stats step then tries again through
                        // GetCurrentPanel in its own OnStepStart.
                        if (heroScreen != null)
                        {
                            // Hero is the tab that holds the stats area highlighted by the
                            // MainHeroStatsArea step.
                            heroScreen.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Hero, false, false);
                        }
                    }
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.HeroStatsChanged,
                    SaveAs = (int)SaveableStep.ItemEquipped,
                },
                
                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.MainHeroStatsArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    OnStepStart = () =>
                    {
                        // A second route to the hero view, taken at the start of the stats
                        // highlight. It works from whatever panel is current, not from
                        // MainHeroPanel.
                        var screen = GameMaster.Switcher.GetCurrentPanel();
                        // No current panel means nothing to switch; the lambda returns and the
                        // highlight step still begins.
                        if (screen == null)
                        {
                            return;
                        }
                        
                        // GetComponent yields null when the current panel has no
                        // QLMainHeroPanelBehaviour, for example when another screen is showing.
                        // The next check handles that case.
                        var behaviour = screen.GetComponent<QLMainHeroPanelBehaviour>();
                        // A missing component ends the lambda quietly, the same as a missing
                        // panel.
                        if (behaviour == null)
                        {
                            return;
                        }
                    
                        // Together with the SwitchToTab call after the equip step, this makes sure
                        // the hero view is up even if that earlier lookup found nothing.
                        behaviour.SwitchToHero();
                    },
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_10)
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.HeroScreenEquippedOffhandButton
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemDetailsPopupUpgradeButton,
                    ElementUserData = 4
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemUpgradeCostArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_TIP_9),
                    TxtPosition = TextPosition.Bottom,
                    TextOffset = 270
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemUpgradePopupUpgradeButton
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.HeroInventoryChanged,
                    SaveAs = (int)SaveableStep.ItemUpgraded,
                },
                
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.ItemUpgradePopupCloseButton,
                    OnStepEnd = () =>
                    {
                        PopupManager.Instance.CloseAllPopups();
                    }
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.BottomMenuQuestButton,
                    SaveAs = (int)SaveableStep.ItemUpgraded,
                },
              
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.QuestSlotClaimButton,
                    ElementUserData = 575
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.LevelUp,
                    SaveAs = (int)SaveableStep.SecondQuestClaimed,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    WaitForPopup = PopupType.LevelUp,
                    BlockInput = false,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndingEvent = GameEventType.PopupClosed,
                    WaitForPopup = PopupType.ClaimRewards,
                    BlockInput = false,
                    SaveAs = (int)SaveableStep.SecondQuestClaimed,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    ElementType = TutorialElementType.BottomMenuCampaginButton,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Quests,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_INITIAL_DIALOG_HOLGER_18), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.SecondQuestClaimed,
                    
                    OnStepEnd = () =>
                    {
                        // The achievements notice is tied to the end of the last step, after
                        // Holger's final dialog and the SecondQuestClaimed save. Moving this step
                        // or appending steps after it changes when the tutorial counts as
                        // completed for achievements.
                        QLAchievements.Instance.OnTutorialCompleted();
                    },
                },
            };
        }
    }
}
