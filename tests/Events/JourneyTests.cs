/*
 * Plays one journey through the docks screen against the test server. A mission is started from
 * its slot, and the test waits until GameMaster's journey list reports it done. It then claims the
 * mission and checks the requests sent, the gold gained, the remaining missions and the completed
 * counter. The session is disposed at the end of the using block.
 */
using System.Linq;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class JourneyTests
    {
        private static QLJourneyMissionBehaviour Slot(QLJourneyPanelBehaviour panel, int index)
        {
            // Slots are found by the names of their spawned objects, "z" + index +
            // "z.spawnedMission", with inactive children included.
            return panel.GetComponentsInChildren<QLJourneyMissionBehaviour>(true)
                .First(s => s.gameObject.name == "z" + index + "z.spawnedMission");
        }

        // The docks screen lists the journeys; a ship sent on the one-second mission comes back,
        // and its reward is claimed and the mission collected.
        [Fact]
        public void ShipSentOnAMissionReturnsAndIsCollected()
        {
            using (var session = EventsWorld.Start())
            {
                var panel = EventsWorld.Show<QLJourneyPanelBehaviour>(SceneSwitcher.GameplayScreen.Journey);
                // The counter starts at three of five completed.
                Assert.Equal("3/5", ((TMPro.TextMeshProUGUI)EventsWorld.Get(panel, "_completedJourneysCounter")).text);

                Slot(panel, 0).OnClickStartButton();
                Network.Tests.GameSession.WaitFor("the ship's return", () => GameMaster.World.JourneyMissions.IsJourneyDone());
                var gold = GameMaster.Hero.Stats.Money.Basic;
                // The slot is looked up again after the return rather than reusing the reference
                // taken before the start.
                var returned = Slot(panel, 0);
                Assert.True(((QLButtonLoader)EventsWorld.Get(returned, "_collectButton")).IsEnabled);
                returned.OnClickClaimButton();
                Network.Tests.GameSession.WaitFor("the journey/collect/ request", () => session.Server.Requests.Any(r => r.Path == "journey/collect/"));

                var sent = session.Server.Requests.Where(r => r.Path.StartsWith("journey/")).ToList();
                Assert.Equal(new[] { "journey/start/", "journey/collect/" }, sent.Select(r => r.Path));
                // Both requests name journey 31, the mission started from slot 0.
                Assert.All(sent, r => Assert.Equal("31", r.Fields["journeyID"]));
                // Collecting added 200 basic gold.
                Assert.Equal(gold + 200, GameMaster.Hero.Stats.Money.Basic);
                // Only mission 32 is left after the collect.
                Assert.Equal(new uint[] { 32 }, GameMaster.World.JourneyMissions.GetAll().Select(m => m.ID));
                Assert.Equal("4/5", ((TMPro.TextMeshProUGUI)EventsWorld.Get(panel, "_completedJourneysCounter")).text);
            }
        }
    }
}
