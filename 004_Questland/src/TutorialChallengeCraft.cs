/*
 * Builds the challenge craft tutorial as a fixed list of TutorialStep objects. The steps move from
 * the Forge through the craft challenge screens and end with a claimed reward and a closing
 * dialog. The tutorial runs only when its feature flag is on and the inventory holds an item with
 * SAVAGE_FOOTWRAPS_TEMPLATE_ID, the same template a later step highlights.
 * SwitchToFirstCraftParentTab is hooked to the end of a dialog step so that a tab is opened before
 * the next highlight.
 */
using System.Collections.Generic;
using System.Linq;
using Questland;

public class TutorialChallengeCraft : Tutorial
{
	private const uint SAVAGE_FOOTWRAPS_TEMPLATE_ID = 746;
	private const int FIRST_CRAFT_PARENT_TAB_ID = 2;
	private const int FIRST_CRAFT_ID = 67;

	public TutorialChallengeCraft()
	{
		Type = TutorialType.ChallengeCraft;

		// Steps run in list order. Dialog steps without an EndingEvent finish when the dialog
		// closes. TutorialChallengeCraftCustomEvent steps wait for that event, and
		// TutorialHighlightClosed steps wait for the highlight to be dismissed. The RewardClaimed
		// step lifts input blocking at its start and restores it at its end, so input stays open
		// while it waits for that event.
		_steps = new List<TutorialStep>
		{
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.Forge,
				ElementType = TutorialElementType.CraftButton,
				EndingEvent = GameEventType.TutorialChallengeCraftCustomEvent,
				SaveAs = (int)SaveableStep.SaveAll
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				Dialogs = new List<QLNPCDialogue.Dialogue>
				{
					new QLNPCDialogue.Dialogue(NPCType.Blacksmith,
						Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_BLACKSMITH_01),
						QLNPCBehaviour.NPCPosition.Right),
				},
				OnStepEnd = SwitchToFirstCraftParentTab
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				EndingEvent = GameEventType.TutorialChallengeCraftCustomEvent,
				ElementType = TutorialElementType.ChallengeCraftButton,
				ElementUserData = FIRST_CRAFT_ID
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				ElementType = TutorialElementType.SubChallengeCraftResultContainer,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_01),
				TxtPosition = TextPosition.Bottom,
				TextOffset = 270f
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				ElementType = TutorialElementType.SubChallengeCraftRequirements,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_02),
				TxtPosition = TextPosition.Bottom,
				TextOffset = 270f
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				ElementType = TutorialElementType.SubChallengeCraftSlots,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_03),
				TxtPosition = TextPosition.Bottom,
				TextOffset = -110f
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				EndingEvent = GameEventType.TutorialChallengeCraftCustomEvent,
				ElementType = TutorialElementType.SubChallengeCraftFirstSlot,
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				ElementType = TutorialElementType.FilteredHeroInventoryScrollView,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_04),
				TxtPosition = TextPosition.Bottom,
				TextOffset = -130f
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				EndingEvent = GameEventType.TutorialHighlightClosed,
				ElementType = TutorialElementType.FilteredHeroInventoryTopBar,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_05),
				TxtPosition = TextPosition.Top,
				TextOffset = -210f
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.ForgeCraft,
				EndingEvent = GameEventType.TutorialChallengeCraftCustomEvent,
				ElementType = TutorialElementType.ItemIconButton,
				ElementUserData = (int)SAVAGE_FOOTWRAPS_TEMPLATE_ID,
				CustomText = Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_HOLGER_06),
				TxtPosition = TextPosition.Bottom,
				TextOffset = -130f,
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				ElementType = TutorialElementType.SubChallengeCraftButton,
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				EndingEvent = GameEventType.RewardClaimed,
				ElementType = TutorialElementType.Unknown,
				OnStepStart = () => { QLTutorialManager.Instance.BlockInput(false); },
				OnStepEnd = () => { QLTutorialManager.Instance.BlockInput(true); },
			},
			new TutorialStep
			{
				StartScreen = SceneSwitcher.GameplayScreen.SubCraftChallengeDetails,
				Dialogs = new List<QLNPCDialogue.Dialogue>
				{
					new QLNPCDialogue.Dialogue(NPCType.Blacksmith,
						Lexicon.Get(LexiconTags.TUTORIAL_CRAFT_CHALLENGE_DIALOG_BLACKSMITH_02),
						QLNPCBehaviour.NPCPosition.Right),
				},
				SaveAs = (int)SaveableStep.SaveAll
			},
		};
	}

	private void SwitchToFirstCraftParentTab()
	{
		// Runs as the second step's OnStepEnd. If the current panel is not the challenge craft
		// panel, the whole tutorial is force-ended instead.
		var challengeCraftScreen = GameMaster.Switcher.GetCurrentPanel() as CraftChallengesMainPanelBehaviour;

		if (challengeCraftScreen == null)
		{
			QLTutorialManager.Instance.ForceEndTutorial();
			return;
		}

		var tabButtons = challengeCraftScreen.Tabs;
		// Clicks the first tab whose SortID equals FIRST_CRAFT_PARENT_TAB_ID. Tab buttons with a
		// null Tab are skipped, and if none match, nothing is clicked.
		for (var i = 0; i < tabButtons.Count; i++)
		{
			var tab = tabButtons[i].Tab;
			if (tab == null || tab.SortID != FIRST_CRAFT_PARENT_TAB_ID)
				continue;

			tabButtons[i].OnClickTabButton();
			break;
		}
	}

	public override bool CanRunTutorial()
	{
		if (!GameMaster.Flags.ChallengeCraftTutorialEnabled)
		{
			return false;
		}

		// Null entries are skipped; one matching item is enough for the tutorial to run.
		var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown).ToList();
		for (var i = 0; i < items.Count; i++)
		{
			var gi = items[i];
			if (gi == null)
			{
				continue;
			}
			if (gi.TemplateID == SAVAGE_FOOTWRAPS_TEMPLATE_ID)
			{
				return true;
			}
		}
		return false;
	}

	public static HashSet<long> GetSavageFootwrapsIds()
	{
		// Returns a set holding only the first matching item's ID, or null rather than an empty
		// set when the inventory has no match.
		var items = GameMaster.World.Items.GetInventoryItems(InventoryType.Unknown).ToList();
		for (var i = 0; i < items.Count; i++)
		{
			var gearItem = items[i];
			if (gearItem.TemplateID == SAVAGE_FOOTWRAPS_TEMPLATE_ID)
			{
				return new HashSet<long>() { gearItem.ID };
			}
		}
		return null;
	}

	/// <summary>
	/// SaveAll is the only member, so each SaveAs assignment here stores 0.
	/// </summary>
	private enum SaveableStep
	{
		SaveAll = 0
	}
}
