using System.Linq;
using Network.Tests;
using Questland;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameStart.Placeholders;

namespace Screens.Tests
{
	public class NewsTests
	{
		/// <summary>
		/// The server's news (Screens/data/news: three carousel tops and a feed story, their picture in
		/// the asset list) open the news popup on arrival in the world; each move of the carousel marks
		/// the top it shows as seen, and its dot loses the new top's colour.
		/// </summary>
		[Fact]
		public void NewsFromTheServer_OpenTheNewsPopupInTheWorld_WhoseCarouselMarksEachTopItShows()
		{
			using (var session = ScreensWorld.Start())
			{
				// The asset list, which names the news' picture.
				ScreensWorld.ListAssets();
				GameplaySettings.NewsTopSeen.Delete();
				GameplaySettings.NewsTopForcedOpen.Delete();
				// The news come with the client's init from a server of their own; the game goes back to
				// the screens' server.
				using (var news = new GameSession("Screens/data/news"))
					Assert.True(news.Send(new ClientInitRequest()).IsSucces());
				GameStart.Program.PointGameAtServer(session.Server.Address);

				ScreensWorld.Screen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World, GameMaster.Switcher.ShowExploreScreen);
				QLNewsPopup popup = null;
				GameSession.WaitFor("the news popup", () => PopupManager.Instance.IsPopupVisible(PopupType.News)
					&& (popup = ScreensWorld.Active<QLNewsPopup>()) != null);
				try
				{
					Assert.Equal("The Frost Fair opens", ((TMPro.TextMeshProUGUI)Get(popup.GetComponentInChildren<QLNewsLink>(), "_titleLabel")).text);
					Assert.Equal(5, ((RectTransform)Get(popup, "_carouselParent")).childCount);
					var dots = (Transform[])Get(popup, "_dotButtons");
					Assert.Equal(new[] { true, true, true, false, false }, dots.Select(d => d.gameObject.activeSelf));
					var tops = GameMaster.World.NewsCarousel.ObtainTops;
					for (int i = 0; i < tops.Count; i++)
					{
						if (i > 0)
							popup.OnClickNextCarouselButton();
						GameSession.WaitFor("top " + tops[i].ID + " seen", () => !tops[i].IsNew);
						Assert.Equal((Color)Get(popup, "_colorDotOthers"), dots[i].GetComponent<Image>().color);
						Assert.All(dots.Skip(i + 1).Take(tops.Count - i - 1), d => Assert.Equal((Color)Get(popup, "_newTopArrowColor"), d.GetComponent<Image>().color));
					}
					// Past the last top the carousel comes round to the first.
					popup.OnClickNextCarouselButton();
					GameSession.WaitFor("the first top again", () => ((ScrollRectSnap)Get(popup, "_carouselSnap")).GetCurrentIndex() == 1);
					Assert.Equal(new[] { 81, 82, 83 }, GameplaySettings.NewsTopSeen.Get().OrderBy(id => id));
				}
				finally
				{
					PopupManager.Instance.CloseAllPopups();
					// The news leave the world with their server.
					GameMaster.World.NewsCarousel.Clean();
					GameMaster.World.NewsFeed.Clean();
				}
			}
		}
	}
}
