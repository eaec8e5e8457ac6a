/*
 * Offers the player a rewarded video for premium currency. The message shows the configured amount
 * per view. The popup closes whether or not the video can be shown. Button labels refresh when
 * localization changes.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLWatchAdsPopupBehaviour : GenericPopupBehaviour
	{
		private const string TAG_B_CLOSE = "B_CLOSE";

		private const string TAG_T_TAVERN_WATCH_VIDEO = "T_TAVERN_WATCH_VIDEO";

		private const string TAG_I_ADS_WATCH_INFO = "I_ADS_WATCH_INFO";

		[SerializeField]
		private TextMeshProUGUI _message;

		[SerializeField]
		private QLButtonLoader _buttonWatch;

		[SerializeField]
		private QLButtonLoader _buttonClose;

		public override TweenBase Show(object parameter)
		{
			// The configured premium amount per viewed ad is inserted into the info message.
			_message.text = Lexicon.GetByTextTag("I_ADS_WATCH_INFO", GameMaster.World.Config.WatchAdsPremiumPerViewed);
			return base.Show(parameter);
		}

		public void WatchAd()
		{
			// If the ads pre-check fails, no video is requested, but the popup still closes.
			if (!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.Gem))
			{
				CloseSelf();
				return;
			}
			GameMaster.Ads.ShowRewardedVideo(WatchAdType.Gem);
			CloseSelf();
		}

		public void CloseMe()
		{
			CloseSelf();
		}

		protected override void Awake()
		{
			// The popup subscribes to localization changes before base.Awake runs.
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			// Both button labels are refreshed before the base localization update.
			_buttonClose.UpdateContent(Lexicon.GetByTextTag("B_CLOSE"));
			_buttonWatch.UpdateContent(Lexicon.GetByTextTag("T_TAVERN_WATCH_VIDEO"));
			base.UpdateLocalization();
		}
	}
}
