/*
 * Holds spin descriptions, treating entries with the same spin type as the same entry, and looks
 * them up by type. The numbered event types are not looked up in this container. They come from
 * the matching subevent of the current event. RemoveEventSpins drops the general event spin and
 * the tavern spin, each of which is found by the plain scan.
 */
namespace Questland
{
	using Tornelia.Stone.Network;

	public class Spins : MultiDataContainer<SpinInfo, SpinInfoData>
	{
		protected override bool AreSame(SpinInfoData a, SpinInfoData b)
		{
			return a.SpinType == b.SpinType;
		}

		protected override SpinInfo Create(SpinInfoData data)
		{
			return DataObject<SpinInfoData>.Create<SpinInfo>(data);
		}

		public SpinInfo GetSpin(SpinType type)
		{
            switch (type)
            {
                case SpinType.Event1:
                case SpinType.Event2:
                case SpinType.Event3:
                case SpinType.Event4:
                case SpinType.Event5:
                    // Event1 to Event5 map to subevents Spin1 to Spin5.
                    return GetCorrectEventSpin(type);
                default:
                    // A linear scan where the first entry of the type wins; an absent type gives
                    // null.
                    for (var i = 0; i < Objects.Count; i++)
                        if (Objects[i].SpinType == type)
                            return Objects[i]; 
                    return null;
            }
		}

	    private SpinInfo GetCorrectEventSpin(SpinType type)
	    {
	        switch (type)
	        {
	            case SpinType.Event1:
	                return GetSpinInfoBySubEventType(SubeventType.Spin1);
	            case SpinType.Event2:
	                return GetSpinInfoBySubEventType(SubeventType.Spin2);
	            case SpinType.Event3:
	                return GetSpinInfoBySubEventType(SubeventType.Spin3);
	            case SpinType.Event4:
	                return GetSpinInfoBySubEventType(SubeventType.Spin4);
	            case SpinType.Event5:
	                return GetSpinInfoBySubEventType(SubeventType.Spin5);
                default:
                    return null;
	        }
	    }

	    private SpinInfo GetSpinInfoBySubEventType(SubeventType type)
	    {
	        var subevent = GameMaster.World.EventNew.GetSubEventByType(type);
	        // Gives null when the event has no subevent of that type.
	        return subevent?.Spin;
	    }

	    private void RemoveSpin(SpinType type)
		{
			var spin = GetSpin(type);

			// Nothing is removed when no spin of the type is found.
			if (spin == null)
				return;

			RemoveObject(spin);
		}

		public void RemoveEventSpins()
		{
			RemoveSpin(SpinType.Event);
			RemoveSpin(SpinType.Tavern);
		}
	}
}
