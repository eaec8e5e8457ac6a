/*
 * Shows a popup for the event boss passed to Show, with its name, level, HP bar, countdown and
 * avatar, and, for guild bosses, an attack log and a member damage ranking. Show stores the boss
 * and runs every setup step, and Update then refreshes the boss and the timer text each frame. A
 * RefreshBoss game event reruns the log, ranking, top graphic, button and stats steps, but not the
 * currency or avatar steps. The ranking grid only fills after a guild request answers and sets a
 * flag that later refreshes check. The fight buttons start a battle against the stored boss.
 */
using Tornelia.Stone;
namespace Questland
{
	using Tornelia.Stone;
	using Tornelia.Stone.Extensions;
	using UnityEngine;
	using UnityEngine.UI;

	public class QLEventBossGuildFinishedBattlePopupBehaviour : GenericPopupBehaviour
	{
		#pragma warning disable 0649
		
		[SerializeField]
		private QLProgressBar _progressBar;
		[SerializeField]
		private TMPro.TextMeshProUGUI _tfBossName;
		[SerializeField]
		private TMPro.TextMeshProUGUI _tfBossHp;
		[SerializeField]
		private TMPro.TextMeshProUGUI _tfBossLevel;
		[SerializeField]
		private TMPro.TextMeshProUGUI _tfTimer;
		[SerializeField]
		private QLEventBossGuildMemberRankingSlot _rankingSlotPrefab;
		[SerializeField]
		private SwitchBehaviour _guildBossLogs;
		[SerializeField]
		private SwitchBehaviour _guildBossRanking;
		[SerializeField]
		private QLEventBossGuildAttackLogSlotBehaviour[] _logSlots;
		[SerializeField]
		private QLLoopGrid _loopGridForRanking;
		[SerializeField]
		private SwitchBehaviour _isBossKilled;
		[SerializeField]
		private GameObject _currency;
		[SerializeField]
		private SwitchBehaviour _isNextFightAvailable;
		[SerializeField]
		private Image _avatarImage;
		[SerializeField]
		private Color _currentHpColor;
		[SerializeField]
		private Color _maxHpColor;

		#pragma warning restore 0649


		/// <summary>
		/// Set only by Show, and null when the parameter is not a Boss; every step then shows an
		/// empty or hidden state.
		/// </summary>
		private Boss _activeBoss;
		/// <summary>
		/// Stays false until the guild request answers, so earlier ranking refreshes are skipped;
		/// nothing here resets it.
		/// </summary>
		private bool _guildWasSet;
		/// <summary>
		/// Holds the last whole-second count written to the timer, so the text is rebuilt only when
		/// that count changes.
		/// </summary>
		private int _lastSeconds;
		/// <summary>
		/// Zero means no avatar is loaded. It is set inside the load callback, so a cancelled job
		/// never marks its id as loaded.
		/// </summary>
		private int _loadedAvatarID;
		private ResourceJob<Sprite> _avatarJob;

		protected override void Awake()
		{
			// The grid delegates are attached once here, before any Show, so the grid can create
			// and fill ranking slots.
			ListenToEvents(GameEventType.RefreshBoss);
			_loopGridForRanking.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
			_loopGridForRanking.OnGridItemCreateDelegate += OnGridItemCreate;
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.RefreshBoss:
				SetupGuildBossLogs();
				SetupGuildBossRankingPositions();
				SetupTopGraphic();
				SetupBottomButtons();
				SetupBossStats();
				break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected void Update()
		{
			// The boss is refreshed before the timer, so the timer reads the boss after this
			// frame's refresh.
			RefreshBoss();
			RefreshTimer();
		}

		private void RefreshBoss()
		{
			if (_activeBoss == null)
			{
				return;
			}
			_activeBoss.Refresh();
		}

		private void RefreshTimer()
		{
			if (_activeBoss == null)
			{
				_tfTimer.text = string.Empty;
				return;
			}

			// Checks run in this order: killed, then run away, then countdown. A killed boss shows
			// the defeat text even when its time is up.
			if (_activeBoss.BossStatus == BossStatus.Killed)
			{
				var text = Lexicon.GetByTextTag("I_EVENT_BOSS_HAS_BEEN_DEFEATED");
				// Comparing before assigning avoids writing the same text every frame.
				if (_tfTimer.text != text)
				{
					_tfTimer.text = text;
				}
				return;
			}

			if (_activeBoss.HasRunAway())
			{
				var text = Lexicon.GetByTextTag("I_EVENT_BOSS_HAS_RUN_AWAY_TIMER");
				if (_tfTimer.text != text)
				{
					_tfTimer.text = text;
				}
				return;
			}

			var seconds = _activeBoss.SecondsLeft();
			// At zero seconds the fight buttons are switched off and the timer keeps the last text
			// written, because the update below is skipped.
			if (seconds < 1)
			{
				_isNextFightAvailable.Value = false;
				return;
			}

			if (_lastSeconds == seconds)
			{
				return;
			}

			_lastSeconds = seconds;
			_tfTimer.text = Lexicon.GetByTextTag ("I_TIMER_GUILD_BOSS", QLTextIconGetter.GetIconString (QLTextIconType.Timer), StringFormatter.TimeWithSymbols (_activeBoss.SecondsLeft()));
		}
			
		private void SetupAvatarImage()
		{
			if (_avatarImage == null)
			{
				return;
			}
			if (_activeBoss == null)
			{
				_loadedAvatarID = 0;
				_avatarImage.gameObject.Deactivate();
				return;
			}

			_avatarImage.gameObject.Activate();

			var id = _activeBoss.AvatarId;
			// A load starts only when the avatar id differs from the loaded one. A pending job is
			// cancelled first, so an older sprite cannot land after a newer request.
			if (_loadedAvatarID == id)
			{
				return;
			}
			if (_avatarJob != null)
			{
				_avatarJob.Cancel();
			}

			_avatarJob = ResourceLoader.LoadMonsterAvatar(id, (sprite) => {
				// The callback can arrive after the popup is destroyed, and Unity's overloaded
				// equality treats a destroyed object as null.
				if (this == null || this.Destroyed())
				{
					return;
				}
				_loadedAvatarID = id;
				_avatarImage.sprite = sprite;
			});
		}

		public override TweenBase Show(object parameter)
		{
			// The boss must be stored before Setup, because each setup step reads it.
			_activeBoss = parameter as Boss;
			Setup();
			return base.Show(parameter);
		}

		private void Setup()
		{
			SetupGuildBossLogs();
			// This hides the ranking; it is shown again only in the guild request callback.
			SetupGuildBossRankingAndGetGuild();
			SetupBossStats();
			SetupTopGraphic();
			SetupCurrency();
			SetupBottomButtons();
			SetupAvatarImage();
		}

		private void SetupBottomButtons()
		{
			_isNextFightAvailable.SetValue(_activeBoss != null && _activeBoss.BossStatus == BossStatus.Living, false);
		}

		private void SetupTopGraphic()
		{
			_isBossKilled.SetValue(_activeBoss != null && _activeBoss.BossStatus == BossStatus.Killed, false);
		}

		private void SetupCurrency()
		{
			_currency.ChangeActive(_activeBoss != null && _activeBoss.BossStatus == BossStatus.Living);
		}

		private void SetupBossStats()
		{
			if (_activeBoss == null)
			{
				_tfBossName.text = string.Empty;
				_tfBossLevel.text = string.Empty;
				_tfBossHp.text = string.Empty;
				_progressBar.SetValue(0f, false);
				return;
			}

			_tfBossName.text = _activeBoss.Name.ToUpper();
			_tfBossLevel.text = Lexicon.GetByTextTag("L_EVENT_BOSS_LEVEL", _activeBoss.Level.ToString());
			// The localized format receives the current and max HP as stat numbers, plus the two
			// configured colors as RGB hex strings.
			_tfBossHp.text = Lexicon.GetByTextTag("I_BATTLE_EVENT_BOSS_HP_FORMAT", StringFormatter.StatNumber(_activeBoss.CurrentHp, false), StringFormatter.StatNumber(_activeBoss.MaxHp, false), ColorUtility.ToHtmlStringRGB(_currentHpColor), ColorUtility.ToHtmlStringRGB(_maxHpColor));
			_progressBar.SetValue(_activeBoss.HpProgress, true);
		}

		private void SetupGuildBossLogs()
		{
			var isGuildBoss = _activeBoss != null && _activeBoss.IsGuildBoss;
			if (!isGuildBoss)
			{
				_guildBossLogs.SetValue(false, false);
				return;
			}

			var logs = _activeBoss.BossLog;

			// Slot i gets log entry i. Slots past the log count, or all slots when the log is
			// null, get null; for example, 5 slots with 3 entries leave slots 3 and 4 empty.
			for (int i = 0, count = _logSlots.Length; i < count; i++)
			{
				if (logs == null || logs.Count <= i)
				{
					_logSlots[i].Setup(null);
				}
				else
				{
					_logSlots[i].Setup(logs[i]);
				}
			}
			_guildBossLogs.SetValue(true, true);
		}

		private void SetupGuildBossRankingAndGetGuild()
		{
			_guildBossRanking.SetValue(false, false);
			if (_activeBoss == null || !_activeBoss.IsGuildBoss)
			{
				return;
			}

			// Requests the hero's guild by GuildID. The callback does not read the response; it
			// only sets the flag, shows the ranking and fills the grid.
			GameMaster.Network.SendRequest<GuildGetGuildRequest> (new GuildGetGuildRequest (GameMaster.Hero.Stats.GuildID), (request) => {
				_guildWasSet = true;
				_guildBossRanking.SetValue (true, true);
				SetupGuildBossRankingPositions ();
			},false);
		}

		private void SetupGuildBossRankingPositions()
		{
			if (!_guildWasSet)
			{
				return;
			}

			// A missing boss, a non-guild boss or a null ranking clears the grid.
			var positions = _activeBoss != null && _activeBoss.IsGuildBoss ? _activeBoss.BossRanking : null;
			if (positions == null)
			{
				_loopGridForRanking.RemoveAllGridItems();
				_loopGridForRanking.Reposition(false);
				return;
			}

			_loopGridForRanking.AddGridItems<GuildMemberBossRankPosition>(positions);
			_loopGridForRanking.Reposition(false);
		}

		private MonoBehaviour OnGridItemCreate()
		{
			// Slots are created under the grid's own transform with local positioning, so the grid
			// controls their layout.
			return Instantiate<QLEventBossGuildMemberRankingSlot>(_rankingSlotPrefab, _loopGridForRanking.transform, false);
		}

		private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
		{
			// A failed cast leaves position null, and SetupSlot then blanks the row.
			var position = item as GuildMemberBossRankPosition;
			var slotPosition = behaviour as QLEventBossGuildMemberRankingSlot;
			if (slotPosition == null)
			{
				GLog.Warning("Event Boss Guild Member Ranking Slot is null");
				return;
			}
			slotPosition.SetupSlot(position);
		}

		public void OnFightButtonClicked()
		{
			StartBattle(BossFightType.Normal);
		}

		public void OnFightX5ButtonClicked()
		{
			StartBattle(BossFightType.Power);
		}

		private void StartBattle(BossFightType fightType)
		{
			if (_activeBoss == null)
			{
				GLog.Error ("Boss pllayer wants to fight with is null");
				return;
			}

			HeroActivity.StartEventBossBattle(_activeBoss, fightType);
		}

		public void OnCloseClicked()
		{
			// The place switches to the event boss list before the popup closes itself.
			GameMaster.Switcher.GoToPlace(Place.EventBossesList);
			CloseSelf();
		}

		public void OnBattleLogClicked()
		{
			// A gameplay setting decides which battle log popup opens.
			PopupManager.Instance.ShowPopup (GameplaySettings.IsNewBattleLogEnabled.Get () ? PopupType.BattleLogNew : PopupType.BattleLog);
		}
	}
}
