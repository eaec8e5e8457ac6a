/*
 * Builds a purchase request for the guild shop at shops/guildshopbuy/ and waits for the server's
 * reply. The offer is identified by a shop ID and a component ID.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class GuildShopBuyRequest : HTTPRequest {
        #region Pre-Defined tag names
        const string TAG_SHOP_ID = "shop_id";
        const string TAG_COMPONENT_ID = "component_id";
        #endregion

        readonly long _componentID;
        readonly long _shopID;

        public GuildShopBuyRequest(long shopID, long componentID) : base(true) {
            WaitForServerResponse = true;
            _shopID = shopID;
            _componentID = componentID;
        }
        
        public override string URL() {
           return "shops/guildshopbuy/";
       } 

       /// <summary>
       /// Both IDs are sent as decimal strings, component first; for example shopID 12 and
       /// componentID 305 give component_id=305 and then shop_id=12.
       /// </summary>
       public override StoneWWWForm POSTParams() {
           StoneWWWForm form = new StoneWWWForm();
           form.AddField(TAG_COMPONENT_ID, _componentID.ToString());
           form.AddField(TAG_SHOP_ID, _shopID.ToString());
           return form;
       }
    }
}
