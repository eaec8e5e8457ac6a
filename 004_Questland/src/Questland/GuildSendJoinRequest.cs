using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Asks to join a guild: a public guild takes the hero at once, a private one files the request
	/// for its officers. The result is in /data/guild_join_send_status.
	/// </summary>
	public class GuildSendJoinRequest : HTTPRequest
	{
		private readonly int _guildId;

		public GuildSendJoinRequest(int guildId) : base(true)
		{
			WaitForServerResponse = true;
			_guildId = guildId;
		}

		public override string URL()
		{
			return "guild/sendjoinrequest/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("guild_id", _guildId.ToString());
			return form;
		}
	}
}
