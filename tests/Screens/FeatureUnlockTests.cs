/*
 * Claiming quest 71 raises the hero to level 13 and opens the level-up popup with a reward slot.
 * Its claim opens the daily dungeon's feature unlock popup, whose visit button opens the daily
 * dungeon and sends its boss request.
 */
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
				// The bottom menu is brought up first, before the quest's claim is sent.
				ScreensWorld.BottomMenu();
				// The quest's claim answer raises the hero to level 13, where the daily dungeon unlocks.
				Assert.True(session.Send(new QuestsCollectRequest(71)).IsSucces());
				GameSession.WaitFor("the level-up popup", () => ScreensWorld.Active<QLLevelUpPopupBehaviour>() != null);
				var levelUp = ScreensWorld.Active<QLLevelUpPopupBehaviour>();
				Assert.Equal("13", ScreensWorld.Text(levelUp, "_levelValue"));
				Assert.NotNull(levelUp.GetComponentInChildren<QLRewardPopupSlot>());

				// Claiming the level-up rewards is what leads on to the feature unlock popup.
				levelUp.OnClickClaim();
				GameSession.WaitFor("the feature unlock popup", () => ScreensWorld.Active<QLFeatureUnlockPopup>() != null);
				ScreensWorld.Screen<QLDailyDungeonPanelBehaviour>(SceneSwitcher.GameplayScreen.DailyDungeon,
					ScreensWorld.Active<QLFeatureUnlockPopup>().OnClickVisit);
				Assert.NotNull(ScreensWorld.Sent(session, "bosses/getdailydungeonboss/"));
			}
		}
	}
}
