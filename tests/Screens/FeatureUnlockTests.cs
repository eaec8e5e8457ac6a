using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class FeatureUnlockTests
	{
		[Fact]
		public void LevellingUpToTheDailyDungeonsLevel_OpensItsUnlockPopup_WhoseVisitOpensTheDailyDungeon()
		{
			using (var session = ScreensWorld.Start())
			{
				ScreensWorld.BottomMenu();
				// The quest's claim answer raises the hero to level 13, where the daily dungeon unlocks.
				Assert.True(session.Send(new QuestsCollectRequest(71)).IsSucces());
				Assert.True(GameSession.RunUntil(() => ScreensWorld.Active<QLLevelUpPopupBehaviour>() != null));
				var levelUp = ScreensWorld.Active<QLLevelUpPopupBehaviour>();
				Assert.Equal("13", ScreensWorld.Text(levelUp, "_levelValue"));
				Assert.NotNull(levelUp.GetComponentInChildren<QLRewardPopupSlot>());

				levelUp.OnClickClaim();
				Assert.True(GameSession.RunUntil(() => ScreensWorld.Active<QLFeatureUnlockPopup>() != null));
				ScreensWorld.Screen<QLDailyDungeonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDungeon,
					ScreensWorld.Active<QLFeatureUnlockPopup>().OnClickVisit);
				Assert.NotNull(ScreensWorld.Sent(session, "bosses/getdailydungeonboss/"));
			}
		}
	}
}
