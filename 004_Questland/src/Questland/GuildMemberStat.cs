/*
 * Reads one guild member statistic from a data entity by fixed value slots: slot 0 type, 1 name, 2
 * this week, 3 previous week, 4 this guild, 5 all time. It derives the weekly change from these
 * slots and maps the type code to a category. The display name comes from the lexicon.
 */
using DataEntity;

namespace Questland
{
	public class GuildMemberStat : InfoEntityData
	{
		const string LEXICON_TAG_SUFFIX = "GUILD_MEMBER_STAT_NAME_";

		public GuildMemberStat( InterEntity entity ) : base( entity )
		{
			
		}

		/// <summary>
		/// The lexicon tag is the prefix constant followed by the stat name read from slot 1.
		/// </summary>
		public string GetNameForStat => Lexicon.GetByTextTag( LEXICON_TAG_SUFFIX + StatName );
		public string StatName => Entity.Value<string>( false, 1 );
		public int Type => Entity.Value<int>( false, 0 );
		public int ThisWeekStat => Entity.Value<int>( false, 2 );
		public int PrevWeekStat => Entity.Value<int>( false, 3 );
		/// <summary>
		/// Example: this week 12 and previous week 9 give 3. A result of 3 makes
		/// IsThisWeekBetterThanLast true and IsThisWeekEqualAsLast false.
		/// </summary>
		public int ThisWeekProgress => ThisWeekStat - PrevWeekStat;
		public bool IsThisWeekBetterThanLast() => ThisWeekProgress > 0;
		public bool IsThisWeekEqualAsLast() => ThisWeekProgress == 0;
		public int AllTimeStat => Entity.Value<int>( false, 5 );
		public int ThisGuildStat => Entity.Value<int>( false, 4 );

		public GuildMemberStatType StatType
		{
			get
			{
				// Only codes 1 and 2 are known; any other value, including 0, maps to Unknown.
				switch( Type )
				{
					case 1:
					return GuildMemberStatType.Guild;
					
					case 2:
					return GuildMemberStatType.Individual;
					
					default:
					return GuildMemberStatType.Unknown;
				}
			}
		}
	}
}
