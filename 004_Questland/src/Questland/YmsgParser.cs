/*
 * Takes a bare message value and, once parsing ends, shows it as an untranslated alert if it is
 * non-empty.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class YmsgParser : Parser<NullRevertible, NullData>
    {
        private string _message;

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        public override void ParseCustom(object data)
        {
            // Cleared first so a failed conversion cannot reshow the previous message.
            _message = null;
            Converter.TryConvert(data, ref _message);
        }

        public override void NotifyFinished()
        {
            if (!string.IsNullOrEmpty(_message))
            {
                AlertManager.Instance.ShowUntranslatedAlert(_message);
            }
            // Reset after showing so the same text is not shown twice.
            _message = null;
        }
    }
}
