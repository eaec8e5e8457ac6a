/*
 * Shows one boss in the event bosses list: name, level, coloured HP text and bar, avatar,
 * profession and type switches, and new, claimable and in-guild flags. Setup(boss) fills these and
 * is re-run on list or boss refresh events and when a claim is pressed before the kill. Update
 * runs every frame: it refreshes the boss, swaps the avatar background to mono for run-away or
 * killed guild bosses, and redraws the countdown only when the whole-second value changes. Guild
 * bosses use a separate timer path that shows the timer only while the boss is living. Click
 * handlers open the boss popup, acknowledge a run-away, claim guild rewards or go to guild
 * joining.
 */
using Tornelia.Questland;
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
	public class QLEventBossesListPopupSlot : ExtendedMonoBehaviour
	{
		private Boss _boss;
		private int _loadedAvatarID;

		/// <summary>
		/// Holds the pending avatar load so a newer request can cancel it.
		/// </summary>
		private ResourceJob<Sprite> _avatarJob;

		[SerializeField] private TMPro.TextMeshProUGUI _bossNameLabel;
		[SerializeField] private TMPro.TextMeshProUGUI _bossLevelLabel;
		[SerializeField] private TMPro.TextMeshProUGUI _bossTimerLabel;
		[SerializeField] private TMPro.TextMeshProUGUI _currentHpLabel;
		[SerializeField] private SwitchBehaviour _isTimerActive;
		[SerializeField] private SwitchBehaviour _hasRunAway;
		[SerializeField] private SwitchBehaviour _isNew;
		[SerializeField] private Image _avatarImage;
		[SerializeField] private Image _avatarBackgroundImage;
		[SerializeField] private QLProgressBar _hpProgressBar;
		[SerializeField] private List<BossProffesionSetup> _bossKindSetups;
		[SerializeField] private List<BossTypeSetup> _bossTypeSetups;

		[SerializeField] private Color _currentHpColor;
		[SerializeField] private Color _maxHpColor;

		[SerializeField] private Sprite _avatarBackgroundColor;
		[SerializeField] private Sprite _avatarBackgroundMono;

        [SerializeField] private SwitchBehaviour _isAbleToBeClaimed;
        [SerializeField] private SwitchBehaviour _isInGuild;
        
	    protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.RefreshEventBossesList,
                GameEventType.RefreshBoss
            });

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshEventBossesList:
	            case GameEventType.RefreshBoss:
	                // Re-applies the current boss so its labels match refreshed data; until the
	                // first Setup there is nothing to redraw.
	                if (_boss != null)
	                {
	                	Setup(_boss);
	                }
	                break;
            }
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Setup resets this to -1 so the next Update sees a change and redraws the timer, unless
        /// SecondsLeft itself returns -1.
        /// </summary>
        private int _lastSecondsLeft = -1;

	    public void Setup(Boss boss)
	    {
            // reset switch
		    _lastSecondsLeft = -1;

			_boss = boss;

			SetupName();
			SetupCurrentHp();
			SetupCurrentProgressBar();
			SetupAvatarImage();
			SetupBossKindSpecifics();
			SetupLevelLabel();
		    SetupIsNew();
		    SetupIsAbleToBeClaimed();
		    SetupIsInGuildSwitch();
	    }

	    private void SetupIsInGuildSwitch()
	    {
	        if (_isInGuild == null)
	        {
	            return;
	        }

	        _isInGuild.Value = GameMaster.Hero.IsInGuild();
        }

        private void SetupIsAbleToBeClaimed()
	    {
	        if (_isAbleToBeClaimed == null)
	        {
	            return;
	        }

            _isAbleToBeClaimed.Value = _boss != null && _boss.BossStatus == BossStatus.Killed;
        }

        private void SetupLevelLabel()
		{
			_bossLevelLabel.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_LEVEL", _boss.Level);
		}

		private void SetupAvatarBackground()
		{
			if (_boss == null)
			{
				return;
			}

			// Mono is used for a boss that ran away or a guild boss already killed; the sprite is
			// only assigned when it differs.
			var sprite = _boss.HasRunAway() || (_boss.IsGuildBoss && _boss.BossStatus == BossStatus.Killed) ? _avatarBackgroundMono : _avatarBackgroundColor;
			if (_avatarBackgroundImage.sprite != sprite)
			{
				_avatarBackgroundImage.sprite = sprite;
			}
		}

        private void Update()
		{
            // The boss is refreshed before the background and timer read its state in the same
            // frame.
            RefreshBoss();
			SetupAvatarBackground();
			if (_boss == null)
			{
				if (_bossTimerLabel.text != string.Empty)
				{
					_bossTimerLabel.text = string.Empty;
				}
				_isTimerActive.Value = false;
				_hasRunAway.SetValue(false, true);
				return;
			}

			int newSecondLeft = _boss.SecondsLeft();
			// Skips the redraw while the whole-second value is unchanged, so labels update about
			// once per second.
			if (newSecondLeft == _lastSecondsLeft)
			{
				return;
			}
			_lastSecondsLeft = newSecondLeft;

		    // Guild bosses leave here because RefreshGuildBossTimer gates the timer on the boss
		    // status.
		    if (_boss.IsGuildBoss)
		    {
		        RefreshGuildBossTimer();
		        return;
		    }

		    _hasRunAway.SetValue(_boss.HasRunAway(), true);
            // Zero or negative seconds clear the label and turn the timer switch off.
            if (newSecondLeft <= 0)
            {
                _bossTimerLabel.text = string.Empty;
                _isTimerActive.Value = false;
            }
            else
            {
                _isTimerActive.Value = true;
                _bossTimerLabel.text = StringFormatter.TimeWithSymbols(newSecondLeft);
            }
        }

        private void RefreshGuildBossTimer()
        {
            if (_boss == null || !_boss.IsGuildBoss)
            {
                return;
            }

            _hasRunAway.SetValue(_boss.HasRunAway(), true);
            // This reads _lastSecondsLeft, which Update has just set. A guild boss that is not
            // living keeps its label text, but its timer switch is off.
            if (_lastSecondsLeft <= 0)
            {
                _bossTimerLabel.text = string.Empty;
                _isTimerActive.Value = false;
            }
            else
            {
                _isTimerActive.Value = _boss.BossStatus == BossStatus.Living;
                _bossTimerLabel.text = StringFormatter.TimeWithSymbols(_lastSecondsLeft);
            }
        }

        private void RefreshBoss()
        {
            if (_boss == null)
            {
                return;
            }

            _boss.Refresh();
        }

        private void SetupBossKindSpecifics()
		{
			for (int i = 0, n = _bossKindSetups.Count; i < n; i++)
			{
				var setup = _bossKindSetups[i];
				// Each entry's switch turns on only when its Profession matches; with no boss,
				// Attack is matched, and for types Unknown is matched.
				setup.Setup(_boss != null ? _boss.BossProfession : BossProffesion.Attack);
			}

			for (int i = 0, n = _bossTypeSetups.Count; i < n; i++)
			{
				var setup = _bossTypeSetups[i];
				setup.Setup(_boss != null ? _boss.BossType : BossType.Unknown);
			}
		}

		private void SetupAvatarImage()
		{
			if (_avatarImage == null)
			{
				return;
			}

			var avatarID = _boss.AvatarId;
			// _loadedAvatarID starts at 0, so an avatar ID of 0 never starts a load. The ID is
			// recorded only when a load completes, so a repeat request while one is pending
			// cancels it and starts again.
			if (_loadedAvatarID == avatarID)
			{
				return;
			}

			if (_avatarJob != null)
			{
				// Cancelling the older job keeps its late result from overwriting the newer
				// avatar.
				_avatarJob.Cancel();
			}

			_avatarJob = ResourceLoader.LoadMonsterAvatar(avatarID, sprite =>
			{
				if (this == null || this.Destroyed())
				{
					return;
				}

				_loadedAvatarID = avatarID;
				_avatarImage.sprite = sprite;
			});
		}

		private void SetupCurrentProgressBar()
		{
			if (_boss == null)
			{
				_hpProgressBar.SetValue(0, false, 0.2f);
				return;
			}

			// A boss's progress is set with the flag true and 0.35, while the empty bar above uses
			// false and 0.2.
			_hpProgressBar.SetValue(_boss.HpProgress, true, 0.35f);
		}

		[Serializable]
		private struct BossProffesionSetup
		{
			public BossProffesion Profession;
			public SwitchBehaviour IsCurrent;

			public void Setup(BossProffesion profession)
			{
				// Each serialized entry turns its switch on only when its Profession equals the
				// given one.
				IsCurrent.Value = Profession == profession;
			}
		}

		[Serializable]
		private struct BossTypeSetup
		{
			public BossType Type;
			public SwitchBehaviour IsCurrent;

			public void Setup(BossType type)
			{
				IsCurrent.Value = Type == type;
			}
		}

		public void SetupIsNew()
		{
			// A null boss counts as not new.
			_isNew.Value = _boss != null ? _boss.IsNew : false;
		}

		private void SetupName()
		{
			_bossNameLabel.text = _boss != null ? _boss.Name : string.Empty;
		}

		private void SetupCurrentHp()
		{
			if (_boss == null)
			{
				_currentHpLabel.text = string.Empty;
				return;
			}

			// Colours are passed as RGB hex strings for the localized HP format to embed.
			_currentHpLabel.text = Lexicon.GetByTextTag(
				"I_BATTLE_EVENT_BOSS_HP_FORMAT",
				StringFormatter.StatNumber(_boss.CurrentHp),
				StringFormatter.StatNumber(_boss.MaxHp),
				ColorUtility.ToHtmlStringRGB(_currentHpColor),
				ColorUtility.ToHtmlStringRGB(_maxHpColor));
		}

		public void OnClickOpen()
		{
			if (_boss == null)
			{
				GLog.Info("Boss is null not opening boss popup");
				return;
			}

			// The boss is passed as the popup parameter, and the popup is not re-shown if it is
			// already visible.
			PopupManager.Instance.ShowIfNotVisible(PopupType.EventBossPopup, _boss);
		}

		public void OnClickTapHasRanAway()
		{
			if (_boss == null)
			{
				return;
			}

			_boss.OnTapHasRanAway();
		}

        public void OnClickClaimBoss()
        {
            if (_boss == null)
            {
                return;
            }

	        // Only bosses whose type is Guild can be claimed; others log a warning.
	        if (_boss.BossType != BossType.Guild)
	        {
	            GLog.Warning("Can't claim not guild boss");
	            return;
	        }

            if (_boss.BossStatus != BossStatus.Killed)
            {
	            // A guild boss that is not killed yet is re-applied so the claim switch reflects
	            // its current status, and nothing is claimed.
	            Setup(_boss);
                return;
            }

            _boss.ClaimRewards();
        }

        public void OnClickJoinGuild()
        {
	        GameMaster.Switcher.GoToPlace(Place.GuildJoin);
        }
    }
}
