using System.Collections.Generic;

namespace Tornelia.Stone.Network
{
    /// <summary>
    /// A parser of one reply tag, as the response interpreter drives it: a dictionary value goes
    /// to ParseSingle, a list to ParseMutliple, anything else to ParseCustom, and every parser used
    /// by a reply hears NotifyFinished once the whole reply is parsed.
    /// </summary>
    public interface IParser
    {
        void ParseSingle(Dictionary<string, object> data);

        void ParseMutliple(List<object> data);

        void ParseCustom(object data);

        void NotifyFinished();
    }
}
