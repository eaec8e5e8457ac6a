/*
 * Reloads a shop by posting the shop's server name under the key type and, only when requested, a
 * coupon flag.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class ShopReloadRequest : HTTPRequest {
		protected const string TAG_SHOP_TYPE = "type";
		protected const string TAG_SHOP_USE_COUPON = "useCoupon";

		private readonly ShopType _type;
		private readonly bool _useCoupon;

		public ShopReloadRequest(ShopType type, bool useCoupon) : base(true) {
			_type = type;
			_useCoupon = useCoupon;
		}

		public override string URL() {
			return "shops/reload/";
		}

		public override StoneWWWForm POSTParams() {
			StoneWWWForm _params = new StoneWWWForm();
			
			// The ShopType is turned into the server's name through ServerDictionary.GetShopName
			// each time the form is built.
			_params.AddField(TAG_SHOP_TYPE, ServerDictionary.GetShopName(_type));
			// The coupon field is added only when the flag is true, and then as bool.ToString(),
			// which gives "True"; false leaves the key out.
			if (_useCoupon) {
				_params.AddField(TAG_SHOP_USE_COUPON, _useCoupon.ToString(), false);
			}

			return _params;
		}
	}
}
