/*
 * Request to user/extendinventory/ that adds no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserExtendInventoryRequest : HTTPRequest
	{
		public UserExtendInventoryRequest() {}

		public override string URL()
		{
			return "user/extendinventory/";
		}
	}
}
