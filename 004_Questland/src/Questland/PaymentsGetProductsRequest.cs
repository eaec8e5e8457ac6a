/*
 * Fetches the product list from the payments/getproducts endpoint and sends no form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
public class PaymentsGetProductsRequest : HTTPRequest {
	public PaymentsGetProductsRequest() : base(true) { }

	public override string URL() {
		return "payments/getproducts/";
	}
}
}
