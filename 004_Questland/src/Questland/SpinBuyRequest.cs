/*
 * Request to spin/buy/; when built with spinMany it sends use_many_tokens=1, otherwise an empty
 * form.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class SpinBuyRequest : HTTPRequest
	{
		private const string TAG_SPIN_X10_PARAMETER = "use_many_tokens";

		private readonly bool _spinMany;

		public SpinBuyRequest(bool spinMany = false) : base(true)
		{
			_spinMany = spinMany;
		}

		public override string URL()
		{
			return "spin/buy/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			// The default false leaves the form empty rather than sending a zero.
			if (_spinMany)
				form.AddField(TAG_SPIN_X10_PARAMETER, 1, true);
			return form;
		}
	}
}
