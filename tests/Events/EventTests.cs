using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class EventTests
    {
        private static IEnumerable<SubeventType> Keys(object panel, string field)
        {
            return ((IDictionary)EventsWorld.Get(panel, field)).Keys.Cast<SubeventType>().OrderBy(t => t);
        }

        // The events screen builds its tab menus from the running event; a sub-event's page comes
        // from the graphics the asset list names (a blank page here) and shows its milestones;
        // its ranking button fetches the ranking and opens it.
        [Fact]
        public void EventsScreenShowsTheSubEventPageWithMilestonesAndRanking()
        {
            using (var session = EventsWorld.Start())
            {
                var panel = EventsWorld.Show<QLNewEventsPanelBehaviour>(SceneSwitcher.GameplayScreen.EventsPanelNew);

                // One tab menu a running tab, the one of higher priority first; the daily top-up
                // is never shown.
                var tabs = (IDictionary<int, QLEventTabMenuBehaviour>)EventsWorld.Get(panel, "_spawnedTabs");
                Assert.Equal(new[] { 2, 1 }, tabs.OrderBy(t => t.Key).Select(t => ((EventTab)EventsWorld.Get(t.Value, "_eventTab")).Id));
                Assert.Equal(new[] { SubeventType.SpendPremium }, Keys(panel, "_spawnedButtons"));
                var page = (NewSpendPremiumEvent)((IDictionary)EventsWorld.Get(panel, "_spawnedSubEvents"))[SubeventType.SpendPremium];
                Assert.True(page.gameObject.activeInHierarchy);
                var milestones = page.GetComponentsInChildren<EventMilestoneBehaviour>();
                Assert.Equal(2, milestones.Length);
                Assert.Equal(240, GameMaster.World.EventNew.Progress.GetSubEventProgress(SubeventType.SpendPremium));

                ((QLSubeventRankingTabBehaviour)EventsWorld.Get(page, "RankingTab")).OnClickRankingButtons();
                QLNewEventRankingPopupBehaviour popup = null;
                GameSession.WaitFor("the ranking popup", () => (popup = EventsWorld.Find<QLNewEventRankingPopupBehaviour>()) != null);
                try
                {
                    Assert.Contains(session.Server.Requests, r => r.Path == "events/getrankings/");
                    Assert.NotNull(popup);
                    var ranking = GameMaster.World.EventNew.Ranking.GetRanking(SubeventType.SpendPremium);
                    Assert.Equal(new[] { "Borin", "Aldra" }, ranking.Data.RankingPositions.Select(p => p.HeroName));
                    Assert.Equal(2, ((IDictionary)EventsWorld.Get(popup, "_spawnedSlots")).Count);
                    // Each row shows its place's rewards: the first gold (1) and gems (2), the second gems.
                    var rows = ((IDictionary<int, QLNewEventRankingSlotBehaviour>)EventsWorld.Get(popup, "_spawnedSlots")).OrderBy(r => r.Key).Select(r => r.Value);
                    Assert.Equal(new[] { new uint[] { 1, 2 }, new uint[] { 2 } },
                        rows.Select(r => r.GetComponentsInChildren<QLItemIcon>().Select(i => i.Item.TemplateID).ToArray()));
                    // The rows' avatars: the look of a hero of the ranking that the device doesn't know is asked for.
                    GameSession.WaitFor("the avatars' request answered", () => session.Server.Requests.Any(r => r.Path == "user/getheroavatars/")
                        && !GameMaster.Network.IsRequestInProgress() && GameMaster.Network.RequestsToSendCount() == 0);
                }
                finally
                {
                    PopupManager.Instance.CloseAllPopups();
                }
            }
        }

        // A quest event's details (its slot on the quests screen's events page) show its quests'
        // requirements; its ranking, opened from them, starts on the tiers' tab; the players' tab's
        // tap marks it and centres its page.
        [Fact]
        public void QuestEventDetailsShowRequirementsAndRankingSwitchesToThePlayersTab()
        {
            using (EventsWorld.Start("Events/data/questevent"))
            {
                GameplaySettings.LastQuestType.Set(QuestType.Event);
                var quests = EventsWorld.Show<QLQuestPanelBehaviour>(SceneSwitcher.GameplayScreen.Quests);
                quests.GetComponentsInChildren<QLQuestEventSlot>().Single().ShowQuestDetails();
                QLQuestEventDetailsPanel details = null;
                GameSession.WaitFor("the quest event's details", () => (details = EventsWorld.Find<QLQuestEventDetailsPanel>()) != null && !GameMaster.Switcher.DuringTransition());

                // Each quest's row shows what it asks for (the server's requirement icons on): its
                // quality's frame among those of any item, gear, parts and orbs, and the equip slot's
                // icon (the part's, the helm's); -1 where none is lit.
                QLQuestEventDetailsSlot[] rows = null;
                GameSession.WaitFor("the event's four quest rows", () => (rows = details.GetComponentsInChildren<QLQuestEventDetailsSlot>()).Length == 4);
                Assert.Equal(new[] { "-1 3 -1 -1 -1", "-1 -1 2 -1 10", "4 -1 -1 -1 2", "-1 -1 -1 2 -1" }, rows
                    .OrderBy(r => ((EventQuest)EventsWorld.Get(r, "_eventQuest")).Quest.ID).Select(row =>
                    {
                        var slot = EventsWorld.Get(row, "_requirementSlot");
                        return string.Join(" ", new[] { "_frames", "_gearFrames", "_partFrames", "_orbFrames", "_listOfSlotIcons" }
                            .Select(f => ((List<UnityEngine.GameObject>)EventsWorld.Get(slot, f)).FindIndex(o => o.activeSelf)));
                    }));
                details.OpenRanking();
                QLQuestEventRankingPanelBehaviour ranking = null;
                GameSession.WaitFor("the quest event's ranking", () => (ranking = EventsWorld.Find<QLQuestEventRankingPanelBehaviour>()) != null
                    && !(bool)EventsWorld.Get(ranking, "_isLoading"));

                var tabs = ((IList)EventsWorld.Get(ranking, "_tabSetups")).Cast<object>().ToList();
                System.Func<IEnumerable<bool>> marks = () => tabs.Select(t => ((SwitchBehaviour)EventsWorld.Get(t, "IsActive")).Value);
                Assert.Equal(new[] { true, false }, marks());
                ((UnityEngine.UI.Button)EventsWorld.Get(tabs[1], "Button")).onClick.Invoke();
                Assert.Equal(new[] { false, true }, marks());
                Assert.Same(((UnityEngine.Component)EventsWorld.Get(ranking, "_rankingScroll")).transform,
                    ((ScrollRectSnap)EventsWorld.Get(ranking, "_tabsSnap")).GetCenteredObject());
            }
        }

        // The battle event screen puts a tile on each of its modes; the event location's tile
        // counts the stars owned and to win over its three difficulties (normal, hard, hell); its
        // multipliers' tab switches to their page.
        [Fact]
        public void BattleEventScreenShowsTheEventLocationsStarsOverItsDifficulties()
        {
            using (EventsWorld.Start())
            {
                var panel = EventsWorld.Show<BattleEventPanelBehaviour>(SceneSwitcher.GameplayScreen.BattleEvent);

                var tile = panel.GetComponentsInChildren<BattleEventModeSlotBehaviour>().Single();
                Assert.Equal(EventMode.EventLocation, tile.GetSingleEventMode.ModeType);
                Assert.Equal("2/9", ((TMPro.TextMeshProUGUI)EventsWorld.Get(tile, "_currentStarsProgress")).text);

                // The multipliers' tab: its tap shows their page instead of the modes' and marks them seen.
                var menu = (TabMenuBehaviour)EventsWorld.Get(panel, "_menu");
                var tabs = (IList)EventsWorld.Get(menu, "_setups");
                ((UnityEngine.UI.Button)EventsWorld.Get(tabs[1], "Button")).onClick.Invoke();
                Assert.Equal(1, menu.CurrentTabId);
                Assert.Equal(new[] { false, true }, tabs.Cast<object>().Select(t => ((SwitchBehaviour)EventsWorld.Get(t, "IsActive")).Value));
                GameSession.WaitFor("the multipliers' page", () => ((UnityEngine.GameObject)EventsWorld.Get(panel, "_multipliersPanel")).activeInHierarchy
                    && !tile.gameObject.activeInHierarchy);
                Assert.Contains(GameMaster.World.EventNew.Id, GameplaySettings.BattleEventMultiplierSeen.Get());
            }
        }
    }
}
