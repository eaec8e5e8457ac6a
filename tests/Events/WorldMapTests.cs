using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Events.Tests
{
    public class WorldMapTests
    {
        // The battle map puts a button on each location of the world; a stage is chosen as the
        // player does: the location's button opens its stages, the first stage's slot its details,
        // and the details' fight button schedules the stage's battle and opens the battle screen.
        [Fact]
        public void MapShowsLocationsAndAStageIsChosen()
        {
            // The classic battles' locations (the battle tests may leave the test-dots battles on).
            GameplaySettings.TestDots.Set(false);
            using (EventsWorld.Start())
            {
                var map = EventsWorld.Show<QLBattleMapBehaviour>(SceneSwitcher.GameplayScreen.BattleMap);
                var buttons = map.GetComponentsInChildren<QLBattleButtonBehaviour>(true);
                Assert.Equal(new[] { "WHISPERING FOREST", "BLACK SWAMP" },
                    buttons.Select(b => ((TMPro.TextMeshProUGUI)EventsWorld.Get(b, "_locationName")).text));

                // The swamp's first stage is not open yet: its button is locked.
                Assert.Equal(new[] { false, true }, buttons.Select(b => ((Component)EventsWorld.Get(b, "_iconLocked")).gameObject.activeSelf));

                try
                {
                    buttons[0].ButtonSelected();
                    // The stage lists settle on their popup (they hand it their reward particles).
                    QLStageListPopup stages = null;
                    GameSession.WaitFor("the stage list", () => (stages = EventsWorld.Find<QLStageListPopup>()) != null
                        && stages.ObjectsToMoveFromCameraOnHide.Count > 0);
                    stages.GetComponentsInChildren<QLStageSlotBehaviour>().First().ShowStageInfo();
                    QLStageSlotBigBehaviour details = null;
                    GameSession.WaitFor("the stage's details", () => (details = EventsWorld.Find<QLStageSlotBigBehaviour>()) != null);
                    Assert.Equal(1, details.GetStageNumber());
                    details.StartBattle();

                    var scheduled = GameMaster.Hero.Activity.ScheduledBattle;
                    Assert.Equal((1, 1, BattleDifficulty.Normal), (scheduled.LocationID, scheduled.StageNumber, scheduled.Difficulty));
                    Assert.False(PopupManager.Instance.IsPopupVisible(PopupType.BattleStages));
                    GameSession.WaitFor("the battle screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle);
                }
                finally
                {
                    // The battle itself is left to the battle screen: the switch is aborted as a reload aborts it.
                    GameMaster.Switcher.CancelScreenChange();
                    GameMaster.Hero.Activity.ScheduledBattle = null;
                    PopupManager.Instance.CloseAllPopups();
                }
            }
        }
    }
}
