/*
 * Sends the Game Center player ID to user/setgamecenterid/ under player_id.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserSetGameCenterIDRequest : HTTPRequest
	{
		private const string TAG_GAME_CENTER_ID = "player_id";

		private readonly string _gameCenterPlayerID;

		public UserSetGameCenterIDRequest(string gameCenterPlayerID) : base(true)
		{
			_gameCenterPlayerID = gameCenterPlayerID;
		}

		public override string URL()
		{
			return "user/setgamecenterid/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			// A null ID is sent as an empty string, so the field is always present.
			form.AddField(TAG_GAME_CENTER_ID, _gameCenterPlayerID ?? string.Empty, false);
			return form;
		}
	}
}
