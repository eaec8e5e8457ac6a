/*
 * Builds the orb tutorial for the current hero. On construction it picks an equipped slot, then
 * lays out twelve steps on the main hero screen: point at that slot's button, add a health orb,
 * dock a glyph, open and upgrade the health orb, and finish with a closing dialog. The slot chosen
 * by SetupSlotAvailableForTutorial feeds the second and third steps, so it must be set before the
 * list is built. CanRunTutorial, called from the base Initialize, ends the tutorial when no glyph
 * is owned or no slot was chosen.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using static Questland.SceneSwitcher;

namespace Questland
{
	public class TutorialOrb : Tutorial
	{
		/// <summary>
		/// A single save marker; the opening and closing dialog steps are the ones that set SaveAs
		/// to it.
		/// </summary>
		public enum SaveableStep
		{
			SaveAll = 0,
		}

		/// <summary>
		/// Keeps its default value when SetupSlotAvailableForTutorial returns early, which happens
		/// with no health orb in the inventory or nothing equipped.
		/// </summary>
		private GearItem.EquipSlot SelectedSlot;

		public TutorialOrb()
		{
			Type = TutorialType.Orb;
			
			// Has to run before the step list is built, because two steps read SelectedSlot there.
			// Both the enum value and the element type mapped from it are copied into the steps at
			// that moment, so a later change to SelectedSlot does not reach them.
			SetupSlotAvailableForTutorial();


			_steps = new List<TutorialStep>
			         {
				         new TutorialStep
				         {
					         StartDelay = 0.5f,
					         StartScreen = GameplayScreen.MainHero,
					         Dialogs = new List<QLNPCDialogue.Dialogue>
					                   {
						                   new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_ORB_DIALOG_HOLGER_1), QLNPCBehaviour.NPCPosition.Right),
					                   },
					         OnStepEnd = () =>
					                     {
						                     // After the opening dialog the hero panel is moved to
						                     // its Hero tab, so the next step, which highlights a
						                     // HeroScreenEquipped button, starts from that tab. If
						                     // no panel is returned, the switch is skipped.
						                     IHeroTabSwitcher mainHeroScreen = GameMaster.Switcher.MainHeroPanel();
						                     if (mainHeroScreen != null)
						                     {
							                     mainHeroScreen.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Hero, false, false);
						                     }
					                     },
					         SaveAs = (int)SaveableStep.SaveAll,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = EquipSlotToTutorialElementType(SelectedSlot),
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementUserData = (int)SelectedSlot,
					         ElementType = TutorialElementType.ItemDetailsPopupAddHealthOrb,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = TutorialElementType.ItemSlotWideOrbButtonOpen,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         EndingEvent = GameEventType.GlyphDocked,
				         },

				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         Dialogs = new List<QLNPCDialogue.Dialogue>
					                   {
						                   new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_ORB_DIALOG_HOLGER_2), QLNPCBehaviour.NPCPosition.Right),
					                   },
				         },
				         
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = TutorialElementType.ItemDetailsPopupOpenHealthOrbMenu,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = TutorialElementType.ItemDetailsPopupOpenUpgradeHealthOrbButton,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = TutorialElementType.OrbUpgradeCostArea,
					         EndingEvent = GameEventType.TutorialHighlightClosed,
					         CustomText = Lexicon.Get(LexiconTags.TUTORIAL_ORB_TIP_1),
					         TxtPosition = TextPosition.Bottom,
					         TextOffset = 270,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         ElementType = TutorialElementType.OrbUpgradePopupUpgradeButton,
				         },
				         new TutorialStep
				         {
					         StartScreen = GameplayScreen.MainHero,
					         
					         EndingEvent = GameEventType.TutorialCustomEvent,
				         },
				         new TutorialStep
				         {
					         StartDelay = 1.0f,
					         StartScreen = GameplayScreen.MainHero,
					         Dialogs = new List<QLNPCDialogue.Dialogue>
					                   {
						                   new QLNPCDialogue.Dialogue(NPCType.Holger, Lexicon.Get(LexiconTags.TUTORIAL_ORB_DIALOG_HOLGER_3), QLNPCBehaviour.NPCPosition.Right),
					                   },
					         SaveAs = (int)SaveableStep.SaveAll,
				         }
			         };
		}

		/// <summary>
		/// Both conditions are needed. A glyph of any kind must be in the inventory, and a slot
		/// must have been picked, which itself required a health orb and at least one equipped
		/// item.
		/// </summary>
		public override bool CanRunTutorial()
		{
			List<GearItem> glyphs = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Glyphs, InventorySort.None);
			if (glyphs == null || glyphs.Count == 0)
			{
				return false;
			}
            
			return SelectedSlot != GearItem.EquipSlot.Unknown;
		}
		
		/// <summary>
		/// Picks OffHand if it is equipped, otherwise MainHand, otherwise the first key the
		/// equipped-item dictionary enumerates. Example: with Head and MainHand equipped it picks
		/// MainHand; with only Ring and Legs it takes whichever of the two the dictionary yields
		/// first.
		/// </summary>
		private void SetupSlotAvailableForTutorial()
		{
			List<GearItem> glyphs = GameMaster.Hero.Gear.GetInventoryOrbsOfType(GearItem.StatType.Health);
			if (glyphs == null || glyphs.Count == 0)
			{
				return;
			}
			
			Dictionary<GearItem.EquipSlot, GearItem> equippedItems = GameMaster.Hero.Gear.GetAllEquippedItems();
			if (equippedItems == null || equippedItems.Count <= 0)
			{
				return;
			}
			
			if (equippedItems.ContainsKey(GearItem.EquipSlot.OffHand))
			{
				SelectedSlot = GearItem.EquipSlot.OffHand;
				return;
			}
			
			if (equippedItems.ContainsKey(GearItem.EquipSlot.MainHand))
			{
				SelectedSlot = GearItem.EquipSlot.MainHand;
				return;
			}
			


			// The body returns on its first pass, so only the first entry is ever read.
			foreach (KeyValuePair<GearItem.EquipSlot, GearItem> keyValuePair in equippedItems.Each())
			{
				SelectedSlot = keyValuePair.Key;
				return;
			}
		}
		
		/// <summary>
		/// Maps each of the nine equip slots to its equipped-item button on the hero screen; any
		/// other slot value yields TutorialElementType.Unknown.
		/// </summary>
		private TutorialElementType EquipSlotToTutorialElementType(GearItem.EquipSlot slot)
		{
			switch (slot)
			{
				case GearItem.EquipSlot.Head:
					return TutorialElementType.HeroScreenEquippedHeadButton;
				case GearItem.EquipSlot.Chest:
					return TutorialElementType.HeroScreenEquippedChestButton;
				case GearItem.EquipSlot.Hands:
					return TutorialElementType.HeroScreenEquippedHandsButton;
				case GearItem.EquipSlot.Legs:
					return TutorialElementType.HeroScreenEquippedLegsButton;
				case GearItem.EquipSlot.Ring:
					return TutorialElementType.HeroScreenEquippedRingButton;
				case GearItem.EquipSlot.Amulet:
					return TutorialElementType.HeroScreenEquippedAmuletButton;
				case GearItem.EquipSlot.MainHand:
					return TutorialElementType.HeroScreenEquippedMainhandButton;
				case GearItem.EquipSlot.OffHand:
					return TutorialElementType.HeroScreenEquippedOffhandButton;
				case GearItem.EquipSlot.Talisman:
					return TutorialElementType.HeroScreenEquippedTalismanButton;
				default:
					return TutorialElementType.Unknown;
			}
		}
	}
}
