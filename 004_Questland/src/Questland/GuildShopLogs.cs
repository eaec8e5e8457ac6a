/*
 * Lists guild shop log entries by wrapping each child of the guild log data node in a
 * GuildShopSingleLog; nothing is cached between calls.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class GuildShopLogs
	{
		private const string TAG_LOGS = "guild_log";

		private readonly InterEntity _guildShopLogs;

		public GuildShopLogs()
		{
			_guildShopLogs = new InterEntity(false, DataRoot.TagData, TAG_LOGS);
		}

		public List<GuildShopSingleLog> GetAll()
		{
			return InterEntity.GetChildren(_guildShopLogs, entity => new GuildShopSingleLog(entity));
		}
	}
}
