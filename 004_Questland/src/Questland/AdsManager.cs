using Tornelia.Stone;

namespace Questland
{
	/// <summary>
	/// Rewarded video ads. No ad network is part of this build, so no video is ever available:
	/// the checks before a view say no and a view request only logs.
	/// </summary>
	public class AdsManager
	{
		public void Initialize()
		{
		}

		/// <summary>False: there is no video to show.</summary>
		public bool CheckBeforeRewardedVideoView(WatchAdType type, bool showAlert = false, bool checkLimit = false, int maxViews = 0, int viewed = 0)
		{
			return false;
		}

		public bool CanBeSkippedWithSubscription(WatchAdType type)
		{
			return false;
		}

		public void ShowRewardedVideo(WatchAdType type)
		{
			GLog.Info("no rewarded video available for " + type);
		}
	}
}
