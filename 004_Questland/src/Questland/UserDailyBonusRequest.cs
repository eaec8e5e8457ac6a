/*
 * Claims the daily bonus by posting task=getbonus to user/dailybonus/.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserDailyBonusRequest : HTTPRequest
	{
		private const string TAG_TASK = "task";
		/// <summary>
		/// TAG_TASK_GETBONUS is a field value, not a field name.
		/// </summary>
		private const string TAG_TASK_GETBONUS = "getbonus";

		public UserDailyBonusRequest() {}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_TASK, TAG_TASK_GETBONUS, false);
			return form;
		}

		public override string URL()
		{
			return "user/dailybonus/";
		}
	}
}
