/*
 * Handles a glyph upgrade result sent as a bare value. The value is converted to a string, mapped
 * to an upgrade bonus by ServerDictionary.GetUpgradeBonus, and broadcast as GlyphUpgradeStatus
 * with that bonus.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class GlyphUpgradeParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage) { }

        public override void ParseCustom(object data)
        {
            var bonusString = string.Empty;
            
            // The event is raised only when the raw value converts to a string.
            if (Converter.TryConvert(data, ref bonusString))
            {
                var bonus = ServerDictionary.GetUpgradeBonus(bonusString);
                GameMaster.Events.Rise(GameEventType.GlyphUpgradeStatus, bonus);
            }
        }

        public override void NotifyFinished() { }
    }
}
