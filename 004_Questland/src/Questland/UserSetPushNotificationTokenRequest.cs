/*
 * Sends push notification tokens to user/setpushnotificationtoken/, with the caller choosing
 * whether WaitForServerResponse is set.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserSetPushNotificationTokenRequest : HTTPRequest
	{
		private readonly string _notificationToken;
		private readonly string _firebaseToken;

		public UserSetPushNotificationTokenRequest(string notificationToken, string firebaseToken, bool waitForResponse)
		{
			WaitForServerResponse = waitForResponse;
			_notificationToken = notificationToken;
			_firebaseToken = firebaseToken;
		}

		public override string URL()
		{
			return "user/setpushnotificationtoken/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			// Each token is sent only when non-null; an empty string is still sent, and with both
			// null the form is empty.
			if (_notificationToken != null)
				form.AddField("notification_token", _notificationToken, false);
			
			if(_firebaseToken != null)
				form.AddField("firebase_token", _firebaseToken, false);
			
			return form;
		}
	}
}
