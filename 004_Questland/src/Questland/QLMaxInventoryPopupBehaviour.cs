/*
 * Popup shown when the gear inventory is full, offering to sell, smelt, craft or extend. The
 * static Show passes callbacks through PopupManager in a dictionary. The instance Show then reads
 * the cancel callback from it, writes the current/max count and plays the show animation. The
 * button handlers move to a screen, mostly only when it is not already open, and close the popup.
 * Cancel runs the stored callback once first.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLMaxInventoryPopupBehaviour : GenericPopupBehaviour
	{
		/// <summary>
		/// Keys of the parameter dictionary built by the static Show.
		/// </summary>
		private const string TAG_ON_CANCEL = "onCancel";
		private const string TAG_ON_EXTENDED = "onInventoryExtended";

		/// <summary>
		/// Lexicon tags resolved in UpdateLocalization for the title, message and button labels.
		/// </summary>
		private const string TAG_T_INVENTORY_FULL = "T_INVENTORY_FULL";
		private const string TAG_I_INVENTORY_FULL_MESSAGE = "I_INVENTORY_FULL_MESSAGE";

		private const string TAG_B_SELL = "B_SELL";
		private const string TAG_B_EXTEND = "B_EXTEND";
		private const string TAG_B_SMELT = "B_SMELT";
		private const string TAG_T_CRAFT = "T_PLACE_FORGE_CRAFT";

		[SerializeField]
		private TextMeshProUGUI _title;

		[SerializeField]
		private TextMeshProUGUI _message;

		[SerializeField]
		private TextMeshProUGUI _inventory;

		[SerializeField]
		private QLButtonLoader _buttonSmelt;

		[SerializeField]
		private QLButtonLoader _buttonExtend;

		[SerializeField]
		private QLButtonLoader _buttonSell;
		
		[SerializeField]
		private QLButtonLoader _buttonCraft;

		[SerializeField]
		private Color _inventorFullColor;

		[SerializeField]
		private Color _inventoryNotFullColor;

		/// <summary>
		/// Set on every Show and cleared after running, so it runs at most once per showing.
		/// </summary>
		private Action _actionOnCancel;

		public static void Show(Action onInventoryExtended, Action onCancel)
		{
			PopupManager.Instance.ShowPopup(PopupType.MaxInventory, new Dictionary<string, object>
			{
				{TAG_ON_EXTENDED, onInventoryExtended},
				{TAG_ON_CANCEL, onCancel}
			});
		}

		public override TweenBase Show(object parameter)
		{
			// Cleared first so a callback from an earlier showing cannot carry into a showing
			// without one.
			_actionOnCancel = null;

			Dictionary<string, object> dictionary = parameter as Dictionary<string, object>;

			if (dictionary != null)
			{
				// A missing key or a parameter that is not this dictionary type leaves no cancel
				// callback.
				_actionOnCancel = dictionary.ContainsKey(TAG_ON_CANCEL) ? (Action)dictionary[TAG_ON_CANCEL] : null;
			}

			SetInventoryText();

			return ShowAnimation();
		}

		private void SetInventoryText()
		{
			int current = GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Gear).Count;
			int max = GameMaster.Hero.Stats.MaxInventorySize(InventoryType.Gear);
			
			// Example: 120 items with a maximum of 120 counts as full and uses the full color;
			// 119/120 uses the other color.
			bool full = current >= max;

			Color color = full ? _inventorFullColor : _inventoryNotFullColor;
			
			_inventory.color = color;

			_inventory.text = $"{current}/{max}";
		}

		public override TweenBase Hide()
		{
			return HideAnimation();
		}

		public void Sell()
		{
			// In the shop the sell popup opens at once; elsewhere the shop screen is shown first
			// and the popup opens from its completion callback.
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.ItemShop)
			{
				PopupManager.Instance.ShowPopup(PopupType.ShopSellFromInventoryPopup);
			}
			else
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ItemShop, null, () => PopupManager.Instance.ShowPopup(PopupType.ShopSellFromInventoryPopup), false);
			}
		
			// Closes in both branches, before the screen switch completes.
			CloseSelf();
		}
		
		public void Cancel()
		{
			if (_actionOnCancel != null)
			{
				_actionOnCancel();
				_actionOnCancel = null;
			}

			CloseSelf();
		}

		public void GotToSmelt()
		{
			// Skips the switch when the smelt screen is already open, but still closes.
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.ForgeSmelt)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeSmelt);
			}

			CloseSelf();
		}

		public void ExtendInventory()
		{
			// Here the popup closes before navigating, unlike the other handlers.
			CloseSelf();

			// On the main hero screen the open panel is switched to its gear tab instead of being
			// reopened; a panel without QLMainHeroPanelBehaviour is left unchanged.
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.MainHero)
			{
				GenericPanel panel = GameMaster.Switcher.GetCurrentPanel();
				QLMainHeroPanelBehaviour mainHeroBehaviour = panel != null ? panel.GetComponent<QLMainHeroPanelBehaviour>() : null;

				if (mainHeroBehaviour != null)
				{
					mainHeroBehaviour.SwitchToGear();
				}
			}
			else
			{
				GameMaster.Switcher.ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Gear);
			}
		}

		public void GoToCraft()
		{
			// Skips the switch when the craft screen is already open, but still closes.
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.ForgeCraft)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
			}

			CloseSelf();
		}
		
		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);

			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			_title.text = Lexicon.GetByTextTag(TAG_T_INVENTORY_FULL);
			_message.text = Lexicon.GetByTextTag(TAG_I_INVENTORY_FULL_MESSAGE);

			_buttonSell.UpdateContent(Lexicon.GetByTextTag(TAG_B_SELL));
			_buttonExtend.UpdateContent(Lexicon.GetByTextTag(TAG_B_EXTEND));
			_buttonSmelt.UpdateContent(Lexicon.GetByTextTag(TAG_B_SMELT));
			_buttonCraft.UpdateContent(Lexicon.GetByTextTag(TAG_T_CRAFT));
			
			base.UpdateLocalization();
		}
	}
}
