/*
 * Connects the game to the Helpshift support SDK behind the QLHelpshiftAPI interface. Initialize
 * must run first: it creates, installs and wires the SDK object held in the static _support field
 * that every later call uses, and it asks for the unread count once. Each FAQ request passes a
 * three-second flood guard, then pushes player metadata and a config map built from current hero
 * data before the SDK shows its screen.
 */
using Tornelia.Stone;
namespace Questland
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Helpshift;
	using Tornelia.Stone.Network;

	public class QLHelpshiftImpl : QLHelpshiftAPI
	{
		private static HelpshiftSdk _support;

		private string _lastPlayerName;
		/// <summary>
		/// Starts at DateTime's default minimum value, so the first FAQ request always passes the
		/// guard.
		/// </summary>
		private DateTime _lastOpenedTimestamp;

		public QLHelpshiftImpl()
		{
		}

		// QLHelpshiftAPI

		public void Initialize()
		{
			Log("Initialize");

			_support = HelpshiftSdk.getInstance();
			_support.install();
			_support.registerDelegates();
			_support.requestUnreadMessagesCount(true);
		}

		public void ShowFAQ()
		{
			Log("Show FAQ");

			if (!CanShowFAQ())
			{
				return;
			}

			UpdateMetadata();
			_support.showFAQs(GetConfigMap());
		}

		public void ShowFAQSection(string sectionId)
		{
			Log("Show FAQ, section: " + sectionId);

			if (!CanShowFAQ())
			{
				return;
			}

			UpdateMetadata();
			_support.showFAQSection(sectionId, GetConfigMap());
		}

		/// <summary>
		/// Allows a request only if three seconds have passed since the last allowed one; a refused
		/// request leaves the timestamp alone. With requests at 0s, 2s and 3.5s, the first and
		/// third open and the second is dropped.
		/// </summary>
		private bool CanShowFAQ()
		{
			DateTime now = DateTime.Now;

			if ((now - _lastOpenedTimestamp).TotalSeconds < 3)
			{
				GLog.Info("Cannot open Helpshift FAQ: flood protection");
				return false;
			}

			_lastOpenedTimestamp = now;
			return true;
		}

		public int GetUnreadMessagesCount()
		{
			// Not used, we catch this event natively.
			return 0;
		}

		public void Refresh()
		{
			_support.requestUnreadMessagesCount(true);
		}

		private void Log(string message)
		{
			GLog.Info("[Helpshift] " + message);
		}

		/// <summary>
		/// Custom issue fields are pairs of a type key and text, with "sl" for text values and "n"
		/// for numbers; app_version is always present.
		/// </summary>
		private Dictionary<string, object> GetConfigMap()
		{
			var configMap = new Dictionary<string, object>();
			// Contact us is always shown from level 50 or VIP status 2 upward. Otherwise it
			// appears only after an answer is marked unhelpful. Stats is null-checked here, like
			// Profile.
			var hasIAPStarted = GameMaster.World != null &&
								GameMaster.World.Hero != null &&
								GameMaster.World.Hero.Profile != null &&
								(GameMaster.World.Hero.Profile.Level >= 50 || (GameMaster.World.Hero.Stats != null && GameMaster.World.Hero.Stats.VipStatus >= 2));

			string contactUsValue = hasIAPStarted ?
									"CONTACT_US_ALWAYS" :
									"CONTACT_US_AFTER_MARKING_ANSWER_UNHELPFUL";

			Log("Setting show contact us: " + contactUsValue);
			configMap.Add("enableContactUs", contactUsValue);
			var extraCustomIssueFields = new Dictionary<string, string[]>();
			extraCustomIssueFields.Add("app_version", new string[] { "sl", global::Version.GetBundleIdentifier() });

			uint userID = GameplaySettings.LastHeroID.Get();
			RegionType userRegion = GameplaySettings.Region.Get();
			// Joins the region's short string and the hero id with a slash, so short string R and
			// hero 42 give "R/42"; user_region below uses the enum name instead.
			var heroRealmedID = RegionTypeHelper.RegionToShortString(userRegion) + "/" + userID;

			Log("user_id: " + heroRealmedID);
			var hero = GameMaster.Hero;

			if (hero != null)
			{
				extraCustomIssueFields.Add("user_region", new string[] { "sl", userRegion.ToString() });
				extraCustomIssueFields.Add("user_age", new string[] { "n", (hero.Data.ExistsDays).ToString() });
				extraCustomIssueFields.Add("user_id_field", new string[] { "sl", heroRealmedID });
				HeroStats stats = hero.Stats;

				if (stats != null)
				{
					extraCustomIssueFields.Add("vip_level", new string[] { "n", (stats.VipStatus).ToString() });
					extraCustomIssueFields.Add("user_level", new string[] { "n", (stats.Level).ToString() });
				}
			}

			configMap.Add("hs-custom-issue-field", extraCustomIssueFields);

			return configMap;
		}

		private static Dictionary<string, object> GetMetadata()
		{
			var metadata = new Dictionary<string, object>();
			RegionType userRegion = GameplaySettings.Region.Get();
			uint heroID = GameplaySettings.LastHeroID.Get();
			var heroRealmedID = RegionTypeHelper.RegionToShortString(userRegion) + "/" + heroID;

			metadata.Add("player_id", heroID);
			metadata.Add("user_id_meta", heroRealmedID);

			if (GameMaster.Hero != null && GameMaster.Hero.Stats != null)
			{
				var hero = GameMaster.Hero;
				var stats = hero.Stats;

				metadata.Add("player_nickname", stats.Name);
				metadata.Add("player_heropower", stats.HeroPower);
				metadata.Add("player_guild_id", stats.GuildID);
			}

			return metadata;
		}

		/// <summary>
		/// Metadata is resent on every FAQ open, but the name is sent only when it differs from the
		/// last one sent. Because _lastPlayerName starts null, a null name on the first open sends
		/// nothing. The email is always empty.
		/// </summary>
		private void UpdateMetadata()
		{
			Dictionary<string, object> metadata = GetMetadata();
			_support.updateMetaData(metadata);

			string heroName = null;

			if (GameMaster.Hero != null && GameMaster.Hero.Stats != null)
			{
				heroName = GameMaster.Hero.Stats.Name;
			}

			if (heroName != _lastPlayerName)
			{
				Log("Setting player name to: " + heroName);
				_lastPlayerName = heroName;
				_support.setNameAndEmail(heroName, string.Empty);
			}
		}
	}
}
