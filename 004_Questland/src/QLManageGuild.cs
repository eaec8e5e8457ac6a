/*
 * Drives the guild management panel. Awake registers for guild events, creates the join-request
 * and change-master badges, and parks the panel off-screen. Setup then decides which buttons get a
 * hover overlay, which marks an action the hero cannot use. Each of the three guild events re-runs
 * Setup. The click handlers check the same guild permissions again before opening a popup, and
 * otherwise show the returned error as an alert. Show and Hide slide the panel vertically with a
 * half-second tween, and _isVisible holds the requested state rather than how far the animation
 * has got.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

public class QLManageGuild : ExtendedMonoBehaviour
{
	[Header("Buttons")]
	[SerializeField] private RectTransform _rect = null;
	[SerializeField] private GameObject _buttonJoinRequestHover = null;
	[SerializeField] private GameObject _buttonEditGuildHover = null;
	[SerializeField] private GameObject _buttonManageMemberstHover = null;
	[SerializeField] private GameObject _buttonChangeGuildMaster = null;
	[SerializeField] private GameObject _buttonChangeGuildMasterHover = null;

	[Header("Notifications")]
	[SerializeField] private GameObject _buttonSendNotificationHover = null;
	[SerializeField] private GameObject _buttonSendNotificationButton = null;
	[SerializeField] private GameObject _buttonLeave = null;

	[Space(10)]
	[Header("Badges")]
	[SerializeField] private Transform _changeGuildMasterBadge = null;
	[SerializeField] private Transform _joinRequestsBadgeParent = null;

	[Space(10)]
	[Header("Widgets")]
	[SerializeField] private Transform _guildDismissMasterWidget = null;
	[SerializeField] private GameObject _guildDismissWidgetPrefab = null;

	/// <summary>
	/// These are anchoredPosition targets for the slide. Only y differs, and the tweens force x to
	/// 0.
	/// </summary>
	private readonly Vector2 SHOW_POSITION = new Vector2(0f, -275f);
	private readonly Vector2 HIDE_POSITION = new Vector2(0f, -1000f);

	/// <summary>
	/// Created on the first click of the change-master info button and reused after that; null
	/// until then.
	/// </summary>
	private GuildChangeMasterWidget _guildDismissWidget;

	private IMyHeroInfo _myHeroInfo = null;

	/// <summary>
	/// The last tween started by Show or Hide. A running one is stopped before a new one starts, so
	/// two tweens never drive _rect at the same time.
	/// </summary>
	private TweenBase _tween = null;
	private bool _isVisible = false;

	protected override void Awake()
	{
		ListenToEvents(
			GameEventType.GuildsUpdated,
			GameEventType.GuildMemberInfoChanged,
			GameEventType.GuildMasterChanged
		);
		Di.TryResolve(ref _myHeroInfo);

		base.Awake();

		{
			QLBadge.Config badgeConfig = new QLBadge.Config
			{
				Parent = _joinRequestsBadgeParent,
				Events = BadgeActions.GuildEvents(),
				CounterDelegate = BadgeActions.GuildJoinRequestsCount
			};
			QLBadge.CreateBadge(badgeConfig);
		}

		// The change-master badge exists only while this flag is on, which matches Setup hiding
		// the change-master button when the flag is off.
		if (GameMaster.Flags.GuildDismissMasterButtonEnabled)
		{
			QLBadge.Config badgeConfig = new QLBadge.Config
			{
				Parent = _changeGuildMasterBadge,
				Events = BadgeActions.GuildEvents(),
				ExclemationDelegate = BadgeActions.CanChangeGuildMaster
			};
			QLBadge.CreateBadge(badgeConfig);
		}

		// Starting hidden matches _isVisible being false, so the first Show animates in and the
		// first Hide is ignored.
		_rect.anchoredPosition = HIDE_POSITION;

		Setup();
	}

	protected override void OnGameEvent(GameEvent gameEvent)
	{
		switch (gameEvent.Type)
		{
			case GameEventType.GuildMemberInfoChanged:
			case GameEventType.GuildsUpdated:
			case GameEventType.GuildMasterChanged:
				Setup();
				break;
		}

		base.OnGameEvent(gameEvent);
	}

	private void Setup()
	{
		// A GuildID of 0 or less means no guild, so guild stays null and every hover overlay below
		// is switched on.
		Guild guild = GameMaster.Hero.Stats.GuildID > 0
			? Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true)
			: null;

		string error;
		// The join-request overlay also appears when the hero may handle requests but none are
		// pending, for example when the count is 0.
		_buttonJoinRequestHover.ChangeActive(guild == null ||
		                                     !guild.CanHandleJoinRequest(out error) ||
		                                     BadgeActions.GuildJoinRequestsCount() <= 0);

		_buttonEditGuildHover.ChangeActive(guild == null || !guild.CanEditGuildProfile(out error));

		_buttonManageMemberstHover.ChangeActive(guild == null || !guild.CanEditGuildMembers(out error));

		if (!GameMaster.Flags.GuildDismissMasterButtonEnabled)
		{
			_buttonChangeGuildMaster.ChangeActive(false);
		}
		else
		{
			// The change-master action is open only while the current master is inactive, which is
			// the same condition OnClickChangeGuildMaster checks before it sends its request.
			_buttonChangeGuildMasterHover.ChangeActive(guild == null || guild.GuildMasterIsActive);
		}

		if (GameMaster.Flags.GuildNotifications)
		{
			_buttonSendNotificationHover.ChangeActive(guild == null || !guild.CanEditGuildMembers(out error));
		}
		else
		{
			// With notifications off, the send button is removed and the change-master button is
			// moved to the end of its parent's children.
			if (_buttonSendNotificationButton != null)
			{
				_buttonSendNotificationButton.Deactivate();
			}

			if (_buttonChangeGuildMaster != null)
			{
				_buttonChangeGuildMaster.transform.SetAsLastSibling();
			}
		}

		// Every refresh closes an open dismiss-master widget, so it never shows data from before
		// the guild changed.
		HideWidget();
	}

	private void HideWidget()
	{
		if (_guildDismissWidget == null)
		{
			return;
		}

		_guildDismissWidget.Hide();
	}

	public void ManageJoinRequests()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		string error;
		if (!guild.CanHandleJoinRequest(out error))
		{
			AlertManager.Instance.ShowUntranslatedAlert(error);
			return;
		}

		// Setup is passed to the popup call as a callback here; the other handlers pass none.
		PopupManager.Instance.ShowPopup(PopupType.GuildJoinRequests, null, null, Setup);
	}

	public void EditGuild()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		string error;
		if (!guild.CanEditGuildProfile(out error))
		{
			AlertManager.Instance.ShowUntranslatedAlert(error);
			return;
		}

		PopupManager.Instance.ShowPopup(PopupType.GuildCreate);
	}

	public void PromoteMembers()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		string error;
		if (!guild.CanEditGuildMembers(out error))
		{
			AlertManager.Instance.ShowUntranslatedAlert(error);
			return;
		}

		PopupManager.Instance.ShowPopup(PopupType.GuildPromoteMembers);
	}

	public void RemoveFromGuild()
	{
		// This is a two-button confirmation. Button1 is checked below, and the Yes label is listed
		// first.
		AlertInfo alert = new AlertInfo
		{
			Title = Lexicon.GetByTextTag("T_GUILD_ALERT_LEAVE_GUILD_TITLE"),
			Message = Lexicon.GetByTextTag("T_GUILD_ALERT_LEAVE_GUILD_DESC"),
			Buttons = new[] { Lexicon.GetByTextTag("T_YES"), Lexicon.GetByTextTag("T_NO") },
			ButtonColors = new[] { PaletteColors.Button_Confirm, PaletteColors.Button_Cancel },
			AlertDelegate = delegate(AlertButtonType buyButtonIndex)
			{
				if (buyButtonIndex == AlertButtonType.Button1)
				{
					Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
					if (guild == null)
					{
						GLog.Warning("guild is null");
						return;
					}

					string requirementError;
					// Requirements are checked on the client before the removal request, and any
					// error is shown untranslated.
					if (!guild.AreRemoveMemberRequirementsMet((int) GameMaster.Hero.ID, out requirementError))
					{
						AlertManager.Instance.ShowUntranslatedAlert(requirementError);
						return;
					}

					guild.RemoveMember((int) GameMaster.Hero.ID, (success, error) =>
					{
						if (success)
						{
							// Leaving counts as done only once the hero's GuildID has dropped to 0
							// or below. Then the world screen is shown and the two guild timers
							// are cleared.
							if (GameMaster.Hero.Stats.GuildID <= 0)
							{
								GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
								Timer.RemoveTimer(TimerType.GuildAcademyFirstTributeCooldown);
								Timer.RemoveTimer(TimerType.GuildTimeToDonateIn);
							}
						}
						else
						{
							AlertManager.Instance.ShowUntranslatedAlert(error);
						}
					});
				}
			}
		};
		GameMaster.Alerts.AddAlert(alert);
	}

	public void OnClickStatistics()
	{
		PopupManager.Instance.ShowPopup(PopupType.GuildStatPopup);
	}

	public void OnClickChangeGuildMaster()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		if (!guild.GuildMasterIsActive)
		{
			// When the request completes it raises GuildMasterChanged, and OnGameEvent turns that
			// into a Setup call that refreshes the buttons.
			GameMaster.Network.SendRequest(new GuildDismissOwner(), request => GameMaster.Events.Rise(GameEventType.GuildMasterChanged));
		}
	}

	public void OnClickChangeGuildMasterInfo()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		if (_guildDismissWidget == null)
		{
			// The widget is created under _guildDismissMasterWidget with its local scale and
			// position reset, then kept for later clicks.
			GameObject newWidget = Instantiate(_guildDismissWidgetPrefab, _guildDismissMasterWidget);
			if (newWidget != null)
			{
				_guildDismissWidget = newWidget.GetComponent<GuildChangeMasterWidget>();
				_guildDismissWidget.transform.localScale = Vector3.one;
				_guildDismissWidget.transform.localPosition = Vector3.zero;
			}
		}

		// This check catches both a failed Instantiate and a prefab that has no
		// GuildChangeMasterWidget component.
		if (_guildDismissWidget == null)
		{
			GLog.Warning("Guild dismiss widget after instantiate is still null");
			return;
		}

		_guildDismissWidget.Show();
	}

	public void OnClickSendNotification()
	{
		Guild guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
		if (guild == null)
		{
			GLog.Warning("guild is null");
			return;
		}

		PopupManager.Instance.ShowPopup(PopupType.GuildSendNotification);
	}

	public void Show()
	{
		// Repeated Show calls while already visible, including during the animation, do nothing.
		if (_isVisible)
		{
			return;
		}

		if (_tween != null && _tween.IsPlaying())
		{
			_tween.Stop();
		}

		_isVisible = true;

		// The tween starts from the current y, so a Hide cut off halfway reverses from where it
		// stopped, for example from y -600 to -275.
		_tween = new TweenAnchoredPosition(_rect, new Vector2(0f, _rect.anchoredPosition.y), SHOW_POSITION);
		_tween.Easing = TweenEasing.CreateSimple(EasingType.EaseOut);
		_tween.Time = 0.5f;
		_tween.OnFinish = () => { _tween.Stop(); };
		_tween.Play();
	}

	public void Hide()
	{
		if (!_isVisible)
		{
			return;
		}

		// The flag flips before the slide finishes, so IsVisible reports false as soon as Hide is
		// called.
		_isVisible = false;

		if (_tween != null && _tween.IsPlaying())
		{
			_tween.Stop();
		}

		_tween = new TweenAnchoredPosition(_rect, new Vector2(0f, _rect.anchoredPosition.y), HIDE_POSITION);
		_tween.Easing = TweenEasing.CreateSimple(EasingType.EaseIn);
		_tween.Time = 0.5f;
		_tween.OnFinish = () => { _tween.Stop(); };
		_tween.Play();
	}

	public bool IsVisible()
	{
		return _isVisible;
	}
}
