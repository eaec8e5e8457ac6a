/*
 * Popup for linking the hero to the platform's social account and for renaming the hero. Show
 * subscribes to social login events, starts a login check and draws the current state, and
 * OnDisable unsubscribes, so the handlers run only while the popup is active. Setup turns the
 * login flag and the hero's assignment state into hover objects and labels, then SetupHeroName
 * shows the name, the level requirement and the remaining changes. The click handlers open the
 * rename panel or the hero choice and device linking popups, and some of them redraw when those
 * finish.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLAccountManagementPopup : GenericPopupBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _textDescription;
		[SerializeField]
		private GameObject _textAssigned;
		[SerializeField]
		private GameObject _hoverAssign;
		[SerializeField]
		private GameObject _hoverLoad;

		[Header("Hero name")]
		[SerializeField]
		private TextMeshProUGUI _textHeroName;
		[SerializeField]
		private TextMeshProUGUI _textRequiredLevel;
		[SerializeField]
		private TextMeshProUGUI _textLimit;
		[SerializeField]
		private GameObject _changeHoverObj;
		[SerializeField]
		private QLNameChangePanel _namePanel;
		[SerializeField]
		private int _nameTotalChanges = 2;
		
		[Header("Platform Specifics")]
		[SerializeField]
		private GameObject _googlePlayGamesLogo;
		[SerializeField]
		private GameObject _gameCenterLogo;
		[SerializeField]
		private List<GameObject> _crossPlatformObjects;
		
		[Space]
		[SerializeField]
		private RectTransform _accountNotAssignedBadgeParent;
		private QLBadge _accountNotAssignedBadge;

		protected override void Awake()
		{
			base.Awake();
			SetBadge();
		}

		/// <summary>
		/// Creates the badge only once; its exclamation comes from whether the hero is unassigned
		/// to Game Center, and it is tied to hero stats change events.
		/// </summary>
		private void SetBadge()
		{
			if (_accountNotAssignedBadge != null)
			{
				return;
			}

			_accountNotAssignedBadge = QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent           = _accountNotAssignedBadgeParent,
				ExclemationDelegate  = BadgeActions.IsHeroNotAssignedToGameCenter,
				Events           = new HashSet<GameEventType> { GameEventType.HeroStatsChanged },
			}, null);
		}
		
		public override TweenBase Show(object parameter)
		{
			// These subscriptions are paired with the removals in OnDisable.
			SocialLogin.OnAuthenticationFinished          += Setup;
			SocialLogin.OnConnectDeviceRequestFinished    += SetupInternal;
			
			SocialLogin.Check(true, null);
			// Draws at once from the current authentication flag instead of waiting for the check
			// to report back.
			Setup(Social.localUser.authenticated);
			EnableOrDisableCrossPlatformLinking();
			SetCorrectLogo();
			return ShowAnimation();
		}

		private void SetupInternal()
		{
			Setup(Social.localUser.authenticated);
		}

		/// <summary>
		/// Every cross-platform object is switched on, with no condition.
		/// </summary>
		private void EnableOrDisableCrossPlatformLinking()
		{
			for (int i = 0, count = _crossPlatformObjects.Count; i < count; i++)
			{
				_crossPlatformObjects[i].ChangeActive(true);
			}
		}

		private void SetCorrectLogo()
		{
			var isGameCenterMode = Application.platform == RuntimePlatform.IPhonePlayer;
			
			_gameCenterLogo.ChangeActive(isGameCenterMode);
			_googlePlayGamesLogo.ChangeActive(isGameCenterMode == false);
		}

		protected override void OnDisable()
		{
			SocialLogin.OnAuthenticationFinished          -= Setup;
			SocialLogin.OnConnectDeviceRequestFinished    -= SetupInternal;
            
			base.OnDisable();
		}

		private void Setup(bool authenticated)
		{
			// Login callbacks can arrive after the popup is destroyed, so a destroyed object
			// returns early.
			if (this == null || this.Destroyed() || transform == null || gameObject == null) { return; }

			bool isLogged        = authenticated;
			bool isCurrent       = GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero();
			bool isOld           = GameMaster.World.PlayerHeroes.OldHeroIsGameCenterHero();
			GLog.Info("QLAccountManagementPopup setup. IsLogged: '" + isLogged + "' isCurrent: '" + isCurrent + "' isOld: '" + isOld + "'");
			
			if (_hoverAssign != null)
			{
				// The assign hover is on when not logged in or when the current hero is already
				// assigned; for example, logged in with another hero current turns it off.
				_hoverAssign.SetActive(!isLogged || isCurrent);
			}
			if (_hoverLoad != null)
			{
				// The load hover is off only when logged in, the old hero is the Game Center hero
				// and the current hero is not.
				_hoverLoad.SetActive(!isLogged || !isOld || isCurrent);
			}
			
			if (_textAssigned != null)
			{
				_textAssigned.SetActive(isLogged && isCurrent);
			}

			if (_textDescription != null)
			{
				_textDescription.text = Lexicon.GetByTextTag(Application.platform == RuntimePlatform.IPhonePlayer ? "T_GAME_CENTER_DESC" : "T_PLAY_GAMES_DESC");
			}
			
			SetupHeroName();
		}
		private void SetupHeroName()
		{
			int heroLevel            = GameMaster.Hero.Stats.Level;
			int heroNameChangesLeft  = GameMaster.Hero.Stats.NameChangesLeft;
			int nameChangeLevel = GameMaster.World.Config.NameChangeRequiredLevel;
			
			_textHeroName.text = Lexicon.GetByTextTag("I_MANAGE_ACCOUNT_HERO_NAME", GameMaster.Hero.Stats.Name.ToUpper());
			_textRequiredLevel.text = Lexicon.GetByTextTag("I_MANAGE_ACCOUNT_REQUIRED_LEVEL", GameMaster.World.Config.NameChangeRequiredLevel);
			// Shows changes left over the serialized total, for example 1/2; the total is not read
			// from the hero.
			_textLimit.text = Lexicon.GetByTextTag("I_LIMIT", heroNameChangesLeft + "/" + _nameTotalChanges);
			
			// The level hint shows only below the required level, while the change hover also
			// covers having no changes left.
			_textRequiredLevel.gameObject.SetActive(heroLevel < nameChangeLevel);
			_changeHoverObj.SetActive(heroLevel < nameChangeLevel || heroNameChangesLeft <= 0);
		}

		public void OnClickChange()
		{
			_namePanel.Show(() =>
			{
				// The rename panel may finish after this popup is gone, so the callback checks
				// first, then redraws and queues a one-button confirmation alert whose handler
				// does nothing.
				if (this == null || this.Destroyed()) { return; }
				Setup(Social.localUser.authenticated);

				AlertInfo alert = new AlertInfo
				{
					Title = Lexicon.GetByTextTag("I_MANAGE_HERO_NAME_ALERT_TITLE"),
					Message = Lexicon.GetByTextTag("I_MANAGE_HERO_NAME_ALERT_DESCRIPTION"),
					Buttons = new[] { Lexicon.GetByTextTag("B_BARBER_SHOP_CONFIRM") },
					QLButtonColors = new[] { QLButtonColor.Blue },
					AlertDelegate = _ => {},
				};
				GameMaster.Alerts.AddAlert(alert);
			});
		}

		public void OnClickAssign()
		{
			// A current hero already assigned to Game Center is not offered for assignment again.
			if (GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero()) { return; }

			PopupManager.Instance.ShowPopup(PopupType.HeroChoice, QLHeroChoicePopup.Mode.Assign, null, () =>
			{
				if (this.Destroyed()) { return; }
				Setup(Social.localUser.authenticated);
			});
		}

		public void OnClickLoad()
		{
			// This popup closes before the hero choice opens in load mode, and no redraw callback
			// is passed.
			CloseSelf();
			PopupManager.Instance.ShowPopup(PopupType.HeroChoice, QLHeroChoicePopup.Mode.Load, null, null);
		}

		public void OnClickLinkDeviceButton()
		{
			// Keeps a second device linking popup from stacking on a visible one.
			if (PopupManager.Instance.IsPopupVisible(PopupType.DeviceLinking))
			{
				return;
			}

			PopupManager.Instance.ShowPopup(PopupType.DeviceLinking, null, null, null);
		}
	}
}
