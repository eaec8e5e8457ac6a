using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class OptionsTests
	{
		/// <summary>
		/// The bottom menu's options button opens the settings popup (no screen of its own); a
		/// notification option switched there is sent packed with the others.
		/// </summary>
		[Fact]
		public void TheBottomMenusOptions_SwitchThePrivateChatNotifications_AndSendTheOptions()
		{
			using (var session = ScreensWorld.Start())
			{
				var menu = ScreensWorld.BottomMenu();
				Assert.True(GameMaster.Hero.Stats.Options.Get(HeroOptions.OptionType.GuildNotification));

				menu.ShowOptions();
				GameSession.WaitFor("the settings popup", () => ScreensWorld.Active<QLSettingsPopupBehaviour>() != null);
				ScreensWorld.Active<QLSettingsPopupBehaviour>().TogglePrivateChatNotifications();

				Assert.Equal("3", ScreensWorld.Sent(session, "user/setoptions/").Fields["bits"]);
				Assert.True(GameMaster.Hero.Stats.Options.Get(HeroOptions.OptionType.PrivateChatNotification));
			}
		}
	}
}
