/*
 * Wraps social bar records that expose hero, reward and source fields, and holds them in a
 * container read from the front like a queue. Records count as the same entry only when timestamp,
 * reward id and reward count all match. Dequeue removes the first raw record from the container
 * data and wraps it with Create.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class SocialBar : DataObject<SocialBarData>
    {
        public long TimeStamp
        {
            get { return Data.TimeStamp; }
        }

        public uint HeroId
        {
            get { return Data.HeroId; }
        }

        public string HeroNick
        {
            get { return Data.HeroNick; }
        }

        public uint HeroLevel
        {
            get { return Data.HeroLevel; }
        }

        public uint RewardId
        {
            get { return Data.RewardId; }
        }

        public uint RewardCount
        {
            get { return Data.RewardCount; }
        }

        public string Source
        {
            get { return Data.Source; }
        }

        /// <summary>
        /// Looked up from the item templates on every read, not stored.
        /// </summary>
        public ItemTemplate RewardData
        {
            get { return GameMaster.World.ItemTemplates.GetTemplate(RewardId); }
        }
    }

    public class SocialBarContainer : MultiDataContainer<SocialBar, SocialBarData>
    {
        protected override bool AreSame(SocialBarData a, SocialBarData b)
        {
            return a.TimeStamp == b.TimeStamp && a.RewardId == b.RewardId && a.RewardCount == b.RewardCount;
        }

        protected override SocialBar Create(SocialBarData data)
        {
            return Create<SocialBar>(data);
        }

        /// <summary>
        /// Counts raw records in Data.Container, not wrapped objects.
        /// </summary>
        public int Count
        {
            get { return Data.Container.Count; }
        }

        /// <summary>
        /// Returns null when the raw list is empty. Otherwise it takes index 0, removes it from
        /// Data.Container, and wraps it with Create.
        /// </summary>
        public SocialBar Dequeue()
        {
            if (Count == 0)
            {
                return null;
            }

            var socialBar = Data.Container[0];
            Data.Container.RemoveAt(0);

            return Create(socialBar);
        }
    }
}
