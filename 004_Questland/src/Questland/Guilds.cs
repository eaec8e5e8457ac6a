/*
 * Handles guild actions on the client. It sends create, edit, search and fetch requests and reads
 * their results back from the shared data tree once each response arrives. Guilds are stored under
 * guilds_list keyed by their "id" child, so GetGuild looks a guild up directly by id. Data
 * policies restart the donate cooldown and raise guild events when that list changes, raise
 * GuildJoinSend when the join status updates, and build the board limits when the config node is
 * created.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using Questland;
using UnityEngine;
using Zenject;

namespace Questland
{
	class Guilds : IMyHeroInfo
	{
		private const string GUILDS_LIST = "guilds_list";
		private const string GUILD_CREATE_STATUS = "guild_create_status";
		private const string GUILD_EDIT_STATUS = "guild_edit_status";
		private const string GUILD_SEARCH_INDICES = "guilds_search_indices";
		private const string GUILD_JOIN_SEND_STATUS = "guild_join_send_status";
		private const string GUILD_BOARD_LIMITS = "board_limits";
		private const string GUILD_NOTIFICATION_LIMIT = "not_char_limit";

		private readonly InterEntity _guildBoardLimitsEntity;
		private readonly InterEntity _guildNotificationLimitEntity;
		/// <summary>
		/// Null until the board limits config node has been created.
		/// </summary>
		private List<GuildBoardLimit> _guildBoardSignLimits;

		[Inject]
		public Guilds(IDataRoot root)
		{
			// Keys list children by their "id" child rather than by position. On update this
			// raises both GuildsUpdated and the donate status event; on create it raises only the
			// donate status event.
			root.Policies.Add(DataRoot.CreatePolicyPath(GUILDS_LIST, true),
				new Policy(new Policy.ChildKeyInsteadOfIndex("id"),
				           new Policy.ExecuteOnUpdate(() =>
				           {
					           ResetGuildTimer();
					           GameMaster.Events.RiseNextFrame(GameEventType.GuildsUpdated);
					           GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseDonateStatusChanged);
				           }),
				           new Policy.ExecuteOnCreate(() =>
				           {
					           ResetGuildTimer();
					           GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseDonateStatusChanged);
				           })
			           ));

			root.Policies.Add(DataRoot.CreatePolicyPath(GUILD_JOIN_SEND_STATUS, true),
				new Policy(
					new Policy.ExecuteOnUpdate(
						() => { GameMaster.Events.RiseNextFrame(GameEventType.GuildJoinSend); }
					)
				)
			);
			
			// Only a create hook is registered here, so the board limits are built when the config
			// node first appears.
			root.Policies.Add(DataRoot.CreatePolicyPath(DataRoot.TagConfig, DataRoot.TagGuilds, GUILD_BOARD_LIMITS, true), 
				new Policy(new Policy.ExecuteOnCreate(BuildGuildBoardLimits)));
			
			_guildBoardLimitsEntity = new InterEntity(false, DataRoot.TagData, DataRoot.TagConfig, DataRoot.TagGuilds, GUILD_BOARD_LIMITS);
			_guildNotificationLimitEntity = new InterEntity(false, DataRoot.TagData, DataRoot.TagConfig, DataRoot.TagGuilds, GUILD_NOTIFICATION_LIMIT);
		}
		
		public int NotificationLengthLimit => InterEntity.Value<int>(_guildNotificationLimitEntity, true);

		/// <summary>
		/// Restarts the donate timer only when the guild's seconds value differs from the saved
		/// one, so repeated list updates carrying the same value do not restart a running
		/// countdown.
		/// </summary>
		public void ResetGuildTimer()
		{
			Guild myGuild = GetMyGuild();
			if (myGuild == null)
			{
				return;
			}

			if (myGuild.SecondsToCanDonate != GameplaySettings.SecondsToDonateInGuild.Get())
			{
				GameplaySettings.SecondsToDonateInGuild.Set(myGuild.SecondsToCanDonate);
				Timer.ResetTimer(TimerType.GuildTimeToDonateIn, myGuild.SecondsToCanDonate, () =>
				{
					GameMaster.Events.RiseNextFrame(GameEventType.GuildHouseDonateStatusChanged);
				});
			}
		}

		public void Create(
			string name,
			string shortName,
			string description,
			GuildType type,
			string countryCode,
			int minHeroLevel,
			int minHeroPower,
			int minVipLevel,
			List<int> bannerTemplates,
			DataRoot.NetworkActionDelegate actionDelegate)
		{
			// The private flag is derived from the guild type, and the outcome is read from the
			// guild_create_status node.
			GameMaster.Network.SendRequest(new GuildCreateGuildRequest(name,
			                                                           shortName,
			                                                           description,
			                                                           type == GuildType.Private,
			                                                           countryCode,
			                                                           minHeroLevel,
			                                                           minHeroPower,
			                                                           minVipLevel,
			                                                           bannerTemplates), request => {DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_CREATE_STATUS);});
		}
		
		public void Edit(
			int id, 
			string name,
			string shortName,
			string description,
			GuildType type,
			string countryCode,
			int minHeroLevel,
			int minHeroPower,
			int minVipLevel,
			List<int> bannerTemplates,
			DataRoot.NetworkActionDelegate actionDelegate)
		{
			GameMaster.Network.SendRequest(new GuildEditGuildRequest(id,  
			                                                           name,
			                                                           shortName,
			                                                           description,
			                                                           type == GuildType.Private,
			                                                           countryCode,
			                                                           minHeroLevel,
			                                                           minHeroPower,
			                                                           minVipLevel,
			                                                           bannerTemplates), request => 
			                                 {
				                                 // If an edit status arrived, it is passed to the
				                                 // delegate and then removed, so a later edit does
				                                 // not read a stale status. If none arrived, the
				                                 // delegate gets (true, null).
				                                 var guildEditStatus = new InterEntity(false, DataRoot.TagData, GUILD_EDIT_STATUS);
				                                 if (guildEditStatus.IsValid)
				                                 {
					                                 DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, GUILD_EDIT_STATUS);
													 guildEditStatus.Remove();
				                                 }
				                                 else if (actionDelegate != null)
				                                 {
					                                 actionDelegate(true, null);
				                                 }
			                                 });
		}

		public void Search(string name, GuildType guildType, string country, int level, int reqHeroLevel, int reqHeroPower, int reqVipLevel, bool includeFull, bool refresh, Action onFinish)
		{
			// The request carries reqHeroPower times 1000, so 25 is sent as 25000.
			GameMaster.Network.SendRequest(new GuildSearchGuildRequest(name, guildType, country, level, reqHeroLevel, reqHeroPower * 1000, reqVipLevel, includeFull, refresh), request =>
			{
				if (onFinish != null)
				{
					onFinish();
				}
			});
		}

		/// <summary>
		/// Returns the guilds named by the last search's index list. Id 0 is skipped. An id with no
		/// stored guild is left out, after GetGuild logs a warning about it.
		/// </summary>
		public List<Guild> GetFoundGuilds()
		{
			var entity = new InterEntity(false, DataRoot.TagData, GUILD_SEARCH_INDICES);

			List<int> ids = entity.GetMyChildren(child => child.Value<int>());
			var guilds = new List<Guild>();

			if (ids != null)
			{
				for (int i = 0; i < ids.Count; i++)
				{
					int id = ids[i];
					if (id == 0)
					{
						continue;
					}

					Guild guild = GetGuild(ids[i]);
					if (guild != null)
					{
						guilds.Add(guild);
					}
				}
			}

			return guilds;
		}

		/// <summary>
		/// Returns null when the guild is not in the data tree. With logMissing set, it first logs
		/// the requested id, whether it is the hero's own guild, and every stored guild key.
		/// </summary>
		public Guild GetGuild(int id, bool logMissing = true)
		{
			var guildEntity = new InterEntity(false, DataRoot.TagData, GUILDS_LIST, id);
			if (guildEntity.IsValid)
			{
				return new Guild(guildEntity, this);
			} 
			
			if (logMissing)
			{
				var entity = new InterEntity(false, DataRoot.TagData, GUILDS_LIST);

				List<object> entityCids = entity.IsValid ? entity.ChildrenKeys() : null;
				GLog.Warning("cannot find guild", "guild id: ", id, "\nmy: ", id == GameMaster.Hero.Stats.GuildID, "\nentity valid: ", guildEntity.IsValid, "\nguilds list valid: ", entity.IsValid, "\nall ids: ", entityCids != null ? entityCids.ToStringFull() : "<empty>");
			}

			return null;
		}

		/// <summary>
		/// Does nothing when onLoaded is null. A locally stored guild is passed back at once.
		/// Otherwise the guild is requested, and after the response onLoaded receives GetGuild(id),
		/// which is still null and logs a warning if the guild did not arrive.
		/// </summary>
		public void GetGuild(int id, Action<Guild> onLoaded)
		{
			if (onLoaded == null)
			{
				return;
			}

			Guild localGuild = GetGuild(id, false);
			if (localGuild != null)
			{
				onLoaded(localGuild);
				return;
			}

			GameMaster.Network.SendRequest(new GuildGetGuildRequest(id), request =>
			{
				onLoaded(GetGuild(id));
			});
		}

		[CanBeNull]
		public Guild GetMyGuild()
		{
			int myGuildId = GameMaster.Hero.Stats.GuildID;
			// A guild id of 0 or below means the hero has no guild.
			return myGuildId > 0 ? GetGuild(GameMaster.Hero.Stats.GuildID) : null;
		}

		public HeroInfo Me()
		{
			Guild guild = GetMyGuild();
			// Looks up the hero's own member entry, or returns null when the hero has no guild.
			return guild == null ? null : guild.GetMember((int)GameMaster.Hero.ID);
		}

		/// <summary>
		/// Hands out the stored list itself, not a copy, and returns null before the config node
		/// has been created.
		/// </summary>
		public List<GuildBoardLimit> GetBoardLimits()
		{
			return _guildBoardSignLimits;
		}

		private void BuildGuildBoardLimits()
		{
			// Each child holds the level at index 0 and the limit at index 1.
			_guildBoardSignLimits = InterEntity.GetChildren(_guildBoardLimitsEntity, entity => new GuildBoardLimit()
			{
				Level = InterEntity.Value<int>(entity, false, 0), 
				Limit = InterEntity.Value<int>(entity, false, 1)
			});
		}

		public struct GuildBoardLimit
		{
			public int Level;
			public int Limit;
		}
	}
}
