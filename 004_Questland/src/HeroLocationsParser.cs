/*
 * Reads list-shaped server records into battle locations taken from the old locations collection.
 * Element 0 of each record is a location id that selects the target location. Elements 1 to 3 are
 * claimed star reward counts for Normal, Hard and Hell. Dictionary records are ignored, and
 * finishing triggers nothing.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;
using Questland;

public class HeroLocationsParser : Parser<BattleLocation, BattleLocationData>
{
    public override void NotifyFinished()
    {
    }

    protected override BattleLocation GetTargetObject(List<object> data)
    {
        int locationId = 0;
        // If element 0 can't be parsed, the target is null, and SetTargetObject still receives
        // that null.
        BattleLocation result = TryParseFromList(0, data, ref locationId) ? GameMaster.World.OldBattleLocations.GetLocationById(locationId) : null;
        SetTargetObject(result);

        return result;
    }

    protected override MultiDataContainer<BattleLocation, BattleLocationData> GetMultipleContainer()
    {
        return GameMaster.World.OldBattleLocations;
    }

    protected override void ParseData(List<object> data, BattleLocationData storage)
    {
        int claimedStarRewards = 0;
        TryParseFromList(1, data, ref claimedStarRewards);
        storage.StarRewardsClaimed[BattleDifficulty.Normal] = claimedStarRewards;

        // Reset before each read so that a parse that leaves the value untouched stores 0, not the
        // previous difficulty's count.
        claimedStarRewards = 0;
        TryParseFromList(2, data, ref claimedStarRewards);
        storage.StarRewardsClaimed[BattleDifficulty.Hard] = claimedStarRewards;

        claimedStarRewards = 0;
        TryParseFromList(3, data, ref claimedStarRewards);
        storage.StarRewardsClaimed[BattleDifficulty.Hell] = claimedStarRewards;
    }

    protected override void ParseData(Dictionary<string, object> data, BattleLocationData storage)
    {
    }
}
