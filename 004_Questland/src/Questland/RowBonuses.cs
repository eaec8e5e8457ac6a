/*
 * Wraps the data entity of one multiplier row and builds its list of active bonuses from the child
 * entries.
 */
using Tornelia.Stone;
using System.Collections.Generic;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class RowBonuses : InfoEntityData
    {
        private readonly int _row;

        public RowBonuses(DataEntity.InterEntity entity, int row) : base(entity)
        {
            _row = row;
        }

        public List<BattleEventActiveBonus> GetAll()
        {
            var bonusList = new List<BattleEventActiveBonus>();
            // A child whose key does not convert to an int is logged and skipped. With no
            // children, the list comes back empty.
            Entity.GetMyChildrenWithKeys<int>((entity, o) =>
            {
                int key = 0;
                if (!Converter.TryConvert<int>(o, ref key))
                {
                    GLog.Warning("Cannnot parse row");
                    return 0;
                }

                // Each bonus is given the row number passed to the constructor.
                bonusList.Add(new BattleEventActiveBonus(entity, _row));

                return 0;
            });

            return bonusList;
        }
    }
}
