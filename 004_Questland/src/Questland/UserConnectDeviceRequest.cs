/*
 * Request to user/connectdevice/ that always sends deviceID and adds player_id and source only
 * when they are non-empty.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserConnectDeviceRequest : HTTPRequest
	{
		protected const string TAG_DEVICE_ID = "deviceID";
		protected const string TAG_SOCIAL_PLAYER_ID = "player_id";
		protected const string TAG_HERO_ID = "hero_id";
		private const string TAG_SOURCE = "source";

		private readonly string _deviceID;
		private readonly string _source;
		private readonly string _socialPlayerID;

		public UserConnectDeviceRequest(string deviceID, string source, string socialPlayerID) : base(true)
		{
			_deviceID = deviceID;
			_source = source;
			_socialPlayerID = socialPlayerID;
		}

		public override string URL()
		{
			return "user/connectdevice/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_DEVICE_ID, _deviceID, true);
			// A null or empty social player ID omits the field entirely instead of sending a blank
			// value.
			if (!string.IsNullOrEmpty(_socialPlayerID))
			{
				form.AddField(TAG_SOCIAL_PLAYER_ID, _socialPlayerID, false);
			}

			// Source follows the same rule, but is added with true as the third AddField argument
			// where player_id uses false.
			if (!string.IsNullOrEmpty(_source))
			{
				form.AddField(TAG_SOURCE, _source, true);
			}
			return form;
		}
	}
}
