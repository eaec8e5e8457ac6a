/*
 * Drives one slot of a collection, shown in one of four modes: normal, locked, ready to unlock, or
 * upgrade. The public Set methods store the mode and then call SetupSlot, which redraws the icon,
 * stat text, unlock badge, mode images, required-level hint and bonus dot from that mode and the
 * item. SetCompareMode must be called before a Set method to change the stat text, and it stays on
 * once set. Tapping the slot's icon reaches OnSlotSelected, which by mode sends an unlock request,
 * opens the upgrade popup, opens the gear chooser, or opens item details. When HeroProfileID is
 * positive, item details are read from that hero profile's items.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLCollectionSlot : MonoBehaviour
	{
		private enum SlotMode
		{
			Normal,
			Locked,
			ToUnlock,
            Upgrade
		}

		/// <summary>
		/// Rich-text formats: {0} receives the stat icon string and {1} the formatted number or
		/// level.
		/// </summary>
		private const string STAT_VALUE_FORMAT = "<size=100%>{0}<size=100%> +{1}";
		private const string STAT_VALUE_EMPTY_FORMAT = "<size=120%>{0}<size=100%>";
		private const string SLOT_PCT = "{0}%";
		private const string REQ_LVL_FORMAT = "{0}<size=80%>{1}";
		private const float DOT_ALPHA_VALUE = 0.35f;

		[SerializeField] private RectTransform _iconParent;
		[SerializeField] private GameObject _lockedImage;
		[SerializeField] private GameObject _toUnlockImage;
		[SerializeField] private Image _upgradeImage;
		[SerializeField] private GameObject _plusSign;
		[SerializeField] private GameObject _addItem;
		[SerializeField] private TMPro.TextMeshProUGUI _unlockText;
		[SerializeField] private TMPro.TextMeshProUGUI _currentStatValue;
		[SerializeField] private TMPro.TextMeshProUGUI _upgradePct;
		[SerializeField] private Sprite[] _statIcons;
		[SerializeField] private Color _statIconColor;
		[SerializeField] private RectTransform _badgeParent;
	    [SerializeField] private TMPro.TextMeshProUGUI _reqLvlInfo;
	    [SerializeField] private TMPro.TextMeshProUGUI _required;
		[SerializeField] private GameObject _dot;
		[SerializeField] private Image _dotColorImage;

		/// <summary>
		/// When positive, a tap on a filled Normal slot opens that profile's item details, and the
		/// gear chooser is never offered.
		/// </summary>
		public long HeroProfileID;

		private QLItemIcon _icon;

		public CollectionsType CollectionType;
		public GearItem.StatType StatType;
		/// <summary>
		/// Used to look up the unlock level, and plus one as the next slot number stored for the
		/// unlock badge.
		/// </summary>
		public int SlotNumber;
		private SlotMode _mode = SlotMode.Normal;
		private GearItem _item;
		private bool _unlockBadgeCreated;
		private bool _isInCompareMode;
		/// <summary>
		/// Shown beside the stat value only in compare mode and only for Normal slots; callers set
		/// it before calling SetNormal.
		/// </summary>
		public float SlotUpgrade { get; set; }

		protected void OnEnable()
		{
			// Texts are refreshed on every enable.
			_unlockText.text = Lexicon.GetByTextTag("B_UNLOCK");

			if (_required != null)
			{
				_required.text = Lexicon.GetByTextTag("I_REQUAIRED");
			}
		}

		private void SetupSlot(GearItem item, HeroStats stats = null)
		{
			_item = item;

			SetStatImage();

			// Upgrade mode draws an empty icon, while _item still holds the item for the upgrade
			// popup.
			SetItem(_mode == SlotMode.Upgrade ? null : item);

			// Compare mode shows the item's value in every mode except Locked and appends the
			// yellow percentage only for Normal slots, built from SlotUpgrade passed through
			// StringFormatter.Round with 2.
			if (_isInCompareMode)
			{
				string compareComponent = string.Empty;
				if (_mode == SlotMode.Normal)
				{
					compareComponent = $" <color=#FFCC00FF>({string.Format(SLOT_PCT, StringFormatter.Round(SlotUpgrade, 2))})</color>";
				}

				SetStatValue((_mode == SlotMode.Locked || item == null) ? 0 : item.GetCollectionStatValue(stats), compareComponent);
			}
			else
			{
				// Outside compare mode only an Upgrade slot with an item shows a number; every
				// other case passes 0, which SetStatValue draws as the icon alone.
				SetStatValue((_mode == SlotMode.Upgrade && item != null) ? item.GetCollectionStatValue(stats) : 0);
			}

			SetupBadge();

            _lockedImage.ChangeActive(_mode == SlotMode.Locked);
            _toUnlockImage.ChangeActive(_mode == SlotMode.ToUnlock);
            _upgradeImage.gameObject.ChangeActive(_mode == SlotMode.Upgrade);
            _plusSign.ChangeActive(_mode == SlotMode.Upgrade);
            _unlockText.gameObject.ChangeActive(_mode == SlotMode.ToUnlock);
            _currentStatValue.gameObject.Activate();
		    _upgradePct.gameObject.ChangeActive(_mode == SlotMode.Upgrade);
            _addItem.ChangeActive(_mode == SlotMode.Normal && item == null);

            // The hint shows only for a Locked slot whose unlock level is above the hero's, e.g.
            // unlock level 20 at hero level 15 shows "20" plus the level shortcut. _required must
            // be assigned whenever _reqLvlInfo is, because it is toggled along with it.
            if (_reqLvlInfo != null)
            {
                int level = GameMaster.World.Config.GetCollectionSlotUnlockLevel(CollectionType, SlotNumber);
                bool ownerIsInRequiredLevel = level <= GameMaster.Hero.Stats.Level;

                _reqLvlInfo.gameObject.ChangeActive(_mode == SlotMode.Locked && !ownerIsInRequiredLevel);
                if (_reqLvlInfo.gameObject.activeSelf)
                {
                    _reqLvlInfo.text = string.Format(REQ_LVL_FORMAT, level, Lexicon.GetByTextTag("T_LEVEL_SHORTCUT"));
                }

                _required.gameObject.ChangeActive(_reqLvlInfo.gameObject.activeSelf);
            }

			SetDotColor();
		}

		/// <summary>
		/// Each Set method stores the mode before SetupSlot, because SetupSlot reads _mode
		/// throughout.
		/// </summary>
		public void SetLocked()
		{
			_mode = SlotMode.Locked;
			SetupSlot(null);
		}

		public void SetAbleToUnlock()
		{
			_mode = SlotMode.ToUnlock;
			SetupSlot(null);
		}

		public void SetUpgrade(GearItem item, float slotUpgradePct)
		{
			// The percentage text is written before the redraw that activates it.
			_upgradePct.text = string.Format(SLOT_PCT, StringFormatter.Round(slotUpgradePct, 2));
			_mode = SlotMode.Upgrade;
			SetupSlot(item);
		}

		public void SetNormal(GearItem item, HeroStats stats = null)
		{
			_mode = SlotMode.Normal;
			SetupSlot(item, stats);
		}

		/// <summary>
		/// No method clears this flag; it takes effect on the next SetupSlot.
		/// </summary>
		public void SetCompareMode()
		{
			_isInCompareMode = true;
		}

		#region helpers
		/// <summary>
		/// _statIcons must hold at least four sprites, ordered Health, Attack, Defence, Magic;
		/// other stat types clear the sprite.
		/// </summary>
		private void SetStatImage()
		{
			switch (StatType)
			{
				case GearItem.StatType.Health:
					_upgradeImage.sprite = _statIcons[0];
					break;
				case GearItem.StatType.Attack:
					_upgradeImage.sprite = _statIcons[1];
					break;
				case GearItem.StatType.Defence:
					_upgradeImage.sprite = _statIcons[2];
					break;
				case GearItem.StatType.Magic:
					_upgradeImage.sprite = _statIcons[3];
					break;
				default:
					_upgradeImage.sprite = null;
					break;
			}
		}

		private void SetStatValue(int value, string additinalInfo = "")
		{
			QLTextStatType statType = QLTextStatType.None;
			switch (StatType)
			{
				case GearItem.StatType.Health:
					statType = QLTextStatType.Health;
					break;
				case GearItem.StatType.Attack:
					statType = QLTextStatType.Attack;
					break;
				case GearItem.StatType.Defence:
					statType = QLTextStatType.Defence;
					break;
				case GearItem.StatType.Magic:
					statType = QLTextStatType.Magic;
					break;
			}

			// A positive value gives the icon tinted with the text colour plus the number; zero or
			// less gives the icon tinted _statIconColor with no number. The extra info is appended
			// in both cases.
			if (value > 0)
			{
				_currentStatValue.text = string.Format(STAT_VALUE_FORMAT, QLTextIconGetter.GetStatString(statType, _currentStatValue.color), StringFormatter.StatNumber(value, false)) + additinalInfo;
			}
			else
			{
				_currentStatValue.text = string.Format(STAT_VALUE_EMPTY_FORMAT, QLTextIconGetter.GetStatString(statType, _statIconColor)) + additinalInfo;
			}
		}

		private void SetItem(GearItem item)
		{
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}

			// OnSlotSelected receives the selected item's id, which is 0 or less for an empty
			// icon.
			_icon.Set(new QLItemIcon.Config
			{
				Item = item,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
					QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount,
				OnItemSelected = OnSlotSelected,
			});
		}

		private void OnSlotSelected(long itemID)
		{
			Log.Message(MessageType.Debug, $"collection slot selected: {SlotNumber}");

			// Currency amount is read for every mode, though only ToUnlock uses it.
			int itemAmount = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.GetCollectionCurrencyTemplateID(CollectionType));

			switch (_mode)
			{
				case SlotMode.Locked:
					break;
				case SlotMode.ToUnlock:
					int cost = GameMaster.World.Config.GetCollectionUnlockCost(CollectionType);
					// With too little currency an alert is shown and no request is sent.
					if (itemAmount < cost)
					{
						AlertManager.Instance.ShowAlert("I_NOT_ENOUGH_ITEMS");
						return;
					}

					// Input stays blocked until the response callback ends the block.
					InputBlocker.StartBlocking(BlockGroup.Loading);

					GameMaster.Network.SendRequest(new CollectionUnlockSlotRequest(CollectionType), delegate(CollectionUnlockSlotRequest request)
					{
						InputBlocker.EndBlocking(BlockGroup.Loading);
						// After the unlock, if the following slot can also be unlocked, its number
						// is stored as the collection's badge value and a refresh event is raised.
						if (GameMaster.Hero.Stats.CollectionSlotCanBeUnlocked(CollectionType, SlotNumber + 1))
						{
							GameplaySettings.CollectionBadges.Modify(badges =>
							{
								badges[CollectionType] = SlotNumber + 1;
								return badges;
							});

							GameMaster.Events.Rise(GameEventType.RefreshCollectionBadges);
						}
					});
					break;
				// Collection1 uses the Scroll1 icon; every other collection uses Scroll2.
				case SlotMode.Upgrade:
					PopupManager.Instance.ShowPopup(PopupType.CollectionSlotUpgrade,
													new QLCollectionSlotUpgradePopupBehaviour.Config
													{
														StatType = StatType,
														IconType =
															CollectionType == CollectionsType.Collection1
																? QLTextIconType.Scroll1
																: QLTextIconType.Scroll2,
														SlotNumber = SlotNumber,
														CollectionType = CollectionType,
														Item = _item,
													});
					break;
				case SlotMode.Normal:
					// A non-positive HeroProfileID means the player's own collection: an empty
					// icon opens the gear chooser, a filled one opens a paginated comparison over
					// this collection's item ids.
					if (HeroProfileID <= 0)
					{
						if (itemID <= 0)
						{
							ShowItemsPopup();
						}
						else
						{
							PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters { Item = GameMaster.World.Items.GetItem(itemID), ItemsList = GetCollectionItems(), ShowPagination = true, ShowRunes = false });
						}
					}
					else
					{
						PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters { Item = GameMaster.World.HeroProfileItems.GetItem(itemID, HeroProfileID), HeroProfileID = HeroProfileID });
					}
					break;
			}
		}

		private void ShowItemsPopup()
		{
			PopupManager.Instance.ShowPopup(PopupType.CollectionChooseGear, new QLCollectionChooseItemPopupBehaviour.Config
			{
				Item = _item,
				OnConfirmItem = ItemSelected,
				SlotNumber = SlotNumber,
				CollectionsType = CollectionType,
				StatType = StatType,
			});
		}

		/// <summary>
		/// Passes the chosen item together with the current _item, which is null for an empty slot.
		/// </summary>
		private void ItemSelected(long id)
		{
			GearItem item = GameMaster.World.Items.GetItem(id);
			if (item == null)
			{
				Log.Message(MessageType.Warning, $"selected null item, id: {id}");
				return;
			}

			InputBlocker.StartBlocking(BlockGroup.Loading);
			// Input is unblocked in the completion callback.
			GameMaster.Hero.Gear.AddToCollection(item, _item, CollectionType, SlotNumber, () =>
			{
				InputBlocker.EndBlocking(BlockGroup.Loading);
			});
		}

		private List<long> GetCollectionItems()
		{
			return GameMaster.Hero.Gear.GetCollectionItemIds(CollectionType);
		}

		private void SetupBadge()
		{
			if (_mode != SlotMode.ToUnlock)
			{
				_badgeParent.gameObject.Deactivate();
				return;
			}

			_badgeParent.gameObject.Activate();
			// The badge is created once per slot; later ToUnlock redraws only reshow its parent.
			// The delegate reads _mode when evaluated, so the exclamation follows later mode
			// changes.
			if (_unlockBadgeCreated)
			{
				return;
			}

			_unlockBadgeCreated = true;
			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _badgeParent,
				Events = new HashSet<GameEventType> { GameEventType.HeroStatsChanged, GameEventType.HeroInventoryChanged, GameEventType.HeroPanelInventoryViewed },
				ExclemationDelegate = () => _mode == SlotMode.ToUnlock,
			});
		}

		private void SetDotColor()
		{
			if (_item == null)
			{
				_dot.Deactivate();
				return;
			}

			_dot.Activate();

			if (_dotColorImage != null)
			{
				Color currentColor = _dotColorImage.color;
				// Full alpha when the item gives its bonus, otherwise 0.35 to dim the dot.
				currentColor.a = _item.GearGivesBonus() ? 1f : DOT_ALPHA_VALUE;
				_dotColorImage.color = currentColor;
			}
		}
		#endregion
	}
}
