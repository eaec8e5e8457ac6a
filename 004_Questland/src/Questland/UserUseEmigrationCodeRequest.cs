/*
 * Posts a migration code to user/usemigrationcode/ together with the step to perform and the
 * social player ID.
 */
using System;
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserUseEmigrationCodeRequest : HTTPRequest
	{
		/// <summary>
		/// The member's integer value is what gets sent: CheckCode sends confirm=0 and ConfirmHero
		/// sends confirm=1, so reordering the members changes the request.
		/// </summary>
		public enum Action { CheckCode, ConfirmHero }

		private const string TAG_CODE = "code";
		private const string TAG_ACTION = "confirm";
		private const string TAG_SOCIAL_ID = "player_id";

		private readonly string _code;
		private readonly Action _action;
		private readonly string _socialId;

		public UserUseEmigrationCodeRequest(string code, Action action, string socialId)
		{
			_code = code;
			_action = action;
			_socialId = socialId;
		}

		public override string URL()
		{
			return "user/usemigrationcode/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_CODE, _code, false); 
			form.AddField(TAG_ACTION, ((int)_action).ToString(), false);
			form.AddField(TAG_SOCIAL_ID, _socialId, false);
			return form;
		}
	}
}
