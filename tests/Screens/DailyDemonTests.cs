/*
 * Showing the daily demon's feature unlock popup and pressing its visit button must open the daily
 * demon screen. That screen sends bosses/getdailydemonboss/ and fills a timer that starts with
 * "1h".
 */
using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class DailyDemonTests
	{
		[Fact]
		public void TheDailyDemonsFeatureUnlock_OpensTheDailyDemon_WhichAsksForTheDaysDemonBoss()
		{
			using (var session = ScreensWorld.Start())
			{
				PopupManager.Instance.ShowPopup(PopupType.FeatureUnlock, FeatureType.DailyDemon);
				GameSession.WaitFor("the feature unlock popup", () => ScreensWorld.Active<QLFeatureUnlockPopup>() != null);
				// OnClickVisit is passed as the action that opens the screen; Screen then waits
				// for the panel.
				var panel = ScreensWorld.Screen<QLDailyDemonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDemon,
					ScreensWorld.Active<QLFeatureUnlockPopup>().OnClickVisit);

				Assert.NotNull(ScreensWorld.Sent(session, "bosses/getdailydemonboss/"));
				// The timer label starts empty and is filled once the boss's answer arrives.
				GameSession.WaitFor("the boss's timer", () => ScreensWorld.Text(panel, "_timerLabel") != "");
				Assert.StartsWith("1h", ScreensWorld.Text(panel, "_timerLabel"));
			}
		}
	}
}
