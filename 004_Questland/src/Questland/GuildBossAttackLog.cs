/*
 * Reads one attack on a guild boss from a positional entry: player id at index 0, score at 1 and
 * the attack time at 2. GetTimeTillNow formats that time relative to now.
 */
using System;
using Tornelia.Stone;

// ReSharper disable All

namespace Questland
{
	public class GuildBossAttackLog : InfoEntityData, IComparable<GuildBossAttackLog>
	{


		public GuildBossAttackLog(DataEntity.InterEntity entity) : base(entity)
		{
		}

		public double AttackTimestamp
		{
			get
			{
				return Entity.Value<double>(false, 2);
			}
		}

		public int PlayerId
		{
			get
			{
				return Entity.Value<int>(false, 0);
			}
		}

		public int Score
		{
			get
			{
				return Entity.Value<int>(false, 1);
			}
		}

		public string GetTimeTillNow()
		{
			return StringFormatter.TimeTillNow(AttackTimestamp);
		}


		public int CompareTo(GuildBossAttackLog other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (ReferenceEquals(null, other)) return 1;

			// Newest attack first; attacks with the same time sort by descending player id.
			var compareTo = other.AttackTimestamp.CompareTo(AttackTimestamp);

			compareTo = compareTo == 0 ? other.PlayerId.CompareTo(PlayerId) : compareTo;
			return compareTo;
		}
	}
}
