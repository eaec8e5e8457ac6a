/*
 * Request to user/getenergy/ that adds no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserGetEnergyRequest : HTTPRequest
	{
		public UserGetEnergyRequest() {}

		public override string URL()
		{
			return "user/getenergy/";
		}
	}
}
