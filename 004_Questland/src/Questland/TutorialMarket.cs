/*
 * Builds the market tutorial as an ordered list of steps, in the same constructor pattern as the
 * initial tutorial. Barnaby's two greeting lines play on the Marketplace screen first, clearing a
 * leftover LevelUp popup if one is visible. The player then presses the gear shop button and moves
 * to ItemShop. Four highlights there explain products, timer, reload and sell, and a closing
 * Barnaby line follows. Only the first and last steps carry the single SaveAll checkpoint.
 */
using System.Collections.Generic;

namespace Questland
{
    /// <summary>
    /// Adds only one nested enum and the constructor, which sets Type and fills the inherited
    /// _steps list.
    /// </summary>
    public class TutorialMarket : Tutorial
    {
        /// <summary>
        /// Has a single value, so every checkpoint in this tutorial writes the same int, 0.
        /// </summary>
        public enum SaveableStep
        {
            /// <summary>
            /// Set on the opening dialog step and the closing dialog step, with nothing saved in
            /// between.
            /// </summary>
            SaveAll = 0,
        }
        
        //--------------------------------------------------------------------------------------------------+-----------
        public TutorialMarket()
        {
            // Type is set before the list, matching the initial tutorial's constructor.
            Type = TutorialType.Market;

            // The button step ends on TutorialMarketCustomEvent rather than the initial tutorial's
            // custom event. The screen switch to ItemShop is its own step. Text offsets of 400 and
            // 50 move the tip text for the products area and the timer; the reload and sell tips
            // keep the default offset.
            _steps = new List<TutorialStep>
            {
                new TutorialStep
                {
                    // StartDelay 1 postpones the greeting dialog, the same delay the initial
                    // tutorial uses for its first dialog step.
                    StartDelay = 1,
                    StartScreen = SceneSwitcher.GameplayScreen.Marketplace,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Barnaby, Lexicon.Get(LexiconTags.TUTORIAL_MARKET_DIALOG_BARNABY_01), QLNPCBehaviour.NPCPosition.Right),
                        new QLNPCDialogue.Dialogue(NPCType.Barnaby, Lexicon.Get(LexiconTags.TUTORIAL_MARKET_DIALOG_BARNABY_02), QLNPCBehaviour.NPCPosition.Right)
                    },
                    OnStepStart = () =>
                    {
                        // Runs when the first step starts. A LevelUp popup still open at this
                        // point would overlap Barnaby's dialog.
                        if (PopupManager.Instance.IsPopupVisible(PopupType.LevelUp))
                        {
                            // The popup is hidden rather than left open, and the tutorial
                            // continues with its dialog.
                            PopupManager.Instance.HidePopup(PopupType.LevelUp);
                            // Logs a warning so the overlap shows up in logs even though the
                            // tutorial carries on.
                            Log.Message(MessageType.Warning, "Level up popup was visible during first step of MarketPlace tutorial");
                        }
                    },
                    SaveAs = (int)SaveableStep.SaveAll
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Marketplace,
                    ElementType = TutorialElementType.GearShopButton,
                    EndingEvent = GameEventType.TutorialMarketCustomEvent,
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.Marketplace,
                    EndScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    EndingEvent = GameEventType.ScreenChanged,
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    ElementType = TutorialElementType.GearShopProductsArea,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_MARKET_TIP_1),
                    TxtPosition = TextPosition.Bottom,
                    TextOffset = 400
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    ElementType = TutorialElementType.GearShopTimer,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_MARKET_TIP_2),
                    TxtPosition = TextPosition.Bottom,
                    TextOffset = 50
                },

                new TutorialStep
                {
                    PreserveBackground = true,
                    StartScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    ElementType = TutorialElementType.GearShopReloadButton,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_MARKET_TIP_3),
                    TxtPosition = TextPosition.Bottom
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    ElementType = TutorialElementType.GearShopSellButton,
                    EndingEvent = GameEventType.TutorialHighlightClosed,
                    CustomText = Lexicon.Get(LexiconTags.TUTORIAL_MARKET_TIP_4),
                    TxtPosition = TextPosition.Bottom
                },

                new TutorialStep
                {
                    StartScreen = SceneSwitcher.GameplayScreen.ItemShop,
                    Dialogs = new List<QLNPCDialogue.Dialogue>
                    {
                        new QLNPCDialogue.Dialogue(NPCType.Barnaby, Lexicon.Get(LexiconTags.TUTORIAL_MARKET_DIALOG_BARNABY_03), QLNPCBehaviour.NPCPosition.Right)
                    },
                    SaveAs = (int)SaveableStep.SaveAll
                }
            };
        }
    }
}
