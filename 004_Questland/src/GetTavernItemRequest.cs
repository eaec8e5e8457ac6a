/*
 * Supplies the tavern-item endpoint path and defines no form fields here.
 */
using Tornelia.Stone.Network;

public class GetTavernItemRequest : HTTPRequest
{
    public GetTavernItemRequest()
    {
    }

    public override string URL()
    {
        return "user/gettavernitem/";
    }
}
