using Tornelia.Stone.Network;

namespace Questland {
	public class ShopItemsRequest : HTTPRequest {
		/// <summary>
		/// Only the URL is overridden, so no form fields are sent.
		/// </summary>
		public ShopItemsRequest() : base(true) { }
		
		public override string URL() {
			return "shops/items/";
		}
	}
}
