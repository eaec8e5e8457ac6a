using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>
	/// The hero's two collection pages on the hero screen (her slots, bonus sets, unlock, choice of
	/// gear and upgrade), and another hero's profile (the heroes' comparison and his collections), on a
	/// hero of level 35 with both collections open (Heroes/data/collections).
	/// </summary>
	public class CollectionPagesTests
	{
		private const string Data = "Heroes/data/collections";

		// The item a collection slot shows; its parts sit in layers of their own, the icon among them.
		private static long? ItemOf(QLCollectionSlot slot)
		{
			return HeroWorld.Get<QLItemIcon>(slot, "_icon").Item?.ID;
		}

		// A tap on a slot: on its icon.
		private static void Tap(QLCollectionSlot slot)
		{
			HeroWorld.Get<QLItemIcon>(slot, "_icon").ItemSelected();
		}

		// The bonus sets shown: each set's item's name and its bonuses' names.
		private static string[] BonusSets(QLCollectionsPanelBehaviour page)
		{
			return HeroWorld.Get<List<QLCollectionBonusSetBehaviour>>(page, "_spawnedBonusSets").Where(s => s.gameObject.activeSelf)
				.Select(s => HeroWorld.Get<TMPro.TextMeshProUGUI>(s, "_iconTitle").text + ": " + string.Join(", ",
					HeroWorld.Get<List<QLEffectRequiredItemSlotBehaviour>>(s, "_effects").Where(e => e.gameObject.activeSelf).Select(e => HeroWorld.Text(e.gameObject, "_name"))))
				.ToArray();
		}

		private static T Popup<T>() where T : Component
		{
			T popup = null;
			GameSession.WaitFor("the popup " + typeof(T).Name, () => (popup = Object.FindObjectsOfType<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
			return popup;
		}

		[Fact]
		public void TheCollectionsShowTheHerosItemsAndTheirSlotsUnlockTakeGearAndUpgrade()
		{
			using (var session = HeroWorld.Start(Data))
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				var screen = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero);
				screen.SwitchToCollections();
				var pages = screen.GetComponentsInChildren<QLCollectionsPanelBehaviour>();
				var one = pages.Single(p => HeroWorld.Get<CollectionsType>(p, "_collectionType") == CollectionsType.Collection1);
				var two = pages.Single(p => HeroWorld.Get<CollectionsType>(p, "_collectionType") == CollectionsType.Collection2);
				var slotsOne = HeroWorld.Get<List<QLCollectionSlot>>(one, "_slots");
				var slotsTwo = HeroWorld.Get<List<QLCollectionSlot>>(two, "_slots");

				// The first collection: the Emberblade in slot 1 (a damage slot at 20 %: 20 % of its base attack 40), slot 2 empty;
				// the second: the gloves in slot 1.
				Assert.Equal(new long?[] { 9003, null, null }, slotsOne.Take(3).Select(ItemOf));
				Assert.Equal("+8", HeroWorld.Text(one.gameObject, "_damageValue"));
				Assert.Equal(new long?[] { 9104, null }, slotsTwo.Take(2).Select(ItemOf));

				// The bonus sets, opened on the gear worn, then each collection's.
				one.ToggleBonusSets();
				Assert.Equal(new[] { "RUSTY HELM: ", "LEATHER VEST: ROAD KIT" }, BonusSets(one));
				one.ToggleBonusCollectionOneSet();
				Assert.Equal(new[] { "EMBERBLADE: EMBER MIGHT" }, BonusSets(one));
				one.ToggleBonusCollectionTwoSet();
				Assert.Equal(new[] { "WARDEN GLOVES: WARDEN'S GRIP" }, BonusSets(one));
				one.ToggleBonusSets();
				Assert.False(HeroWorld.Get<GameObject>(one, "_bonusSets").activeSelf);

				// Slot 3 unlocks for 100 of her 150 scrolls.
				Tap(slotsOne[2]);
				GameSession.WaitFor("slot 3 unlocked", () => GameMaster.Hero.Stats.GetCollectionUnlockedSlots(CollectionsType.Collection1) == 3);
				Assert.Equal("1", session.Server.Requests.Single(r => r.Path == "item/unlockcollectionslot/").Fields["collectionNO"]);

				// The boots chosen into the empty slot 2.
				Tap(slotsOne[1]);
				var choose = Popup<QLCollectionChooseItemPopupBehaviour>();
				var list = HeroWorld.Get<QLCollectionSelectionListBehaviour>(choose, "_selectionListBehaviour");
				GameSession.WaitFor("the boots in the list", () => list.GetComponentsInChildren<QLItemIcon>().Any(i => i.Item?.ID == 9105));
				list.GetComponentsInChildren<QLItemIcon>().First(i => i.Item?.ID == 9105).ItemSelected();
				GameSession.WaitFor("the boots in slot 2", () => ItemOf(slotsOne[1]) == 9105 && !choose.gameObject.activeInHierarchy);
				var putOn = session.Server.Requests.Single(r => r.Path == "item/puton/").Fields;
				Assert.Equal(("9105", "2", "2"), (putOn["itemID"], putOn["collectionNO"], putOn["slotNO"]));

				// The second collection's slot 1 upgraded by 5 %, for 20 of her 50 seals.
				screen.SwitchToCollections2();
				two.SelectUpgradeMode();
				Tap(slotsTwo[0]);
				var upgrade = Popup<QLCollectionSlotUpgradePopupBehaviour>();
				upgrade.OnClickUpgrade();
				GameSession.WaitFor("the item/collectionupgradeslot/ answer", () => session.Server.Requests.Any(r => r.Path == "item/collectionupgradeslot/") && !GameMaster.Network.IsRequestInProgress());
				// The bar's animation ends.
				upgrade.AnimationFinished();
				Assert.Equal(("3", "1"), (Sent(session, "item/collectionupgradeslot/", "collectionNO"), Sent(session, "item/collectionupgradeslot/", "slotNO")));
				Assert.Equal("15%", HeroWorld.Text(upgrade.gameObject, "_statCurrent"));
				upgrade.CloseSelf();
				two.SelectNormalMode();

				// Slot 2 of the second collection costs 200 seals, and she has 30 left: refused, no request.
				var before = GameMaster.World.Items.ItemAmount(3004);
				Tap(slotsTwo[1]);
				GameSession.RunUntil(() => false, 0.2);
				Application.logMessageReceived -= log;

				Assert.Equal(30, before);
				Assert.Single(session.Server.Requests, r => r.Path == "item/unlockcollectionslot/");
				Assert.Equal(1, GameMaster.Hero.Stats.GetCollectionUnlockedSlots(CollectionsType.Collection2));
				Assert.Equal("I_NOT_ENOUGH_ITEMS", LastAlert());
				Assert.Empty(thrown);
				PopupManager.Instance.Clear(true, true);
				HeroWorld.LeaveScreen();
			}
		}

		// His profile, as a tap on his avatar opens it: the compare switch sets the hero's stats and worn
		// items beside his, a tap on one of his comparing it with hers of that slot, and his collection
		// buttons page to his collections.
		[Fact]
		public void AnotherHerosProfileComparesBothHeroesAndShowsHisCollections()
		{
			using (HeroWorld.Start(Data))
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				GameMaster.World.HeroProfiles.Show(778);
				QLHeroProfilePopupBehaviour profile = null;
				GameSession.WaitFor("his profile", () => (profile = Object.FindObjectOfType<QLHeroProfilePopupBehaviour>()) != null
					&& profile.gameObject.activeInHierarchy && !HeroWorld.Get<GameObject>(profile, "_loading").activeSelf);

				profile.OnClickCompareSwitch();
				// The comparison fades in, its bars count up to their values: health, attack, defence, magic, hers on
				// the left, his on the right.
				GameSession.WaitFor("the heroes' comparison shown, its bars counted up", () => profile.GetComponentInChildren<QLHeroComparePopupBehaviour>() is var shownCompare && shownCompare != null
					&& HeroWorld.Get<CanvasGroup>(shownCompare, "_canvasGroup").alpha == 1f
					&& string.Join(" ", new[] { "_leftProfileBehaviour", "_rightProfileBehaviour" }.SelectMany(f => HeroWorld.Get<List<QLHeroSingleStatBarBehaviour>>(HeroWorld.Get<QLHeroComparisonSingleCharacterBehaviour>(shownCompare, f), "_statBars"))
						.Select(b => HeroWorld.Text(b.gameObject, "_statValueText"))) == "60 40 15 0 900 120 80 40");
				var compare = profile.GetComponentInChildren<QLHeroComparePopupBehaviour>();
				var sides = new[] { "_leftProfileBehaviour", "_rightProfileBehaviour" }.Select(f => HeroWorld.Get<QLHeroComparisonSingleCharacterBehaviour>(compare, f));
				// Both sides' bars on one scale, past his best stat (900): its half and full marks.
				Assert.Equal(new[] { ("500", "1000"), ("500", "1000") }, HeroWorld.Get<TMPro.TextMeshProUGUI[]>(compare, "_halfScales").Zip(HeroWorld.Get<TMPro.TextMeshProUGUI[]>(compare, "_maxScales"), (h, m) => (h.text, m.text)));
				// What each wears, a slot per equip slot: her helm and vest; his vest and blade.
				var worn = sides.Select(s => HeroWorld.Get<List<QLEquippedItemBehaviour>>(s, "_itemSlots").ToDictionary(i => i.EquipSlot, i => i.GetComponentInChildren<QLItemIcon>(true).Item?.ID)).ToList();
				Assert.Equal(9, worn[0].Count);
				var shown = new[] { GearItem.EquipSlot.Head, GearItem.EquipSlot.Chest, GearItem.EquipSlot.MainHand };
				Assert.Equal(new[] { new long?[] { 9001, 9002, null }, new long?[] { null, 9312, 9311 } }, worn.Select(w => shown.Select(e => w[e]).ToArray()));
				// A tap on his vest sets hers beside it: hers at level 14, health (50 + 5 * 13) * 1.1 with the
				// helm worn; his at level 6, 50 + 5 * 5.
				HeroWorld.Get<List<QLEquippedItemBehaviour>>(sides.Last(), "_itemSlots").Single(i => i.EquipSlot == GearItem.EquipSlot.Chest).GetComponentInChildren<QLItemIcon>(true).ItemSelected();
				QLItemComparePopupBehaviour items = null;
				GameSession.WaitFor("the items' comparison", () => (items = Object.FindObjectOfType<QLItemComparePopupBehaviour>()) != null && PopupManager.Instance.IsPopupVisible(PopupType.CompareItems));
				// The bars count up to their values.
				GameSession.WaitFor("the vests' health counted up", () => HeroWorld.Get<QLCompareItemDetailsPopupBehaviour>(items, "_spawnedBehaviour") is var shownDetails && shownDetails != null
					&& string.Join(" ", new[] { "_leftItemBehaviour", "_rightItemBehaviour" }.Select(f => HeroWorld.Text(HeroWorld.Get<List<QLItemStatisticBarBehaviour>>(HeroWorld.Get<QLSingleItemCompareDetailsBehaviour>(shownDetails, f), "_statBars")[0].gameObject, "_statValueText"))) == "127 75");
				var details = HeroWorld.Get<QLCompareItemDetailsPopupBehaviour>(items, "_spawnedBehaviour");
				Assert.Equal((9002L, 9312L), (HeroWorld.Get<GearItem>(details, "_leftItem").ID, HeroWorld.Get<GearItem>(details, "_rightItem").ID));
				var vests = new[] { "_leftItemBehaviour", "_rightItemBehaviour" }.Select(f => HeroWorld.Get<QLSingleItemCompareDetailsBehaviour>(details, f)).ToList();
				Assert.Equal(new[] { ("LEATHER VEST", "127"), ("LEATHER VEST", "75") }, vests.Select(v =>
					(HeroWorld.Text(v.gameObject, "_name"), HeroWorld.Text(HeroWorld.Get<List<QLItemStatisticBarBehaviour>>(v, "_statBars")[0].gameObject, "_statValueText"))));
				items.OnClickExitButton();
				GameSession.WaitFor("the items' comparison to close", () => !PopupManager.Instance.IsPopupVisible(PopupType.CompareItems));

				// His first collection's page: the boots in slot 1, the ring in slot 2; his second's: the gloves.
				profile.OnClickCollectionOne();
				var snap = HeroWorld.Get<ScrollRectSnap>(profile, "_horizontalSnap");
				var collections = HeroWorld.Get<QLHeroProfileCollectionPanelBehaviour[]>(profile, "_collections");
				GameSession.WaitFor("his first collection's page, the heroes' comparison faded out", () => snap.GetCenteredObject() == collections[0].transform
					&& HeroWorld.Get<CanvasGroup>(compare, "_canvasGroup").alpha == 0f);
				Assert.Equal(new long?[] { 9314, 9315, null }, HeroWorld.Get<List<QLCollectionSlot>>(collections[0], "_slots").Take(3).Select(ItemOf));
				var rested = false;
				snap.OnSnapEndEvent += () => rested = true;
				profile.OnClickCollectionTwo();
				GameSession.WaitFor("the view to rest on his second collection's page", () => rested && snap.GetCenteredObject() == collections[1].transform);
				Application.logMessageReceived -= log;

				Assert.Equal(new long?[] { 9316, null }, HeroWorld.Get<List<QLCollectionSlot>>(collections[1], "_slots").Take(2).Select(ItemOf));
				Assert.Empty(thrown);
				PopupManager.Instance.Clear(true, true);
			}
		}

		private static string Sent(HeroWorld.Session session, string path, string field)
		{
			return session.Server.Requests.Last(r => r.Path == path).Fields[field];
		}

		// The text of the alert shown last, spawned under the alert manager.
		private static string LastAlert()
		{
			var alerts = HeroWorld.Get<Transform>(AlertManager.Instance, "_spawnPoint").GetComponentsInChildren<QLAlertBehaviour>(true);
			return alerts.Length == 0 ? null : HeroWorld.Get<TMPro.TextMeshProUGUI>(alerts.Last(), "_alertLabel").text;
		}
	}
}
