using Tornelia.Stone.Network;

namespace Questland
{
    /// <summary>
    /// One ticker row of the boss challenge: a hero of the given level killed a boss of the given
    /// level.
    /// </summary>
    public class BossChallengeBar : DataObject<BossChallengeBarData>
    {
        public int Timestamp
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
    /// Queue of boss challenge ticker rows. Two rows count as the same when timestamp, hero and
    /// boss all match.
    /// </summary>
    public class BossChallengeBarContainer : MultiDataContainer<BossChallengeBar, BossChallengeBarData>
    {
        protected override bool AreSame(BossChallengeBarData a, BossChallengeBarData b)
        {
            return a.Timestamp == b.Timestamp && a.HeroId == b.HeroId && a.BossName == b.BossName && a.BossLevel == b.BossLevel;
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
        /// Takes the oldest row off the queue; null when it is empty.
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
