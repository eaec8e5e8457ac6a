using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Sets a member's guild rank ("owner" hands the guild over); the result is in
	/// /data/guild_edit_member_status or, for the owner, /data/guild_ownership_status.
	/// </summary>
	public class GuildEditMemberRequest : HTTPRequest
	{
		private readonly int _guildId;
		private readonly int _heroId;
		private readonly GuildRankType _rank;

		public GuildEditMemberRequest(int guildId, int heroId, GuildRankType rank) : base(true)
		{
			WaitForServerResponse = true;
			_guildId = guildId;
			_heroId = heroId;
			_rank = rank;
		}

		public override string URL()
		{
			return _rank == GuildRankType.Owner ? "guild/giveownership/" : "guild/editmember/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("guild_id", _guildId.ToString());
			form.AddField("hero_id", _heroId.ToString());
			form.AddField("rank", _rank.ToString().ToLowerInvariant());
			return form;
		}
	}
}
