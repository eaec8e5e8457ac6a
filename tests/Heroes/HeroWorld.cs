using Network.Tests;
using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>
	/// The hero's world as the game fills it at start: the static data the game checks
	/// (templates, recipes, sets, config) and the client's init (the hero and her items),
	/// both answered from Heroes/data and read by the game's own parsers.
	/// </summary>
	public static class HeroWorld
	{
		/// <summary>The text of a panel's child named as the panel's field.</summary>
		public static string Text(UnityEngine.GameObject panel, string child)
		{
			return panel.transform.Find(child).GetComponent<TMPro.TextMeshProUGUI>().text;
		}

		/// <summary>The game joined to the stand-in server answering from Heroes/data.</summary>
		public sealed class Session : System.IDisposable
		{
			public GameSession Game;
			public GameServerStandIn.LocalGameServer Server => Game.Server;
			public T Send<T>(T request) where T : Tornelia.Stone.Network.HTTPRequest => Game.Send(request);

			/// <summary>Lets the requests still on their way get their answers before the server goes.</summary>
			public void Dispose()
			{
				GameSession.RunUntil(() => !GameMaster.Network.IsRequestInProgress() && GameMaster.Network.RequestsToSendCount() == 0, 3);
				Game.Dispose();
			}
		}

		/// <summary>The object a script's serialized field holds.</summary>
		public static T Get<T>(object script, string field)
		{
			return (T)GameStart.Placeholders.Get(script, field);
		}

		/// <summary>Shows the screen through the switcher and returns its script once it is shown.</summary>
		public static T ShowScreen<T>(SceneSwitcher.GameplayScreen screen) where T : UnityEngine.MonoBehaviour
		{
			// A switch left hanging (a screen of an earlier test) would hold this one back.
			GameMaster.Switcher.CancelScreenChange();
			GameMaster.Switcher.ShowScreen(screen);
			T panel = null;
			GameSession.WaitFor("the screen " + screen, () => (panel = System.Linq.Enumerable.FirstOrDefault(UnityEngine.Object.FindObjectsOfType<T>(), p => p.gameObject.activeInHierarchy)) != null
				&& !GameMaster.Switcher.DuringTransition());
			return panel;
		}

		/// <summary>Leaves the screen shown for an empty one, as the switcher does.</summary>
		public static void LeaveScreen()
		{
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
			GameSession.WaitFor("the empty screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty && !GameMaster.Switcher.DuringTransition());
		}

		/// <summary>The game joined to the stand-in server answering from Heroes/data, or a data folder of its own.</summary>
		public static Session Start(string data = "Heroes/data")
		{
			var session = new GameSession(data);
			PopupManager.Instance.Clear(true, true);
			// The entities read the game's own data root (a test of the data entities may have left
			// them pointed at one of its own).
			DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
			Assert.True(session.Send(new ClientCheckStaticDataRequest()).IsSucces());
			// A fresh start: items an earlier test's answers added are dropped, the init's items come back.
			foreach (var item in System.Linq.Enumerable.ToList(GameMaster.World.Items.GetAllItems()))
				if (item.ID >= 9100)
					GameMaster.World.Items.RemoveItem(item.ID);
			// Other heroes' profiles an earlier test fetched are dropped too: the game asks for them again.
			GameMaster.World.HeroProfiles.RemoveAllObjects();
			Assert.True(session.Send(new ClientInitRequest()).IsSucces());
			// The frames after the answer, where the parsers' next-frame events (inventory changed) go out.
			for (int i = 0; i < 3; i++)
				UnityEngine.EngineLoop.RunFrame();
			return new Session { Game = session };
		}
	}
}
