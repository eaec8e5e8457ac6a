/*
 * Reads wearable sets, sent as positional lists of [id, name, icon id], into the world's
 * WearableSets container, finding the existing set by the id at position 0.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class WearableSetsParser : Parser<WearableSet, WearableSetData>
    {
	    protected override WearableSet GetTargetObject(List<object> data)
	    {
		    // Read as uint, so the lookup id is never negative.
		    uint id = 0;
		    TryParseFromList(0, data, ref id);
		    return GameMaster.World.WearableSets.GetById(id);
	    }

	    protected override MultiDataContainer<WearableSet, WearableSetData> GetMultipleContainer()
	    {
		    return GameMaster.World.WearableSets;
	    }

	    /// <summary>
	    /// Empty: sets only arrive in list form.
	    /// </summary>
	    protected override void ParseData(Dictionary<string, object> data, WearableSetData storage)
	    {
	    }

	    protected override void ParseData(List<object> data, WearableSetData storage)
	    {
		    TryParseFromList(0, data, ref storage.ID);
		    TryParseFromList(1, data, ref storage.Name);
		    TryParseFromList(2, data, ref storage.IconID);
	    }

	    public override void NotifyFinished()
	    {

	    }
    }
}
