using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using UnityEngine;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class RulesTests
    {
        private static List<object> Alerts()
        {
            return ((System.Collections.IList)EventsWorld.Get(AlertManager.Instance, "_alerts")).Cast<object>().ToList();
        }

        // The alerts shown since the snapshot (alerts shown before may close meanwhile).
        private static int NewAlerts(List<object> before)
        {
            return Alerts().Count(a => !before.Contains(a));
        }

        // A hero below the docks' level: the journey screen is refused with the locked notice.
        [Fact]
        public void LockedFeatureAndEmptyLists()
        {
            using (EventsWorld.Start("Events/data/locked"))
            {
                GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
                var screen = GameMaster.Switcher.CurrentScreen;
                var alerts = Alerts();

                Assert.False(GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Journey));
                Assert.Equal(screen, GameMaster.Switcher.CurrentScreen);
                Assert.Equal(1, NewAlerts(alerts));

                // The journeys' list is replaced whole by the one the server sends, here empty.
                Assert.Equal(0, GameMaster.World.JourneyMissions.Count);
            }
        }

        // A stage whose energy cost is above the hero's energy, or whose lower difficulty is
        // not won yet, is not started; a milestone above the group's points is not claimable, and
        // a reached one is claimed once however often it is tapped.
        [Fact]
        public void StagesAndMilestonesNotReadyAreRefused()
        {
            GameplaySettings.TestDots.Set(false);
            using (var session = EventsWorld.Start())
            {
                var alerts = Alerts();
                var energy = GameMaster.Hero.Stats.Energy;

                GameMaster.Hero.Activity.StartNewBattle(1, 1, BattleMode.Normal, BattleDifficulty.Hell, null);
                GameMaster.Hero.Activity.StartNewBattle(2, 1, BattleMode.Normal, BattleDifficulty.Hard, null);

                Assert.Equal(1, NewAlerts(alerts));
                Assert.Equal(energy, GameMaster.Hero.Stats.Energy);

                var group = GameMaster.World.QuestsGroups.Get(41);
                Assert.False(group.Milestones[1].CanBeClaimed());
                var claims = 0;
                group.Milestones[0].ClaimReward(() => claims++, null);
                group.Milestones[0].ClaimReward(() => claims++, null);
                GameSession.WaitFor("the milestone's claim", () => claims > 0);
                EngineLoop.RunFrame();

                Assert.Equal(1, session.Server.Requests.Count(r => r.Path == "questgroups/milestonecollect/"));
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "battle/battlebegin/");
            }
        }

        // A handler on two event types, taken off one of them by another handler while an event
        // is being raised, still gets the other type's events.
        [Fact]
        public void AHandlerTakenOffOneTypeDuringARaiseKeepsTheOther()
        {
            var events = new GameEventsManager();
            var got = new List<GameEventType>();
            GameEventsManager.GameEventDelegate handler = e => got.Add(e.Type);
            events.AddDelegate(GameEventType.ScreenChanged, handler);
            events.AddDelegate(GameEventType.PopupOpened, handler);
            events.AddDelegate(GameEventType.PopupClosed, e => events.RemoveDelegate(GameEventType.ScreenChanged, handler));

            events.Rise(GameEventType.PopupClosed);
            events.Rise(GameEventType.ScreenChanged);
            events.Rise(GameEventType.PopupOpened);

            Assert.Equal(new[] { GameEventType.PopupOpened }, got);
        }
    }
}
