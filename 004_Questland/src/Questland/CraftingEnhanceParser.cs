/*
 * Turns a single raw server value into an enhance bonus. ParseCustom converts the value to a
 * string prefix, looks the bonus up in ServerDictionary and raises a crafting event carrying the
 * result.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class CraftingEnhanceParser : Parser<NullRevertible, NullData>
    {
        public CraftingEnhanceParser() : base()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
            string prefix = string.Empty;
            // When the value cannot be converted to a string, no lookup is made and no event is
            // raised.
            if (Converter.TryConvert<string>(data, ref prefix))
            {
                var result = ServerDictionary.GetEnhanceBonus(prefix);
                GameMaster.Events.Rise(GameEventType.CraftingEnhanceBonus, result);
            }
        }

        public override void NotifyFinished()
        {
        }
    }
}
