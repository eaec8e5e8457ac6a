/*
 * Sends the new name to user/changename/ under new_name.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserChangeNameRequest : HTTPRequest
	{
		private const string TAG_USER_NAME = "new_name";

		private readonly string _name;

		public UserChangeNameRequest(string name)
		{
			_name = name;
		}

		public override string URL()
		{
			return "user/changename/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			// The name is passed unchanged; no length or empty check happens here.
			form.AddField(TAG_USER_NAME, _name, false);
			return form;
		}
	}
}
