using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The hero's inventory listed, filtered and sorted by the game's inventory popup.</summary>
	public class InventoryTests
	{
		/// <summary>The items the popup's list put in its grid, in order.</summary>
		internal static List<long> Listed(QLHeroInventoryPopupBehaviour popup)
		{
			var list = popup.GetComponentInChildren<QLSelectionListBehaviour>(true);
			var grid = (QLLoopGrid)typeof(QLSelectionListBehaviour).GetField("_grid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
			var items = (List<object>)typeof(QLLoopGrid).GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
			return items.Cast<GearItem>().Select(i => i.ID).ToList();
		}

		/// <summary>A tap on the list's icon of the item: the icon's config as the list makes it.</summary>
		internal static void Tap(QLHeroInventoryPopupBehaviour popup, long itemId)
		{
			var list = popup.GetComponentInChildren<QLSelectionListBehaviour>(true);
			var config = (QLItemIcon.Config)typeof(QLSelectionListBehaviour).GetMethod("GetItemConfig", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(list, new object[] { GameMaster.World.Items.GetItem(itemId) });
			config.OnItemSelected(itemId);
		}

		/// <summary>Opens the popup through the popup manager (no config: the caller already asked for it).</summary>
		internal static QLHeroInventoryPopupBehaviour Open(QLHeroInventoryPopupBehaviour.Config config)
		{
			if (config != null)
				PopupManager.Instance.ShowPopup(PopupType.HeroInventory, config);
			QLHeroInventoryPopupBehaviour popup = null;
			Network.Tests.GameSession.WaitFor("the inventory popup", () => (popup = Object.FindObjectOfType<QLHeroInventoryPopupBehaviour>()) != null && popup.gameObject.activeInHierarchy);
			return popup;
		}

		[Fact]
		public void TheGearTabListsUnwornGearFilteredAndSortedByRarity()
		{
			using (HeroWorld.Start())
			{
				var gear = GameMaster.Hero.Gear.GetInventoryItemIdsByType(InventoryType.Gear, InventorySort.None);
				Assert.Equal(new long[] { 9003, 9004, 9005 }, gear.OrderBy(id => id));

				var popup = Open(new QLHeroInventoryPopupBehaviour.Config { ItemsToChoose = new HashSet<long> { 9005, 9004, 9003 } });
				// By rarity: the legendary blades (equal, in the order given), then the common helm.
				Assert.Equal(new long[] { 9004, 9003, 9005 }, Listed(popup));

				var commonOnly = new ItemFilter { FilterCategory = ItemFilterCategory.Wearable };
				commonOnly.AddRequiredQuality(GearItem.ItemQuality.Common);
				Assert.Equal(new long[] { 9005 }, commonOnly.Filter(gear));
				PopupManager.Instance.Clear(true, true);
			}
		}

		[Fact]
		public void AnEmptyChoiceClosesThePopupAtOnce()
		{
			using (HeroWorld.Start())
			{
				PopupManager.Instance.ShowPopup(PopupType.HeroInventory, new QLHeroInventoryPopupBehaviour.Config { ItemsToChoose = new HashSet<long>() });
				for (int i = 0; i < 20; i++) EngineLoop.RunFrame();

				Assert.False(PopupManager.Instance.IsPopupVisible(PopupType.HeroInventory));
				PopupManager.Instance.Clear(true, true);
				EngineLoop.RunFrame();
			}
		}
	}
}
