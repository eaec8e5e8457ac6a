/*
 * Takes a bare name-check error value and writes it to the barber shop panel's static state: the
 * text itself, and whether the name counts as in use.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class UserCheckNameErrorParser : Parser<NullRevertible, NullData>
    {
        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void ParseCustom(object data)
        {
            string nameError = null;
            Converter.TryConvert(data, ref nameError);
            QLBarberShopPanelBehaviour.NameError = nameError;
            // Any non-empty message marks the name as in use; a null or empty message clears the
            // flag.
            QLBarberShopPanelBehaviour.NameInUse = !string.IsNullOrEmpty(nameError);
        }

        public override void NotifyFinished()
        {
            
        }
    }
}
