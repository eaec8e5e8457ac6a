/*
 * Fetches the profile of the hero whose ID is posted as hero_id to user/getprofile/.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserGetProfileRequest : HTTPRequest
	{
		private const string TAG_HERO_ID = "hero_id";

		private readonly long _heroID;

		public UserGetProfileRequest(long heroID)
		{
			_heroID = heroID;
		}

		public override string URL()
		{
			return "user/getprofile/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			// The long ID is sent as its decimal string.
			form.AddField(TAG_HERO_ID, _heroID.ToString(), false);
			return form;
		}
	}
}
