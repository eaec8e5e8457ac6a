/*
 * Posts the options integer to user/setoptions/ as the bits field.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserSetOptionsRequest : HTTPRequest
	{
		private readonly int _options;

		public UserSetOptionsRequest(int options)
		{
			_options = options;
		}

		public override string URL()
		{
			return "user/setoptions/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			// The whole int goes as one value, e.g. options 5 sends bits=5.
			form.AddField("bits", _options, false);
			return form;
		}
	}
}
