using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Removes a member from the guild; the hero's own id means leaving. The result is in
	/// /data/guild_remove_member_status.
	/// </summary>
	public class GuildRemoveMemberRequest : HTTPRequest
	{
		private readonly int _guildId;
		private readonly int _heroId;

		public GuildRemoveMemberRequest(int guildId, int heroId) : base(true)
		{
			WaitForServerResponse = true;
			_guildId = guildId;
			_heroId = heroId;
		}

		public override string URL()
		{
			return "guild/removemember/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("guild_id", _guildId.ToString());
			form.AddField("hero_id", _heroId.ToString());
			return form;
		}
	}
}
