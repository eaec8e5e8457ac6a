/*
 * Request for spin/eventbuy/ that overrides no form parameters.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class SpinEventBuyRequest : HTTPRequest
	{
		public SpinEventBuyRequest() : base(true) {}

		public override string URL()
		{
			return "spin/eventbuy/";
		}
	}
}
