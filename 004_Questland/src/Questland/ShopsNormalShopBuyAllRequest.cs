/*
 * Request for shops/normalshopbuyall/; it adds no form fields beyond what HTTPRequest supplies.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class ShopsNormalShopBuyAllRequest : HTTPRequest
	{
		public ShopsNormalShopBuyAllRequest() : base(true) {}

		public override string URL()
		{
			return "shops/normalshopbuyall/";
		}
	}
}
