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
				Assert.True(GameSession.RunUntil(() => ScreensWorld.Active<QLFeatureUnlockPopup>() != null));
				var panel = ScreensWorld.Screen<QLDailyDemonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDemon,
					ScreensWorld.Active<QLFeatureUnlockPopup>().OnClickVisit);

				Assert.NotNull(ScreensWorld.Sent(session, "bosses/getdailydemonboss/"));
				Assert.True(GameSession.RunUntil(() => ScreensWorld.Text(panel, "_timerLabel") != ""));
				Assert.StartsWith("1h", ScreensWorld.Text(panel, "_timerLabel"));
			}
		}
	}
}
