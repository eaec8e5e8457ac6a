using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Screens.Tests
{
	public class PortraitTests
	{
		[Fact]
		public void AHerosHairPackOnlyOnTheServer_IsDownloadedAndStored_AndHisPortraitIsComposedIntoTheChatStrip()
		{
			using (var session = ScreensWorld.Start())
			{
				// The asset list; the hair's pack (a picture) is on the server only.
				ScreensWorld.ListAssets();

				// The world's chat strip shows the global chat's newest message, from Brann, whose look
				// comes with the chat's answer.
				var world = ScreensWorld.Screen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World, GameMaster.Switcher.ShowExploreScreen);
				var loaded = false;
				Di.Resolve<Chat>().LazyLoad(0, Chat.KIND_GLOBAL, "0", true, (success, error, count) => loaded = success);
				GameSession.WaitFor("the global chat's messages", () => loaded);

				// His avatar starts as the default portrait, then gets the one composed from the pack.
				var image = (RawImage)GameStart.Placeholders.Get(world.GetComponentInChildren<QLChatMinimizedBehaviour>(true)
					.GetComponentInChildren<QLHeroInfoAvatarBehaviour>(true), "_rawImage");
				GameSession.WaitFor("the sender's portrait", () => image.texture != null && image.texture.width == 128);
				Assert.NotNull(ScreensWorld.Sent(session, "assets/bundles/471/"));
				Assert.True(GameMaster.Resources.HasCachedAssetBundle(4701));
			}
		}
	}
}
