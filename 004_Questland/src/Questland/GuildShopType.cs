/*
 * Guild shop kind: none, unlimited or limited, with None as the zero default.
 */
namespace Questland
{
    public enum GuildShopType
    {
        None,
        Unlimited,
        Limited
    }
}
