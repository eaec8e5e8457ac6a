/*
 * Drives a popup for one event boss: its stats, art, timer, trophy count and fight buttons. For
 * guild bosses it also shows an attack log, and a member ranking that is filled once a guild
 * request answers. Show stores the boss passed in and runs the setup methods once. Update then
 * refreshes the boss every frame and redraws the timer only when SecondsLeft changes.
 * GuildsUpdated and RefreshBoss events rerun most setup steps. When a normal boss's time runs out,
 * or a guild boss leaves Living, the fight buttons are turned off and the art fades once per Show.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLEventBossPopup : GenericPopupBehaviour
	{
		[Header("Textfields")]
		[SerializeField] private TMPro.TextMeshProUGUI _tfHeader;
		[SerializeField] private TMPro.TextMeshProUGUI _tfTrophies;

		[Header("Boss data")]
		[SerializeField] private QLProgressBar _progressBar;
		[SerializeField] private TMPro.TextMeshProUGUI _tfBossName;
		[SerializeField] private TMPro.TextMeshProUGUI _tfBossHP;
		[SerializeField] private TMPro.TextMeshProUGUI _tfBossLevel;
		[SerializeField] private Color _runAwayColor;

		[Header("Timer")]
		[SerializeField] private TMPro.TextMeshProUGUI _tfTimer;
		[SerializeField] private Image _imageTimerBG;

		[Header("Containers")]
		[SerializeField] private GameObject _currencieWarriorSlot;
		[SerializeField] private GameObject _currencieMageSlot;
		[SerializeField] private GameObject _currencieGuildSlot;
		[SerializeField] private Image _imageBossRenderer;

		[Header("Buttons")]
		[SerializeField] private Button _btnReward;
		[SerializeField] private QLButtonLoader _btnFight;
		[SerializeField] private QLButtonLoader _btnFightX5;

		[Header("Sprites (icons)")]
		[SerializeField] private Sprite _spriteMageTicketIcon;
		[SerializeField] private Sprite _spriteWarriorTicketIcon;

		[Header("Guild Bosses")]
		[SerializeField] private QLEventBossGuildMemberRankingSlot _rankingSlotPrefab;
		[SerializeField] private SwitchBehaviour _guildBossLogs;
		[SerializeField] private SwitchBehaviour _guildBossRanking;
		[SerializeField] private QLEventBossGuildAttackLogSlotBehaviour[] _logSlots;
		[SerializeField] private RectTransform _elementToResize;
		[SerializeField] private QLLoopGrid _loopGridForRanking;
		[SerializeField] private QLButtonLoader _claimGuildBossButton;
		[SerializeField] private QLButtonLoader _dismissGuildBossButton;
		[SerializeField] private GameObject _txtBossWasNotAttackedYet;
		[SerializeField] private SwitchBehaviour _isBossDefeated;
		[SerializeField] private float _normalBossSize;
		[SerializeField] private float _guildBossSize;
		[SerializeField] private float _guildBossY;

		/// <summary>
		/// Compared with the boss image id in SetupBossArt to skip a repeat load.
		/// </summary>
		private int _loadedGraphicsID;
		/// <summary>
		/// Set while a monster preview load is pending; a SetupBossArt call in that time leaves the
		/// image hidden and returns.
		/// </summary>
		private bool _isLoading;
		private GameObject _loadedObject;

		private Boss _activeBoss;
		private RewardInfo _reward;
		/// <summary>
		/// Becomes true when the guild request answers; until then SetupGuildBossRankingPositions
		/// does nothing.
		/// </summary>
		private bool _isGuildReceived;

		/// <summary>
		/// Keeps AnimateFadeOut to a single start per Show; Show clears it.
		/// </summary>
		private bool _isFaded;
		private TweenBase _fadeTween;

		/// <summary>
		/// Last SecondsLeft value drawn. Show and the event handler set it to -1 so the next
		/// RefreshTimer sees a change and redraws.
		/// </summary>
		private int _lastSeconds;

		protected override void Awake()
		{
			base.Awake();
			// Subscribes to the two event types handled in OnGameEvent. The grid delegates build
			// ranking slot instances and fill them with ranking entries.
			ListenToEvents(GameEventType.GuildsUpdated, GameEventType.RefreshBoss);
			_loopGridForRanking.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
			_loopGridForRanking.OnGridItemCreateDelegate += OnGridItemCreate;
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GuildsUpdated:
				case GameEventType.RefreshBoss:
					// Reset so the next Update treats the seconds as changed and redraws the timer
					// after the refresh.
					_lastSeconds = -1;
					SetupGuildBossLogs();
					SetupGuildBossRankingPositions();
					SetupBossStats();
					SetupBossHasBeenDefeated();
					SetupButtons();
					RefreshGuildBossTimer();
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		private void SetupBossHasBeenDefeated()
		{
			// Only a guild boss in Killed status shows the defeated state; a normal boss, or no
			// boss, shows the other state.
			_isBossDefeated.SetValue( _activeBoss != null && _activeBoss.IsGuildBoss &&
			                         _activeBoss.BossStatus == BossStatus.Killed, false );
		}

		public override TweenBase Show(object parameter)
		{
			// If the battle event is unavailable, the popup closes itself and skips all setup.
			if(!GameMaster.World.BattleEvent.IsEventAvailable())
			{
				CloseSelf();
				return null;
			}

			if (parameter == null)
				return null;

			// A non-Boss parameter leaves _activeBoss as an earlier Show set it, so the popup can
			// reopen with the previous boss.
			if (parameter is Boss)
				_activeBoss = parameter as Boss;

			if (_activeBoss == null)
			{
				GLog.Info("QLEventBossPopup can not be presented without Boss definition");
				return null;
			}

			_reward = _activeBoss.GetReward();
			_isFaded = false;
			_activeBoss.MarkAsViewed();
			_lastSeconds = -1;

			// SetupCurrency and SetupBossArt read _activeBoss without a null check, so they depend
			// on the check above.
			SetupBossPopupSize();
			SetupCurrency();
			SetupButtons();
			SetupBossStats();
			SetupBossArt();
			SetupRewards();
			SetupTimer();
			SetupGuildBossLogs();
			SetupGuildBossRankingAndGetGuild();
			SetupBossHasBeenDefeated();

			return base.Show(parameter);

		}

		private void SetupGuildBossRankingAndGetGuild()
		{
			_guildBossRanking.SetValue( false, false );
			if(_activeBoss == null || !_activeBoss.IsGuildBoss)
				return;
			// Asks for the hero's guild. The ranking panel stays hidden until the reply, then is
			// shown and filled.
			var request = new GuildGetGuildRequest( GameMaster.Hero.Stats.GuildID );
			GameMaster.Network.SendRequest( request, req =>
			{
				_isGuildReceived = true;
				_guildBossRanking.SetValue( true, true );
				SetupGuildBossRankingPositions();
			}, false, true );
		}

		private void SetupGuildBossRankingPositions()
		{
			if(!_isGuildReceived)
				return;
			// The ranking list is used only for a guild boss. Without one, the grid is cleared and
			// the not-attacked text hidden.
			var boss = _activeBoss != null && _activeBoss.IsGuildBoss ? _activeBoss.BossRanking : null;
			if (boss == null)
			{
				_txtBossWasNotAttackedYet.ChangeActive( false );
				_loopGridForRanking.RemoveAllGridItems();
				_loopGridForRanking.Reposition( false );
				return;
			}
			// An empty ranking shows the boss-was-not-attacked-yet text above the empty grid.
			_txtBossWasNotAttackedYet.ChangeActive( boss.Count <= 0 );
			_loopGridForRanking.AddGridItems(boss, true);
			_loopGridForRanking.Reposition( false );
		}

		/// <summary>
		/// A guild boss popup is the tall one (attack log and member ranking), so the event chat
		/// beside it takes its smallest size.
		/// </summary>
		public bool CanBattleEventChatBeDownsized()
		{
			return _activeBoss != null && _activeBoss.IsGuildBoss;
		}

		private void SetupBossPopupSize()
		{
			// Guild bosses get the _guildBossSize height and _guildBossY offset to make room for
			// the log and ranking. Other bosses get _normalBossSize at y 0; width and x are kept.
			_elementToResize.sizeDelta = new Vector2(_elementToResize.sizeDelta.x,
				_activeBoss != null && _activeBoss.IsGuildBoss ? _guildBossSize : _normalBossSize);
			_elementToResize.anchoredPosition = new Vector2(_elementToResize.anchoredPosition.x,
				_activeBoss != null && _activeBoss.IsGuildBoss ? _guildBossY : 0);
		}

		private void SetupGuildBossLogs()
		{
			var isBoss = _activeBoss != null && _activeBoss.IsGuildBoss;
			if( !isBoss )
			{
				_guildBossLogs.SetValue( false, false );
				return;
			}

			var logs = _activeBoss.BossLog;
			// Log slots are filled by index. With 3 slots and 2 entries the third slot gets null;
			// entries past the slot count are not shown.
			for (int i = 0, length = _logSlots.Length; i < length; i++)
			{
				if( logs == null || logs.Count <= i )
				{
					_logSlots[i].Setup( null );
				}
				else
				{
					_logSlots[i].Setup( logs[i] );
				}
			}
			_guildBossLogs.SetValue( true, true );
		}

		private void SetupCurrency()
		{
			// Only the slot matching BossType is shown; any other type hides all three.
			_currencieMageSlot.SetActive(_activeBoss.BossType == BossType.Mage);
			_currencieWarriorSlot.SetActive(_activeBoss.BossType == BossType.Warrior);
			_currencieGuildSlot.SetActive(_activeBoss.BossType == BossType.Guild);
		}

		private void SetupButtons()
		{
			// The fight button contents are updated only when a boss is set. The lines below
			// also handle a null _activeBoss.
			if (_activeBoss != null)
			{
				var iconType = _activeBoss.GetIconType();

				_btnFight.UpdateContent(Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X1"), (int)_activeBoss.GetFightCost(BossFightType.Normal), iconType, null, QLTextIconType.Unknown, 0u, 0);
				_btnFightX5.UpdateContent(Lexicon.GetByTextTag("B_FIGHT_EVENT_BOSS_X5"), (int)_activeBoss.GetFightCost(BossFightType.Power), iconType, null, QLTextIconType.Unknown, 0u, 0);
			}

			// Guild boss: fight buttons only while Living, claim only when Killed, dismiss only
			// when RanAway. Otherwise both guild buttons are hidden and the fight buttons are
			// enabled only for a boss that has not run away.
			if (_activeBoss != null && _activeBoss.IsGuildBoss)
			{
				ToggleButtons( _activeBoss.BossStatus == BossStatus.Living );
				_claimGuildBossButton.gameObject.ChangeActive( _activeBoss.BossStatus == BossStatus.Killed );
				_dismissGuildBossButton.gameObject.ChangeActive( _activeBoss.BossStatus == BossStatus.RanAway );
			}
			else
			{
				_claimGuildBossButton.gameObject.Deactivate();
				_dismissGuildBossButton.gameObject.Deactivate();
				ToggleButtons( _activeBoss != null && !_activeBoss.HasRunAway() );
			}
		}

		private void SetupBossStats()
		{
			if (_activeBoss == null)
			{
				_tfHeader.text = string.Empty;
				_tfBossName.text = string.Empty;
				_tfBossLevel.text = string.Empty;
				_tfBossHP.text = string.Empty;
				_progressBar.SetValue(0f, false, 0.2f);
			}
			else
			{
				_tfHeader.text = _activeBoss.Name.ToUpper();
				_tfBossName.text = _activeBoss.Name.ToUpper();
				_tfBossLevel.text = Lexicon.GetByTextTag("L_EVENT_BOSS_LEVEL", _activeBoss.Level.ToString());
				// Current HP is wrapped in a white color tag ahead of max HP; the bar takes
				// HpProgress.
				_tfBossHP.text = string.Format("<color #fff>{0}</color>/{1} HP", StringFormatter.StatNumber(_activeBoss.CurrentHp), StringFormatter.StatNumber(_activeBoss.MaxHp));
				_progressBar.SetValue(_activeBoss.HpProgress, false, 0.2f);
			}
		}

		private void SetupBossArt()
		{
			// Hidden until a sprite arrives, so an old or missing image is not shown meanwhile.
			_imageBossRenderer.enabled = false;

			if (_isLoading)
				return; // Some other boss load is in progress, abort this one

			var graphicsID = _activeBoss.HomeImageId;

			if (_loadedGraphicsID == graphicsID)
				return; // This is already loaded

			_isLoading = true;

			if (_loadedObject != null)
			{
				Destroy(_loadedObject);
				_loadedObject = null;
			}

			if (graphicsID == 0)
				return;

			// The callback clears the loading flag first. It then drops the sprite if it is null
			// or the popup is gone; `this == null` uses Unity's destroyed-object equality. A boss
			// that has run away is drawn in the run-away color.
			ResourceLoader.LoadMonsterPreview(graphicsID, (sprite) =>
			{
				_isLoading = false;
				_loadedGraphicsID = 0;

				if (sprite == null || this == null || this.Destroyed())
					return;

				_imageBossRenderer.sprite = sprite;

				_imageBossRenderer.color = _activeBoss.HasRunAway() ? _runAwayColor : Color.white;
				_imageBossRenderer.enabled = true;
			});
		}

		private void SetupRewards()
		{
			// The trophy item is taken out of the list passed in, and its amount is shown in
			// big-number form; with no trophy item the count reads 0.
			var trophies = GetAndRemoveTrophiesFromList(_reward.ItemsWithCurrencies);
			_tfTrophies.text = string.Format("{0} \n<size=12>{1}</size>", trophies != null ? trophies.Amount.BigNumberSymbolicated() : "0", Lexicon.GetByTextTag("T_TROPHIES"));
		}

		private void SetupTimer()
		{
			if(_activeBoss == null)
			{
				ToggleTimerVisuals(false);
				_tfTimer.text = string.Empty;
				return;
			}

			if( _activeBoss.IsGuildBoss )
			{
				var secondsLeft = _activeBoss.SecondsLeft();
				// A guild boss timer shows only while Living, after the fight has started and with
				// time left. A normal boss timer needs only the last two.
				var isActive = _activeBoss.BossStatus == BossStatus.Living && _activeBoss.HasFightStarted() && secondsLeft > 0;
				ToggleTimerVisuals(isActive);
				if (isActive)
				{
					_tfTimer.text = StringFormatter.TimeWithSymbols(secondsLeft, true);
				}
			}
			else
			{
				if ( _activeBoss.HasFightStarted() && _activeBoss.SecondsLeft() > 0)
				{
					ToggleTimerVisuals(true);
					_tfTimer.text = StringFormatter.TimeWithSymbols(_activeBoss.SecondsLeft(), true);
				}
				else
				{
					ToggleTimerVisuals(false);
				}
			}
		}

		private void StartBattle( BossFightType fightType )
		{
			if(_activeBoss == null)
			{
				GLog.Error("Boss pllayer wants to fight with is null");
				return;
			}

			// A boss that has run away raises an alert instead of starting a battle.
			if(_activeBoss.HasRunAway())
			{
				AlertManager.Instance.ShowAlert("I_EVENT_BOSS_RUN_AWAY");
				return;
			}
			HeroActivity.StartEventBossBattle(_activeBoss, fightType);
		}

		protected void Update()
		{
			// The boss state is refreshed before the timer so the timer reads current seconds.
			RefreshBoss();
			RefreshTimer();
		}

		private void RefreshBoss()
		{
			if(_activeBoss == null)
				return;
			_activeBoss.Refresh();
		}

		private void RefreshTimer()
		{
			if(_activeBoss == null)
				return;
			var seconds = _activeBoss.SecondsLeft();
			// Redraws only when the value changes, which avoids rebuilding the text every frame.
			if(_lastSeconds == seconds)
				return;
			_lastSeconds = seconds;

			if( _activeBoss.IsGuildBoss )
			{
				RefreshGuildBossTimer();
			}
			else
			{
				// A normal boss at zero seconds shows 0, disables the fight buttons, hides the
				// timer and starts the art fade.
				if (_lastSeconds < 1)
				{
					_tfTimer.text = "0";
					ToggleButtons(false);
					ToggleTimerVisuals(false);
					AnimateFadeOut();
				}
				else
				{
					_tfTimer.text = StringFormatter.TimeWithSymbols(_activeBoss.SecondsLeft(), true);
				}
			}
		}

		private void RefreshGuildBossTimer()
		{
			if (_activeBoss == null || !_activeBoss.IsGuildBoss)
				return;
			_claimGuildBossButton.gameObject.ChangeActive( _activeBoss.BossStatus == BossStatus.Killed );
			_dismissGuildBossButton.gameObject.ChangeActive( _activeBoss.BossStatus == BossStatus.RanAway );
			ToggleButtons( _activeBoss.BossStatus == BossStatus.Living );
			// A guild boss that is no longer Living clears and hides the timer and fades the art.
			if (_activeBoss.BossStatus != BossStatus.Living)
			{
				_tfTimer.text = string.Empty;
				ToggleTimerVisuals(false);
				AnimateFadeOut();
			}
			else
			{
				// While Living, a count of 0 or less hides the timer but still writes its text.
				ToggleTimerVisuals(_lastSeconds > 0);
				_tfTimer.text = StringFormatter.TimeWithSymbols(_lastSeconds, true);
			}
		}

		private void AnimateFadeOut()
		{
			// Any tween left from an earlier Show is stopped and removed before a new one is made.
			if (_isFaded)
				return;
			_isFaded = true;

			if(_fadeTween != null)
			{
				_fadeTween.Stop();
				TweensManager.RemoveAnimation(_fadeTween);
				_fadeTween = null;
			}

			// Fades the boss art from white to the run-away color with a Time of 2 and sine in-out
			// easing.
			_fadeTween = new TweenImageColor(_imageBossRenderer, Color.white, _runAwayColor)
			{
				Delay = 0,
				Time = 2,
				Easing = TweenEasing.CreateSimple(EasingType.SineInOut, 1), 
				Creator = this
			};

			_fadeTween.Play();
		}

		private void ToggleButtons( bool state )
		{
			// Normal bosses keep both fight buttons visible and use state to enable or disable
			// their components; guild bosses show or hide the buttons instead.
			if( _activeBoss == null || !_activeBoss.IsGuildBoss)
			{
				_btnFight.gameObject.ChangeActive( true );
				_btnFightX5.gameObject.ChangeActive( true );
				_btnFight.enabled = state;
				_btnFightX5.enabled = state;
			}
			else
			{
				_btnFight.gameObject.ChangeActive( state );
				_btnFightX5.gameObject.ChangeActive( state );
			}
		}

		private void ToggleTimerVisuals(bool state)
		{
			_tfTimer.gameObject.ChangeActive( state );
			_imageTimerBG.gameObject.ChangeActive( state );
		}

		public void OnFightButtonClicked()
		{
			// A normal single fight; its cost label comes from GetFightCost in SetupButtons.
			StartBattle(BossFightType.Normal);
		}

		public void OnFightX5ButtonClicked()
		{
			// A Power fight, labelled as the x5 button.
			StartBattle(BossFightType.Power);
		}

		public void OnRewardButtonClicked()
		{
			if(_reward == null)
				return;
			PopupManager.Instance.ShowPopup(PopupType.RewardsListPopupSmall, new QLPossibleRewardsPopupBehaviour.Config { ItemsToDisplay = GetPossibleRewards() }, null, null);
		}

		private List<GearItem> GetPossibleRewards()
		{
			if(_reward == null)
				return null;

			// Copies the list, so removing the trophy here leaves the reward's own list alone.
			// Experience is appended as a gear item only when positive.
			var items = new List<GearItem>(_reward.ItemsWithCurrencies);

			GetAndRemoveTrophiesFromList(items);

			if (_reward.Experience > 0)
				items.Add(GearItem.CreateExperienceItem(_reward.Experience));

			return items;
		}

		private GearItem GetAndRemoveTrophiesFromList(List<GearItem> items)
		{
			var trophies = GameMaster.World.Config.BattleEventTrophies;

			// Scans from the end and removes only the last item whose TemplateID matches the
			// configured trophy id; returns null when none match.
			for (var i = items.Count-1; i >= 0; i--)
			{
				if (items[i].TemplateID == trophies)
				{
					var item = items[i];
					items.RemoveAt(i);
					return item;
				}
			}

			return null;
		}

		#region Guild Boss

		private MonoBehaviour OnGridItemCreate()
		{
			// Parents the slot to the grid and keeps the prefab's local transform relative to it.
			return Instantiate( _rankingSlotPrefab, _loopGridForRanking.transform, false );
		}

		private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
		{
			// A non-ranking item turns into null data and is still passed to the slot; a wrong
			// slot type logs a warning and is skipped.
			var data = item as GuildMemberBossRankPosition;
			var slotBehaviour = behaviour as QLEventBossGuildMemberRankingSlot;
			if (slotBehaviour == null)
			{
				GLog.Warning("Event Boss Guild Member Ranking Slot is null");
				return;
			}
			slotBehaviour.SetupSlot( data );
		}

		public void OnClickTapHasRanAway()
		{
			if(_activeBoss == null)
				return;
			// Hands the run-away acknowledgement to the boss, then closes the popup.
			_activeBoss.OnTapHasRanAway();
			CloseSelf();
		}

		public void OnClickClaimBoss()
		{
			if(_activeBoss == null)
				return;
			// Claiming needs a Guild-type boss in Killed status. Any other status refreshes the
			// buttons to match it and keeps the popup open.
			if (_activeBoss.BossType != BossType.Guild)
			{
				GLog.Warning("Can't claim not guild boss");
				return;
			}
			if(_activeBoss.BossStatus != BossStatus.Killed)
			{
				SetupButtons();
				return;
			}
			_activeBoss.ClaimRewards();
			CloseSelf();
		}

		#endregion
	}
}
