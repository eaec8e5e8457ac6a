/*
 * Drives the panel for the journey mission that is running now: a countdown label, a gem-priced
 * finish-now button whose price follows the seconds left, and a button that plays a rewarded ad to
 * shorten the journey. Update polls the JourneyMission timer every frame but only redraws the
 * label and price when the whole-second value changes. SetupState, reached through the base
 * class's setup and localization refresh, sets the starting button states. Finishing pays, clears
 * the mission data and timer, then raises JourneyFinished. The ad path waits for the ad success or
 * fail event for the JourneyShorten type before cutting time off the timer.
 */
using System;
using TMPro;
using UnityEngine;

namespace Questland {
public class QLCurrentMissionBehaviour : QLJourneyMissionBehaviour {

	private const string B_SKIP_JOURNEY = "B_SKIP_JOURNEY";
	/// <summary>
	/// Update turns the finish button off once fewer than this many seconds remain; at 2 seconds
	/// left it goes off, and Update never turns it back on.
	/// </summary>
	private const int SECONDS_WHEN_FINISH_BUTTON_IS_DISABLED = 3;
	
	[SerializeField]
	private QLButtonLoader _finishNowButton;

	[SerializeField] 
	private QLButtonLoader _watchAdButton;
	
	[SerializeField]
	private TextMeshProUGUI _timerLabel;

	/// <summary>
	/// Last whole-second value drawn; it is reset to 0 while no timer exists, so a new timer's
	/// first value redraws the label.
	/// </summary>
	private int _lastTimerSeconds;
	/// <summary>
	/// Price last written to the finish button, so UpdateButton rebuilds the button only when the
	/// price actually changes.
	/// </summary>
	private int _lastSecondPrice;
	
	protected override void Awake() {
		ListenToEvents(
			GameEventType.AdsRewardedVideoSuccess,
			GameEventType.AdsRewardedVideoFail
		);
		base.Awake();
	}

	protected override void OnGameEvent(GameEvent gameEvent) {
		// Events other than the two ad results are passed straight to the base handler.
		if (gameEvent.Type != GameEventType.AdsRewardedVideoSuccess && gameEvent.Type != GameEventType.AdsRewardedVideoFail) {
			base.OnGameEvent(gameEvent);
			return;
		}

		// The event parameter carries the ad type; results for other ad placements return here
		// without reaching the base handler.
		var type = (WatchAdType) gameEvent.Parameter;
		if (type != WatchAdType.JourneyShorten) {
			return;
		}

		switch (gameEvent.Type) {
			case GameEventType.AdsRewardedVideoSuccess:
				OnRewardedVideoEventRecived(true);
				break;
			case GameEventType.AdsRewardedVideoFail:
				OnRewardedVideoEventRecived(false);
				break;
		}
		base.OnGameEvent(gameEvent);
	}

	protected override void SetupState() {

		// With no timer, the price is asked for 0 seconds.
		var price = GameMaster.World.Config.GetJourneyFinishNowPrice(Timer.HasTimer(TimerType.JourneyMission) ? Timer.GetSecondsLeft(TimerType.JourneyMission) : 0);
		_lastSecondPrice = price;
		_finishNowButton.IsEnabled = Timer.HasTimer(TimerType.JourneyMission) && Timer.GetSecondsLeft(TimerType.JourneyMission) > 0;
		_finishNowButton.UpdateContent(Lexicon.GetByTextTag("B_FINISH_NOW"), price, QLTextIconType.Gems);

		// Enabled while the hero's ad count is below the configured limit; with limit 3 and 3
		// taken it is disabled.
		_watchAdButton.IsEnabled = GameMaster.World.Config.WatchAdsJourneyTimeLimit > GameMaster.Hero.Stats.JourneyWatchAdsTaken;
		_watchAdButton.SetSubscriptionIcon(GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic));
		_watchAdButton.UpdateContent(Lexicon.GetByTextTag(B_SKIP_JOURNEY, GameMaster.World.Config.WatchAdsJourneyShortenMinutes), iconType: QLTextIconType.Play);
	}

	private void UpdateButton(int second) {
		var price = GameMaster.World.Config.GetJourneyFinishNowPrice(second);
		if (price == _lastSecondPrice) {
			return;
		}
		_lastSecondPrice = price;
		_finishNowButton.UpdateContent(Lexicon.GetByTextTag("B_FINISH_NOW"), price, QLTextIconType.Gems);
	}

	/// <summary>
	/// Overridden to keep no callbacks, so start and claim clicks on this panel invoke nothing
	/// afterwards.
	/// </summary>
	public override void SetupDelegates(Action onStart, Action onReward) {
		Log.Message(MessageType.Warning, "Current mission panel doesn't use delegates");
	}
	
	protected void Update() {
		if(!Timer.HasTimer(TimerType.JourneyMission)) {
			_lastTimerSeconds = 0;
			if(_timerLabel.gameObject.activeSelf) {
				_timerLabel.gameObject.SetActive(false);
			}
			return;
		}
		
		var seconds = Timer.GetSecondsLeft(TimerType.JourneyMission);
		// Checked before the seconds-changed return so the button is disabled on any frame, not
		// only when the second ticks.
		if (seconds < SECONDS_WHEN_FINISH_BUTTON_IS_DISABLED && _finishNowButton.IsEnabled) {
			_finishNowButton.IsEnabled = false;
		}
		
		if (seconds == _lastTimerSeconds) {
			return;
		}
		_lastTimerSeconds = seconds;
		
		UpdateButton(seconds);
		
		if (!_timerLabel.gameObject.activeSelf) {
			_timerLabel.gameObject.SetActive(true);
		}

		_timerLabel.text = StringFormatter.TimeWithSymbols(seconds);
	}

	public void OnClickFinishButton() {
		
		if (Journey == null) {
			return;
		}
		
		// Both click handlers need a running timer with time left.
		if(!Timer.HasTimer(TimerType.JourneyMission) || Timer.GetSecondsLeft(TimerType.JourneyMission) <= 0) {
			return;
		}
		
		var price = GameMaster.World.Config.GetJourneyFinishNowPrice(Timer.GetSecondsLeft(TimerType.JourneyMission));
		// The price is wrapped as a Currency whose second component is the gem price, and this
		// method itself is passed along to HasEnoughMoney.
		if (!HeroActivity.HasEnoughMoney(new Currency(0, price), OnClickFinishButton, null, "journey_finish")) {
			return;
		}
		
		// Local mission state changes only when the hero activity reports the finish succeeded.
		if (GameMaster.Hero.Activity.FinishJourneyMission(payWithPremiumToFinish: true) == false) {
			return;
		}
		
		Log.Message(MessageType.Debug, "journey panel: finish mission");
		// Marks the mission done and not current and removes its timer before clearing the world's
		// current mission and raising JourneyFinished.
		Journey.Data.Completed = true;
		Journey.Data.Current = false;
		Journey.Data.EndTime = -100; // little hack
		Timer.RemoveTimer(TimerType.JourneyMission);
		
		GameMaster.World.JourneyMissions.SetCurrentMission(null);
		GameMaster.Events.Rise(GameEventType.JourneyFinished);
	}

	public void OnClickWatchAdButton() {
		
		if (Journey == null) {
			return;
		}
		
		if(!Timer.HasTimer(TimerType.JourneyMission) || Timer.GetSecondsLeft(TimerType.JourneyMission) <= 0) {
			return;
		}
		
		// If the ad can't be shown, SetupState recomputes both buttons, for example after the ad
		// limit was reached.
		if (!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.JourneyShorten)) {
			SetupState();
			return;
		}
		
		// Kept disabled while the video runs; only a later SetupState enables it again.
		_watchAdButton.IsEnabled = false;
		GameMaster.Ads.ShowRewardedVideo(WatchAdType.JourneyShorten);
	}

	private void OnRewardedVideoEventRecived(bool result) {
		
		if (!result) {
			return;
		}

		if (!Timer.HasTimer(TimerType.JourneyMission)) {
			return;
		}

		// With 600 seconds left and a 5-minute shorten, 300 seconds remain and the timer is
		// replaced; with 200 left the result is -100, so the journey finishes at once.
		var seconds = Timer.GetSecondsLeft(TimerType.JourneyMission);
		seconds -= GameMaster.World.Config.WatchAdsJourneyShortenMinutes * 60;

		if (seconds > 0) {
			Timer.AddOrUpdateTimer(TimerType.JourneyMission, seconds, HeroActivity.FinishJourneyFromTimer);
		} else {
			HeroActivity.FinishJourneyFromTimer();
		}
	}
}
}
