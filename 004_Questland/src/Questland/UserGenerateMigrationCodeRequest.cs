/*
 * Request to user/generatemigrationcode/; it defines no form fields of its own.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserGenerateMigrationCodeRequest : HTTPRequest
	{
		public UserGenerateMigrationCodeRequest() {}

		public override string URL()
		{
			return "user/generatemigrationcode/";
		}
	}
}
