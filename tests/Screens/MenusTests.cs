using System;
using Network.Tests;
using Questland;
using Xunit;

namespace Screens.Tests
{
	public class MenusTests
	{
		/// <summary>
		/// The world shows the bottom menu and the top bar; each button of the bottom menu (its
		/// handler, as the button calls it) opens its screen, its popup, the "more" menu, or, for
		/// the achievements, the sign-in they need first.
		/// </summary>
		[Theory]
		[InlineData("GoToHero", "MainHero")]
		[InlineData("GoToShop", "PremiumShops")]
		[InlineData("GoToQuests", "Quests")]
		[InlineData("GoToCampaign", "BattleMap")]
		[InlineData("ShowMailbox", "Mailbox")]
		[InlineData("ShowOptions", "SetttingsPopup")]
		[InlineData("ShowCommunityPopup", "Community")]
		[InlineData("ShowEarnGemsPopup", "EarnGems")]
		[InlineData("GoToMore", "more")]
		[InlineData("ShowAchievements", "sign-in")]
		public void TheWorldsBottomMenu_OpensWhatEachButtonNames(string handler, string opened)
		{
			using (ScreensWorld.Start())
			{
				var menu = ScreensWorld.BottomMenu();
				var signIn = false;
				Action<bool> signedIn = success => signIn = true;
				SocialLogin.OnAuthenticationFinished += signedIn;
				try
				{
					typeof(QLBottomMenuBehaviour).GetMethod(handler).Invoke(menu, null);
					GameSession.WaitFor(opened + " from the menu's " + handler, () =>
						Enum.TryParse(opened, out SceneSwitcher.GameplayScreen screen) ? GameMaster.Switcher.CurrentScreen == screen && GameMaster.Switcher.GetCurrentPanel() != null
							&& !GameMaster.Switcher.DuringTransition()
						: Enum.TryParse(opened, out PopupType popup) ? PopupManager.Instance.IsPopupVisible(popup)
						: opened == "more" ? menu.transform.Find("_moreMenu/_background").gameObject.activeSelf
						: signIn);
				}
				finally
				{
					SocialLogin.OnAuthenticationFinished -= signedIn;
					PopupManager.Instance.CloseAllPopups();
				}
			}
		}
	}
}
