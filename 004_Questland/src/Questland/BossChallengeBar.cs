using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// One ticker notice of the boss challenge: a hero of some level killed a boss of some level.
	/// </summary>
	public class BossChallengeBar : DataObject<BossChallengeBarData>
	{
		public double Timestamp
		{
			get { return Data.Timestamp; }
		}

		public uint HeroId
		{
			get { return Data.HeroId; }
		}

		public string HeroNick
		{
			get { return Data.HeroNick; }
		}

		public int HeroLevel
		{
			get { return Data.HeroLevel; }
		}

		public string BossName
		{
			get { return Data.BossName; }
		}

		public int BossLevel
		{
			get { return Data.BossLevel; }
		}
	}

	/// <summary>
	/// Queue of boss challenge ticker notices. Two notices count as the same when timestamp, hero
	/// and boss level all match.
	/// </summary>
	public class BossChallengeBarContainer : MultiDataContainer<BossChallengeBar, BossChallengeBarData>
	{
		protected override bool AreSame(BossChallengeBarData a, BossChallengeBarData b)
		{
			return a.Timestamp == b.Timestamp && a.HeroId == b.HeroId && a.BossLevel == b.BossLevel;
		}

		protected override BossChallengeBar Create(BossChallengeBarData data)
		{
			return Create<BossChallengeBar>(data);
		}

		public int Count
		{
			get { return Data.Container.Count; }
		}

		/// <summary>
		/// Removes from the front of the data, so notices come out in arrival order; null when
		/// empty.
		/// </summary>
		public BossChallengeBar Dequeue()
		{
			if (Count == 0)
			{
				return null;
			}

			var bar = Data.Container[0];
			Data.Container.RemoveAt(0);

			return Create(bar);
		}
	}
}
