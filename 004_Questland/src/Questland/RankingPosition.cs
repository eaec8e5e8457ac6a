/*
 * One row of a ranking, exposed as IPlayerRankingPosition with Position, PlayerId and Score taken
 * from the data. Gear items are cached in a list that is rebuilt when the data's NewItems flag is
 * set or the cache is empty. Name, level, power, stats and body come from a HeroProfile that is
 * fetched lazily and cached. They fall back to defaults when no profile is found.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class RankingPosition : DataObject<RankingPositionData>, IPlayerRankingPosition
    {
        /// <summary>
        /// Public flags that other code sets; nothing here reads them.
        /// </summary>
        public bool IsFakePromotionRankingPosition;
        public bool IsFakeDegradationRankingPosition;
        
        #region Props

        public RankingType RankingType => Data.RankingType;

        public int HeroId => Data.HeroId;

        public int HeroScore => Data.HeroScore;

        /// <summary>
        /// The position sent by the server, not the index in the ladder.
        /// </summary>
        public int Position => Data.PositionFromServer;

        public int PlayerId => HeroId;

        public long Score => HeroScore;

        public string GuildShortcut => Data.GuildShortcut;

        private HeroProfile _cachedHeroProfile;

        /// <summary>
        /// The same list instance is returned every time, so a caller holding it sees it cleared
        /// and refilled on a rebuild.
        /// </summary>
        private readonly List<GearItem> _cachedItems = new List<GearItem>();
        
        public List<GearItem> HeroItems
        {
            get
            {
                // An empty cache triggers a rebuild on every read, so a hero with no items is
                // rebuilt each time.
                if (Data.NewItems || _cachedItems.Count == 0)
                {
                    _cachedItems.Clear();
                    for (int i = 0; i < Data.HeroItems.Count; i++)
                    {
                        _cachedItems.Add(Create<GearItem>(Data.HeroItems[i]));
                    }

                    // Clearing the flag marks the new data as consumed, so later reads reuse the
                    // cache.
                    Data.NewItems = false;
                }

                return _cachedItems;
            }
        }

        public GearItem GetEquippedItemAtSlot(GearItem.EquipSlot slot)
        {
            var items = HeroItems;
            
            if (items == null)
            {
                return null;
            }

            for (int i = 0, c = items.Count; i < c; i++)
            {
                GearItem item = items[i];
                
                // Null items are skipped, and the first item in the requested slot is returned.
                if (item == null)
                {
                    continue;
                }

                if (item.Slot == slot)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Only a non-null profile is cached; a null result leaves the field unset, so the lookup
        /// repeats on the next read.
        /// </summary>
        private HeroProfile HeroProfile => _cachedHeroProfile ?? (_cachedHeroProfile = GameMaster.World.HeroProfiles.GetProfile(HeroId));

        public string HeroName
        {
            get
            {
                HeroProfile profile = HeroProfile;
                // Gives an empty name without a profile, and the numeric properties below give 0.
                return profile == null ? string.Empty : profile.Name;
            }
        }

        public int HeroLevel
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.Level;
            }
        }

        public int HeroPower
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.HeroPower;
            }
        }

        public float AttackStat
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.AttackStat;
            }
        }

        public float DefenceStat
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.DefenceStat;
            }
        }

        public float HealthStat
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.HealthStat;
            }
        }

        public float MagicStat
        {
            get
            {
                HeroProfile profile = HeroProfile;
                return profile == null ? 0 : profile.MagicStat;
            }
        }
        
        public Dictionary<HeroBody.Element, int> HeroBody {
            get
            {
                HeroProfile profile = HeroProfile;
                // Null without a profile, unlike the other profile properties.
                return profile?.GetBodyElements();
            }
        }

        #endregion
    }
}
