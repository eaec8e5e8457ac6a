using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>The hero panel, another hero's profile popup, and the stats the game computes from the gear worn.</summary>
	public class HeroProfileTests
	{
		[Fact]
		public void HeroPanelShowsTheHeroAndGearStatsComeFromTemplateLevelAndBoost()
		{
			using (HeroWorld.Start())
			{
				var panel = HeroWorld.ShowScreen<QLMainHeroPanelBehaviour>(SceneSwitcher.GameplayScreen.MainHero).GetComponentInChildren<QLHeroPanelBehaviour>();

				Assert.Equal("Aldra", panel.transform.Find("_heroNameLabel").GetComponent<TextMeshProUGUI>().text);
				Assert.Equal("987", panel.transform.Find("_powerValue").GetComponent<TextMeshProUGUI>().text);

				// The helm: defence 10 + 2 a level at level 3, boosted once at 5 %: 14 * 1.05 = 14.7.
				var helm = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Head);
				Assert.Equal(9001, helm.ID);
				Assert.Equal(15f, helm.GetStat(GearItem.StatType.Defence));
				var vest = GameMaster.Hero.Gear.GetAllEquippedItems()[GearItem.EquipSlot.Chest];
				// The vest: health 50 + 5 a level at level 14, and its active set bonus (+10 % with the helm worn).
				Assert.Equal(127f, vest.GetStat(GearItem.StatType.Health));
				HeroWorld.LeaveScreen();
			}
		}

		// A look-up that wants no answer (ahead of need) still ends, so the next ask for him is answered.
		[Fact]
		public void AProfileFetchedWithoutACallbackStillAnswersTheNextAsk()
		{
			using (HeroWorld.Start("Heroes/data/collections"))
			{
				GameMaster.World.HeroProfiles.Get(778, null);
				GameSession.WaitFor("his profile", () => GameMaster.World.HeroProfiles.GetProfile(778) != null);
				HeroProfile asked = null;
				GameMaster.World.HeroProfiles.Get(778, profile => asked = profile);
				GameSession.WaitFor("the answer to the next ask", () => asked != null);
				Assert.Equal("Kael", asked.Name);
			}
		}

		// A tap on his avatar in the world screen's chat strip, under his message in the global chat.
		[Fact]
		public void AnotherHerosProfilePopupOpensFromTheChatStripAndShowsTheirStatsLeagueAndButtons()
		{
			using (var session = HeroWorld.Start())
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				var world = HeroWorld.ShowScreen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World);
				int received = -1;
				Di.Resolve<Chat>().LazyLoad(0, Chat.KIND_GLOBAL, "0", true, (success, error, count) => received = count);
				GameSession.WaitFor("the global chat's messages", () => received >= 0);
				// His message on the strip, and a tap on his avatar under it.
				var slot = world.GetComponentInChildren<QLChatMinimizedBehaviour>(true).GetComponentInChildren<QLChatSlotBehaviour>(true);
				GameSession.WaitFor("his message on the strip", () => HeroWorld.Text(slot.gameObject, "_message") == "Anyone for the arena?");
				slot.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true).ShowHero();
				QLHeroProfilePopupBehaviour popup = null;
				GameSession.WaitFor("his profile", () => (popup = Object.FindObjectOfType<QLHeroProfilePopupBehaviour>()) != null
					&& popup.gameObject.activeInHierarchy && !HeroWorld.Get<GameObject>(popup, "_loading").activeSelf);
				GameSession.WaitFor("the profile's answers", () => !GameMaster.Network.IsRequestInProgress());
				EngineLoop.RunFrame();
				Application.logMessageReceived -= log;

				Assert.Empty(thrown);
				Assert.Equal("777", session.Server.Requests.Find(r => r.Path == "user/getprofile/").Fields["hero_id"]);
				Assert.Equal("Bren", HeroWorld.Text(popup.gameObject, "_heroName"));
				// Health, attack, defence, magic.
				var stats = HeroWorld.Get<QLHeroProfileStatsPanel>(popup, "_statsObject").gameObject;
				Assert.Equal(new[] { "900", "120", "80", "40" }, Enumerable.Range(0, 4).Select(i => HeroWorld.Text(stats, "_stats" + i)));
				// Past the body: his league's place, and the chat with him offered with its icon sized.
				Assert.NotEqual(string.Empty, HeroWorld.Text(popup.gameObject, "_leagueRank"));
				var chatButton = HeroWorld.Get<QLButtonLoader>(popup, "_chatButton");
				Assert.True(chatButton.gameObject.activeSelf);
				var icon = HeroWorld.Get<Image>(chatButton.GetComponentInChildren<QLButton>(true), "_spriteIcon").GetComponent<LayoutElement>();
				Assert.Equal((30f, 30f), (icon.minWidth, icon.minHeight));
				// Their blade: attack 40 + 4 a level at level 3, boosted twice at 5 %: 48 * 1.1.
				var blade = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(777)[GearItem.EquipSlot.MainHand];
				Assert.Equal(53f, blade.GetStat(GearItem.StatType.Attack));

				popup.Close();
				GameSession.WaitFor("the profile to close", () => !popup.gameObject.activeInHierarchy);
				PopupManager.Instance.Clear(true, true);
				HeroWorld.LeaveScreen();
			}
		}

		// His chest slot's tap in his profile opens his vest's details, a page mark per item he wears;
		// the compare switch sets the hero's own vest beside his, each with its stats, orbs and bonus.
		[Fact]
		public void ComparingAnotherHerosItemShowsBothItemsStatsAndBonusesAndAPageMarkPerItem()
		{
			using (HeroWorld.Start())
			{
				var thrown = new List<string>();
				Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) thrown.Add(message); };
				Application.logMessageReceived += log;
				GameMaster.World.HeroProfiles.Show(777);
				QLHeroProfilePopupBehaviour profile = null;
				GameSession.WaitFor("his profile", () => (profile = Object.FindObjectOfType<QLHeroProfilePopupBehaviour>()) != null
					&& profile.gameObject.activeInHierarchy && GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(777, GearItem.EquipSlot.Chest) != null);
				// His slots show what he wears: the vest in the chest's, the blade in the main hand's, nothing on his head.
				var slots = HeroWorld.Get<QLHeroProfileItemBehaviour[]>(profile, "_gearSlots");
				var chest = slots.Single(s => s.EquipSlot == GearItem.EquipSlot.Chest);
				Assert.Equal(9302, chest.Item.ID);
				Assert.Equal(9301, slots.Single(s => s.EquipSlot == GearItem.EquipSlot.MainHand).Item.ID);
				Assert.Null(slots.Single(s => s.EquipSlot == GearItem.EquipSlot.Head).Item);
				chest.GetComponentInChildren<QLItemIcon>(true).ItemSelected();
				QLItemDetailsPopupBehaviour details = null;
				QLItemDetailsBehaviour page = null;
				// His vest's details on the page shown, the page left of it his blade's (the pages loop).
				GameSession.WaitFor("his vest's details on the page shown", () => (details = Object.FindObjectOfType<QLItemDetailsPopupBehaviour>()) != null
					&& (page = ItemDetailsTests.PageAt(details, 0) as QLItemDetailsBehaviour)?.GetItem()?.ID == 9302
					&& (ItemDetailsTests.PageAt(details, -1) as QLItemDetailsBehaviour)?.GetItem()?.ID == 9301);
				page.OnClickCompareSwitch();
				// The bars count up to their values: health, attack, defence, magic. The hero's vest at level 14: health
				// (50 + 5 * 13) * 1.1 with its set bonus active (the helm worn), and the magic her collections add; his at
				// level 6: 50 + 5 * 5.
				GameSession.WaitFor("the vests' bars counted up", () => page.GetComponentInChildren<QLCompareItemDetailsPopupBehaviour>() is var shownCompare && shownCompare != null
					&& string.Join(" ", new[] { "_leftItemBehaviour", "_rightItemBehaviour" }.SelectMany(f => HeroWorld.Get<List<QLItemStatisticBarBehaviour>>(HeroWorld.Get<QLSingleItemCompareDetailsBehaviour>(shownCompare, f), "_statBars"))
						.Select(b => HeroWorld.Text(b.gameObject, "_statValueText"))) == "127 0 0 6 75 0 0 0");
				Application.logMessageReceived -= log;

				Assert.Empty(thrown);
				// His vest and his blade, in the order of their slots; the vest's mark lit.
				var marks = HeroWorld.Get<GameObject>(details, "_paginationParent").GetComponentsInChildren<QLItemPaginationIconBehaviour>();
				Assert.Equal(new[] { (1, true), (6, false) }, marks.Select(m => (
					HeroWorld.Get<List<Image>>(m, "_iconsSet").FindIndex(i => i.gameObject.activeSelf),
					HeroWorld.Get<Image>(m, "_frameSprite").color == Color.white)));
				var compare = page.GetComponentInChildren<QLCompareItemDetailsPopupBehaviour>();
				var sides = new[] { "_leftItemBehaviour", "_rightItemBehaviour" }.Select(f => HeroWorld.Get<QLSingleItemCompareDetailsBehaviour>(compare, f)).ToList();
				Assert.Equal(new[] { "LEATHER VEST", "LEATHER VEST" }, sides.Select(s => HeroWorld.Text(s.gameObject, "_name")));
				// The orb docked in his vest, on his side only, in the health orbs' place and label (the
				// first of health, attack, defence): the Vital Orb at level 4, health 20 + 2 * 3.
				Assert.Equal(new[] { true, false, false }, HeroWorld.Get<List<RectTransform>>(sides[1], "_orbParents").Select(o => o.gameObject.activeSelf));
				var labels = sides.Select(s => HeroWorld.Get<List<TextMeshProUGUI>>(s, "_orbValues").Select(l => l.text).ToList()).ToList();
				Assert.StartsWith("+26 ", labels[1][0]);
				Assert.Equal(new[] { "", "" }, labels[1].Skip(1));
				Assert.Equal(new[] { "", "", "" }, labels[0]);
				// Each vest's bonus set.
				foreach (var bonus in sides.Select(s => HeroWorld.Get<QLItemBonusBehaviour>(s, "_itemBonusBehaviour")))
				{
					Assert.Equal(1f, HeroWorld.Get<CanvasGroup>(bonus, "_combinedEffectsContainer").alpha);
					var sets = HeroWorld.Get<List<QLCombineBonusPreviewBehaviour>>(bonus, "_combinedEffects");
					Assert.Equal(new[] { true, false, false }, sets.Select(b => b.gameObject.activeSelf));
					Assert.EndsWith("ROAD KIT", HeroWorld.Text(sets[0].gameObject, "_nameLabel"));
				}
				PopupManager.Instance.Clear(true, true);
			}
		}
	}
}
