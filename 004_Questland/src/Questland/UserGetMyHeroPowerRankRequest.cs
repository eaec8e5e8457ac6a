/*
 * Request to user/getmyheropowerrank/; it defines no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserGetMyHeroPowerRankRequest : HTTPRequest
	{
		public UserGetMyHeroPowerRankRequest() { }

		public override string URL()
		{
			return "user/getmyheropowerrank/";
		}
	}
}
