/*
 * Reads reward fields from an InterEntity by key and offers them as counts, item lists or a parsed
 * Reward. BossReward copies Items, Gold and Experience from a RewardInfo when it is constructed.
 * RewardInfo reads the entity again on every property access and appends items given to AddItem to
 * the Items result. GetReward parses the whole entity with a shared RewardParser and caches a
 * successful result, and Show displays that cached Reward.
 */
using Tornelia.Stone;
using DataEntity;
using System.Collections.Generic;

namespace Questland
{
    public class BossReward
    {
        /// <summary>
        /// Items is read once here, so items added to the source later are not seen. Items is null
        /// when the source's item list could not be read.
        /// </summary>
        public BossReward(RewardInfo source)
        {
            Items = source.Items;
            Gold = source.Gold;
            Experience = source.Experience;
        }

        public List<GearItem> Items { get; private set; }

        public int Gold { get; private set; }

        public int Experience { get; private set; }
    }

    public class RewardInfo
    {
        readonly InterEntity _entity;
        /// <summary>
        /// Items added through AddItem are appended to every Items result but are never part of the
        /// Reward that GetReward parses.
        /// </summary>
        private readonly List<GearItem> _addedItems = new List<GearItem>();

        public RewardInfo(InterEntity interEntity)
        {
            _entity = interEntity;
        }

        public int Premium
        {
            // Every count property reads its key from the entity again on each access; nothing is
            // cached.
            get { return _entity.Value<int>(false, "premium"); }
        }

        public int Gold
        {
            get { return _entity.Value<int>(false, "gold"); }
        }

        public int GoldBonus
        {
            get { return _entity.Value<int>(false, "goldbon"); }
        }

        public int Energy
        {
            get { return _entity.Value<int>(false, "energy"); }
        }

        public int Experience
        {
            get { return _entity.Value<int>(false, "exp"); }
        }

        public int ExperienceBonus
        {
            get { return _entity.Value<int>(false, "expbon"); }
        }

        public int Stamina
        {
            get { return _entity.Value<int>(false, "stamina"); }
        }

        public int VipLevelForRewardMultiplyTimes2
        {
            get { return _entity.Value<int>(false, "vip2x"); }
        }

        public int VipPoints
        {
            get { return _entity.Value<int>(false, "vippts"); }
        }

        public int TopUpPoints
        {
            get { return _entity.Value<int>(false, "toppts"); }
        }

        public bool IsTaken
        {
            get { return _entity.Value<bool>(false, "taken"); }
        }

        /// <summary>
        /// A single parser is shared by all instances.
        /// </summary>
        private static RewardParser _rewardParser = new RewardParser();

        public List<GearItem> Items
        {
            get
            {
                // Each child of "items" is read by position: index 0 is the template ID and index
                // 1 is the amount.
                var items = new InterEntity(_entity, false, "items");
                List<GearItem> itemList = items.GetMyChildren<GearItem>(delegate(InterEntity entity)
                {
                    uint tplId = entity.Value<uint>(false, 0);
                    int amount = entity.Value<int>(false, 1);
                    return GearItem.CreateItem(tplId, amount);
                });

                if (itemList == null)
                {
                    GLog.Warning("can't get items in reward info");
                    // Callers get null here, not an empty list; ItemsWithCurrencies starts from an
                    // empty list when the entity has no item children.
                    return null;
                }
                
                if (_addedItems.Count > 0)
                {
                    itemList.AddRange(_addedItems);
                }

                return itemList;
            }
        }

        public List<GearItem> ItemsWithCurrencies
        {
            get
            {
                // Starts from an empty list when Items is null. It then appends gold, gems,
                // energy, VIP points and top-up points in that order, each only when positive.
                // Stamina and the bonus values are not added.
                var items = Items ?? new List<GearItem>();

                if (Gold > 0)
                {
                    var goldItem = GearItem.CreateGoldItem(Gold);
                    items.Add(goldItem);
                }

                if (Premium > 0)
                {
                    var gemsItem = GearItem.CreateGemsItem(Premium);
                    items.Add(gemsItem);
                }

                if (Energy > 0)
                {
                    var energyItem = GearItem.CreateEnergyItem(Energy);
                    items.Add(energyItem);
                }

                if (VipPoints > 0)
                {
                    var vipPointItem = GearItem.CreateItem(GameMaster.World.Config.VipPointsTplId, VipPoints);
                    items.Add(vipPointItem);
                }

                if (TopUpPoints > 0)
                {
                    var topupItem = GearItem.CreateItem(GameMaster.World.Config.TopupPointsTplId, TopUpPoints);
                    items.Add(topupItem);
                }
                
                return items;
            }
        }

        /// <summary>
        /// Holds the result of GetReward. A null parse result leaves the field null, so parsing is
        /// tried again on the next call.
        /// </summary>
        private Reward _parsedReward;
        
        public Reward GetReward()
        {
            if (_parsedReward != null)
            {
                return _parsedReward;
            }
            
            // The whole entity is parsed as a string-keyed dictionary. The 'as' cast gives null
            // when the parser returns anything other than a Reward.
            var reward = _entity.Value<Dictionary<string, object>>();
            _parsedReward = _rewardParser.ParseToObject(reward) as Reward;
            return _parsedReward;
        }

        public void AddItem(GearItem item)
        {
            _addedItems.Add(item);
        }

        public void Show()
        {
            Reward reward = GetReward();
            // Nothing is shown when the reward could not be parsed.
            if (reward != null)
            {
                reward.Show();
            }
        }
    }
}
