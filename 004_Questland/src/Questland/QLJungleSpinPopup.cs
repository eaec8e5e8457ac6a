/*
 * A popup whose spin button offers to play a rewarded ad, or to skip it when the subscription
 * allows. After a successful ad it blocks closing by the exit button until an ad fails or a popup
 * closes.
 */
using UnityEngine;

namespace Questland
{
	public class QLJungleSpinPopup : GenericPopupBehaviour
	{
		[SerializeField]
		private QLButtonLoader _jungleSpinButton;
		
		[SerializeField]
		private string _tagPlayAd;
		
		[SerializeField]
		private string _tagSkipAd;
		
		protected override void Awake()
		{
			ListenToEvents(GameEventType.AdsRewardedVideoSuccess, GameEventType.AdsRewardedVideoFail, GameEventType.PopupClosed);
			base.Awake();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();

			if (_jungleSpinButton == null)
			{
				return;
			}
			
			var isSubscribed = GameMaster.Ads.CanBeSkippedWithSubscription(WatchAdType.JungleSpin);
			
			// Subscribed players get the skip tag, a Normal layout and the subscription icon;
			// others get the play tag in a TextIcon layout.
			_jungleSpinButton.SetContentType(isSubscribed ? QLButtonContentType.Normal : QLButtonContentType.TextIcon);
			_jungleSpinButton.SetSubscriptionIcon(isSubscribed);
			_jungleSpinButton.UpdateContent(isSubscribed ? _tagSkipAd : _tagPlayAd, iconType: QLTextIconType.Play);
		}
		
		public override Tornelia.Stone.TweenBase Show(object parameter)
		{
			// A null parameter only plays the show animation and skips the base handling of a
			// parameter.
			if (parameter == null)
			{
				return ShowAnimation();
			}

			return base.Show(parameter);
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.AdsRewardedVideoSuccess:
					BlockQuitByExitButton = true;
					break;
				
				case GameEventType.AdsRewardedVideoFail: 
				case GameEventType.PopupClosed:
					BlockQuitByExitButton = false;
					break;
			}

			base.OnGameEvent(gameEvent);
		}
	}
}
