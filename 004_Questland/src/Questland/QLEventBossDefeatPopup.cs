/*
 * Builds the event-boss popup from a Boss or a Config, filling name, level, HP text, two progress
 * bars, the event multiplier, fight buttons, the avatar and a run-away countdown. Show stores the
 * boss and the pre-battle health, then runs the setup steps, which all read _activeBoss. Update
 * then ticks the countdown while _timerRunning is set. Fight buttons go through StartBattle, which
 * blocks bosses that have run away. The exit and battle-log handlers navigate away or open other
 * popups.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLEventBossDefeatPopup : GenericPopupBehaviour
	{
		/// <summary>
		/// Show parameter that carries the boss and its health before the last battle, so the popup
		/// can show both bars.
		/// </summary>
		public class Config
		{
			public long healthBeforeBattle;
			public Boss activeBoss;
		}

		[Header("Textfields")]
		[SerializeField] private TextMeshProUGUI _tfMultiplier;
		[SerializeField] private TextMeshProUGUI _tfTimer;

		[Header("Boss data")]
		[SerializeField] private QLProgressBar _progressBar;
		[SerializeField] private QLProgressBar _progressBarBeforeBattle;
		[SerializeField] private TextMeshProUGUI _tfBossName;
		[SerializeField] private TextMeshProUGUI _tfBossHP;
		[SerializeField] private TextMeshProUGUI _tfBossLevel;
		[SerializeField] private Image _imageBossRenderer;

		[Header("Containers")]
		[SerializeField] private GameObject _currencieWarriorSlot;
		[SerializeField] private GameObject _currencieMageSlot;

		[Header("Buttons")]
		[SerializeField] private QLButtonLoader _btnClose;
		[SerializeField] private QLButtonLoader _btnFight;
		[SerializeField] private QLButtonLoader _btnFightX5;

		[Header("Sprites (icons)")]
		[SerializeField] private Sprite _spriteMageTicketIcon;
		[SerializeField] private Sprite _spriteWarriorTicketIcon;

		/// <summary>
		/// Together with _isLoading, lets SetupBossArt skip starting a load while one is pending or
		/// when the avatar ID already matches.
		/// </summary>
		private int _loadedGraphicsID;
		private bool _isLoading;

		private GameObject _loadedObject;

		private Boss _activeBoss;

		/// <summary>
		/// Set by SetupTimer when time remains and cleared by Update once under one second is left;
		/// while false, Update does nothing.
		/// </summary>
		private bool _timerRunning;

		private long _healthBeforeBattle;

		public override TweenBase Show(object parameter)
		{
			// Returning null here skips base.Show, so the popup is not presented.
			if (parameter == null)
			{
				return null;
			}

			if (parameter is Config)
			{
				var config = parameter as Config;
				_activeBoss = config.activeBoss;
				_healthBeforeBattle = config.healthBeforeBattle;
			}
			else if (parameter is Boss)
			{
				_activeBoss = parameter as Boss;
				// With a bare Boss the pre-battle health is taken as full HP, so the before-battle
				// bar is drawn at 1.
				_healthBeforeBattle = _activeBoss.MaxHp;
			}

			if (_activeBoss == null)
			{
				GLog.Info("QLEventBossDefeatPopup can not be presented without Boss definition");
				return null;
			}

			// These steps all dereference _activeBoss, so they must run after the null check
			// above.
			SetupCurrency();
			SetupButtons();
			SetupBossStats();
			SetupBossArt();
			SetupTimer();

			return base.Show(parameter);
		}

		private void SetupCurrency()
		{
			_currencieMageSlot.SetActive(_activeBoss.BossType == BossType.Mage);
			_currencieWarriorSlot.SetActive(_activeBoss.BossType == BossType.Warrior);
		}

		private void SetupButtons()
		{
			var iconType = _activeBoss.GetIconType();

			_btnFight.UpdateContent(
				Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X1"),
				(int)_activeBoss.GetFightCost(BossFightType.Normal),
				iconType);

			_btnFightX5.UpdateContent(
				Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X5"),
				(int)_activeBoss.GetFightCost(BossFightType.Power),
				iconType);

			// Buttons are disabled only when the fight has started and less than one second
			// remains; before the fight starts they stay enabled whatever the timer says.
			if (_activeBoss.HasFightStarted() && _activeBoss.SecondsLeft() < 1)
			{
				ToggleButtons(false);
			}
			else
			{
				ToggleButtons(true);
			}
		}

		private void SetupBossStats()
		{
			_tfBossName.text = _activeBoss.Name.ToUpper();
			_tfBossLevel.text = Lexicon.GetByTextTag("L_EVENT_BOSS_LEVEL", _activeBoss.Level.ToString());
			_tfBossHP.text = string.Format(
				"<color #fff>{0}</color>/{1} HP",
				StringFormatter.StatNumber(_activeBoss.CurrentHp),
				StringFormatter.StatNumber(_activeBoss.MaxHp));

			// The multiplier comes from the global battle event, not from the boss.
			_tfMultiplier.text = "x" + GameMaster.World.BattleEvent.EventMultipliers.CurrentMultiplier;

			_progressBar.SetValue(_activeBoss.HpProgress, false, 0.2f);
			// Pre-battle health is divided as a float and clamped to 0..1; for example 750 of 1000
			// max HP gives 0.75, and a value above max HP gives 1.
			_progressBarBeforeBattle.SetValue(Math.Max(0, Math.Min(1, (_healthBeforeBattle / (float)_activeBoss.MaxHp))), false, 0.2f);
		}

		private void SetupBossArt()
		{
			// The image stays hidden until a loaded sprite arrives in the callback, so every early
			// return leaves it hidden.
			_imageBossRenderer.enabled = false;
			if (_isLoading)
			{
				return;
			}

			var bossAvatarId = _activeBoss.AvatarId;

			if (_loadedGraphicsID == bossAvatarId)
			{
				return;
			}

			_isLoading = true;

			if (_loadedObject != null)
			{
				Destroy(_loadedObject);
				_loadedObject = null;
			}

			if (bossAvatarId == 0)
			{
				return;
			}

			ResourceLoader.LoadMonsterAvatar(bossAvatarId, sprite =>
			{
				_isLoading = false;
				_loadedGraphicsID = 0;
				// Unity's overloaded == makes this null when the popup was destroyed while the
				// load was pending.
				if (sprite == null || this == null || this.Destroyed())
				{
					return;
				}

				_imageBossRenderer.sprite = sprite;
				_imageBossRenderer.enabled = true;
			});
		}

		private void SetupTimer()
		{
			// With no time left the timer text is hidden and Update stays idle, because
			// _timerRunning is not set.
			if (_activeBoss.SecondsLeft() > 0)
			{
				_timerRunning = true;
				ToggleTimerVisuals(true);
				_tfTimer.text = Lexicon.GetByTextTag("I_EVENT_BOSS_RUN_AWAY_IN", StringFormatter.TimeWithSymbols(_activeBoss.SecondsLeft()));
			}
			else
			{
				ToggleTimerVisuals(false);
			}
		}

		private void StartBattle(BossFightType fightType)
		{
			if (_activeBoss == null)
			{
				GLog.Error("Boss pllayer wants to fight with is null");
				return;
			}

			// A boss that has run away shows an alert instead of starting the battle.
			if (_activeBoss.HasRunAway())
			{
				AlertManager.Instance.ShowAlert("I_EVENT_BOSS_RUN_AWAY");
				return;
			}

			HeroActivity.StartEventBossBattle(_activeBoss, fightType);
		}

		protected void Update()
		{
			if (!_timerRunning)
			{
				return;
			}

			// Under one second the text switches once to the run-away message and ticking stops;
			// otherwise the countdown text is rebuilt every frame.
			if (_activeBoss.SecondsLeft() < 1)
			{
				_timerRunning = false;
				_tfTimer.text = Lexicon.GetByTextTag("I_EVENT_BOSS_HAS_RUN_AWAY_TIMER");
				return;
			}

			_tfTimer.text = Lexicon.GetByTextTag("I_EVENT_BOSS_RUN_AWAY_IN", StringFormatter.TimeWithSymbols(_activeBoss.SecondsLeft()));
		}

		private void ToggleButtons(bool state)
		{
			// This toggles the button components' enabled flags and leaves their GameObjects
			// active.
			_btnFight.enabled = state;
			_btnFightX5.enabled = state;
		}

		private void ToggleTimerVisuals(bool state)
		{
			_tfTimer.gameObject.ChangeActive(state);
		}

		public void OnFightButtonClicked()
		{
			StartBattle(BossFightType.Normal);
		}

		public void OnFightX5ButtonClicked()
		{
			StartBattle(BossFightType.Power);
		}

		public void OnExitButtonClicked()
		{
			// Navigates to the bosses list first and then closes this popup.
			GameMaster.Switcher.GoToPlace(Place.EventBossesList);
			CloseSelf();
		}

		public void OnBattleLogClicked()
		{
			// A gameplay setting chooses between the new and the old battle log popup.
			var popup = GameplaySettings.IsNewBattleLogEnabled.Get()
				? PopupType.BattleLogNew
				: PopupType.BattleLog;
			PopupManager.Instance.ShowPopup(popup);
		}
	}
}
