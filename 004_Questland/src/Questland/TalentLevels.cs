using System;
using DataEntity;
using Zenject;

namespace Questland
{
    /// <summary>
    /// What raising a talent by some levels costs: copies of the talent, gold and the item upgrade
    /// currency (eternium).
    /// </summary>
    public struct UpgradeReq
    {
        public int Amount;
        public int Gold;
        public int Eternium;

        public UpgradeReq(int amount, int gold, int eternium)
        {
            Amount = amount;
            Gold = gold;
            Eternium = eternium;
        }
    }

    /// <summary>
    /// The talent level table from the server data: one entry per level, keyed by the level it
    /// reaches, holding the copies, gold and eternium that step needs. Level 1 costs nothing, so
    /// the highest key is the highest level.
    /// </summary>
    public class TalentLevels
    {
        private const string TALENT_LEVELS = "talent_levels";
        private const string TAG_AMOUNT = "amount";
        private const string TAG_GOLD = "gold";
        private const string TAG_ETERNIUM = "eternium";

        [Inject]
        public TalentLevels()
        {
        }

        private InterEntity Table => new InterEntity(false, "data", TALENT_LEVELS);

        public int MaxLevel
        {
            get
            {
                int max = 1;
                var keys = Table.ChildrenKeys();
                if (keys == null)
                {
                    return max;
                }

                foreach (var key in keys)
                {
                    if (int.TryParse(Convert.ToString(key), out int level) && level > max)
                    {
                        max = level;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// The summed cost of every step from fromLevel up to toLevel; levels past the table cost
        /// nothing.
        /// </summary>
        public UpgradeReq GetAllRequirementsForLevel(int fromLevel, int toLevel)
        {
            var table = Table;
            var sum = new UpgradeReq(0, 0, 0);
            for (int level = fromLevel + 1; level <= toLevel; level++)
            {
                var step = new InterEntity(table, false, level.ToString());
                if (!step.IsValid)
                {
                    continue;
                }

                sum.Amount += step.Value<int>(TAG_AMOUNT);
                sum.Gold += step.Value<int>(TAG_GOLD);
                sum.Eternium += step.Value<int>(TAG_ETERNIUM);
            }

            return sum;
        }

        /// <summary>
        /// How many levels the talent can gain at once with the copies owned; with checkCurrencies
        /// the hero's gold and eternium must cover the steps too.
        /// </summary>
        public int GetPossibleUpgradeLevelsCount(GearItem talent, bool checkCurrencies)
        {
            if (talent == null)
            {
                return 0;
            }

            int maxLevel = MaxLevel;
            int count = 0;
            for (int level = talent.TalentLevel + 1; level <= maxLevel; level++)
            {
                var cost = GetAllRequirementsForLevel(talent.TalentLevel, level);
                if (cost.Amount > talent.Amount)
                {
                    break;
                }

                if (checkCurrencies && (cost.Gold > GameMaster.Hero.Stats.Money.Basic
                    || cost.Eternium > GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemUpgradeCurrencyTplId)))
                {
                    break;
                }

                count++;
            }

            return count;
        }
    }
}
