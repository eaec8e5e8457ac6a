/*
 * Request to spin/eventbuy/ that sends spin_no, the number of the chosen spin subevent.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class SpinEventBuyRequestNew : HTTPRequest
	{
		private const string TAG_SPIN_TYPE = "spin_no";
		private readonly SubeventType _spinEventType;

		public SpinEventBuyRequestNew(SubeventType subeventType)
		{
			_spinEventType = subeventType;
		}

		public override string URL()
		{
			return "spin/eventbuy/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_SPIN_TYPE, SpinTypeToNumber(), false);

			return form;
		}

		/// <summary>
		/// Maps Spin1 through Spin5 to 1 through 5, so Spin3 sends spin_no=3.
		/// </summary>
		private int SpinTypeToNumber() 
		{
			switch(_spinEventType) 
			{
				case SubeventType.Spin1:
					return 1;
				case SubeventType.Spin2:
					return 2;
				case SubeventType.Spin3:
					return 3;
				case SubeventType.Spin4:
					return 4;
				case SubeventType.Spin5:
					return 5;
				// Any other SubeventType falls through to 0, and spin_no=0 is still sent.
				default:
					return 0;
			}
		}
	}
}
