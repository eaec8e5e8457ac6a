/*
 * Wraps a RewardData record and turns its currency counts, item lists and template-keyed amounts
 * into type flags, display items and changes to the hero. Type derives a flag set from whichever
 * fields are positive, and HasReward and ToString read that set. Show collects
 * GetAllItemsIncludingCurrencies into the claim-rewards popup, adding to one that is already open.
 * Claim grants currencies and item amounts to the hero once, guarded by IsClaimed. Add merges
 * another reward into this one's Data in place, summing counts and merging items by template ID.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class Reward : DataObject<RewardData>
    {
        /// <summary>
        /// Each value is a single bit, so one reward can carry several types at once. 1 &lt;&lt; 3
        /// is unused, so Premium is 4 and Expoints is 16.
        /// </summary>
        [Flags]
        public enum RewardType
        {
            None = 0,
            Items = 1 << 0,
            Gold = 1 << 1,
            Premium = 1 << 2,
            Expoints = 1 << 4,
            Energy = 1 << 5,
            Stamina = 1 << 6,
            ItemUpgradeCurrency = 1 << 7,
            ItemJourenyCurrency = 1 << 8,
            VipPoints = 1 << 9,
            TopUppoints = 1 << 10
        }

        /// <summary>
        /// Recomputed from Data on every read. For example, Gold 50 with two regular items gives
        /// Gold | Items = 3. Items and CustomItems both set the same Items bit. GoldBonus,
        /// ExperienceBonus and TemplateRewards set no bit.
        /// </summary>
        public RewardType Type
        {
            get
            {
                var type = RewardType.None;
                type = type | (GoldReward > 0 ? RewardType.Gold : RewardType.None);
                type = type | (PremiumReward > 0 ? RewardType.Premium : RewardType.None);
                type = type | (EnergyReward > 0 ? RewardType.Energy : RewardType.None);
                type = type | (ExperienceReward > 0 ? RewardType.Expoints : RewardType.None);
                type = type | (Data.Items.Count > 0 ? RewardType.Items : RewardType.None);
                type = type | (Data.CustomItems.Count > 0 ? RewardType.Items : RewardType.None);
                type = type | (Data.BonusStamina > 0 ? RewardType.Stamina : RewardType.None);
                type = type | (Data.ItemUpgradeCurrency > 0 ? RewardType.ItemUpgradeCurrency : RewardType.None);
                type = type | (Data.ItemJourneyCurrency > 0 ? RewardType.ItemJourenyCurrency : RewardType.None);
                type = type | (Data.TopUpPoints > 0 ? RewardType.TopUppoints : RewardType.None);
                type = type | (Data.VipPoints > 0 ? RewardType.VipPoints : RewardType.None);
                return type;
            }
        }

        public bool IsClaimed { get; private set; }

        /// <summary>
        /// True only when every bit of the argument is present, so a combined mask such as Gold |
        /// Premium needs both to be set.
        /// </summary>
        public bool HasReward(RewardType type)
        {
            return (Type & type) == type;
        }

        public override string ToString()
        {
            string str = string.Empty;
            // Enum.GetValues yields the declared values in ascending numeric order. Each value
            // contained in Type is appended followed by ';'.
            foreach (RewardType value in Enum.GetValues(typeof(RewardType)))
            {
                if ((Type & value) == value)
                    str += value + ";";
            }

            if (str == string.Empty)
            {
                str = "REWARD IS BUGGED BECAUSE DOESN'T HAVE ANY TYPE";
            }

            return str;
        }

        /// <summary>
        /// Returns early when HasAnyRewards is false, and in that case onClose is never invoked.
        /// </summary>
        public void Show(System.Action onClose = null)
        {
            if (!HasAnyRewards())
                return;

            QLClaimRewardsPopup.Config claimRewardsPopupConfig = new QLClaimRewardsPopup.Config()
            {
                Items = new Queue<IItemModel>(GetAllItemsIncludingCurrencies())
            };
            
            // When the claim-rewards popup is already on top, the new items are appended to it
            // instead of opening a second popup. onClose is not passed on in that branch; it is
            // only wired when a new popup opens.
            GenericPopupBehaviour popup = PopupManager.Instance.GetCurrentPopup();

            if (popup != null && popup.PopupType == PopupType.ClaimRewards)
            {
                var claimRewardsPopup = popup.GetComponent<QLClaimRewardsPopup>();
                claimRewardsPopup.AddRewards(claimRewardsPopupConfig);
            }
            else
            {
                PopupManager.Instance.ShowPopup(PopupType.ClaimRewards, claimRewardsPopupConfig, null, onClose);
            }
        }

        /// <summary>
        /// Creates new GearItem objects from Data.Items on each read and drops any entry that
        /// Create returns null for. CustomItems are not included here.
        /// </summary>
        public List<GearItem> Items
        {
            get
            {
                var items = new List<GearItem>();

                for (int i = 0; i < Data.Items.Count; i++)
                {
                    var item = DataObject<ItemData>.Create<GearItem>(Data.Items[i]);
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Takes the first entry of GetAllItemsIncludingCurrencies, which is a regular item when
        /// the reward has one, and returns a new GearItem built from that entry's data. The result
        /// is null when the list is empty or the first entry is not a GearItem.
        /// </summary>
        public GearItem GetFirstItem
        {
            get
            {
                var items = GetAllItemsIncludingCurrencies();
                if (items.Count == 0)
                {
                    return null;
                }

                var item = items[0] as GearItem;
                
                if (item == null)
                {
                    return null;
                }
                
#pragma warning disable 618 // Create is used here intentionally
                return DataObject<ItemData>.Create<GearItem>(item.Data);
#pragma warning restore 618
            }
        }

        public int GoldReward { get { return Data.Gold; } }
        public int GoldBonusReward { get { return Data.GoldBonus; } }
        public int PremiumReward { get { return Data.Premium; } }
        public bool IsTaken { get { return Data.IsTaken; } }
        public int ExperienceReward { get { return Data.Experience; } }
        public int ExperienceBonusReward { get { return Data.ExperienceBonus; } }
        public int EnergyReward { get { return Data.Energy; } }
        public int CustomData { get { return Data.CustomData; } }
        public int BonusStamina { get { return Data.BonusStamina; } }
        public int ItemUpgradeCurrency { get { return Data.ItemUpgradeCurrency; } }
        public int ItemJourneyCurrency { get { return Data.ItemJourneyCurrency; } }
        public int TopUpPoints { get { return Data.TopUpPoints; } }
        public int VipPoints { get { return Data.VipPoints; } }
        public RewardOrigin Origin { get { return Data.Origin; } }

        /// <summary>
        /// Each clone is rebuilt from template ID and amount only, so the new items carry no other
        /// field of the reward's item data.
        /// </summary>
        public List<GearItem> GetClonedItems()
        {
            var clonedItems = new List<GearItem>();
#pragma warning disable 618 // CreateItem is used here intentionally
            var rewardItems = Items;
            for (int i = 0, c = rewardItems.Count; i < c; i++)
            {
                var item = rewardItems[i];
                clonedItems.Add(GearItem.CreateItem(item.TemplateID, item.Amount));
            }
#pragma warning restore 618

            return clonedItems;
        }

        /// <summary>
        /// Checks regular, custom and template items, plus gold, premium, experience, energy,
        /// stamina, top-up and VIP counts. The two item currencies are not checked, so a reward
        /// holding only those counts as empty and Show displays nothing for it.
        /// </summary>
        public bool HasAnyRewards()
        {
            return Data.Items.Count > 0 || 
                   Data.Gold > 0 || 
                   Data.Premium > 0 || 
                   Data.Experience > 0 || 
                   Data.Energy > 0 || 
                   Data.TemplateRewards.Count > 0 ||
                   Data.CustomItems.Count > 0 ||
                   Data.BonusStamina > 0 ||
                   Data.TopUpPoints > 0 ||
                   Data.VipPoints > 0;
        }

        /// <summary>
        /// Null entries in Data.Items are skipped. GameMaster.Flags.NewRewardSystemWithIDs chooses
        /// between rebuilding each item from template ID and amount and creating it from the full
        /// item data. Custom items are appended after the regular ones.
        /// </summary>
        public List<GearItem> AllItems()
        {
            var items = new List<GearItem>();

            for (int i = 0; i < Data.Items.Count; i++)
            {
                var itemData = Data.Items[i];
                if (itemData != null)
                {
                    if (!GameMaster.Flags.NewRewardSystemWithIDs)
                    {
#pragma warning disable 618 // CreateItem is used here intentionally
                        var item = GearItem.CreateItem(itemData.TemplateID, itemData.Amount);
#pragma warning restore 618
                        items.Add(item);
                    }
                    else
                    {
                        var item = DataObject<ItemData>.Create<GearItem>(itemData);
                        items.Add(item);
                    }
                }
            }

            items.AddRange(GetCustomItems());
            
            return items;
        }

        /// <summary>
        /// Adds only gold and then gems after AllItems. Energy, points and item currencies are left
        /// out, unlike in GetAllItemsIncludingCurrencies.
        /// </summary>
        public List<GearItem> AllItemsIncludingCurrency()
        {
            var items = AllItems();
            if (Data.Gold > 0)
            {
                items.Add(GearItem.CreateGoldItem(Data.Gold));
            }

            if (Data.Premium > 0)
            {
                items.Add(GearItem.CreateGemsItem(Data.Premium));
            }

            return items;
        }

        /// <summary>
        /// Searches only AllItems, the regular and custom items, for the configured
        /// upgrade-currency template. A positive ItemUpgradeCurrency count in Data does not produce
        /// an item here.
        /// </summary>
        public GearItem GetItemUpgradeCurrencyItem()
        {
            uint upgradeCurrencyTplId = GameMaster.World.Config.ItemUpgradeCurrencyTplId;
            var items = AllItems();
            for (int i = 0, c = items.Count; i < c; i++)
            {
                if (items[i].TemplateID == upgradeCurrencyTplId)
                {
                    return items[i];
                }
            }

            return null;
        }

        public GearItem GetTemplateItemReward(uint template)
        {
            // Null when the template has no entry; otherwise a new item with the stored amount.
            return !Data.TemplateRewards.ContainsKey(template) ? null : GearItem.CreateItem(template, Data.TemplateRewards[template]);
        }

        public List<GearItem> GetAllTemplateRewards()
        {
            var templateItems = new List<GearItem>();
            // Items that CreateItem returns null for are left out of the result.
            foreach (var kv in Data.TemplateRewards.Each())
            {
                var item = GearItem.CreateItem(kv.Key, kv.Value);
                if (item != null)
                {
                    templateItems.Add(item);
                }
            }

            return templateItems;
        }

        public List<GearItem> GetCustomItems()
        {
            var items = new List<GearItem>();

            for (int i = 0; i < Data.CustomItems.Count; i++)
            {
                var item = DataObject<ItemData>.Create<GearItem>(Data.CustomItems[i]);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// IsClaimed is set before anything is granted, so a repeated call returns at once. The
        /// flag lives only on this object and is separate from Data.IsTaken. Energy, experience,
        /// VIP points, top-up points and Data.Items are not granted here.
        /// </summary>
        public void Claim()
        {
            if (IsClaimed)
                return;

            IsClaimed = true;

            if(BonusStamina > 0)
                GameMaster.Hero.Stats.AddStamina(BonusStamina);

            if (GoldReward > 0)
                GameMaster.Hero.Stats.AddBasicCurrency(GoldReward);
            if (PremiumReward > 0)
                GameMaster.Hero.Stats.AddPremiumCurrency(PremiumReward);

            if (ItemUpgradeCurrency > 0)
            {
                // The currency count is added to the hero's existing item of the configured
                // template.
                var item = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
                GameMaster.World.Items.ChangeItemAmount(item, ItemUpgradeCurrency);
            }

            if (ItemJourneyCurrency > 0)
            {
                var item = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.ItemJourneyCurrencyTplId);
                GameMaster.World.Items.ChangeItemAmount(item, ItemJourneyCurrency);
            }
            
            // Each template reward adds its amount to the hero's item with that template ID.
            foreach (var kv in Data.TemplateRewards.Each())
            {
                var item = GameMaster.World.Items.FindItemByTemplateId(kv.Key);
                GameMaster.World.Items.ChangeItemAmount(item, kv.Value);
            }

            for (int i = 0; i < Data.CustomItems.Count; i++)
            {
                var itemData = Data.CustomItems[i];
                var item = GameMaster.World.Items.FindItemByTemplateId(itemData.TemplateID);
                // Custom items whose template the hero does not hold are skipped.
                if (item != null)
                {
                    GameMaster.World.Items.ChangeItemAmount(item, itemData.Amount);
                }
            }
        }

        /// <summary>
        /// For each item to add, its Amount is summed into the first destination entry with the
        /// same TemplateID; when there is no such entry, the item is appended. For example,
        /// destination [A×2] with additions [A×3, B×1] becomes [A×5, B×1].
        /// </summary>
        private static void MergeItems(List<ItemData> desitnationItems, List<ItemData> itemsToAdd)
        {
            // A null list on either side makes the merge do nothing.
            if (desitnationItems == null || itemsToAdd == null)
            {
                return;
            }

            for (int i = 0; i < itemsToAdd.Count; i++)
            {
                var current = itemsToAdd[i];

                bool foundItem = false;
                for (int j = 0; j < desitnationItems.Count; j++)
                {
                    var item = desitnationItems[j];
                    if (item.TemplateID == current.TemplateID)
                    {
                        foundItem = true;
                        item.Amount += current.Amount;
                        break;
                    }
                }

                if (!foundItem)
                {
                    desitnationItems.Add(current);
                }
            }

        }

        /// <summary>
        /// Changes this reward's Data in place. Stamina, item currencies, VIP points and top-up
        /// points of the other reward are not added. Template rewards are summed per key: this 7→2
        /// with other 7→3 and 9→1 gives 7→5 and 9→1.
        /// </summary>
        public void Add(Reward other)
        {
            Data.Gold += other.Data.Gold;
            Data.GoldBonus += other.Data.GoldBonus;
            Data.Experience += other.Data.Experience;
            Data.ExperienceBonus += other.Data.ExperienceBonus;
            Data.Premium += other.Data.Premium;
            Data.Energy += other.Data.Energy;
            MergeItems(Data.Items, other.Data.Items);
            MergeItems(Data.CustomItems, other.Data.CustomItems);

            foreach (var kv in other.Data.TemplateRewards.Each())
            {
                if (Data.TemplateRewards.ContainsKey(kv.Key))
                    Data.TemplateRewards[kv.Key] += other.Data.TemplateRewards[kv.Key];
                else
                    Data.TemplateRewards[kv.Key] = other.Data.TemplateRewards[kv.Key];
            }
        }

        /// <summary>
        /// Stores the item's Data in CustomItems, so the item then counts in Type, HasAnyRewards,
        /// AllItems and Claim.
        /// </summary>
        public void AddCustomItem(GearItem item)
        {
            Data.CustomItems.Add(item.Data);
        }

        public void AddCustomItems(List<GearItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Data.CustomItems.Add(items[i].Data);
            }
        }

        /// <summary>
        /// Default order is regular and custom items, then gold, gems, energy, VIP points, top-up
        /// points, upgrade currency and journey currency, then template rewards. With
        /// currenciesFirst the item block moves after the currencies, but template rewards stay
        /// last. For example, Gold 100 plus one item gives [item, gold] by default and [gold, item]
        /// with currenciesFirst.
        /// </summary>
        public List<IItemModel> GetAllItemsIncludingCurrencies(bool currenciesFirst = false)
        {
            var itemModels = new List<GearItem>();
            if (!currenciesFirst)
            {
                itemModels.AddRange(AllItems());
            }
            
            if (GoldReward > 0)
            {
                GearItem goldItem = GearItem.CreateGoldItem(GoldReward);
                itemModels.Add(goldItem);
            }

            if (PremiumReward > 0)
            {
                GearItem gemsItem = GearItem.CreateGemsItem(PremiumReward);
                itemModels.Add(gemsItem);
            }

            if (EnergyReward > 0)
            {
                GearItem energyItem = GearItem.CreateEnergyItem(EnergyReward);
                itemModels.Add(energyItem);
            }

            if (VipPoints > 0)
            {
                GearItem vipPointsItem = GearItem.CreateItem(GameMaster.World.Config.VipPointsTplId, VipPoints);
                itemModels.Add(vipPointsItem);
            }
            
            if (TopUpPoints > 0)
            {
                GearItem topupPointsItem = GearItem.CreateItem(GameMaster.World.Config.TopupPointsTplId, TopUpPoints);
                itemModels.Add(topupPointsItem);
            }

            if (ItemUpgradeCurrency > 0)
            {
                GearItem upgradeCurrencyItem = GearItem.CreateUpgradeCurrencyItemWithAmount(ItemUpgradeCurrency);
                itemModels.Add(upgradeCurrencyItem);
            }

            if (ItemJourneyCurrency > 0)
            {
                GearItem journeyCurrencyItem = GearItem.CreateJourneyItem(ItemJourneyCurrency);
                itemModels.Add(journeyCurrencyItem);
            }
            
            if (currenciesFirst)
            {
                itemModels.AddRange(AllItems());
            }
            
            itemModels.AddRange(GetAllTemplateRewards());
            
            // Convert to IItemModel list
            var items = new List<IItemModel>();
            for (int i = 0; i < itemModels.Count; i++)
            {
                GearItem item = itemModels[i];
                items.Add(item);
            }

            return items;
        }
    }
}
