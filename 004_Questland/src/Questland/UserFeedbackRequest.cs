/*
 * Posts a feedback message and an email address to user/feedback/ as the message and email fields.
 */
using System;
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserFeedbackRequest : HTTPRequest
	{
		private const string TAG_MESSAGE = "message";
		private const string TAG_EMAIL = "email";

		private readonly String _message;
		private readonly String _email;

		public UserFeedbackRequest(String message, String email)
		{
			_message = message;
			_email = email;
		}

		public override string URL()
		{
			return "user/feedback/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_MESSAGE, _message, false);
			// Both fields are added as given, with no check for null or empty values here.
			form.AddField(TAG_EMAIL, _email, false);
			return form;
		}
	}
}
