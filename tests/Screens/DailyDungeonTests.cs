/*
 * Opening the daily dungeon through the switcher's GoToFeature must send
 * bosses/getdailydungeonboss/ and fill the panel's timer, which starts with "1h".
 */
using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class DailyDungeonTests
	{
		[Fact]
		public void TheDailyDungeon_AsksForTheDaysBoss_AndCountsDownToTheNext()
		{
			using (var session = ScreensWorld.Start())
			{
				// The panel is reached through GoToFeature, not through ShowScreen.
				var panel = ScreensWorld.Screen<QLDailyDungeonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDungeon,
					() => GameMaster.Switcher.GoToFeature(FeatureType.DailyDungeon));

				Assert.NotNull(ScreensWorld.Sent(session, "bosses/getdailydungeonboss/"));
				GameSession.WaitFor("the boss's timer", () => ScreensWorld.Text(panel, "_timerLabel") != "");
				Assert.StartsWith("1h", ScreensWorld.Text(panel, "_timerLabel"));
			}
		}
	}
}
