/*
 * Requests hero avatars from user/getheroavatars/, posting each ID as a repeated heroids[] field.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserGetHeroAvatarsRequest : HTTPRequest
	{
		private readonly List<int> _ids;

		public UserGetHeroAvatarsRequest(IEnumerable<int> ids)
		{
			// The IDs are copied at construction, so the sequence is enumerated once; a null
			// argument throws here.
			_ids = new List<int>(ids);
		}

		public override string URL()
		{
			return "user/getheroavatars/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			if (_ids != null)
			{
				for (int i = 0; i < _ids.Count; i++)
					form.AddField("heroids[]", _ids[i], false);
			}

			return form;
		}
	}
}
