/*
 * Reads a bare name-check value and sets the barber shop panel's static NameInUse flag from it.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class UserCheckNameParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void ParseCustom(object data)
        {
            int isUsedName = 1;
            Converter.TryConvert(data, ref isUsedName);
            // Only a converted 0 frees the name; any other number marks it as in use.
            QLBarberShopPanelBehaviour.NameInUse = !(isUsedName == 0);
        }

        public override void NotifyFinished()
        {
            
        }
    }
}
