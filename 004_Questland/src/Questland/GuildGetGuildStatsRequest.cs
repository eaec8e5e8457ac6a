using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Fetches the members' statistics of the hero's guild into /data/guild_stats.
	/// </summary>
	public class GuildGetGuildStatsRequest : HTTPRequest
	{
		public GuildGetGuildStatsRequest() : base(true)
		{
			WaitForServerResponse = true;
		}

		public override string URL()
		{
			return "guild/getguildstats/";
		}
	}
}
