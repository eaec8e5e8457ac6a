/*
 * A member's guild boss ranking place, adding the attack count read from index 3 of the entry.
 */
using Tornelia.Stone;
using Tornelia.Stone.Utils;

// ReSharper disable All

namespace Questland
{
	public class GuildMemberBossRankPosition : PlayerRankingPosition
	{


		public GuildMemberBossRankPosition(DataEntity.InterEntity entity) : base(entity)
		{
		}

		public int AttacksCount
		{
			get
			{
				return Entity.Value<int>(false, 3);
			}
		}
	}
}
