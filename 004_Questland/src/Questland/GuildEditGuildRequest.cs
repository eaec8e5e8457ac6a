using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Changes the profile, requirements and banner of the hero's guild; the result, when the
	/// server sends one, is in /data/guild_edit_status.
	/// </summary>
	public class GuildEditGuildRequest : GuildCreateGuildRequest
	{
		private readonly int _guildId;

		public GuildEditGuildRequest(int guildId, string name, string shortName, string description, bool isPrivate,
			string countryCode, int minHeroLevel, int minHeroPower, int minVipLevel, List<int> bannerTemplates)
			: base(name, shortName, description, isPrivate, countryCode, minHeroLevel, minHeroPower, minVipLevel, bannerTemplates)
		{
			_guildId = guildId;
		}

		public override string URL()
		{
			return "guild/editguild/";
		}

		public override StoneWWWForm POSTParams()
		{
			StoneWWWForm form = base.POSTParams();
			form.AddField("guild_id", _guildId.ToString());
			return form;
		}
	}
}
