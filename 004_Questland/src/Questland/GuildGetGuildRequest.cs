using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Fetches one guild with its members and join requests; the answer lands in
	/// /data/guilds_list/ID.
	/// </summary>
	public class GuildGetGuildRequest : HTTPRequest
	{
		private readonly int _guildId;

		public GuildGetGuildRequest(int guildId) : base(true)
		{
			WaitForServerResponse = true;
			_guildId = guildId;
		}

		public override string URL()
		{
			return "guild/getguild/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("guild_id", _guildId.ToString());
			return form;
		}
	}
}
