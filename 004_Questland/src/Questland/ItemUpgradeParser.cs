/*
 * Handles a bare upgrade-status value rather than a dictionary: ParseCustom converts it to a
 * string, maps it through ServerDictionary.GetItemUpgradeBonus and raises ItemUpgradeStatus with
 * the result.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class ItemUpgradeParser : Parser<NullRevertible, NullData>
	{
		protected override void ParseData(Dictionary<string, object> data, NullData storage) { }

		public override void ParseCustom(object data)
		{
		    var upgradeStatus = string.Empty;
		    if (Converter.TryConvert(data, ref upgradeStatus))
		    {
                var bonus = ServerDictionary.GetItemUpgradeBonus(upgradeStatus);
                GameMaster.Events.Rise(GameEventType.ItemUpgradeStatus, bonus);
		    }
        }

	    public override void NotifyFinished()
	    {
	    }
    }
}
