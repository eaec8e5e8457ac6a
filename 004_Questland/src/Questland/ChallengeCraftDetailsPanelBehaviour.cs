/*
 * Shows one challenge craft, picked through the static ChallengeCraftID: its title, sub-challenge
 * slots, reward icons, reward description, segmented progress bar, progress icon and limit text.
 * Each time the panel is enabled it looks up the craft and runs every setup step once, in a fixed
 * order. After that, Update refreshes the countdown each frame and switches to the forge craft
 * screen once a timed craft has ended. Reward icons are created lazily and cached by slot index,
 * so enabling the panel again reuses them. Each setup step handles a missing craft by hiding or
 * blanking its widgets.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class ChallengeCraftDetailsPanelBehaviour : GenericPanel
	{
		/// <summary>
		/// Must be set before the panel is enabled, because OnEnable reads it to look up the craft
		/// to show.
		/// </summary>
		public static int ChallengeCraftID;

		[SerializeField]
		private QLProgressBar _progressBar;
		[SerializeField]
		private TextMeshProUGUI _title;
		[SerializeField]
		private TextMeshProUGUI _timer;
		[SerializeField]
		private TextMeshProUGUI _limitLabel;
		[SerializeField]
		private TextMeshProUGUI _txtWearableQuality;
		[SerializeField]
		private TextMeshProUGUI _txtWearableName;
		[SerializeField]
		private TextMeshProUGUI _txtNonWearableName;
		[SerializeField]
		private RectTransform _progressIconContainer;
		[SerializeField]
		private UUITextMeshProColorPalette _itemQualityPalette;
		[SerializeField]
		private List<GameObject> _progressSections;
		[SerializeField]
		private List<GameObject> _progressSectionsIndicators;
		[SerializeField]
		private List<RectTransform> _iconParents;
		[SerializeField]
		private List<SubChallengeCraftSlotBehaviour> _slots;

		/// <summary>
		/// Reward icons keyed by icon-parent index. They are kept across disable and enable, so
		/// GetIcon returns the existing icon instead of creating another one.
		/// </summary>
		private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
		private ChallengeCraft _challengeCraft;
		private QLItemIcon _progressBarIcon;

		private const int SIZE_ITEM_REWARD = 70;

		/// <summary>
		/// Last whole-second value written to the timer text. UpdateTimer rebuilds the text only
		/// when this value changes.
		/// </summary>
		private int _lastTimerSeconds;

		public override Rect BackButtonRect()
		{
			return new Rect(-81f, -20f, -134f, -82f);
		}

		protected override void OnEnable()
		{
			// A missing craft only logs a warning. Setup still runs, and each step then clears or
			// hides its own widgets.
			_challengeCraft = GameMaster.World.ChallengeCrafts.GetById(ChallengeCraftID);
			if (_challengeCraft == null) {
				Log.Message(MessageType.Warning, "Challenge craft is null");
			}

			Setup();

			base.OnEnable();
		}

		private void Setup()
		{
			SetupSlots();
			SetupTitle();
			SetupReward();
			SetupRewardDescription();
			SetupProgressBar();
			SetupProgressBarIcon();
			SetupLimitLabel();
		}

		private void SetupRewardDescription()
		{
			if (_challengeCraft == null) {
				return;
			}

			var gearItem = _challengeCraft.MainReward.GetFirstItem;

			// The description labels are filled only for a single-entry reward. All three are
			// cleared when there is no first item or when the reward holds more than one entry,
			// counting currencies.
			if (gearItem == null || _challengeCraft.MainReward.GetAllItemsIncludingCurrencies().Count > 1) {
				_txtWearableName.text = string.Empty;
				_txtWearableQuality.text = string.Empty;
				_txtNonWearableName.text = string.Empty;
				return;
			}

			var hasDescription = !string.IsNullOrEmpty(gearItem.Description);

			// For a part, the upper-cased quality name is wrapped in the I_QUALITY_PART_OF text;
			// other items use the plain quality name.
			var itemQualityText = gearItem.IsPart ? Lexicon.GetByTextTag("I_QUALITY_PART_OF", Lexicon.GetItemQuality(gearItem.Quality).ToUpperInvariant()) : Lexicon.GetItemQuality(gearItem.Quality);

			// Only one label set is filled. An item without a description shows its quality and
			// name in the wearable labels; an item with a description shows only its name in the
			// non-wearable label.
			_txtWearableQuality.text = !hasDescription ? itemQualityText : string.Empty;
			_txtWearableName.text	= !hasDescription ? gearItem.Name.ToUpperInvariant() : string.Empty;
			_txtNonWearableName.text	= !hasDescription ? string.Empty : gearItem.Name.ToUpperInvariant();

			_itemQualityPalette.ColorIndex = gearItem.GetQualityColorIndex();
			_itemQualityPalette.updateColor();
		}

		private void SetupTitle()
		{
			if (_challengeCraft == null)
			{
				_title.text = string.Empty;
				return;
			}

			_title.text = _challengeCraft.Name.ToUpperInvariant();
		}

		private void SetupReward()
		{
			if (_challengeCraft == null) {
				foreach (var _ in _iconParents) {
					_.gameObject.Deactivate ();
				}

				return;
			}

			var rewards = _challengeCraft.MainReward.GetAllItemsIncludingCurrencies();
			if (rewards == null) {
				foreach (var _ in _iconParents) {
					_.gameObject.Deactivate ();
				}

				return;
			}

			// Icon parents are matched to rewards by index. A parent is hidden when it has no
			// reward or when the reward is not a GearItem. Example: 3 parents and 2 rewards, where
			// the second is not a GearItem, leaves only parent 0 active.
			for (int i = 0, count = _iconParents.Count; i < count; i++) {
				if (i >= rewards.Count) {
					_iconParents [i].gameObject.Deactivate ();
				} else {
					var gearItem = rewards [i] as GearItem;
					if (gearItem == null) {
						_iconParents [i].gameObject.Deactivate ();
					} else {
						var referencedIcon = GetIcon (i);
						_iconParents [i].gameObject.Activate ();

						var config = new QLItemIcon.Config ();
						config.Item = gearItem;
						config.IconSize = SIZE_ITEM_REWARD;
						config.ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level;
						config.ColliderEnabled = true;
						// gearItem is declared inside the loop, so each icon's callback opens the
						// popup for its own item.
						config.OnItemSelected = (l) => ShowPopupItem(gearItem);
						config.HoldActionEnabled = true;
						config.IconType = IconType.Icon;

						referencedIcon.Set (config);
					}
				}
			}
		}

		/// <summary>
		/// A parent is required if you are trying to spawn more than current reward count
		/// </summary>
		private QLItemIcon GetIcon(int i , Transform parent = null)
		{
		    // Without an explicit parent, the index must fall within _iconParents; otherwise a
		    // warning is logged and null is returned. Because icons are cached by index, a parent
		    // only matters the first time an index is created.
		    if (parent == null && i >= _iconParents.Count) {
		        Log.Message(MessageType.Warning, "not enough icon parents");
                return null;
            }

            QLItemIcon icon;
            if (_spawnedIcons.TryGetValue(i, out icon)) {
                return icon;
            }

			icon = ResourceLoader.CreateIcon(parent == null ? _iconParents[i] : parent);
			_spawnedIcons[i] = icon;

			return icon;		    
		}

		private void SetupSlots()
		{
			if (_challengeCraft == null) {
				foreach (var _ in _slots) {
					_.gameObject.Deactivate ();
				}

				return;
			}

			var subChallenges = _challengeCraft.SubChallengeCrafts;
			// Slots past the sub-challenge count are hidden, and all slots are hidden when the
			// list is null. The remaining slots are set up with the sub-challenge at the same
			// index.
			for (int i = 0, count = _slots.Count; i < count; i++) {
				var reward = _slots[i];
				if (subChallenges == null) {
					reward.gameObject.Deactivate ();
				} else if (i >= subChallenges.Count) {
					_slots[i].gameObject.Deactivate ();
				} else {
					_slots[i].gameObject.Activate ();
					reward.Setup (subChallenges[i]);
				}
			}
		}

		private void ShowPopupItem(GearItem item)
		{
			if (item == null) {
				return;
			}

			// The checks run in order (giftbox, usable item, orb, then item details), and the
			// first match decides which popup opens.
			if (item.IsGiftbox) {
				var itemData = new QLUsableItemBuyPopup.Config ();
				itemData.ItemToBuy = item;

				PopupManager.Instance.ShowPopup (PopupType.BuyPackage, itemData);
				return;
			}

			if (item.IsUsable()) {
				var itemData = new QLUsableItemBuyPopup.Config ();
				itemData.ItemToBuy = item;

				PopupManager.Instance.ShowPopup (PopupType.BuyUsableItem, itemData);
				return;
			}

			if (item.IsOrb) {
				var popUpData = new QLOrbPopupBehaviour.GlyphPopupSetup{Glyph = item, ShowButtons = false};
				PopupManager.Instance.ShowPopup (PopupType.Glyph, popUpData);

				return;
			}

			// A part is shown as the item it combines into. The part's origin is copied onto that
			// item, and the part itself is passed as ItemPart.
			var gearItem = item.IsPart ? item.ShardCombineItem : item;
			if (item.IsPart) {
                gearItem.Data.Origin = item.Origin;
            }
			
			var arg = new QLItemDetailsBehaviour.Parameters
			{
                Item = gearItem,
                ItemPart = item.IsPart ? item : null
            };
		    PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, arg);
		}

		private void SetupProgressBar()
		{
			if (_progressBar == null) {
				GLog.Error("_progressBar is null");
				return;
			}

			if (_progressSections == null) {
				GLog.Error("_progressSections is null");
				return;
			}

			if (_progressSectionsIndicators == null) {
				GLog.Error("_progressSectionsIndicators is null");
				return;
			}

			if (_challengeCraft == null || _challengeCraft.IsWithoutSubChallenges()) {
				_progressBar.Value = 0;
				return;
			}

			var count = _challengeCraft.GetCountOfSubchallenges();
			var progress = _challengeCraft.GetProgress();
			_progressBar.Value = progress;

			// Each sub-challenge takes an equal fraction of the bar, and a count of 0 is treated
			// as 1. Example: count 4 gives 0.25, so sections start at 0, 0.25, 0.5 and 0.75. With
			// progress 0.5, indicators 0 and 1 light because progress is above their start,
			// indicator 2 lights through AlmostEquals with 0.1, and indicator 3 stays off.
			var sectionTime = 1.0f / (count > 0 ? count : 1);

			for (int i = 0; i < _progressSections.Count; i++) {
				var i_value = (sectionTime * i);
				_progressSections [i].SetActive(i < count);
				// _progressSectionsIndicators is indexed in step with _progressSections, so it
				// needs at least as many entries. A progress of 0 lights no indicator.
				_progressSectionsIndicators [i].SetActive(progress > 0 && (progress > i_value || progress.AlmostEquals(i_value, 0.1f)));
			}
		}

		private void SetupProgressBarIcon ()
		{
			if (_challengeCraft == null) {
				return;
			}

			// The progress icon is created once and reused on later enables; only its config is
			// set again.
			if (_progressBarIcon == null) {
				_progressBarIcon = ResourceLoader.CreateIcon (_progressIconContainer);
			}

			var config = new QLItemIcon.Config ();
			config.Item = _challengeCraft.MainReward.GetFirstItem;


			_progressBarIcon.Set (config);
		}

		private void SetupLimitLabel()
		{
			if (_limitLabel == null) {
				return;
			}

			var limitText = string.Empty;
			if (_challengeCraft != null) {
				limitText = _challengeCraft.GetLimitText ();
			}

			_limitLabel.text = limitText;
		}

		private void Update()
		{
			UpdateTimer ();
			GoToCraftsPanelIfEnded ();
		}

		private void GoToCraftsPanelIfEnded ()
		{
			// Runs every frame. It acts only for a craft that has an end time and has ended, then
			// shows an alert and changes screen.
			if (_challengeCraft == null || !_challengeCraft.HasEndTime () || !_challengeCraft.IsEnded ()) {
				return;
			}

			AlertManager.Instance.ShowAlert ("I_CHALLENGE_CRAFT_ENDED_NOW");
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
		}

        private void UpdateTimer()
        {
            if (_challengeCraft == null || !_challengeCraft.HasEndTime()) {
                _timer.gameObject.Deactivate();
                return;
            }
        
            _timer.gameObject.Activate();

            // SecondsToEnd is cut to whole seconds, so the text is rebuilt at most once per
            // second. A value of 0 or less shows the closed text instead of a countdown.
            int currentSeconds = (int) _challengeCraft.SecondsToEnd;
            if (currentSeconds == _lastTimerSeconds) {
                return;
            }

            _lastTimerSeconds = currentSeconds;

            if (_lastTimerSeconds <= 0) {
                _timer.text = Lexicon.GetByTextTag("I_CHALLENGE_CLOSED");
            } else {
                _timer.text = Lexicon.GetByTextTag(
                    "I_CHALLENGE_ENDS_IN"
                    , QLTextIconGetter.GetIconString(QLTextIconType.Timer, _timer.color)
                    , StringFormatter.TimeWithSymbols(_lastTimerSeconds)
                );
            }
        }
	}
}
