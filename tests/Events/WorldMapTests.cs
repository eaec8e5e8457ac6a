using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class WorldMapTests
    {
        // The battle map puts a button on each location of the world; a stage of a location is
        // started as the stage list's fight button does, paid in energy.
        [Fact]
        public void MapShowsLocationsAndAStageStarts()
        {
            // The classic battles' locations (the battle tests may leave the test-dots battles on).
            GameplaySettings.TestDots.Set(false);
            using (var session = EventsWorld.Start())
            {
                var map = EventsWorld.Show<QLBattleMapBehaviour>(SceneSwitcher.GameplayScreen.BattleMap,
                    p =>
                    {
                        // A location button with its three star rewards.
                        var button = Prefabs.Create(typeof(QLBattleButtonBehaviour));
                        EventsWorld.Set(button.GetComponent<QLBattleButtonBehaviour>(), "_lockImages", Enumerable.Range(0, 3)
                            .Select(i => new GameObject("lock" + i).AddComponent<UnityEngine.UI.Image>()).ToList());
                        EventsWorld.Set(button.GetComponent<QLBattleButtonBehaviour>(), "_collectedIcons", Enumerable.Range(0, 3)
                            .Select(i => new GameObject("collected" + i)).ToList());
                        EventsWorld.Set(p, "_buttonTemplate", button);
                        // The difficulty panel's six skulls.
                        EventsWorld.Set(p, "_skullList", Enumerable.Range(0, 6)
                            .Select(i => new GameObject("skull" + i).AddComponent<UnityEngine.UI.Image>()).ToList());
                    });
                var buttons = map.GetComponentsInChildren<QLBattleButtonBehaviour>(true);
                Assert.Equal(new[] { "WHISPERING FOREST", "BLACK SWAMP" },
                    buttons.Select(b => ((TMPro.TextMeshProUGUI)EventsWorld.Get(b, "_locationName")).text));

                // The swamp's first stage is not open yet: its button is locked.
                Assert.Equal(new[] { false, true }, buttons.Select(b => ((Component)EventsWorld.Get(b, "_iconLocked")).gameObject.activeSelf));

                var started = false;
                GameMaster.Hero.Activity.StartNewBattle(1, 1, BattleMode.Normal, BattleDifficulty.Normal, () => started = true);
                GameSession.RunUntil(() => started, 3);

                var begin = session.Server.Requests.Single(r => r.Path == "battle/battlebegin/");
                Assert.Equal("1", begin.Fields["locationID"]);
                Assert.Equal("1", begin.Fields["stageNO"]);
                Assert.Equal(1, GameMaster.Hero.Stats.Energy);
            }
        }
    }
}
