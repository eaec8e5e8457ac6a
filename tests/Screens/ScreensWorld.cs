using System.Linq;
using System.Reflection;
using Tornelia.Stone.Utils;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The screens' tests' world: the game joined to the stand-in server answering from Screens/data
	/// (Aldra, a dwarf of level 12, her forge, chests, arena and event), the static data and the client's init
	/// read by the game's own parsers, and screens, popups and the heroes' bodies loaded by the game
	/// from the start program's blank prefabs.
	/// </summary>
	internal static class ScreensWorld
	{
		public static GameSession Start(string dataFolder = "Screens/data")
		{
			var session = new GameSession(dataFolder);
			PopupManager.Instance.CleanQueuedPopups();
			PopupManager.Instance.CloseAllPopups();
			// The screens' fades run on tweens (a test elsewhere may have left the game with none).
			var tweens = typeof(Tornelia.Stone.TweenBase).Assembly.GetType("Tornelia.Stone.TweensManager", true);
			if (tweens.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
				new GameObject("TweensManager").AddComponent(tweens);
			DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
			// What the loading screen does: the start-up assets, the menus among them.
			InitialAssetsPreloader.PreloadAssets();
			GameSession.WaitFor("the preloaded assets", () => InitialAssetsPreloader.AreAllAssetsPreloaded);
			GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
			if (GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty))
				GameSession.WaitFor("the empty screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty && !GameMaster.Switcher.DuringTransition());
			Assert.True(session.Send(new ClientCheckStaticDataRequest()).IsSucces());
			// Items an earlier test's answers added are dropped; the init's come back.
			foreach (var item in GameMaster.World.Items.GetAllItems().ToList())
				if (item.ID >= 9100)
					GameMaster.World.Items.RemoveItem(item.ID);
			Assert.True(session.Send(new ClientInitRequest()).IsSucces());
			for (int i = 0; i < 3; i++)
				EngineLoop.RunFrame();
			return session;
		}

		/// <summary>The loading screen's part: the asset list that the static data names.</summary>
		public static void ListAssets()
		{
			GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
			var listed = false;
			GameMaster.Resources.DownloadAssetsList(ok => listed = true, Settings.Instance.NewAssetsCRC.Get());
			GameSession.WaitFor("the asset list", () => listed);
		}

		/// <summary>Runs the caller and returns the screen's panel once shown.</summary>
		public static T Screen<T>(SceneSwitcher.GameplayScreen screen, System.Action caller) where T : Component
		{
			GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
			caller();
			GameSession.WaitFor("the screen " + screen, () => GameMaster.Switcher.CurrentScreen == screen && GameMaster.Switcher.GetCurrentPanel() != null
				&& !GameMaster.Switcher.DuringTransition());
			return GameMaster.Switcher.GetCurrentPanel().GetComponent<T>();
		}

		/// <summary>Goes to the world, which shows the menus; returns the bottom menu.</summary>
		public static QLBottomMenuBehaviour BottomMenu()
		{
			Screen<QLWorldPanelBehaviour>(SceneSwitcher.GameplayScreen.World, GameMaster.Switcher.ShowExploreScreen);
			Assert.True(QLInterfaceLoader.BottomMenuEnabled && QLInterfaceLoader.TopMenuEnabled);
			return QLInterfaceLoader.BottomMenu;
		}

		public static T Active<T>() where T : Component
		{
			return Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
		}

		/// <summary>Runs frames until the server got a request of that path; returns the last one.</summary>
		public static GameServerStandIn.ServerRequest Sent(GameSession session, string path)
		{
			GameSession.WaitFor("the " + path + " request", () => session.Server.Requests.Any(r => r.Path == path));
			return session.Server.Requests.LastOrDefault(r => r.Path == path);
		}

		public static string Text(Component panel, string child)
		{
			return panel.transform.Find(child).GetComponent<TMPro.TextMeshProUGUI>().text;
		}
	}
}
