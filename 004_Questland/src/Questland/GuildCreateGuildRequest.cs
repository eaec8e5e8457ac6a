/*
 * Builds the POST to guild/createguild/ from the guild settings passed to the constructor, turning
 * every value into a string field. Null strings are sent as empty, the private flag as "1" or "0",
 * and the three minimums as decimal text.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Founds a guild with the hero as owner; the result is in /data/guild_create_status.
	/// </summary>
	public class GuildCreateGuildRequest : HTTPRequest
	{
		/// <summary>
		/// These fields are protected, so a subclass can read the settings when it builds its own
		/// form.
		/// </summary>
		protected readonly string Name;
		protected readonly string ShortName;
		protected readonly string Description;
		protected readonly bool IsPrivate;
		protected readonly string CountryCode;
		protected readonly int MinHeroLevel;
		protected readonly int MinHeroPower;
		protected readonly int MinVipLevel;
		protected readonly List<int> BannerTemplates;

		public GuildCreateGuildRequest(string name, string shortName, string description, bool isPrivate,
			string countryCode, int minHeroLevel, int minHeroPower, int minVipLevel, List<int> bannerTemplates) : base(true)
		{
			WaitForServerResponse = true;
			Name = name;
			ShortName = shortName;
			Description = description;
			IsPrivate = isPrivate;
			CountryCode = countryCode;
			MinHeroLevel = minHeroLevel;
			MinHeroPower = minHeroPower;
			MinVipLevel = minVipLevel;
			// The banner list is kept by reference, so changes the caller makes to it later still
			// reach the form.
			BannerTemplates = bannerTemplates;
		}

		public override string URL()
		{
			return "guild/createguild/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField("name", Name ?? string.Empty);
			form.AddField("sname", ShortName ?? string.Empty);
			form.AddField("desc", Description ?? string.Empty);
			form.AddField("private", IsPrivate ? "1" : "0");
			form.AddField("country", CountryCode ?? string.Empty);
			// With MinHeroLevel 25 this sends req_hero_level=25; zero and negative values are also
			// sent, unchecked.
			form.AddField("req_hero_level", MinHeroLevel.ToString());
			form.AddField("req_hero_power", MinHeroPower.ToString());
			form.AddField("req_vip_level", MinVipLevel.ToString());
			// The banner goes as a comma list of template ids, e.g. "501,502,610".
			form.AddField("banner", BannerTemplates == null ? string.Empty : string.Join(",", BannerTemplates));
			return form;
		}
	}
}
