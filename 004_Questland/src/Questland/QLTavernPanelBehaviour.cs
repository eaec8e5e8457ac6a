/*
 * Controls the tavern panel: localized captions with backgrounds sized to fit, a badge on the
 * lucky-spin entry, buttons to enter the spin screen and watch ads, and the free energy stew
 * claim. Whether stew can be claimed depends on the EnergyStewTimeFrom timer. While that timer
 * runs, the button is disabled and the label counts down to the next claim. Otherwise the label
 * counts down the EnergyStewTimeTo timer. A successful claim request raises
 * TavernEnergyStewReceived, which plays a floating "+energy" label animation and refreshes the
 * button state.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Questland
{
	public class QLTavernPanelBehaviour : GenericPanel
	{
		[SerializeField]
		private TextMeshProUGUI _labelWatchVideo;

		[SerializeField]
		private TextMeshProUGUI _labelGetGems;

		[SerializeField]
		private TextMeshProUGUI _labelFreeStew;

		[SerializeField]
		private TextMeshProUGUI _labelLuckySpin;

		[SerializeField]
		private RectTransform _labelWatchVideoBackground;

		[SerializeField]
		private RectTransform _labelLuckySpinBackground;

		[SerializeField]
		private RectTransform _labelFreeStewBackground;

		[SerializeField]
		private RectTransform _labelGetGemsBackground;

		[SerializeField]
		private RectTransform _energyTimeLabelBackground;

		[SerializeField]
		private Transform _spinBadgeParent;

		[SerializeField]
		private Button _energyButton;

		[SerializeField]
		private TextMeshProUGUI _energyTimeLabel;

		[SerializeField]
		private TextMeshProUGUI _energyButtonLabel;

		[SerializeField]
		private TextMeshProUGUI _energyRewardLabel;

		[SerializeField]
		private GameObject _energyIcon;

		[SerializeField]
		private Color _captionActiveColor;

		[SerializeField]
		private Color _captionInActiveColor;

		[SerializeField]
		private Color _timerActiveColor;

		[SerializeField]
		private Color _timerInActiveColor;

		private TweenBase _energyAnimPos;
		private TweenBase _energyAnimAlpha;

		private string _timerForLabel;
		private string _timerInLabel;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.TavernEnergyStewChanged,
						   GameEventType.TavernEnergyStewReceived,
						   GameEventType.LocalizationChanged);

			// The spin badge shows a count from BadgeActions.SpinCounter and is tied to the tavern
			// badge events.
			QLBadge.CreateBadge(
				new QLBadge.Config()
				{
					Parent = _spinBadgeParent,
					Events = BadgeActions.TavernEvents(),
					CounterDelegate = BadgeActions.SpinCounter
				}
			);

			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			_labelWatchVideo.text = Lexicon.GetByTextTag("T_TAVERN_WATCH_VIDEO");
			_labelGetGems.text = Lexicon.GetByTextTag("I_TAVERN_GET_FREE_GEMS");
			_labelFreeStew.text = Lexicon.GetByTextTag("T_TAVERN_FREE_STEW");
			_labelLuckySpin.text = Lexicon.GetByTextTag("T_TAVERN_LUCKY_SPIN");

			// These prefixes are cached here because Update builds the timer text every frame.
			_timerInLabel = Lexicon.GetByTextTag("I_FREE_ENERGY_STEW_TIMER_IN");
			_timerForLabel = Lexicon.GetByTextTag("I_FREE_ENERGY_STEW_TIMER_FOR");

			SetLabelsBackgroundSize();

			base.UpdateLocalization();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.TavernEnergyStewChanged:
					SetEnergyButton();
					break;

				case GameEventType.TavernEnergyStewReceived:
					// The animation runs before the button refresh, both in response to the event
					// raised after a successful claim request.
					PlayEnergyAnimation();
					SetEnergyButton();
					break;
			}
		}

		protected override void OnEnable()
		{
			SetEnergyButton();
			base.OnEnable();
		}

		protected void Update()
		{
			// While EnergyStewTimeFrom exists, the label shows the "in" prefix plus that timer's
			// seconds left. Otherwise it shows the "for" prefix plus EnergyStewTimeTo's seconds
			// left.
			if (Timer.HasTimer(TimerType.EnergyStewTimeFrom))
			{
				int onCooldown = Timer.GetSecondsLeft(TimerType.EnergyStewTimeFrom);
				_energyTimeLabel.text = _timerInLabel + " " + StringFormatter.TimeWithSymbols(onCooldown);
			}
			else
			{
				int gameRestarted = Timer.GetSecondsLeft(TimerType.EnergyStewTimeTo);
				_energyTimeLabel.text = _timerForLabel + " " + StringFormatter.TimeWithSymbols(gameRestarted);
			}
		}

		private void SetEnergyButton()
		{
			// onCooldown is true when no EnergyStewTimeFrom timer exists. That case makes the
			// button interactable, shows the icon and uses the active colors.
			bool onCooldown = !Timer.HasTimer(TimerType.EnergyStewTimeFrom);

			_energyButton.interactable = onCooldown;

			_energyIcon.SetActive(onCooldown);
			_energyButtonLabel.color = onCooldown ? _captionActiveColor : _captionInActiveColor;
			_energyTimeLabel.color = onCooldown ? _timerActiveColor : _timerInActiveColor;
		}

		private void PlayEnergyAnimation()
		{
			_energyRewardLabel.gameObject.SetActive(true);

			Color color = _energyRewardLabel.color;
			color.a = 255f;
			_energyRewardLabel.color = color;
			_energyRewardLabel.text = "+" + GameMaster.World.Tavern.TavernEnergy.Energy + " " + Lexicon.GetByTextTag("I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY");

			// The label rises 83 units, from y 64 to y 147, in local space.
			Vector3 start = new Vector3(27f, 64f, 0f);
			Vector3 end = new Vector3(27f, 147f, 0f);

			// Tweens from an earlier claim are stopped so a new reward restarts the animation.
			if (_energyAnimPos != null)
			{
				_energyAnimPos.Stop();
			}

			if (_energyAnimAlpha != null)
			{
				_energyAnimAlpha.Stop();
			}

			_energyAnimPos = new TweenPosition(_energyRewardLabel.transform, start, end)
			{
				Time = 1f,
				OnFinish = () =>
				{
					_energyRewardLabel.gameObject.SetActive(false);
				}
			};

			_energyRewardLabel.alpha = 1f;
			// The fade waits 0.4 s and lasts 0.6 s, so it ends together with the 1 s move.
			_energyAnimAlpha = new TweenTMProAlpha(_energyRewardLabel, 1f, 0f)
			{
				Time = 0.6f,
				Delay = 0.4f
			};

			_energyAnimPos.Play();
			_energyAnimAlpha.Play();
		}

		private void SetLabelsBackgroundSize()
		{
			ResizeLabelBackground(_labelGetGems, _labelGetGemsBackground, 110, 60);
			ResizeLabelBackground(_energyTimeLabel, _energyTimeLabelBackground, 60, 40);
			ResizeLabelBackground(_labelWatchVideo, _labelWatchVideoBackground, 110, 60);
			ResizeLabelBackground(_labelFreeStew, _labelFreeStewBackground, 110, 60);
			// Only the lucky-spin width is kept, because that background is re-centred when it
			// grows.
			float newWith = ResizeLabelBackground(_labelLuckySpin, _labelLuckySpinBackground, 110, 60);

			// Width past 180 is split evenly to the left: for example, a width of 220 moves both
			// background and text 20 units left.
			if (newWith > 180f)
			{
				Vector3 backgroungPos = _labelLuckySpinBackground.localPosition;
				backgroungPos.x -= ((newWith - 180f) / 2);
				_labelLuckySpinBackground.localPosition = backgroungPos;

				RectTransform textTransform = _labelLuckySpin.gameObject.GetComponent<RectTransform>();
				Vector3 textPos = textTransform.localPosition;
				textPos.x -= ((newWith - 180f) / 2);
				textTransform.localPosition = textPos;
			}
		}

		/// <summary>
		/// Sets the background to the text width plus padding, but never below minWidth. For
		/// example, text 30 wide gives 30 + 60 = 90, raised to 110. A null background leaves
		/// everything unchanged and returns 0.
		/// </summary>
		private float ResizeLabelBackground(TextMeshProUGUI label, RectTransform background, float minWidth = 110f, float additionalWidth = 60f)
		{
			if (background != null)
			{
				// Rebuilds the mesh so bounds match the freshly set text.
				label.ForceMeshUpdate();
				float width = label.bounds.size.x + additionalWidth;
				if (width < minWidth)
					width = minWidth;

				background.SetUIWidth(width);

				return width;
			}

			return 0f;
		}

		public void GetTavernEnergy()
		{
			if (Timer.HasTimer(TimerType.EnergyStewTimeFrom))
			{
				SetEnergyButton();
				return;
			}
			// Disabled before sending, so repeated taps cannot send more requests while one is
			// pending. After a failed request it stays disabled until SetEnergyButton runs again.
			_energyButton.interactable = false;

			GameMaster.Network.SendRequest(new GetTavernEnergyRequest(), (request) =>
			{
				if (request.IsSucces())
				{
					GameMaster.Events.Rise(GameEventType.TavernEnergyStewReceived);
				}
			});
		}

		public void EnterSpin()
		{
			// The tutorial event is raised before the screen switch.
			GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
			GameMaster.Switcher.ShowSpinScreen();
		}

		public void WatchAds()
		{
			// The popup opens only when the gem rewarded-video check passes.
			if (GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.Gem, true, true))
				PopupManager.Instance.ShowPopup(PopupType.WatchAds);
		}
	}
}
