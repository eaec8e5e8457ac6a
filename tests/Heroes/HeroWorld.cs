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
		public static GameSession Start()
		{
			var session = new GameSession("Heroes/data");
			Assert.True(session.Send(new ClientCheckStaticDataRequest()).IsSucces());
			Assert.True(session.Send(new ClientInitRequest()).IsSucces());
			return session;
		}
	}
}
