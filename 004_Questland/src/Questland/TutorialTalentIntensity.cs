/*
 * Defines the talent-intensity tutorial as nineteen ordered TutorialStep entries in Steps. It
 * waits for the rewards popup to close, then leads the player through the hero screen and talents
 * tab to the inventory slot of talent template 10017 and its equip button. Next it goes through
 * the campaign button to the battle map, where it opens the stage info popup for Ruins stage 1 on
 * Normal and highlights the fight button. In battle it switches full auto to manual and walks
 * through the intensity area and two forced dot merges, ending with dialogue.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
    public class TutorialTalentIntensity : Tutorial
    {
        /// <summary>
        /// Passed as ElementUserData to identify which talent inventory slot the slot step
        /// highlights; the value fits in int, so the cast keeps it.
        /// </summary>
        public const uint TALENT_TEMPLATE_ID = 10017u;

        /// <summary>
        /// Values stored through SaveAs; ReceivedTalent is 1 and NewTalentEquipped follows
        /// implicitly as 2.
        /// </summary>
        private enum SavableStep
        {
            ReceivedTalent = 1,
            NewTalentEquipped
        }

        public TutorialTalentIntensity()
        {
            Type = TutorialType.TalentIntensity;
            // Order matters: steps that expect a screen or popup rely on the step before having
            // produced it. For example, the ScreenChanged step to BattleMap opens the
            // BattleStageInfo popup that the next step waits for. The talent slot step raises
            // ChangeHeroTalentScrollRects with false on start and true on end, so that change
            // lasts only while the slot is highlighted. The equip button and campaign button steps
            // both save as NewTalentEquipped, that is 2.
            Steps = new List<TutorialStep>
            {
                new TutorialStep
                {
                    // Input stays unblocked while the step waits for the ClaimRewards popup to
                    // close; SaveAs 1 equals SavableStep.ReceivedTalent.
                    BlockInput = false,
                    EndingEvent = GameEventType.PopupClosed,
                    WaitForPopup = PopupType.ClaimRewards,
                    SaveAs = 1
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.None,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S43_1"), QLNPCBehaviour.NPCPosition.Left),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S43_2"), QLNPCBehaviour.NPCPosition.Left)
                    }
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.None,
                    ElementType = TutorialElementType.BottomMenuHeroButton
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.None,
                    EndScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndingEvent = GameEventType.ScreenChanged
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.HeroTalentsTab
                },
                new TutorialStep
                {
                    OnStepStart = () => GameMaster.Events.Rise(GameEventType.ChangeHeroTalentScrollRects, false),
                    OnStepEnd = () => GameMaster.Events.Rise(GameEventType.ChangeHeroTalentScrollRects, true),
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.TalentInventorySlot,
                    ElementUserData = (int)TALENT_TEMPLATE_ID,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.Talent
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.TalentEquipButton,
                    SaveAs = (int)SavableStep.NewTalentEquipped
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    ElementType = TutorialElementType.BottomMenuCampaginButton,
                    SaveAs = (int)SavableStep.NewTalentEquipped
                }, 
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.MainHero,
                    EndScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.ScreenChanged,
                    OnStepEnd = () =>
                    {
                        // Runs when the screen change to BattleMap ends the step; the location ID
                        // comes from the Ruins battle location, with stage 1 on Normal.
                        var config = new QLStageListInfoPopup.Config()
                        {
                            LocationID = GameMaster.World.BattleLocations.GetBattleLocationByType(Tornelia.Questland.Battle.BattleLocationType.Ruins).ID,
                            StageNumber = 1,
                            Difficulty = BattleDifficulty.Normal
                        };
                        // The following step waits for this popup's PopupOpened event before the
                        // fight button is highlighted.
                        PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, config);
                    }
                }, 
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.PopupOpened,
                    WaitForPopup = PopupType.BattleStageInfo
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    ElementType = TutorialElementType.StageDetailsFightButton,
                    ElementUserData = 1
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.BattleMap,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S47"), QLNPCBehaviour.NPCPosition.Left)
                    }
                },
                new TutorialStep
                {
                    OnStepStart = () =>
                    {
                        // Only FullAuto is switched to Manual, together with a
                        // BattleAutoAttackChanged event carrying false; any other mode is kept as
                        // it is.
                        var currentMode = GameplaySettings.AutoBattle.Get();

                        if (currentMode == BattleAttackMode.FullAuto)
                        {
                            GameplaySettings.AutoBattle.Set(BattleAttackMode.Manual);
                            GameMaster.Events.Rise(GameEventType.BattleAutoAttackChanged, false);
                        }
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIIntensityArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S48"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep
                {
                    OnStepStart = () =>
                    {
                        // Sends this value with ForceNextDotsMerge before the dots selection
                        // highlight with ElementUserData 5; the step ends on BattleDotsMove.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 3072);
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 5,
                    EndingEvent = GameEventType.BattleDotsMove
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIIntensityArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.GetByTextTag("TUT_INIT_S50"),
                    TxtPosition = TextPosition.Bottom
                },
                new TutorialStep
                {
                    OnStepStart = () =>
                    {
                        // Same pattern as the earlier forced merge, with its own value and
                        // ElementUserData 6, again ending on BattleDotsMove.
                        GameMaster.Events.Rise(GameEventType.ForceNextDotsMerge, 48); 
                    },
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    ElementType = TutorialElementType.BattleGUIDotsSelection,
                    ElementUserData = 6,
                    EndingEvent = GameEventType.BattleDotsMove
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    EndingEvent = GameEventType.BattlePlayerDecisionStart
                },
                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Battle,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S52_1"), QLNPCBehaviour.NPCPosition.Left),
                        new QLNPCDialogue.Dialogue(NPCType.Simon, Lexicon.GetByTextTag("TUT_INIT_S52_2"), QLNPCBehaviour.NPCPosition.Left)
                    }
                }
            };
        }

        /// <summary>
        /// Version number this tutorial reports to the Tutorial base; it returns 2.
        /// </summary>
        protected override int Version()
        {
            return 2;
        }
    }

}
