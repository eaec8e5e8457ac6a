/*
 * Builds the tavern tutorial. It opens with a dialog, highlights tips on the free stew and ad
 * areas, has the player tap the spin button, waits for the switch to the spin screen, and closes
 * with a dialog there. Only the first and last steps set SaveAs, and the base class runs the steps
 * in list order.
 */
using System.Collections.Generic;
using static Questland.SceneSwitcher;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class TutorialTavern : Tutorial
	{
		/// <summary>
		/// A single save marker, shared by the opening and closing dialog steps.
		/// </summary>
		public enum SaveableStep
		{
			SaveAll = 0,
		}
		
		public TutorialTavern()
		{
			Type = TutorialType.Tavern;
			
			// The fifth step ends on ScreenChanged with EndScreen Spin. When the base NextStep
			// reaches it while the spin screen is already showing, it calls SkipStep instead of
			// starting it, so the step is not waited on if the switch has already happened. The
			// last step then starts on the Spin screen after a one second delay.
			_steps = new List<TutorialStep>
			         {
				         new TutorialStep
				         {
					         StartDelay = 0.5f,
					         StartScreen = GameplayScreen.Tavern,
					         Dialogs = new List<QLNPCDialogue.Dialogue>
					                   {
						                   new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_TAVERN_DIALOG_HOLGER_19), QLNPCBehaviour.NPCPosition.Right),
					                   },
					         SaveAs = (int)SaveableStep.SaveAll,
				         },
				         new TutorialStep
				         {
					         PreserveBackground = true,
					         StartScreen = GameplayScreen.Tavern,
					         ElementType = TutorialElementType.TavernFreeStewArea,
					         EndingEvent = GameEventType.TutorialHighlightClosed,
					         CustomText = Lexicon.Get(LexiconTags.TUTORIAL_TAVERN_TIP_1),
					         TxtPosition = TextPosition.Bottom,
					         TextOffset = -50,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.Tavern,
					         ElementType = TutorialElementType.TavernWatchAdsArea,
					         EndingEvent = GameEventType.TutorialHighlightClosed,
					         CustomText = Lexicon.Get(LexiconTags.TUTORIAL_TAVERN_TIP_2),
					         TxtPosition = TextPosition.Bottom,
					         TextOffset = -65,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.Tavern,
					         ElementType = TutorialElementType.TavernSpinButton,
					         
					         EndingEvent = GameEventType.TutorialCustomEvent,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.Tavern,
					         EndScreen = GameplayScreen.Spin,
					         
					         EndingEvent = GameEventType.ScreenChanged,
				         },
				         new TutorialStep
				         {
					         StartDelay = 1f,
					         StartScreen = GameplayScreen.Spin,
					         
					         Dialogs = new List<QLNPCDialogue.Dialogue>
					                   {
						                   new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_TAVERN_DIALOG_HOLGER_20), QLNPCBehaviour.NPCPosition.Right),
					                   },
					         SaveAs = (int)SaveableStep.SaveAll,
				         }
			         };
		}
	}
}
