/*
 * Sets the hero-created flag once the server sends a positive hero id, and it never clears that
 * flag.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using System.Collections.Generic;

namespace Questland
{
    public class HeroIDParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {}

        public override void ParseCustom(object data)
        {
            // Once the flag is true, later values are ignored, so a 0 or invalid id can't unset
            // it.
            if(GameplaySettings.HeroCreated.Get())
            {
                return;
            }

            int value = 0;
            // A failed conversion or a value of 0 or below leaves the flag unchanged.
            if(Converter.TryConvert(data, ref value) && value > 0)
            {
                GameplaySettings.HeroCreated.Set(true);
            }
        }

        public override void NotifyFinished()
        {
        }
    }
}
