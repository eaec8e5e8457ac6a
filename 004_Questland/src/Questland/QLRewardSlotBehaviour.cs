/*
 * Daily reward slot view. Setup clears the slot, stores the reward with the current and slot day
 * numbers, marks a taken reward with a check icon and overlay, then draws the reward through one
 * shared item icon, shows the today or default frame and writes the day label. Gold, gems and then
 * the first item are applied in that order onto the same icon, so when a reward has several, the
 * last applied is what shows. Pointer presses on the slot go to that icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
	public class QLRewardSlotBehaviour : ExtendedMonoBehaviour, IPointerUpHandler, IPointerDownHandler
	{
		private const string TAG_T_DAY = "T_DAY";

		[SerializeField] private Color _todayColor;
		[SerializeField] private Color _standardColor;
		[SerializeField] private GameObject _checkedIcon;
		[SerializeField] private TextMeshProUGUI _dayText;
		[SerializeField] private GameObject _defaultBackground;
		[SerializeField] private GameObject _todayBackground;
		[SerializeField] private GameObject _fakeAlpha;
		[SerializeField] private RectTransform _itemIconSlot;
		[SerializeField] private RectTransform _itemIconPrefab;

		public Reward SlotReward { get; set; }

		/// <summary>
		/// True when the current day passed to Setup equals this slot's day.
		/// </summary>
		public bool IsTodaySlot => _todayIndex == _dayIndex;

		private int _dayIndex;
		private int _todayIndex;
		private QLItemIcon _itemIcon;
		
		public virtual void Setup(Reward reward, int currentDay, int slotDay)
		{
			// Cleared first so a reused slot drops the previous reward's check, overlay and icon.
			Reset();

			SlotReward = reward;
			_todayIndex = currentDay;
			_dayIndex = slotDay;

			// A null reward keeps the stored day numbers, but no frame or label is updated.
			if (reward == null)
			{
				Log.Message(MessageType.Error, "daily reward is null");
				return;
			}

			CheckReward();

			SetupGoldGraphic();
			SetupPremiumGraphic();
			SetupItemGraphic();

			SetupFrames();
			SetupDayText();
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			SetupDayText();
			
			base.UpdateLocalization();
		}

		protected virtual void Reset()
		{
			_checkedIcon.SetActive(false);
			_fakeAlpha.SetActive(false);

			_todayIndex = 0;
			_dayIndex = 0;

			// No icon spawned yet, so nothing more to clear.
			if (_itemIcon == null)
				return;

			_itemIcon.Set(new QLItemIcon.Config
			{
				Item = null
			});

			// Stays hidden until a graphic setup finds something to show and reactivates it.
			_itemIcon.gameObject.SetActive(false);
		}

		protected virtual void SetupFrames()
		{
			_todayBackground.SetActive(IsTodaySlot);
			_defaultBackground.SetActive(!IsTodaySlot);
		}

		protected virtual void SetupDayText()
		{
			// E.g. day 3 with a T_DAY text of "Day" gives "DAY 3".
			_dayText.text = Lexicon.GetByTextTag(TAG_T_DAY).ToUpperInvariant() + " " + _dayIndex;
			_dayText.color = IsTodaySlot ? _todayColor : _standardColor;
		}

		protected virtual QLItemIcon SpawnIcon()
		{
			return ResourceLoader.CreateIcon(_itemIconSlot);
		}

		protected virtual void SetupItemGraphic()
		{
			var items = SlotReward.Items;
			if (items == null || items.Count <= 0)
				return;

			// Only the first item is displayed.
			var gearItem = items[0];
			if (gearItem == null)
			{
				Log.Message(MessageType.Error, "cannot find item to show as reward");
				return;
			}

			if (_itemIcon == null)
			{
				// The icon is created on first need and kept for later Setup calls.
				_itemIcon = SpawnIcon();
				if (_itemIcon == null)
					return;
			}

			_itemIcon.Set(new QLItemIcon.Config
			{
				Item = gearItem,
				IconSize = (int)_itemIconSlot.rect.width,
				EventType = GameEventType.Unknown
			});

			var itemGO = _itemIcon.gameObject;
			if (!itemGO.activeSelf)
			{
				itemGO.SetActive(true);
			}
		}

		protected virtual void SetupGoldGraphic()
		{
			if (SlotReward.GoldReward <= 0)
				return;

			if (_itemIcon == null)
			{
				_itemIcon = SpawnIcon();
				if (_itemIcon == null)
					return;
			}

			// The gold amount is wrapped as an item so it renders through the same icon.
			var goldItem = GearItem.CreateGoldItem(SlotReward.GoldReward);
			_itemIcon.Set(new QLItemIcon.Config
			{
				Item = goldItem,
				IconSize = (int)_itemIconSlot.rect.width,
				EventType = GameEventType.Unknown
			});

			var itemGO = _itemIcon.gameObject;
			if (!itemGO.activeSelf)
			{
				itemGO.SetActive(true);
			}
		}

		protected virtual void SetupPremiumGraphic()
		{
			if (SlotReward.PremiumReward <= 0)
				return;

			if (_itemIcon == null)
			{
				_itemIcon = SpawnIcon();
				if (_itemIcon == null)
					return;
			}

			var premiumItem = GearItem.CreateGemsItem(SlotReward.PremiumReward);
			_itemIcon.Set(new QLItemIcon.Config
			{
				Item = premiumItem,
				IconSize = (int)_itemIconSlot.rect.width,
				EventType = GameEventType.Unknown
			});

			var itemGO = _itemIcon.gameObject;
			if (!itemGO.activeSelf)
			{
				itemGO.SetActive(true);
			}
		}

		protected virtual void CheckReward()
		{
			if (!SlotReward.IsTaken)
				return;

			_checkedIcon.SetActive(true);
			_fakeAlpha.gameObject.SetActive(true);
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			// Forwarded only when an icon exists; Unity's bool check also treats a destroyed icon
			// as absent.
			if (_itemIcon)
			{
				_itemIcon.OnPointerUp(eventData);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (_itemIcon)
			{
				_itemIcon.OnPointerDown(eventData);
			}
		}
	}
}
