using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Raises the hero's fame level in the guild tent; the new level comes back in the hero's data.
	/// </summary>
	public class GuildFameLevelUpgradeRequest : HTTPRequest
	{
		public GuildFameLevelUpgradeRequest() : base(true)
		{
			WaitForServerResponse = true;
		}

		public override string URL()
		{
			return "guild/famelevelupgrade/";
		}
	}
}
