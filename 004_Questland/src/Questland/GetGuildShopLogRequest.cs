/*
 * Builds a request with no form fields for guild/getguildlog/, setting WaitForServerResponse when
 * constructed.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class GetGuildShopLogRequest : HTTPRequest
{
    public GetGuildShopLogRequest()
    {
        WaitForServerResponse = true;
    }

    public override string URL()
    {
        return "guild/getguildlog/";
    }
}
}
