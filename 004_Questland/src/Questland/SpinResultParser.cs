/*
 * Turns a spin reply into a SpinResult of slot indices, raises it as a SpinResult event when
 * finished, and then drops it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class SpinResultParser : Parser<NullRevertible, NullData>
	{
		private const string TAG_SPIN_X10_RESULT = "slots_many";
		private const string TAG_SPIN_RESULT = "slot";

		private SpinResult _result;

        public override void NotifyFinished()
        {
            // If ParseData has not run since the last finish, the event carries null.
            GameMaster.Events.Rise(GameEventType.SpinResult, _result);
            _result = null;
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            _result = new SpinResult();

            int spinSlotResult = 0;
			if (TryParseType(TAG_SPIN_RESULT, data, ref spinSlotResult))
			{
				_result.SlotsToShow.Add(spinSlotResult);
			}

			// A multi-spin list replaces the single slot, so slot 3 plus slots_many [1, 4] gives
			// [1, 4]; list entries that fail to convert to an int are skipped.
			List<object> list = ConvertToList(TAG_SPIN_X10_RESULT, data);
			if (list != null)
			{
                _result.SlotsToShow.Clear();
				for (int index = 0, count = list.Count; index < count; index++)
				{
					if (list[index].TryConvert(ref spinSlotResult))
					{
						_result.SlotsToShow.Add(spinSlotResult);
					}
				}
			}
		}
	}
}
