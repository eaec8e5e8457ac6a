using System.Collections.Generic;
using Network.Tests;
using Questland;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using UnityEngine;
using Xunit;

namespace Screens.Tests
{
	public class PortraitTests
	{
		[Fact]
		public void AHerosPortrait_IsComposedByTheAvatarsManager_AndReachesItsRequester()
		{
			using (var session = ScreensWorld.Start())
			{
				// The loading screen's part: the asset list that the static data names. The hair's pack
				// (a picture) is one the device stored in an earlier session.
				GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
				var listed = false;
				GameMaster.Resources.DownloadAssetsList(ok => listed = true, Settings.Instance.NewAssetsCRC.Get());
				Assert.True(GameSession.RunUntil(() => listed));
				var pack = new Texture2D(8, 8).EncodeToPNG();
				FileStorage.Default.SaveFile("storage/" + GameMaster.Resources.GetAssetBundleInfo(4701).FileName, pack, 0, pack.Length, null, false, false);

				// Brann's look comes with the server's avatars answer; the default portrait comes first.
				var portraits = new List<Texture2D>();
				HeroAvatarGetter.GetAvatar(930, portraits.Add, portraits);
				Assert.True(GameSession.RunUntil(() => portraits.Count == 2));
				Assert.Equal(128, portraits[1].width);
				Assert.NotNull(ScreensWorld.Sent(session, "user/getheroavatars/"));
			}
		}
	}
}
