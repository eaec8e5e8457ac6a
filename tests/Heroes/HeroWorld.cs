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

		public static Session Start()
		{
			var session = new GameSession("Heroes/data");
			PopupManager.Instance.Clear(true, true);
			// A tween manager serves the screens' fades (a test elsewhere may have left the game
			// with none, its own destroyed).
			var tweens = typeof(Tornelia.Stone.TweenBase).Assembly.GetType("Tornelia.Stone.TweensManager", true);
			if (tweens.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null) == null)
				new UnityEngine.GameObject("TweensManager").AddComponent(tweens);
			// The entities read the game's own data root (a test of the data entities may have left
			// them pointed at one of its own).
			DataEntity.InterEntity.DataRoot = Di.Resolve<IDataRoot>().Instance;
			// The tutorial layer of the game's scene (no tutorial runs for this hero).
			if (QLTutorialManager.Instance == null)
				UnityEngine.Prefabs.Create(typeof(QLTutorialManager)).SetActive(true);
			Assert.True(session.Send(new ClientCheckStaticDataRequest()).IsSucces());
			// A fresh start: items an earlier test's answers added are dropped, the init's items come back.
			foreach (var item in System.Linq.Enumerable.ToList(GameMaster.World.Items.GetAllItems()))
				if (item.ID >= 9100)
					GameMaster.World.Items.RemoveItem(item.ID);
			Assert.True(session.Send(new ClientInitRequest()).IsSucces());
			// The frames after the answer, where the parsers' next-frame events (inventory changed) go out.
			for (int i = 0; i < 3; i++)
				UnityEngine.EngineLoop.RunFrame();
			return new Session { Game = session };
		}
	}
}
