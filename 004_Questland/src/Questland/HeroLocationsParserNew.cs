/*
 * Reuses the base parser's star reward reading for indices 1 to 3 but resolves ids against
 * NewBattleLocations and stores into that collection instead of the old one.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroLocationsParserNew: HeroLocationsParser
    {
        public override void NotifyFinished()
        {
        }

        protected override BattleLocation GetTargetObject(System.Collections.Generic.List<object> data)
        {
            int locationId = 0;
            // This mirrors the base lookup with the new collection, so an unparsed id again yields
            // a null target.
            BattleLocation result = TryParseFromList(0, data, ref locationId) ? GameMaster.World.NewBattleLocations.GetLocationById(locationId) : null;
            SetTargetObject(result);
            return result;
        }

        protected override MultiDataContainer<BattleLocation, BattleLocationData> GetMultipleContainer()
        {
            return GameMaster.World.NewBattleLocations;
        }
    }
}
