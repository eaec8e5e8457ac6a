/*
 * Tells user/watchadviewed/ which rewarded ad was watched by sending one flag field set to 1,
 * chosen by the ad type.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserWatchAdViewedRequest : HTTPRequest
	{
		private const string TAG_ENERGY = "energy";
		private const string TAG_BANK_EXTRA_GOLD = "bank_extra_gold";
		private const string TAG_SPIN = "spin";
		private const string SHORTEN_JOURNEY_ID = "shorten_journey_id";

		private WatchAdType _adType;

		public UserWatchAdViewedRequest(WatchAdType adType)
		{
			_adType = adType;
			WaitForServerResponse = _adType == WatchAdType.JourneyShorten; // cannot shorten Journey without Journey id response
		}

		public override string URL()
		{
			return "user/watchadviewed/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();

			// Each handled type sends its own field with value 1, e.g. Energy sends energy=1; any
			// other WatchAdType leaves the form empty.
			switch (_adType)
			{
				case WatchAdType.BankExtraGold:
					form.AddField(TAG_BANK_EXTRA_GOLD, 1, false);
					break;

				case WatchAdType.Energy:
					form.AddField(TAG_ENERGY, 1, false);
					break;

				// JourneyShorten sends shorten_journey_id=1, a fixed flag rather than a journey
				// ID.
				case WatchAdType.JourneyShorten:
					form.AddField(SHORTEN_JOURNEY_ID, 1, false);
					break;

				case WatchAdType.JungleSpin:
					form.AddField(TAG_SPIN, 1, false);
					break;
			}

			return form;
		}
	}
}
