/*
 * Reads the battle-event multiplier configuration and the player's inserted multiplier items from
 * the shared data tree. It turns them into slot rows, featured items, the promoted emblem and a
 * per-item multiplier value. The constructor registers data-root policies so that updates to the
 * inserted items and their bonuses call UpdateRows, which raises RefreshRows for listeners.
 * Featured items, the emblem and the bonus rows are cached after first access until ResetCached
 * runs. Rows, active bonuses and the numeric coefficients are read afresh on every access.
 * GetMultiplierValue gives featured templates precedence and otherwise applies the emblem's
 * quality table, with a boost bonus for Legendary and higher gear.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventMultipliers
    {
        public const string KEY_FEATURED_ITEMS = "featured_items";
        public const string KEY_PROMOTED_EMBLEM_ID = "featured_emblem";
        public const string KEY_SLOT_ROWS = "slots_multiply_items";
        private const string KEY_TOP_BAR_GRAPHIC_ID = "topbar";

        private const string KEY_SLOT_ROWS_STRUCTURE = "rows";

        public const string KEY_BONUSES = "bonuses";

        /// <summary>
        /// Root key of the player's inserted items and active bonuses, kept apart from the event
        /// configuration under current_event2.
        /// </summary>
        private const string INSERTED_MULTIPLIER_ITEMS = "hero_battleevent_multiply_slots";

        private readonly InterEntity _multipliersEntity;
        private readonly InterEntity _featuredEmblemEntity;
        private readonly InterEntity _featureItemsEntity;
        private readonly InterEntity _slotsEntity;
        /// <summary>
        /// Featured items keyed by template id, built on the first access of FeaturedItems and
        /// dropped by ResetCached.
        /// </summary>
        private Dictionary<uint, FeaturedItem> _cachedFeaturedItems = null;
        private FeaturedEmblem _cachedEmblem = null;

        private Dictionary<int, BattleEventMultipliersBonusesRow> _cachedBonuses = null;

        public BattleEventMultipliers()
        {
            var dataRoot = Di.Resolve<IDataRoot>();

            // The slot-row configuration path gets a policy with no callback; only the
            // inserted-items paths below call UpdateRows.
            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(
                "current_event2", 
                "battle_subevent", 
                KEY_SLOT_ROWS), 
                new Policy());

            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(
                INSERTED_MULTIPLIER_ITEMS), 
                new Policy(new Policy.ExecuteOnUpdate(UpdateRows)));

            // The bonuses node and each of its children also call UpdateRows on update, and both
            // are set up with RemoveChildrenWhenKeysAreDifferent.
            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(
                    INSERTED_MULTIPLIER_ITEMS,
                    KEY_BONUSES), 
                new Policy(
                    new Policy.RemoveChildrenWhenKeysAreDifferent(),
                    new Policy.ExecuteOnUpdate(UpdateRows)));

            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(
                    INSERTED_MULTIPLIER_ITEMS,
                    KEY_BONUSES,
                    "<any>"),
                new Policy(
                    new Policy.RemoveChildrenWhenKeysAreDifferent(),
                    new Policy.ExecuteOnUpdate(UpdateRows)));
            
            _multipliersEntity = new InterEntity(false, "data", "current_event2", "battle_subevent");
            _featuredEmblemEntity = new InterEntity(false, "data", "current_event2", "battle_subevent",
                KEY_PROMOTED_EMBLEM_ID);
            _featureItemsEntity = new InterEntity(false, "data", "current_event2", "battle_subevent", KEY_FEATURED_ITEMS);
            _slotsEntity = new InterEntity(false, "data", "current_event2", "battle_subevent", KEY_SLOT_ROWS);
        }

        public InterEntity GetSlotsEntity()
        {
            return new InterEntity(false, "data", INSERTED_MULTIPLIER_ITEMS);
        }

        public Dictionary<uint, FeaturedItem> FeaturedItems
        {
            get
            {
                if (_cachedFeaturedItems != null)
                {
                    return _cachedFeaturedItems;
                }
                _cachedFeaturedItems = new Dictionary<uint, FeaturedItem>();

                // Each child becomes a FeaturedItem keyed by its TplId, so two entries for the
                // same template leave only the last one read.
                _featureItemsEntity.GetMyChildrenWithKeys<int>((entity, id) =>
                {
                    var item = new FeaturedItem(entity);
                    _cachedFeaturedItems[item.TplId] = item;
                    return 1;
                });

                return _cachedFeaturedItems;
            }
        }

        

        private void UpdateRows()
        {
            // RefreshRows is raised two frames after the update through a delayed job, not inside
            // the policy callback.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                GLog.Info("Refresh Rows event was rised");
                GameMaster.Events.Rise(GameEventType.RefreshRows);
            }, this));
        }

        /// <summary>
        /// Rebuilt on every access. Rows 1 to 4 are checked under the configuration's rows node,
        /// and any whose entity is not valid are left out, so data holding only rows 1 and 3 gives
        /// keys 1 and 3.
        /// </summary>
        private Dictionary<int, BattleEventMultipliersRow> Rows
        {
            get
            {
                var dictionary = new Dictionary<int, BattleEventMultipliersRow>();

                for (int i = 1; i <= 4; ++i)
                {
                    var rowList = new InterEntity(_slotsEntity, false, KEY_SLOT_ROWS_STRUCTURE, i);

                    if (!rowList.IsValid)
                    {
                        continue;
                    }

                    dictionary[i] = new BattleEventMultipliersRow(rowList, i);
                }

                return dictionary;
            }
        }

        public Dictionary<int, BattleEventMultipliersBonusesRow> Bonuses
        {
            get
            {
                if (_cachedBonuses != null)
                {
                    return _cachedBonuses;
                }

                _cachedBonuses = new Dictionary<int, BattleEventMultipliersBonusesRow>();
                // Each key under the configuration's bonuses node is converted to an int row
                // number, and keys that fail conversion are logged and skipped.
                _slotsEntity.GetChildrenWithKeys<int>((entity, o) =>
                {
                    int row = 0;
                    if(!Converter.TryConvert(o, ref row))
                    {
                        GLog.Warning("Cannot parse bonuses row");
                        return 0;
                    }

                    _cachedBonuses[row] = new BattleEventMultipliersBonusesRow(entity, row);
                    return 0;
                }, KEY_BONUSES);

                return _cachedBonuses;
            }
        }

        public float CurrentMultiplier
        {
            get
            {
                // Read directly from the inserted-items data rather than computed from the items
                // held here.
                return InterEntity.Value<float>(null, false, "data", INSERTED_MULTIPLIER_ITEMS, "multiplier");
            }
        }

        private FeaturedEmblem FeaturedEmblem
        {
            // Created on first use and dropped by ResetCached, and both QualityMultipliers and
            // PromotedWearableSet read through it.
            get { return _cachedEmblem ?? (_cachedEmblem = new FeaturedEmblem(_featuredEmblemEntity)); }
        }

        public Dictionary<GearItem.ItemQuality, float> QualityMultipliers
        {
            get
            {
                return FeaturedEmblem.QualityToMultiplier;
            }
        }

        public uint PromotedWearableSet
        {
            get
            {
                return FeaturedEmblem.EmblemId;
            }
        }

        /// <summary>
        /// Boost coefficient used by the old additive formula and by the multiplicative one, but
        /// not by the V2 formula.
        /// </summary>
        private float BoostMultiplier
        {
            get
            {
                return InterEntity.Value<float>(_multipliersEntity, false, "boost_multiplier");
            }
        }

        //Legendary boost multiplier
        private float LegendaryBoostMultiplier
        {
            get
            {
                return InterEntity.Value<float>(_multipliersEntity, false, "boost_legendary_coef");
            }
        }

        /// <summary>
        /// Boost coefficient for featured templates under the V2 formula, while
        /// LegendaryBoostMultiplier plays the same role for promoted-emblem gear.
        /// </summary>
        private float FeaturedBoostMultiplier
        {
            get
            {
                return InterEntity.Value<float>(_multipliersEntity, false, "boost_featured_coef");
            }
        }

        public int TopBarGraphicId
        {
            get
            {
                return InterEntity.Value<int>(_slotsEntity, false, KEY_TOP_BAR_GRAPHIC_ID);
            }
        }

        public AssetBundleInfo GetTopBarBundle
        {
            get { return GameMaster.Resources.GetAssetBundleInfo(TopBarGraphicId); }
        }

        /// <summary>
        /// Reads the player's active bonuses anew on each call. Every child of the inserted-items
        /// bonuses node is one row, converted to an int and expanded through RowBonuses.GetAll into
        /// one flat list. Children whose key is not an int are logged and skipped.
        /// </summary>
        public List<BattleEventActiveBonus> GetActiveBonuses()
        {
            var bonusesEntity = new InterEntity(false, "data", INSERTED_MULTIPLIER_ITEMS, KEY_BONUSES);

            var list = new List<BattleEventActiveBonus>();

            bonusesEntity.GetMyChildrenWithKeys<int>((entity, o) =>
            {
                int row = 0;
                if(!Converter.TryConvert(o, ref row))
                {
                    GLog.Warning("Cannnot parse row");
                    return 0;
                }

                var bonuses = new RowBonuses(entity, row);
                list.AddRange(bonuses.GetAll());
                return 0;
            });

            return list;
        }

        /// <summary>
        /// Returns the first active bonus whose Row matches, or null when none does. It rebuilds
        /// the whole list on each call.
        /// </summary>
        public BattleEventActiveBonus GetActiveBonus(int row)
        {
            var list = GetActiveBonuses();

            if (list == null || list.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].Row == row)
                {
                    return list[i];
                }
            }

            return null;

        }

        /// <summary>
        /// An item counts as multiplied when its template is featured, or when it is a part whose
        /// combined item's template is featured. It also counts when its set id is non-zero and
        /// equals the promoted emblem id, using the combined item's set id for parts. Unlike
        /// GetMultiplierValue, this does not require the featured multiplier to be above zero.
        /// </summary>
        public bool IsMultiplied(GearItem item)
        {
            if (FeaturedItems.ContainsKey(item.TemplateID) 
                || (item.IsPart && FeaturedItems.ContainsKey(item.ShardCombineItem.TemplateID)))
            {
                return true;
            }

            if (!item.IsPart && item.WearableSetID != 0 && item.WearableSetID == PromotedWearableSet)
            {
                return true;
            }

            if (item.IsPart && item.ShardCombineItem.WearableSetID != 0 && item.ShardCombineItem.WearableSetID == PromotedWearableSet)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The template is looked up so that its set id can be compared with the promoted emblem,
        /// and a missing template is logged and counts as not multiplied.
        /// </summary>
        public bool IsMultiplied(uint itemTemplateID)
        {

            if (FeaturedItems.ContainsKey(itemTemplateID))
            {
                return true;
            }

            var template = GameMaster.World.ItemTemplates.GetTemplate(itemTemplateID);

            if (template == null)
            {
                GLog.Warning("Missing item template");
                return false;
            }

            if (template.Data.WearableSetID != 0 && template.Data.WearableSetID == PromotedWearableSet)
            {
                return true;
            }

            return false;
        }

        public float GetMultiplierValue(GearItem item)
        {
            if (item == null)
            {
                return 0;
            }

            // A part is valued as the item it combines into, so a shard of a featured weapon gets
            // the weapon's multiplier.
            if(item.IsPart && item.ShardCombineItem != null)
            {
                return GetMultiplierValue(item.ShardCombineItem);
            }

            // Add multiplier by template
            FeaturedItem featuredItem;
            FeaturedItems.TryGetValue(item.TemplateID, out featuredItem);
            float multiplier = 0;

            // A featured template decides the result by itself, even with a zero multiplier, and
            // the emblem path below is skipped. Take a Legendary item with multiplier 2, boost
            // level 3 and boost_multiplier 0.5. V2 adds 3 × boost_featured_coef. The first new
            // formula gives 2 + 2 × (3 × 0.5) = 5, and the old one gives 2 + 3 × 0.5 = 3.5.
            if (featuredItem != null)
            {
                multiplier = featuredItem.Multiplier;

                if (multiplier > 0)
                {
                    if (item.Quality >= GearItem.ItemQuality.Legendary)
                    {
                        if (GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculationV2)
                        {
                            multiplier += item.BoostLevel * FeaturedBoostMultiplier;
                        }
                        else if (GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculation)
                        {
                            multiplier += multiplier * (item.BoostLevel * BoostMultiplier);
                        }
                        else
                        {
                            multiplier += item.BoostLevel * BoostMultiplier;
                        }
                    }
                }

                return multiplier;
            }

            // Gear that is not featured gets a value only when its set id equals the promoted
            // emblem id; otherwise the result is 0.
            if (item.WearableSetID != PromotedWearableSet)
            {
                return multiplier;
            }

            // Add multiplier by quality
            float qualityMultiplier;
            // A quality missing from the emblem's table adds nothing, which leaves the value at 0
            // and skips the boost step below.
            if (QualityMultipliers.TryGetValue(item.Quality, out qualityMultiplier))
            {
                multiplier += qualityMultiplier;
            }

            // Uses the same three boost formulas as featured items, except that V2 uses
            // boost_legendary_coef.
            if (multiplier > 0)
            {
                if (item.Quality >= GearItem.ItemQuality.Legendary)
                {
                    if (GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculationV2)
                    {
                        multiplier += item.BoostLevel * LegendaryBoostMultiplier;
                    }
                    else if(GameMaster.Flags.IsUsingNewBattleEventMultiplierCalculation)
                    {
                        multiplier += multiplier * (item.BoostLevel * BoostMultiplier);
                    }
                    else
                    {
                        multiplier += item.BoostLevel * BoostMultiplier;
                    }
                }
            }

            return multiplier;
        }

        /// <summary>
        /// Drops the featured-item, emblem and bonus-row caches so the next access rebuilds them
        /// from current data.
        /// </summary>
        public void ResetCached()
        {
            _cachedFeaturedItems = null;
            _cachedEmblem = null;
            _cachedBonuses = null;
        }

        /// <summary>
        /// Rows are rebuilt for every lookup, and an id with no valid row is logged and gives null.
        /// </summary>
        public BattleEventMultipliersRow GetRow(int rowId)
        {
            Dictionary<int, BattleEventMultipliersRow> rows = Rows;

            if (rows == null)
            {
                GLog.Warning("Can't get row by id tiers are null", rowId);
                return null;
            }

            BattleEventMultipliersRow row;

            if (!rows.TryGetValue(rowId, out row))
            {
                GLog.Warning("Can't get row by id", rowId);
                return null;
            }

            return row;
        }

        /// <summary>
        /// IsAbleToBeInserted uses this to refuse a template already placed in any row, not just in
        /// the slot's own row.
        /// </summary>
        public bool IsItemTemplateAlreadyInserted(uint itemTemplateID)
        {
            Dictionary<int, BattleEventMultipliersRow> rows = Rows;

            foreach (var kp in rows)
            {
                if (kp.Value.IsItemTemplateAlreadyInserted(itemTemplateID))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
