/*
 * Keeps battle stages built from server data, matched and keyed by stage ID. When a stage is
 * added, it goes into either the new or the old battle-location registry, chosen by the flag
 * passed to the constructor, and the base AddObject is not called.
 */
using Tornelia.Stone.Network;
using Zenject;

namespace Questland
{
    public class BattleStages : DictionaryMultiDataContainer<BattleStage, BattleStageData>
    {
        private readonly bool _newLocations;

        public BattleStages(bool areUsingNewLocations)
        {
            _newLocations = areUsingNewLocations;
        }

        protected override bool AreSame(BattleStageData a, BattleStageData b)
        {
            return a.ID == b.ID;
        }

        protected override BattleStage Create(BattleStageData data)
        {
            return DataObject<BattleStageData>.Create<BattleStage>(data);
        }

        public override void AddObject(BattleStage stage)
        {
            // The flag is fixed at construction, so every stage in this container goes to the same
            // registry.
            if (_newLocations)
                GameMaster.World.NewBattleLocations.AddStage(stage);
            else
                GameMaster.World.OldBattleLocations.AddStage(stage);
        }

        protected override long DataKey(BattleStageData data)
        {
            return data.ID;
        }
    }
}
