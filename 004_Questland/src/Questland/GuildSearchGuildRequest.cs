/*
 * Builds the POST to guild/searchguild/ from a name and filter values fixed at construction, and
 * waits for the server response. Every field goes as text: null strings as empty, numbers as
 * decimals, and the two flags as "1" or "0".
 */
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Searches guilds by name and filter; the found guilds land in /data/guilds_list and their
	/// ids, in order, in /data/guilds_search_indices.
	/// </summary>
	public class GuildSearchGuildRequest : HTTPRequest
	{
		private readonly string _name;
		private readonly GuildType _type;
		private readonly string _country;
		private readonly int _level;
		private readonly int _reqHeroLevel;
		private readonly int _reqHeroPower;
		private readonly int _reqVipLevel;
		private readonly bool _includeFull;
		private readonly bool _refresh;

		public GuildSearchGuildRequest(string name, GuildType type, string country, int level, int reqHeroLevel,
			int reqHeroPower, int reqVipLevel, bool includeFull, bool refresh) : base(true)
		{
			WaitForServerResponse = true;
			_name = name;
			_type = type;
			_country = country;
			_level = level;
			_reqHeroLevel = reqHeroLevel;
			_reqHeroPower = reqHeroPower;
			_reqVipLevel = reqVipLevel;
			_includeFull = includeFull;
			_refresh = refresh;
		}

		public override string URL()
		{
			return "guild/searchguild/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("name", _name ?? string.Empty);
			// The type is a flag set: 1 public, 2 private, 3 both.
			form.AddField("type", ((int)_type).ToString());
			form.AddField("country", _country ?? string.Empty);
			// Each numeric filter is sent without a check, so a caller passing 0 sends level=0 and
			// leaves its meaning to the server.
			form.AddField("level", _level.ToString());
			form.AddField("req_hero_level", _reqHeroLevel.ToString());
			form.AddField("req_hero_power", _reqHeroPower.ToString());
			form.AddField("req_vip_level", _reqVipLevel.ToString());
			form.AddField("include_full", _includeFull ? "1" : "0");
			// refresh is its own field, separate from the search values above it, and is sent even
			// when false.
			form.AddField("refresh", _refresh ? "1" : "0");
			return form;
		}
	}
}
