/*
 * Request to item/swaporb/ that sends the two orb IDs as orbID1 and orbID2 and sets
 * WaitForServerResponse.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class SwapOrbRequest : HTTPRequest
	{
		private const string TAG_ORB_ID1 = "orbID1";
		private const string TAG_ORB_ID2 = "orbID2";

		private readonly long _orb1;
		private readonly long _orb2;

		public SwapOrbRequest(long orb1, long orb2) : base (true)
		{
			WaitForServerResponse = true;
			_orb1 = orb1;
			_orb2 = orb2;
		}

		public override string URL()
		{
			return "item/swaporb/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			// IDs go as decimal strings in constructor order, so swapping the arguments swaps the
			// fields.
			form.AddField(TAG_ORB_ID1, _orb1.ToString(), true);
			form.AddField(TAG_ORB_ID2, _orb2.ToString(), true);
			return form;
		}
	}
}
