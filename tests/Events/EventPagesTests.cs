using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    /// <summary>The events screen's sub-event pages and the battle event's multipliers, on Events/data/eventpages.</summary>
    public class EventPagesTests
    {
        /// <summary>The exceptions the game logs while the watch is on.</summary>
        private sealed class Thrown : System.IDisposable
        {
            public readonly List<string> Messages = new List<string>();

            public Thrown() { Application.logMessageReceived += Log; }

            private void Log(string message, string trace, LogType type)
            {
                if (type == LogType.Exception)
                    Messages.Add(message);
            }

            public void Dispose() { Application.logMessageReceived -= Log; }
        }

        // The events screen puts a page on each sub-event: the gold battles' page shows the gold
        // in its first place and its bonus, the loot battles' page its loot; the lucky wheel's page
        // shows its milestones against the spins made, and the reached one's claim asks for its
        // reward and marks it taken.
        [Fact]
        public void EventsScreenShowsTheBattlePagesLootAndClaimsASpinMilestone()
        {
            using (var session = EventsWorld.Start("Events/data/eventpages"))
            using (var thrown = new Thrown())
            {
                var panel = EventsWorld.Show<QLNewEventsPanelBehaviour>(SceneSwitcher.GameplayScreen.EventsPanelNew);
                var pages = (IDictionary)EventsWorld.Get(panel, "_spawnedSubEvents");
                GameSession.WaitFor("the three sub-event pages", () => pages.Count == 3);

                var gold = (NewBattleCampaignEvent)pages[SubeventType.BattleGold];
                var goldPlaces = (List<RectTransform>)EventsWorld.Get(gold, "_iconParents");
                Assert.True(goldPlaces[0].GetComponentInChildren<QLItemIcon>().Item.TemplateID == GameMaster.World.Config.GoldTplId);
                Assert.Equal("+50%", ((TMPro.TextMeshProUGUI)EventsWorld.Get(gold, "_modyfierLabel")).text);

                var loot = (NewBattleCampaignEvent)pages[SubeventType.BattleLoot];
                var lootPlaces = (List<RectTransform>)EventsWorld.Get(loot, "_iconParents");
                Assert.Equal(new[] { true, true, false, false }, lootPlaces.Select(p => p.gameObject.activeSelf));
                Assert.Equal(new uint[] { 2001, 2101 }, lootPlaces.Take(2).Select(p => p.GetComponentInChildren<QLItemIcon>().Item.TemplateID));

                var spin = (NewSpinEvent)pages[SubeventType.Spin1];
                var milestones = (List<SpinMilestoneSlotBehaviour>)EventsWorld.Get(spin, "_spinMilestones");
                Assert.Equal(new[] { true, true, false, false, false }, milestones.Select(m => m.gameObject.activeSelf));
                Assert.Equal(new[] { "5/3", "5/10" }, milestones.Take(2).Select(m => ((TMPro.TextMeshProUGUI)EventsWorld.Get(m, "_reqValue")).text));
                var claim = (QLButtonLoader)EventsWorld.Get(milestones[0], "_claimButton");
                Assert.True(claim.IsEnabled);
                Assert.False(((QLButtonLoader)EventsWorld.Get(milestones[1], "_claimButton")).IsEnabled);
                // Its wheel: the spin's three slots show their rewards, the other wedges are hidden.
                var wedges = (List<QLNewSpinSlot>)EventsWorld.Get(EventsWorld.Get(spin, "_spinPanel"), "_newSpinSlots");
                Assert.Equal(3, wedges.Count(w => w.gameObject.activeSelf));

                try
                {
                    ((UnityEngine.Events.UnityEvent)EventsWorld.Get(claim, "_onClick")).Invoke();
                    GameSession.WaitFor("the events/getreward/ request answered", () => session.Server.Requests.Any(r => r.Path == "events/getreward/")
                        && !GameMaster.Network.IsRequestInProgress());
                    var request = session.Server.Requests.Single(r => r.Path == "events/getreward/");
                    Assert.Equal(new[] { "spin_buy1", "1" }, new[] { request.Fields["kind"], request.Fields["milestone"] });
                    Assert.True(GameMaster.World.EventNew.GetSubEventByType(SubeventType.Spin1).GetMilestone(0).Reward.IsTaken);
                    Assert.False(claim.gameObject.activeSelf);
                    Assert.Empty(thrown.Messages);
                }
                finally
                {
                    PopupManager.Instance.CloseAllPopups();
                }
            }
        }

        // Lost an event battle: the defeat popup's "increase the multiplier" goes to the battle
        // event's multipliers tab, whose page lists its tiers, each slot showing the item (or the
        // kind of item) it takes, and the featured items and orbs over it; a tier's links show its
        // bonuses.
        [Fact]
        public void EventDefeatLeadsToTheMultipliersTabListingItsTiersWithTheirItems()
        {
            using (EventsWorld.Start("Events/data/eventpages"))
            using (var thrown = new Thrown())
            {
                var defeat = EventsWorld.ShowPopup<QLEventBattleDefeatPopupBehaviour>(PopupType.EventBattleDefeat);
                defeat.OnClickIncreaseMutliplier();
                EventModifiersPanelBehaviour page = null;
                GameSession.WaitFor("the multipliers' tiers", () => !GameMaster.Switcher.DuringTransition()
                    && (page = EventsWorld.Find<EventModifiersPanelBehaviour>()) != null
                    && ((List<EventMultiplierTier>)EventsWorld.Get(page, "_tiersSetup"))[0].Slots.Count > 0);
                var panel = EventsWorld.Find<BattleEventPanelBehaviour>();
                Assert.Equal(1, ((TabMenuBehaviour)EventsWorld.Get(panel, "_menu")).CurrentTabId);

                var tiers = (List<EventMultiplierTier>)EventsWorld.Get(page, "_tiersSetup");
                Assert.Equal(new[] { true, true, true, false }, tiers.Select(t => t.GameObject.activeSelf));
                System.Func<EventMultiplierTier, IEnumerable<uint>> items = tier => tier.Slots.Where(s => s.gameObject.activeSelf)
                    .Select(s => ((RectTransform)EventsWorld.Get(s, "_reqItemIconParent")).GetComponentInChildren<QLItemIcon>().Item.TemplateID);
                Assert.Equal(new uint[] { 2001, 2002 }, items(tiers[0]));
                Assert.Equal(new uint[] { 2003, 2101, 2102 }, items(tiers[1]));
                // The third tier's slot takes any epic helm: it shows the head's icon.
                var helm = tiers[2].Slots.Single(s => s.gameObject.activeSelf);
                Assert.Equal(2, ((List<GameObject>)EventsWorld.Get(helm, "_listOfSlotIcons")).FindIndex(i => i.activeSelf));
                Assert.Equal("x2", ((TMPro.TextMeshProUGUI)EventsWorld.Get(page, "_currentMultiplierLabel")).text);
                // The featured items' places (the emblem's the third) and the orbs'.
                var places = (Transform[])EventsWorld.Get(page, "_itemsParents");
                Assert.All(places, p => Assert.NotNull(p.GetComponentInChildren<QLItemIcon>()));
                Assert.Equal(new uint[] { 2101, 2102, 2103 }, ((Transform[])EventsWorld.Get(page, "_orbsParents"))
                    .Select(p => p.GetComponentInChildren<QLItemIcon>().Item.TemplateID));

                // The first tier's links: its button opens the tier's bonuses, a line each with the
                // icons of the equip slots it takes, over the tier's slots.
                var links = ((EventMultiplierLinks[])EventsWorld.Get(panel, "_linksCollection"))[0];
                ((UnityEngine.UI.Button)EventsWorld.Get(links, "_linksButton")).onClick.Invoke();
                MultiplierLinksPopupBehaviour popup = null;
                GameSession.WaitFor("the first tier's links", () => (popup = PopupManager.Instance.GetCurrentPopup() as MultiplierLinksPopupBehaviour) != null);
                try
                {
                    var lines = popup.GetComponentsInChildren<MultiplierLinksSlotBehaviour>();
                    Assert.Equal(new[] { "+10%", "+5%" }, lines.Select(l => ((TMPro.TextMeshProUGUI)EventsWorld.Get(l, "_bonusValueText")).text));
                    Assert.Equal(new[] { new[] { 2, 0 }, new[] { 5, 8, 3 } }, lines.Select(l => l.GetComponentsInChildren<MultiplierItemSlotBehaviour>()
                        .Select(s => System.Array.FindIndex((UnityEngine.UI.Image[])EventsWorld.Get(s, "_equipSlotsIcons"), i => i.gameObject.activeSelf))
                        .Where(i => i >= 0).ToArray()));
                    Assert.Equal(tiers[0].Slots.Count, popup.GetComponentsInChildren<EventBattleModifierSlotBehaviour>(true).Length);
                }
                finally
                {
                    PopupManager.Instance.CloseAllPopups();
                }
                Assert.Empty(thrown.Messages);
            }
        }
    }
}
