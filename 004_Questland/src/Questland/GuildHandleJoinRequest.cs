using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Accepts or rejects a hero's request to join the guild; the result is in
	/// /data/guild_join_handle_status.
	/// </summary>
	public class GuildHandleJoinRequest : HTTPRequest
	{
		private readonly int _guildId;
		private readonly int _heroId;
		private readonly bool _accept;

		public GuildHandleJoinRequest(int guildId, int heroId, bool accept) : base(true)
		{
			WaitForServerResponse = true;
			_guildId = guildId;
			_heroId = heroId;
			_accept = accept;
		}

		public override string URL()
		{
			return "guild/handlejoinrequest/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("guild_id", _guildId.ToString());
			form.AddField("hero_id", _heroId.ToString());
			form.AddField("accept", _accept ? "1" : "0");
			return form;
		}
	}
}
