/*
 * Shows a talent's details and its upgrade, equip and swap actions. SetupContent stores the
 * Config, then fills, in order, the text, the skills, the icon, the progress and costs, and the
 * buttons. Each of these reads the talent through Talent from that Config. Buttons appear only for
 * talents the current hero owns, and equip or swap appear only on the MainHero screen. An upgrade
 * checks the level cap and the gold and eternium for one level, then sends a request. That blocks
 * clicks and starts the loop animation until FinishUpgradeAnimation re-enables clicks and
 * refreshes the progress. HeroProfileMode and RewardMode hide parts of the upgrade info.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	/// <summary>
	/// Behaviour for talent popup
	/// </summary>
	public class QLTalentPopupBehaviour : ExtendedMonoBehaviour {
		public class Config {
			public GearItem Talent;
			public List<GearItem> ItemsList;
			public bool InShrineView;
			public Action OnClose;
			public bool HeroProfileMode;
			public bool RewardMode;
		}

		/// <summary>
		/// Animator parameter hashes are computed once instead of being looked up by string on each
		/// call.
		/// </summary>
		private static readonly int _isRequestIsOk = Animator.StringToHash("IsRequestIsOK");
		private static readonly int _startLoop = Animator.StringToHash("StartLoop");

#pragma warning disable 0649


		[Space]
		[SerializeField]
		private QLPetSkillsPrefabBehaviour _skillsPrefab;

		[SerializeField]
		private RectTransform _skillParent;

		[Header("Talent info")]
		[SerializeField]
		private TextMeshProUGUI _talentName;

		[SerializeField]
		private TextMeshProUGUI _talentIconTitleName;

		[SerializeField]
		private TextMeshProUGUI _talentTypeTitle;

		[SerializeField]
		private TextMeshProUGUI _talentDescription;

		[SerializeField]
		private RectTransform _talentIconParent;

		[SerializeField]
		private TextMeshProUGUI _talentLvl;

		[SerializeField]
		private TextMeshProUGUI _talentProgress;

		[SerializeField]
		private GameObject _readyToUpgrade;

		[SerializeField]
		private QLProgressBar _talentProgressSlider;

		[Header("Talent type titles")]
		[SerializeField]
		private string _meleeTalentTitle;

		[SerializeField]
		private string _magicTalentTitle;

		[SerializeField]
		private string _supportTalentTitle;

		[Header("Money info")]
		[SerializeField]
		private TextMeshProUGUI _currentGold;

		[SerializeField]
		private TextMeshProUGUI _currentEternium;

		[SerializeField]
		private TextMeshProUGUI _goldToUpgrade;

		[SerializeField]
		private TextMeshProUGUI _eterniumToUpgrade;

		[SerializeField]
		private GameObject[] _showOnlyForAvailableTalent;

		[Header("Buttons")]
		[SerializeField]
		private QLButtonLoader _upgradeButton;
		[SerializeField]
		private QLButtonLoader _equipButton;
		[SerializeField]
		private QLButtonLoader _swapButton;


		[Header("Talent progress bar sprites")]
		[SerializeField]
		private Image _progressBarFill;
		[SerializeField]
		private Sprite _inProgressBarSprite;
		[SerializeField]
		private Sprite _readyForUpgradeBarSprite;

		[Header("Talent bar enabled/disabled variations")]
		[SerializeField]
		private GameObject _enabledUpgradeBar;
		[SerializeField]
		private GameObject _disabledUpgradeBar;

		[Header("Greyscale")]
		[SerializeField]
		private Material _greyscaleWithMask;

		private Config _config;
		private QLPetSkillsPrefabBehaviour _talentSkillsPrefab;

		/// <summary>
		/// Instantiated under _skillParent on first access with worldPositionStays false, then
		/// returned from the cache on every later access.
		/// </summary>
		private QLPetSkillsPrefabBehaviour SkillsSpawnedPrefab {
			get {
				if (_talentSkillsPrefab != null) {
					return _talentSkillsPrefab;
				}
				_talentSkillsPrefab = Instantiate(_skillsPrefab, _skillParent, false);
				return _talentSkillsPrefab;
			}
		}

		private QLPetBackgroundBehaviour _backgroundGraphic;
		private UUIPetBahaviour _talentGraphic;
		private Animator _animator;

		private QLItemIcon _talentIcon;
		/// <summary>
		/// Set false when an upgrade request is sent and true again only in FinishUpgradeAnimation.
		/// It gates the upgrade, equip and swap handlers.
		/// </summary>
		private bool _canClickButtons = true;

		private GearItem Talent {
			get {
				// Null whenever no Config has been stored, so setup steps treat it as "no talent".
				return _config != null ? _config.Talent : null;
			}
		}

#pragma warning restore 0649
		
		protected override void CustomAwake() {
			base.CustomAwake();

			// UpgradeTalent and the upgrade callback drive this Animator, which sits on the same
			// GameObject.
			_animator = GetComponent<Animator>();
		}

		/// <summary>
		/// Setup content from popup 
		/// </summary>
		/// <param name="parameter"></param>
		public void SetupContent(object parameter) {
			if (parameter == null) {
				GLog.Error("Talent popup have to be initialized by Config");
			}

			// A null parameter is logged but still stored as a null Config. A parameter of any
			// other type throws InvalidCastException here.
			_config = (Config)parameter;

			Setup();
		}
		/// <summary>
		/// Launch all popup modification methods
		/// </summary>
		private void Setup () {
			SetupTextInfo();
			SetupSkills();
			SetupIcon();
			SetupTalent();
			SetupButtons();
		}

		/// <summary>
		/// Setup all buttons on popup
		/// </summary>
		private void SetupButtons () {
			// If any of the three buttons is unassigned, none of them is touched.
			if (_equipButton == null || _upgradeButton == null || _swapButton == null) {
				return;
			}

			// All buttons start hidden. Each early return below leaves visible only the buttons
			// activated so far.
			_equipButton.gameObject.Deactivate();
			_upgradeButton.gameObject.Deactivate();
			_swapButton.gameObject.Deactivate();

			// Talents owned by another user get no buttons at all.
			if (_config == null || _config.Talent == null || _config.Talent.UserID != GameMaster.Hero.ID) {
				return;
			}

			_upgradeButton.gameObject.Activate();
			TalentLevels talentLevels = Di.Resolve<TalentLevels>();
			_upgradeButton.IsEnabled = talentLevels.GetPossibleUpgradeLevelsCount(Talent, true) > 0;

			// Away from the MainHero screen only the upgrade button is offered.
			if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.MainHero) {
				return;
			}

			PetConfig talentConfig = GameMaster.Hero.PetConfigs.GetConfiguration(GameMaster.Hero.CurrentPetConfig);
			List<long> equippedTalents = talentConfig != null ? talentConfig.GetPetIDs() : null;

			// Equip is shown when the current pet config has no ID list or does not contain this
			// talent. Otherwise Swap is shown.
			if (equippedTalents == null || !equippedTalents.Contains(_config.Talent.ID)) {
				_equipButton.gameObject.Activate();
			} else if (equippedTalents.Contains(_config.Talent.ID)) {
				_swapButton.gameObject.Activate();
			}
		}

		/// <summary>
		/// Setup text fields of popup
		/// </summary>
		private void SetupTextInfo() {
			if (Talent == null) {
				return;
			}

			if (_talentName != null) {
				_talentName.text = Talent.Name.ToUpper();
			}
			
			if (_talentIconTitleName != null) {
				_talentIconTitleName.text = Talent.Name.ToUpper();
			}

			if (_talentDescription != null) {
				_talentDescription.text = Talent.Description;
			}

			if (_talentTypeTitle == null) {
				return;
			}

			// Maps slot to title tag: TalentThree uses the melee tag, TalentOne the magic tag and
			// TalentTwo the support tag. Any other slot clears the title.
			switch (Talent.Slot) {

				case GearItem.EquipSlot.TalentThree:
					_talentTypeTitle.text = Lexicon.GetByTextTag(_meleeTalentTitle);
					break;
				case GearItem.EquipSlot.TalentOne:
					_talentTypeTitle.text = Lexicon.GetByTextTag(_magicTalentTitle);
					break;
				case GearItem.EquipSlot.TalentTwo:
					_talentTypeTitle.text = Lexicon.GetByTextTag(_supportTalentTitle);
					break;
				default:
					_talentTypeTitle.text = string.Empty;
					break;
			}
		}

		/// <summary>
		/// Setup info about skills which could be upgraded for talent
		/// </summary>
		private void SetupSkills() {
			// Reading the property creates the skills view on first use.
			if (SkillsSpawnedPrefab != null) {
				SkillsSpawnedPrefab.Setup(Talent);
			}
		}

		/// <summary>
		/// Setup talent icon
		/// </summary>
		private void SetupIcon() {
			QLItemIcon icon = GetIcon();

			if (icon == null) {
				GLog.Warning("Icon is null");
				return;
			}

			if (Talent == null) {
				icon.gameObject.Deactivate();
				return;
			}

			icon.gameObject.Activate();

			QLItemIcon.Config config = new QLItemIcon.Config {
				Item = Talent,
				IconSize = (int)_talentIconParent.sizeDelta.y,
				OnStartHolding = null,
				OnEndHolding = null,
				HoldActionEnabled = false,
				IconType = IconType.Preview,
				HideAmount = true
			};

			_talentIcon.Set(config);

			// The material is set one frame after Set, in an Update job. The null checks cover the
			// icon or its image being gone by then.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => {
				if (_talentIcon != null && _talentIcon.GetItemIcon() != null) {
					if (_greyscaleWithMask != null) {
						// Talents with Amount 0 are greyed out. A null material restores the
						// image's default rendering.
						_talentIcon.GetItemIcon().material = IsAbleToBeChosen() ? null : _greyscaleWithMask;
					} else {
						GLog.Warning("Greyscale material is not setup!");
					}
				}
			}, this, Job.ExecuteType.Update));
		}

		private QLItemIcon GetIcon () {
			QLItemIcon icon;
			// Unity's bool conversion treats a destroyed icon as missing, so a new one is created
			// under _talentIconParent.
			if (_talentIcon) {
				icon = _talentIcon;
			} else {
				icon = _talentIcon = ResourceLoader.CreateIcon(_talentIconParent);				
			}

			return icon;
		}

		/// <summary>
		/// Check is required talent could be chosen
		/// </summary>
		/// <returns></returns>
		private bool IsAbleToBeChosen () {
			return Talent != null && Talent.Amount > 0;
		}

		/// <summary>
		/// Setup information about talent
		/// </summary>
		private void SetupTalent () {
			if (Talent == null) {
				return;
			}

			bool isCurrentTalent = Talent.UserID == GameMaster.Hero.ID;
			for (int i = 0; i < _showOnlyForAvailableTalent.Length; i++) {
				// These objects are shown only for the hero's own talent and only outside
				// HeroProfileMode.
				_showOnlyForAvailableTalent[i].ChangeActive(isCurrentTalent && !_config.HeroProfileMode);	
			}

			TalentLevels talentLevels = Di.Resolve<TalentLevels>();

			// The level label and its parent object are shown for the hero's own talent or in
			// HeroProfileMode.
			var canInfoBeShown = isCurrentTalent || _config.HeroProfileMode;
			
			if (_talentLvl != null) {
				_talentLvl.text = canInfoBeShown ? Talent.TalentLevel.ToString() : string.Empty;
				_talentLvl.transform.parent.gameObject.ChangeActive(canInfoBeShown);
			}
			
			UpgradeReq upgradeRequirements;
			
			// Example: at level 3 below MaxLevel, with Amount 7 and a next-level requirement of
			// 10, the text reads "7 / 10". At MaxLevel or in RewardMode the text is blank, and the
			// zero requirement makes the gold and eternium costs show 0.
			if ((Talent.TalentLevel < talentLevels.MaxLevel) && !_config.RewardMode) {
				upgradeRequirements = talentLevels.GetAllRequirementsForLevel(Talent.TalentLevel, Talent.TalentLevel + 1);
				_talentProgress.text = Talent.Amount + " / " + upgradeRequirements.Amount;
			} else {
				_talentProgress.text = string.Empty;
				upgradeRequirements = new UpgradeReq(0, 0, 0);
			}

			// Both operands are cast to float so that 7 of 10 gives 0.7 rather than integer 0.
			_talentProgressSlider.Value = (float)Talent.Amount / (float)upgradeRequirements.Amount;
			_currentGold.text = StringFormatter.BigNumberSymbolicated(GameMaster.World.Hero.Stats.Money.Basic);

			int currentEternium = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
			_currentEternium.text = StringFormatter.BigNumberSymbolicated(currentEternium);

			_goldToUpgrade.text = StringFormatter.BigNumberSymbolicated(upgradeRequirements.Gold);
			_eterniumToUpgrade.text = StringFormatter.BigNumberSymbolicated(upgradeRequirements.Eternium);

			// In HeroProfileMode the disabled bar is shown, and the ready marker is hidden because
			// its argument is false in this branch.
			if (_config.HeroProfileMode) {
				if (_enabledUpgradeBar != null) {
					_enabledUpgradeBar.ChangeActive(false);
				}

				if (_disabledUpgradeBar != null) {
					_disabledUpgradeBar.ChangeActive(true);
				}

				if (_readyToUpgrade != null) {
					_readyToUpgrade.gameObject.ChangeActive(!_config.HeroProfileMode);
				}
			}
			else {
				if (_enabledUpgradeBar != null) {
					_enabledUpgradeBar.ChangeActive(!_config.RewardMode);
				}

				if (_disabledUpgradeBar != null) {
					_disabledUpgradeBar.ChangeActive(false);
				}

				// In RewardMode the bar sprite and the ready marker keep whatever state they
				// already had.
				if (_config.RewardMode) {
					return;
				}

				if (talentLevels.GetPossibleUpgradeLevelsCount(Talent, true) > 0) {
					if (_readyToUpgrade != null) {
						_readyToUpgrade.gameObject.ChangeActive(!_config.HeroProfileMode);
					}

					if (_progressBarFill != null) {
						_progressBarFill.sprite = _readyForUpgradeBarSprite;
					}
				}
				else {
					if (_readyToUpgrade != null) {
						_readyToUpgrade.gameObject.Deactivate();	
					}

					if (_progressBarFill != null) {
						_progressBarFill.sprite = _inProgressBarSprite;
					}
				}
			}
		}

		/// <summary>
		/// Update talent UI interface
		/// </summary>
		private void UpgradeTalentUI() {
			// Refreshes only the progress, level and cost part. The icon, skills and buttons are
			// not redrawn here.
			if (Talent == null) {
				return;
			}

			SetupTalent();
		}

		/// <summary>
		/// Server side request for talent upgrade
		/// </summary>
		/// <param name="upgradeByLevels"></param>
		/// <param name="onRequestFinished"></param>
		private void UpgradeTalent(int upgradeByLevels, Action onRequestFinished = null) {
			// Talent must be non-null, because its ID is read without a check.
			TalentUpgradeRequest request = new TalentUpgradeRequest(Talent.ID, upgradeByLevels);

			_animator.SetTrigger(_startLoop);
			_canClickButtons = false;

			// onRequestFinished runs on any response, without inspecting it.
			GameMaster.Network.SendRequest(request, requestDelegate => {
				if (onRequestFinished != null) {
					onRequestFinished();
				}
			}, true);
		}

		/// <summary>
		/// Animation evnt for launching end of all graphic updates
		/// </summary>
		public void FinishUpgradeAnimation () {
			// Talent must be non-null here, because its TemplateID is read for the tutorial event.
			_canClickButtons = true;

			UpgradeTalentUI();
			GameMaster.Events.Rise(GameEventType.TutorialCustomEvent, Talent.TemplateID);
		}

		/// <summary>
		/// Callback from upgrade button
		/// Start animation and send request on the server for updating talent
		/// </summary>
		public void OnClickUpgradeButton() {
			if (!_canClickButtons || Talent == null) {
				return;
			}

			TalentLevels talentLevels = Di.Resolve<TalentLevels>();
			if (Talent.TalentLevel >= talentLevels.MaxLevel) {
				AlertManager.Instance.ShowAlert("I_TALENT_MAX_LEVEL");
				return;
			}

			// The cost covers one level, from the current level to the next, which matches the
			// single level passed to UpgradeTalent.
			UpgradeReq cost = talentLevels.GetAllRequirementsForLevel(Talent.TalentLevel, Talent.TalentLevel + 1);

			// A shortfall of gold or eternium ends the handler before any request is sent.
			if (!HeroActivity.HasEnoughItems(GameMaster.World.Config.GoldTplId, cost.Gold)) {
				return;
			}
			
			if (!HeroActivity.HasEnoughItems(GameMaster.World.Config.ItemUpgradeCurrencyTplId, cost.Eternium)) {
				return;
			}
			
			if (talentLevels.GetPossibleUpgradeLevelsCount(Talent, false) > 0) {
				UpgradeTalent(1, () => {
					// The response can arrive after the popup is destroyed or hidden. Unity's
					// overloaded == makes this == null true for a destroyed behaviour.
					if (this == null || this.Destroyed() || _animator == null || _animator.Destroyed() || !PopupManager.Instance.IsPopupVisible(PopupType.Talent)) {
						return;
					}

					if (Talent != null) {
						GLog.Info("Talent level was upgraded to " + Talent.TalentLevel);	
					}

					Audio.PlaySound("item_upgrade", 0f, false, false, false, 0f);
					// Marks the request as succeeded for the animator. Clicks stay blocked until
					// FinishUpgradeAnimation runs.
					_animator.SetBool(_isRequestIsOk, true);

					// Disables the upgrade button once no further level is possible, so it is not
					// left enabled after the last affordable upgrade.
					if (talentLevels.GetPossibleUpgradeLevelsCount(Talent, true) <= 0) {
						_upgradeButton.IsEnabled = false;
					}

					// Skills are refreshed as soon as the response arrives. The progress UI waits
					// for FinishUpgradeAnimation.
					SkillsSpawnedPrefab.Setup(Talent);
				});
			}
			else {
				AlertManager.Instance.ShowAlert("I_TALENT_NEED_TO_UPGRADE");
			}
		}

		/// <summary>
		/// Callback from equip button
		/// Start animation and send request on the server for attaching talent to hero talents list
		/// </summary>
		public void OnClickEquip() {
			if (!_canClickButtons) {
				return;
			}

			if (Talent == null) {
				return;
			}

			// The equip change goes through the hero's pet configs, and the popup closes right
			// after it.
			GameMaster.Hero.PetConfigs.SwapPet(Talent, QLPetsInventoryBehaviour.CurrentPetConfig);

			PopupManager.Instance.HidePopup(PopupType.Talent);
		}

		/// <summary>
		/// Callback from swap button
		/// Close current popup and choise talent for swap
		/// </summary>
		public void OnClickSwap () {
			if (!_canClickButtons) {
				return;
			}

			if (Talent == null) {
				return;
			}

			// The popup is hidden first. The tab change and slot selection then run on the hero
			// panel, if that is the current panel.
			PopupManager.Instance.HidePopup(PopupType.Talent);

			QLMainHeroPanelBehaviour mainHeroPanel = GameMaster.Switcher.GetCurrentPanel() as QLMainHeroPanelBehaviour;

			if (mainHeroPanel == null) {
				return;
			}

			if (mainHeroPanel.CurrentTab != QLMainHeroPanelBehaviour.HeroPanelTabs.Pets) {
				// Switches to the Pets tab only when that tab is not already open.
				mainHeroPanel.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Pets, true, false);
			}

			QLInventoryPetSlotBehaviour.SetSelectionState(Talent.Slot, false);

			GameMaster.Events.Rise(GameEventType.TutorialCustomEvent, Talent.Slot);
		}

		/// <summary>
		/// Close current popup
		/// </summary>
		public void Exit() {
			PopupManager.Instance.HidePopup(PopupType.Talent);
		}
	}
}
