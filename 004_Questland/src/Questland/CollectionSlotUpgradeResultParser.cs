/*
 * Reads a collection slot upgrade response into a float, then recalculates collection stats and
 * raises an event carrying that value.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class CollectionSlotUpgradeResultParser : Parser<NullRevertible,NullData>
	{
		private float _result;
		
		protected override void ParseData(Dictionary<string, object> data, NullData storage)
		{
		}

		public override void ParseCustom(object data)
		{
			// Reset so no earlier response's value remains if TryConvert does not assign.
			_result = 0;
			Tornelia.Stone.Utils.Converter.TryConvert(data,ref _result);
		}

		public override void NotifyFinished()
		{
			// Recalculated before raising the event, so listeners see updated stats.
			GameMaster.World.Items.RecalculateCollectionStats();
			GameMaster.Events.Rise(GameEventType.CollectionSlotUpgradeResult, _result);
		}
	}
}
