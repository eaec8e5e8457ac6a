using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class EventTests
    {
        private static IEnumerable<SubeventType> Keys(object panel, string field)
        {
            return ((IDictionary)EventsWorld.Get(panel, field)).Keys.Cast<SubeventType>().OrderBy(t => t);
        }

        // The events screen builds its tab menus from the running event; the event's progress
        // and its ranking, fetched from the server, are what the sub-event pages read.
        [Fact]
        public void EventsScreenShowsSubEventsProgressAndRanking()
        {
            using (var session = EventsWorld.Start())
            {
                Prefabs.Register("UUI/UUIEventMarkerNew", typeof(QLEventMarkerBehaviour));
                var panel = EventsWorld.Show<QLNewEventsPanelBehaviour>(SceneSwitcher.GameplayScreen.EventsPanelNew,
                    p => EventsWorld.Set(p, "_bottomButtonPrefab", Prefabs.Create(typeof(QLEventBottomButtonBehaviour))));

                // One tab menu a running tab, the one of higher priority first; each sub-event's
                // page comes from the event's graphics bundle, absent here, so its marker and
                // button are taken down again.
                var tabs = (IDictionary<int, QLEventTabMenuBehaviour>)EventsWorld.Get(panel, "_spawnedTabs");
                Assert.Equal(new[] { 2, 1 }, tabs.OrderBy(t => t.Key).Select(t => ((EventTab)EventsWorld.Get(t.Value, "_eventTab")).Id));
                Assert.Empty(Keys(panel, "_spawnedLoadingPanels"));
                Assert.Empty(Keys(panel, "_spawnedButtons"));
                var eventNew = GameMaster.World.EventNew;
                Assert.Equal(new[] { SubeventType.SpendPremium, SubeventType.TopupPremiumDaily },
                    eventNew.GetTab(1).GetSubEventsForThisTab().Select(s => s.Type));
                Assert.Equal(240, eventNew.Progress.GetSubEventProgress(SubeventType.SpendPremium));

                session.Send(new EventsGetRankingsRequest());

                var ranking = eventNew.Ranking.GetRanking(SubeventType.SpendPremium);
                Assert.Equal(new[] { "Borin", "Aldra" }, ranking.Data.RankingPositions.Select(p => p.HeroName));
            }
        }
    }
}
