/*
 * Drives the screen for one sub-challenge of a challenge craft. When enabled, it reads the
 * requested IDs from static fields, resolves the sub-challenge and its parent, and rebuilds every
 * widget through Setup. Setup runs again whenever a requirement slot raises its item-changed
 * event, after each successful craft and after auto-crafting. The progress-info game event
 * refreshes only the craft button, the limit text and the craft-all button. Update ticks the
 * countdown each frame and leaves for the forge screen once a timed parent challenge has ended.
 * Crafting goes through Craft, either singly after a confirmation popup or repeatedly from the
 * auto-craft-all alert, which merges the rewards into one display.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
	public class SubChallengeCraftPanelBehaviour : GenericPanel
	{
		/// <summary>
		/// Set by the opener before the panel is enabled. OnEnable reads both IDs and then resets
		/// them to 0, so each pair serves a single opening.
		/// </summary>
		public static int ChallengeCraftToDisplayID = 0;
		public static int SubChallengeCraftToDisplayID = 0;

		/// <summary>
		/// Local x of the craft button when the auto-fill button is shown beside it; otherwise the
		/// craft button is placed at x 0.
		/// </summary>
		private const int X_POSITION_OF_CRAFT_BUTTON_WITH_AUTO_FILL = 115;

		[SerializeField]
		private List<ChallengeCraftRequirementSlot> _craftSlots = null;

		[SerializeField]
		private List<RectTransform> _iconParents = null;

		[SerializeField]
		private RectTransform _singleIconContainer = null;

		[SerializeField]
		private TextMeshProUGUI _subchallengeTitle = null;

		[SerializeField]
		private TextMeshProUGUI _insertedItemsAveragePotential = null;

		[SerializeField]
		private TextMeshProUGUI _subChallengeLimit = null;

		[SerializeField]
		private TextMeshProUGUI _subChallengeTimer = null;

		[SerializeField]
		private TextMeshProUGUI _txtWearableQuality = null;

		[SerializeField]
		private TextMeshProUGUI _txtWearableName = null;

		[SerializeField]
		private TextMeshProUGUI _txtNonWearableName = null;

		[SerializeField]
		private UUITextMeshProColorPalette _singleItemQualityPalette = null;

		[SerializeField]
		private QLButtonLoader _craftButton = null;

		[SerializeField]
		private GameObject _requirementPrefab = null;

		[SerializeField]
		private RectTransform _requirementParent = null;

		[SerializeField]
		private RectTransform _slotsRect = null;

		[SerializeField]
		private GridLayoutGroup _slotsGrid = null;

		[SerializeField]
		private QLButtonLoader _autoFillButton = null;

		[SerializeField]
		private QLButtonLoader _buttonAutoCraftAll = null;

		[SerializeField]
		private HorizontalLayoutGroup _menuLayoutsGroup = null;

		[Header("Lexicon Tags"),SerializeField]
		private string _textSubscriptionRequired = string.Empty;

		/// <summary>
		/// Sub-challenge being shown. It and its parent can be null after OnEnable, and each Setup
		/// step handles a null sub-challenge.
		/// </summary>
		private SubChallengeCraft _subChallengeCraft = null;

		private ChallengeCraft _challengeCraft = null;

		private QLItemIcon _iconSingleItem = null;

		/// <summary>
		/// Whole seconds last written to the timer label. UpdateTimer rewrites the text only when
		/// this value changes, not every frame.
		/// </summary>
		private int _lastTimerSeconds = -1;

		/// <summary>
		/// Pool of requirement rows, grown by SpawnRequirementSlots and never shrunk; rows beyond
		/// the active requirements are deactivated instead.
		/// </summary>
		private readonly List<SubChallengeCraftRequirementBehaviour> _requirementSlots = new List<SubChallengeCraftRequirementBehaviour>();

		/// <summary>
		/// Reward icons keyed by the index of their icon parent. GetIcon creates each on first use
		/// and reuses it on later Setup calls.
		/// </summary>
		private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

		/// <summary>
		/// Outcome of the latest Craft call; the auto-craft loop reads it to stop once a craft does
		/// not go through.
		/// </summary>
		private bool _lastCraftDone = false;

		//	Controller

		public override Rect BackButtonRect()
		{
			return new Rect(-81f, -20f, -134f, -82f);
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewChallengeCraftsProgressInfo);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				// Progress updates affect only craftability, the limit text and the auto-craft
				// count, so the full Setup is not repeated here.
				case GameEventType.NewChallengeCraftsProgressInfo:
					RefreshButton();
					SetupLimit();
					SetCraftAllButton();
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		 protected override void OnEnable()
		{
			// The IDs are consumed here. A missing sub-challenge or parent leaves the field null
			// and only logs a warning, and the panel still runs Setup in that state.
			ChallengeCraft challengeCraft = GameMaster.World.ChallengeCrafts.GetById(ChallengeCraftToDisplayID);
			_subChallengeCraft = (challengeCraft != null) ? challengeCraft.GetSubChallengeCraft(SubChallengeCraftToDisplayID) : null;
			_challengeCraft = null;
			ChallengeCraftToDisplayID = 0;
			SubChallengeCraftToDisplayID = 0;

			if (_subChallengeCraft == null)
			{
				Log.Message(MessageType.Warning, "Didn't set any subchallenge to display");
			}
			else
			{
				_challengeCraft = GameMaster.World.ChallengeCrafts.GetById(_subChallengeCraft.ParentChallengeID);
			}

			if (_challengeCraft == null)
			{
				Log.Message(MessageType.Warning, "Can't get challenge craft object from sub challenge craft parent id");
			}

			Setup();
			// Added after the first Setup. OnDisable clears this registration together with every
			// other listener on the shared static event.
			ChallengeCraftRequirementSlot.OnItemChanged.AddListener(Setup);
            Vector3 localPosition = _craftButton.transform.localPosition;
            // With no auto-fill button assigned, the craft button goes to x 0.
            if(_autoFillButton != null)
            {
                _autoFillButton.gameObject.ChangeActive((_subChallengeCraft != null && _subChallengeCraft.IsMultiSelectAvailable));
                localPosition.x = _autoFillButton.gameObject.activeSelf ? X_POSITION_OF_CRAFT_BUTTON_WITH_AUTO_FILL : 0;
            }
            else
            {
                localPosition.x = 0;
            }
            _craftButton.transform.localPosition = localPosition;
            base.OnEnable();
		}

		protected override void OnDisable()
		{
			ChallengeCraftRequirementSlot.OnItemChanged.RemoveAllListeners();
			base.OnDisable();
		}

		/// <summary>
		/// Runs every frame while enabled: the countdown first, then the end check that may switch
		/// screens.
		/// </summary>
		private void Update()
		{
			UpdateTimer();
			GoToCraftsPanelIfEnded();
		}

		/// <summary>
		/// The craft-all button is clickable only with an active Basic subscription and at least
		/// one possible craft. Without the subscription it shows the subscription icon. It is
		/// visible only when multi-select is available, and its label carries the craft count.
		/// </summary>
		private void SetCraftAllButton()
		{
			if (_subChallengeCraft == null)
				return;

			int numberOfPossibleCrafts = _subChallengeCraft.GetPossibleAutoCraftCount();
			bool isSubscriptionAvailable = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
			if (_buttonAutoCraftAll != null)
			{
				_buttonAutoCraftAll.IsEnabled = isSubscriptionAvailable && numberOfPossibleCrafts > 0;
				_buttonAutoCraftAll.SetSubscriptionIcon(!isSubscriptionAvailable);
				_buttonAutoCraftAll.UpdateContent(Lexicon.GetByTextTag("B_CRAFT_X_TIMES", numberOfPossibleCrafts));
				_buttonAutoCraftAll.gameObject.ChangeActive(_subChallengeCraft.IsMultiSelectAvailable);
			}
		}

		/// <summary>
		/// A parent without an end time never triggers this. Once a timed parent has ended, the
		/// alert shows and the game switches to the forge craft screen.
		/// </summary>
		private void GoToCraftsPanelIfEnded()
		{
			if (_challengeCraft != null && _challengeCraft.HasEndTime() && _challengeCraft.IsEnded())
			{
				AlertManager.Instance.ShowAlert("I_CHALLENGE_CRAFT_ENDED_NOW");
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
			}
		}

		/// <summary>
		/// Rebuilds every widget from the current sub-challenge. The menu layout is recalculated
		/// last, after the steps above may have changed button visibility.
		/// </summary>
		private void Setup()
		{
			SetupAveragePotential();
			SetupSlots();
			SetupGlobalRequirements();
			SetupTitle();
			SetupReward();
			RefreshButton();
			SetupLimit();
			SetupSingleRewardDescription();
			SetupSingleItemReward();
			SetCraftAllButton();

			if(_menuLayoutsGroup != null)
			{
				_menuLayoutsGroup.CalculateLayoutInputHorizontal();
				_menuLayoutsGroup.SetLayoutHorizontal();
			}
		}

		private void SetupLimit()
		{
			if (_subChallengeLimit == null)
				return;

			string limitText = string.Empty;
			if(_challengeCraft != null)
			{
				//Display only when not multi subchallenge
				if (_challengeCraft.SubChallengeCrafts == null || _challengeCraft.SubChallengeCrafts.Count == 1)
				{
					limitText = _challengeCraft.GetLimitText();
				}
			}
			_subChallengeLimit.text = limitText;
		}

		private void UpdateTimer()
		{
			if(_challengeCraft == null || !_challengeCraft.HasEndTime())
			{
				_subChallengeTimer.gameObject.Deactivate();
				return;
			}

			_subChallengeTimer.gameObject.Activate();

			// SecondsToEnd is truncated to whole seconds. A value of zero or less shows the closed
			// text instead of a countdown.
			int seconds = (int)_challengeCraft.SecondsToEnd;
			if (seconds == _lastTimerSeconds)
				return;

			_lastTimerSeconds = seconds;

			if (_lastTimerSeconds <= 0)
			{
				_subChallengeTimer.text = Lexicon.GetByTextTag("I_CHALLENGE_CLOSED");
				return;
			}

			_subChallengeTimer.text = Lexicon.GetByTextTag("I_CHALLENGE_ENDS_IN", QLTextIconGetter.GetIconString(QLTextIconType.Timer, _subChallengeTimer.color), StringFormatter.TimeWithSymbols(_lastTimerSeconds));
		}

		private void SetupReward()
		{
			// Only rewards with two or more entries use the icon row. Zero or one entry, or no
			// reward at all, hides every parent and leaves the display to SetupSingleItemReward.
			if (_subChallengeCraft == null || _subChallengeCraft.MainReward == null || _subChallengeCraft.MainReward.GetAllItemsIncludingCurrencies().Count <= 1)
			{
				for (int i = 0; i < _iconParents.Count; i++)
				{
					RectTransform rectTransform = _iconParents[i];

					if (rectTransform == null || rectTransform.gameObject == null)
						continue;

					rectTransform.gameObject.Deactivate();
				}
				return;
			}

			// Entries map to icon parents by index. For example, 3 entries and 4 parents fill
			// parents 0 to 2 and hide parent 3. An entry that is not a GearItem also hides its
			// parent.
			List<IItemModel> reward = _subChallengeCraft.MainReward.GetAllItemsIncludingCurrencies();

			for (int i = 0, count = _iconParents.Count; i < count; i++)
			{

				if (_iconParents[i] == null || _iconParents[i].transform == null || _iconParents[i].gameObject == null)
					continue;

				if (i >= reward.Count)
				{
					_iconParents[i].gameObject.Deactivate();
					continue;
				}


				GearItem potentialItem = reward[i] as GearItem;
				if(potentialItem == null)
				{
					_iconParents[i].gameObject.Deactivate();
					continue;
				}

				QLItemIcon icon = GetIcon(i);
				if (icon == null)
					continue;

				_iconParents[i].gameObject.Activate();

				QLItemIcon.Config iconConfig = new QLItemIcon.Config()
				{
					Item = potentialItem,
					IconSize = (int)_iconParents[i].sizeDelta.x,
					ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
					ColliderEnabled = true,
					OnItemSelected = delegate (long itemId)
					{
						// The id passed in is ignored; the popup always shows the item captured
						// for this icon.
						potentialItem.ShowPopup();
						return;
					},
					HoldActionEnabled = true,
					IconType = IconType.Icon
				};
				icon.Set(iconConfig);
			}
		}

		/// <summary>
		/// Returns null for an index past the icon parents, which SetupReward skips. Otherwise it
		/// creates the icon under that parent once and returns the cached one afterwards.
		/// </summary>
		private QLItemIcon GetIcon(int i)
		{
			if (i >= _iconParents.Count)
			{
				Log.Message(MessageType.Warning, "not enough icon parents");
				return null;
			}

			QLItemIcon icon;
			if (_spawnedIcons.TryGetValue(i, out icon))
			{
				return icon;
			}

			icon = ResourceLoader.CreateIcon(_iconParents[i]);
			_spawnedIcons[i] = icon;
			return icon;
		}

		private void SetupSingleItemReward()
		{
			// Counterpart of SetupReward: shown only when the reward has at most one entry.
			// A null MainReward hides the container, as in SetupReward.
			if(_subChallengeCraft == null || _subChallengeCraft.MainReward == null || _subChallengeCraft.MainReward.GetAllItemsIncludingCurrencies().Count > 1)
			{
				// Hidden whenever the multi-icon row is in use or there is nothing to show.
				_singleIconContainer.gameObject.Deactivate();
				return;
			}

			_singleIconContainer.gameObject.Activate();

			if (_iconSingleItem == null)
			{
				// Created once under the single container and reused by later calls.
				_iconSingleItem = ResourceLoader.CreateIcon(_singleIconContainer);
			}

			// GetFirstItem can be null here, so the click handler checks the item before opening
			// its popup.
			GearItem item = _subChallengeCraft.MainReward.GetFirstItem;

			QLItemIcon.Config iconConfig = new QLItemIcon.Config()
			{
				Item = item,
				IconSize = 125,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
				OnItemSelected = delegate (long itemId)
				{
					if(item != null)
					{
						item.ShowPopup();
					}
					return;
				}
			};
			_iconSingleItem.Set(iconConfig);
		}

		/// <summary>
		/// Instantiates amount new rows under the requirement parent, reset to unit scale and zero
		/// local position, and stops at the first failed instantiation. The added entry is null
		/// when the prefab lacks the component; later loops skip null entries.
		/// </summary>
		private void SpawnRequirementSlots(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				GameObject requirementInstantiated = Instantiate(_requirementPrefab, _requirementParent);
				if (requirementInstantiated == null)
					return;

				requirementInstantiated.transform.localScale = Vector3.one;
				requirementInstantiated.transform.localPosition = Vector3.zero;
				_requirementSlots.Add(requirementInstantiated.GetComponent<SubChallengeCraftRequirementBehaviour>());
			}
		}

		private void SetupGlobalRequirements()
		{
			if (_subChallengeCraft == null)
			{
				// With no sub-challenge, every existing row is hidden and none are spawned.
				for(int i = 0, count = _requirementSlots.Count; i < count; i++)
				{
					SubChallengeCraftRequirementBehaviour requirementSlot = _requirementSlots[i];
					if(requirementSlot != null)
                    {
						requirementSlot.gameObject.Deactivate();
					}
				}
				return;
			}

			Dictionary<int, IItemModel> insertedItems = _subChallengeCraft.GetInsertedItems();
			// Inserted items flattened to a list for the requirement checks in each row.
			List<IItemModel> itemList = new List<IItemModel>(insertedItems.Values);

			List<SubChallengeCraftRequirement> globalRequirements = _subChallengeCraft.SubChallengeCraftRequirements.GetAllActiveRequirements();

			List<bool> amountsMetList = new List<bool>();
			int numberOfActiveSlots = _subChallengeCraft.GetNumberOfActiveSlots();

			// Only the shortfall is spawned: 5 active requirements and 3 existing rows spawn 2.
			// Mathf.Max keeps the count at 0 when rows outnumber requirements.
			SpawnRequirementSlots(Mathf.Max(0, globalRequirements.Count - _requirementSlots.Count));

			// Slots are 1-based, so entry i describes slot i+1. It is true only when the slot has
			// both a requirement and an item whose amount reaches the required amount.
			for (int i = 0; i < numberOfActiveSlots; i++)
			{
				IItemModel slotItemModel = _subChallengeCraft.GetItemFromSlot(i+1);
				CraftSlotRequirements slotRequirement = _subChallengeCraft.GetSlotRequirements(i + 1);
				amountsMetList.Add(slotRequirement != null && slotItemModel != null && slotItemModel.Amount >= slotRequirement.Amount);
			}

			for (int i = 0, count = _requirementSlots.Count; i < count; i++)
			{
				SubChallengeCraftRequirementBehaviour requirementSlot = _requirementSlots[i];
				if (requirementSlot != null)
				{
					// Rows past the active requirement count are hidden, not destroyed, and stay
					// in the pool for later use.
					if(i >= globalRequirements.Count)
					{
						requirementSlot.gameObject.Deactivate();
						continue;
					}
					requirementSlot.Refresh(globalRequirements[i], itemList, amountsMetList);
					requirementSlot.gameObject.Activate();
				}
			}
		}

		private void SetupSingleRewardDescription()
		{
			if(_subChallengeCraft == null || _subChallengeCraft.MainReward == null)
			{
				_txtWearableName.text = string.Empty;
				_txtWearableQuality.text = string.Empty;
				_txtNonWearableName.text = string.Empty;
				return;
			}

			GearItem rewardItem = _subChallengeCraft.MainReward.GetFirstItem;
			// A null first item, or a reward with more than one entry, clears all three labels;
			// the multi-icon row covers the latter case.
			if (rewardItem == null || _subChallengeCraft.MainReward.GetAllItemsIncludingCurrencies().Count > 1)
			{
				_txtWearableName.text = string.Empty;
				_txtWearableQuality.text = string.Empty;
				_txtNonWearableName.text = string.Empty;
				return;
			}

			// A wearable reward fills the quality and wearable-name labels. Any other item fills
			// only the non-wearable-name label. The palette colours by the item's quality index
			// either way.
			_txtWearableQuality.text = rewardItem.IsWearable() ? Lexicon.GetItemQuality(rewardItem.Quality) : string.Empty;
			_txtWearableName.text = rewardItem.IsWearable() ? rewardItem.Name.ToUpperInvariant() : string.Empty;
			_txtNonWearableName.text = rewardItem.IsWearable() ? string.Empty : rewardItem.Name.ToUpperInvariant();
			_singleItemQualityPalette.ColorIndex = rewardItem.GetQualityColorIndex();
			_singleItemQualityPalette.updateColor();
		}

		private void SetupTitle()
		{
			if (_subchallengeTitle == null)
				return;

			string titleText = string.Empty;
			if(_subChallengeCraft != null)
			{
				titleText = _subChallengeCraft.Name.ToUpper();
			}
			_subchallengeTitle.text = titleText;
		}

		private void SetupAveragePotential()
		{
			if (_insertedItemsAveragePotential == null)
				return;

			string textToShow = string.Empty;
			if(_subChallengeCraft != null)
            {
				textToShow = Lexicon.GetByTextTag("I_AVERAGE POTENTIAL_VALUE", _subChallengeCraft.GetAveragePotentialText());
			}
			_insertedItemsAveragePotential.text = textToShow;
		}

		private void SetupSlots()
		{
			// Returns early when the panel object has been destroyed.
			if (this == null || this.Destroyed())
				return;

			if(_subChallengeCraft == null)
			{
				for (int i = 0, count = _craftSlots.Count; i < count; i++)
				{
					_craftSlots[i].gameObject.Deactivate();
				}
				return;
			}

			for (int i = 0, count = _craftSlots.Count; i < count; i++)
			{
				// Slot list entry i is set up as slot i+1, matching the 1-based slot numbers used
				// by the sub-challenge.
				int index = i + 1;
				_craftSlots[i].gameObject.Activate();
				_craftSlots[i].Setup(_subChallengeCraft, index);
			}
		}

		private void RefreshButton()
		{
			if (_subChallengeCraft == null)
			{
				_craftButton.IsEnabled = false;
				return;
			}

			_craftButton.IsEnabled = _subChallengeCraft.IsAbleToCraft();
		}

		/// <summary>
		/// Concatenates the items of every collected reward into one RewardData, then claims and
		/// shows it once instead of once per craft. A null list does nothing. An empty list still
		/// creates, claims and shows an empty reward.
		/// </summary>
		private void MergeAndShowRewards(List<RewardData> rewards)
		{
			if (rewards == null)
				return;

			RewardData reward = new RewardData();
			for(int i = 0; i < rewards.Count; i++)
			{
				reward.Items.AddRange(rewards[i].Items);
			}
			Reward rewardObj = DataObject<RewardData>.Create<Reward>(reward);
			rewardObj.Claim();
			rewardObj.Show();
		}

		/// <summary>
		/// Does nothing when the sub-challenge is completed and not unlimited, or when it cannot be
		/// crafted. During the challenge-craft tutorial it crafts at once; otherwise crafting waits
		/// for the confirm action of the popup.
		/// </summary>
		public void OnClickCraftButton()
		{
			if (_subChallengeCraft == null)
				return;

			if (_subChallengeCraft.IsCompleted() && !_subChallengeCraft.IsUnlimited)
				return;

			if (!_subChallengeCraft.IsAbleToCraft())
				return;

			Action confirmAction = delegate ()
			{
				Craft();
			};

			if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.ChallengeCraft))
            {
				Craft();
				return;
            }

			PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, new Dictionary<string, object>()
			{
				{ "confirmAction", confirmAction },
				{ "cancelAction", null },
				{ "textToShow", Lexicon.Get(LexiconTags.T_CRAFT_CONFIRMATION_ALERT) }
			});
		}

		/// <summary>
		/// A successful auto-fill refreshes the slots, craft button, average potential and
		/// requirement rows; a failed one only shows an alert.
		/// </summary>
		public void OnClickAutoFillButton()
		{
			if (_subChallengeCraft == null)
			{
				GLog.Warning("SubChallenge craft is null, can't auto fill slots");
				return;
			}

			if (_subChallengeCraft.TryAutoFillAllSlots(false))
			{
				SetupSlots();
				RefreshButton();
				SetupAveragePotential();
				SetupGlobalRequirements();
				return;
			}
			AlertManager.Instance.ShowAlert("I_ALERT_SUBCHALLENGE_AUTOFILL_CRAFT");
		}

		/// <summary>
		/// Requires an active Basic subscription, otherwise it shows the alert tagged by
		/// _textSubscriptionRequired. With zero possible crafts it returns without any message.
		/// </summary>
		public void AutoCraftAll()
		{
			if (_subChallengeCraft == null)
			{
				GLog.Warning("SubChallenge craft is null, can't auto fill slots");
				return;
			}

			if (!GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic))
			{
				AlertManager.Instance.ShowAlert(_textSubscriptionRequired);
				return;
			}

			int numberOfPossibleCrafts = _subChallengeCraft.GetPossibleAutoCraftCount();
			if (numberOfPossibleCrafts == 0)
				return;

			AlertInfo alertInfo = new AlertInfo()
			{
				Title = Lexicon.GetByTextTag("T_CRAFT_AUTO_ALERT_TITLE"),
				Message = Lexicon.GetByTextTag("T_CRAFT_AUTO_ALERT_CONTENT"),
				Buttons = new string[] {
					Lexicon.GetByTextTag("B_CONFIRM"),
					Lexicon.GetByTextTag("B_CANCEL")
				},

				QLButtonColors = new QLButtonColor[]
				{
					QLButtonColor.Green,
					QLButtonColor.Blue
				},
				AlertDelegate = delegate (AlertButtonType index)
				{
					switch (index)
					{
						case AlertButtonType.Button1:
							// Saved data is cleared first. Each pass then refills the slots and
							// crafts without marking completion or showing a reward, capped at 100
							// passes.
							_subChallengeCraft.ClearSavedData();
							List<RewardData> rewardDatas = new List<RewardData>();
							for (int i = 0; _subChallengeCraft.TryAutoFillAllSlots() && _subChallengeCraft.IsAbleToCraft() && i<100; i++)
							{
								Craft(false, false);
								// Adds the MainReward data after each craft. A craft that returned
								// early inside Craft ends the loop without adding its reward.
								if (!_lastCraftDone)
									break;
								rewardDatas.Add(_subChallengeCraft.MainReward.Data);
							}
							// All collected rewards are shown together, and the panel is rebuilt
							// once at the end.
							MergeAndShowRewards(rewardDatas);
							Setup();
							break;
					}
				},
			};
			GameMaster.Alerts.AddAlert(alertInfo);
		}

		/// <summary>
		/// _lastCraftDone is reset first so every early return reports failure. A craft counts only
		/// when the sub-challenge craft succeeds, a MainReward exists and the parent is known. The
		/// parent's ShowLastTime is then set if it is completed, the reward is claimed and shown
		/// when showReward is set, and the panel is rebuilt.
		/// </summary>
		private void Craft(bool markAsCompleted = true, bool showReward = true)
		{
			_lastCraftDone = false;
			if (this == null || this.Destroyed())
				return;

			if (!_subChallengeCraft.Craft(markAsCompleted) || _subChallengeCraft.MainReward == null || _challengeCraft == null)
			{
				return;
			}
			_lastCraftDone = true;

			if (_challengeCraft.IsCompleted())
			{
				_challengeCraft.ShowLastTime = true;
			}

			if (showReward)
			{
				Reward reward = DataObject<RewardData>.Create<Reward>(_subChallengeCraft.MainReward.Data);
				reward.Claim();
				reward.Show();
			}

			Setup();
		}
	}
}
