/*
 * Builds the guild shop request for shops/guildshop/, which can also ask the server to refresh the
 * shop.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class GetGuildShopRequest : HTTPRequest
{
    private const string TAG_REFRESH = "refresh";
    private readonly bool _refresh;

    public GetGuildShopRequest(bool refresh = false)
        : base(true)
    {
        WaitForServerResponse = true;
        _refresh = refresh;
    }

    public override string URL()
    {
        return "shops/guildshop/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        // The refresh field is sent only when refresh is true, as "1"; with the default false the
        // form stays empty rather than sending "0".
        if (_refresh)
        {
            stoneWwwForm.AddField(TAG_REFRESH, "1", true);
        }

        return stoneWwwForm;
    }
}
}
