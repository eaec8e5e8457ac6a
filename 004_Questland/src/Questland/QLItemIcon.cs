using Tornelia.Stone.PoolingSystem;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// The square picture of one item (gear, orb, pet, talent, currency) with its labels: level,
	/// boost and enhance levels, amount, price, the new badge, the selection frame and the emblem of
	/// its wearable set. A tap calls Config.OnItemSelected with the item's id; a hold, when enabled,
	/// calls the hold callbacks. Screens fill it with Set(Config).
	/// </summary>
	public class QLItemIcon : ExtendedMonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPoolObject
	{
		/// <summary>
		/// Parts of the icon a screen can switch off for one Set call.
		/// </summary>
		[Flags]
		public enum RemovableElement
		{
			None = 0,
			Level = 1 << 0,
			Price = 1 << 1,
			Selected = 1 << 2,
			Amount = 1 << 3,
			Enahance = 1 << 4,
			New = 1 << 5,
			Frame = 1 << 6,
			Stats = 1 << 7,
			AmountText = 1 << 8,
			Glyph = 1 << 9,
			FullOrbType = 1 << 10,
			Type = 1 << 11,
		}

		/// <summary>
		/// What one icon shows and how it answers a tap.
		/// </summary>
		public class Config
		{
			public GearItem Item;
			public int IconSize;
			public IconType IconType = IconType.Icon;
			public RemovableElement ElementsToRemove = RemovableElement.None;
			public Action<long> OnItemSelected;
			public Action<uint> OnItemSelectedTemplate;
			public Action OnStartHolding;
			public Action OnEndHolding;
			public bool ColliderEnabled = true;
			public bool HoldActionEnabled;
			public bool ShowLevel = true;
			public bool ShowBoost = true;
			public bool ShowEnhance = true;
			public bool ShowEmblem;
			public bool ShowAmountInPreview;
			public bool HideAmount;
			public bool ShowPossibleBoostInfo = true;
			public bool ShowMultiplierOnPreviewIcon;
			public bool RefreshNewBadge;
			/// <summary>Amount shown instead of the item's own; 0 keeps the item's, below 0 shows none.</summary>
			public int ForceAmount;
			public int ForceAmountFontSize;
			public float Alpha = 1f;
			public Color? OverrideIconColor;
			public Currency Price;
			public GameEventType EventType = GameEventType.Unknown;
			/// <summary>Set by the items index for the icons of its grid.</summary>
			public bool IsIndexIcon;
		}

		/// <summary>True for an icon made by the icons pool: it goes back there instead of being destroyed with its parent.</summary>
		public bool IsPooledIcon { get; set; }

		/// <summary>The parts that the pool's icons of this kind leave out.</summary>
		public RemovableElement RemovedElements { get; set; }

		/// <summary>Seconds a finger must stay down before a tap counts as a hold.</summary>
		private const float HoldTime = 0.5f;

		[SerializeField] protected Image _icon;
		[SerializeField] protected Image _frame;
		[SerializeField] protected BoxCollider _collider;
		[SerializeField] protected TextMeshProUGUI _levelNumber;
		[SerializeField] protected Image _levelContainer;
		[SerializeField] protected TextMeshProUGUI _boostLabel;
		[SerializeField] protected TextMeshProUGUI _amountLabel;
		[SerializeField] protected TextMeshProUGUI _enhanceLabel;
		[SerializeField] protected TextMeshProUGUI _newLabel;
		[SerializeField] protected TextMeshProUGUI _priceLabel;
		[SerializeField] protected GameObject _inventoryBackgroundFrame;
		[SerializeField] protected GameObject _selected;
		[SerializeField] protected GameObject _loading;
		[SerializeField] protected GameObject _multiplierPreviewPos;
		[SerializeField] protected QLItemIconElementMultiplier _itemMultiplier;
		[SerializeField] protected QLItemIconElementMultiplier _orbMultiplier;
		[SerializeField] protected QLItemIconElementTalentAvailability _talentAvailability;
		[SerializeField] protected Sprite _loadingSprite;
		[SerializeField] private TutorialElementBehaviour _tutorialElement;

		protected Config _config;
		protected Vector3 LevelTextPosition;
		protected Vector3 OrblevelTextPosition;

		private bool _isSelected;
		private bool _useLoadingSprite = true;
		private bool _boostAnimationEnabled = true;
		private float _pointerDownTime = -1f;
		private bool _holding;

		public GearItem Item => _config?.Item;

		public QLItemIconStatsFrame StatsFrame { get; private set; }

		/// <summary>Called with the item's picture once it is loaded.</summary>
		public Action<Image> OnFinalIconLoaded;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				if (_selected != null)
					_selected.SetActive(value);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			CustomAwake();
		}

		protected virtual void CustomAwake()
		{
			if (_levelNumber != null && LevelTextPosition == Vector3.zero)
				LevelTextPosition = _levelNumber.transform.localPosition;
			OrblevelTextPosition = LevelTextPosition;
		}

		/// <summary>
		/// Shows the item of the config with the parts it asks for.
		/// </summary>
		public virtual void Set(Config config)
		{
			_config = config ?? new Config();
			var item = _config.Item;
			RemoveElements(_config.ElementsToRemove);
			if (_tutorialElement != null)
				_tutorialElement.UserData = item != null ? (int)item.TemplateID : 0;

			if (_collider != null)
				_collider.enabled = _config.ColliderEnabled;

			SetIcon(item);
			SetLevel();
			SetLabel(_boostLabel, _config.ShowBoost && item != null && item.BoostLevel > 0, item == null ? null : "+" + item.BoostLevel);
			SetLabel(_enhanceLabel, _config.ShowEnhance && item != null && item.EnhanceLevel > 0, item == null ? null : "+" + item.EnhanceLevel);
			SetAmount(item);
			SetLabel(_priceLabel, _config.Price != null && _config.Price.Basic + _config.Price.Premium > 0
				&& (_config.ElementsToRemove & RemovableElement.Price) == 0, _config.Price?.ToString());
			RefreshNewItemIcon(_config.RefreshNewBadge || (_config.ElementsToRemove & RemovableElement.New) == 0);
			IsSelected = _isSelected && (_config.ElementsToRemove & RemovableElement.Selected) == 0;
			SetBackgroundFrame((_config.ElementsToRemove & RemovableElement.Frame) == 0);
			SetEmblem();
			SetAlpha(_config.Alpha);
		}

		private void SetIcon(GearItem item)
		{
			if (_icon == null)
				return;

			if (_useLoadingSprite && _loadingSprite != null)
				_icon.sprite = _loadingSprite;
			if (_config.OverrideIconColor.HasValue)
				_icon.color = _config.OverrideIconColor.Value;

			if (_config.IconSize > 0)
				_icon.rectTransform.sizeDelta = new Vector2(_config.IconSize, _config.IconSize);

			if (_loading != null)
				_loading.SetActive(false);
			OnFinalIconLoaded?.Invoke(_icon);
		}

		private void SetAmount(GearItem item)
		{
			int amount = _config.ForceAmount != 0 ? _config.ForceAmount : (item != null ? item.Amount : 0);
			bool show = !_config.HideAmount && amount > 0
				&& (_config.IconType != IconType.Preview || _config.ShowAmountInPreview)
				&& (_config.ElementsToRemove & (RemovableElement.Amount | RemovableElement.AmountText)) == 0
				&& (_config.ForceAmount > 0 || amount > 1);
			SetLabel(_amountLabel, show, "x" + amount);
		}

		private static void SetLabel(TextMeshProUGUI label, bool show, string text)
		{
			if (label == null)
				return;
			label.gameObject.SetActive(show);
			if (show)
				label.text = text;
		}

		/// <summary>Shows the level ribbon when the config asks for it and the item has a level.</summary>
		public void SetLevel()
		{
			var item = Item;
			bool show = _config != null && _config.ShowLevel && item != null && item.Level > 0
				&& (_config.ElementsToRemove & RemovableElement.Level) == 0;
			if (_levelContainer != null)
				_levelContainer.gameObject.SetActive(show);
			SetLabel(_levelNumber, show, item == null ? null : item.Level.ToString());
			if (show && _levelNumber != null)
				_levelNumber.transform.localPosition = item.IsOrb ? OrblevelTextPosition : LevelTextPosition;
		}

		/// <summary>Hides the parts named by the mask.</summary>
		protected virtual void RemoveElements(RemovableElement elementsToRemove)
		{
			if ((elementsToRemove & RemovableElement.Level) != 0 && _levelContainer != null)
				_levelContainer.gameObject.SetActive(false);
			if ((elementsToRemove & RemovableElement.Price) != 0 && _priceLabel != null)
				_priceLabel.gameObject.SetActive(false);
			if ((elementsToRemove & RemovableElement.Selected) != 0 && _selected != null)
				_selected.SetActive(false);
			if ((elementsToRemove & RemovableElement.Amount) != 0 && _amountLabel != null)
				_amountLabel.gameObject.SetActive(false);
			if ((elementsToRemove & RemovableElement.Enahance) != 0 && _enhanceLabel != null)
				_enhanceLabel.gameObject.SetActive(false);
			if ((elementsToRemove & RemovableElement.New) != 0 && _newLabel != null)
				_newLabel.gameObject.SetActive(false);
			if ((elementsToRemove & RemovableElement.Frame) != 0 && _inventoryBackgroundFrame != null)
				_inventoryBackgroundFrame.SetActive(false);
			if ((elementsToRemove & RemovableElement.Stats) != 0 && StatsFrame != null)
				StatsFrame.gameObject.SetActive(false);
		}

		/// <summary>Shows the emblem of the item's wearable set; the plain icon has no emblem part.</summary>
		protected virtual void SetEmblem()
		{
		}

		/// <summary>Creates the multiplier badge; the plain icon carries both badges in its layout.</summary>
		protected virtual void SpawnMultiplierElements(bool forOrb)
		{
		}

		public void SetBackgroundFrame(bool show = true)
		{
			if (_inventoryBackgroundFrame != null)
				_inventoryBackgroundFrame.SetActive(show);
		}

		/// <summary>Shows the new badge while the item is still unseen.</summary>
		public void RefreshNewItemIcon(bool show = true)
		{
			var item = Item;
			bool isNew = show && item != null && item.IsNew();
			if (_newLabel != null)
				_newLabel.gameObject.SetActive(isNew);
		}

		public Image GetItemIcon()
		{
			return _icon;
		}

		public void SetAlpha(float alpha)
		{
			if (_icon == null)
				return;
			var color = _icon.color;
			color.a = alpha;
			_icon.color = color;
		}

		/// <summary>Adds the stats frame under this icon, once.</summary>
		public void CreateStateFrame(GameObject prefab)
		{
			if (StatsFrame != null || prefab == null)
				return;
			StatsFrame = Instantiate(prefab, transform, false).GetComponent<QLItemIconStatsFrame>();
		}

		public void UseLoadingSprite(bool use)
		{
			_useLoadingSprite = use;
		}

		/// <summary>Tells the screen the icon was tapped.</summary>
		public void ItemSelected()
		{
			var item = Item;
			// An empty icon's tap (an empty, locked or upgrade slot of a collection) selects id 0.
			_config?.OnItemSelected?.Invoke(item == null ? 0 : item.ID);
			if (item == null)
				return;
			_config.OnItemSelectedTemplate?.Invoke(item.TemplateID);
			// The screen's event (the inventories' ItemSelected), with the item's id and this icon.
			if (_config.EventType != GameEventType.Unknown)
				GameMaster.Events.Rise(_config.EventType, item.ID, this);
		}

		public void DisableBoostAnimation()
		{
			_boostAnimationEnabled = false;
		}

		public void ResetBoostAnimation()
		{
			_boostAnimationEnabled = true;
		}

		public bool BoostAnimationEnabled => _boostAnimationEnabled;

		/// <summary>Stops the icon answering taps.</summary>
		public void DisableCollider()
		{
			if (_config != null)
				_config.ColliderEnabled = false;
			if (_collider != null)
				_collider.enabled = false;
		}

		/// <summary>Shows an empty orb slot: no item, no labels.</summary>
		public void SetEmptyGlyphSlot()
		{
			Set(new Config { ShowLevel = false, ShowBoost = false, ShowEnhance = false, HideAmount = true });
			if (_icon != null)
				_icon.sprite = null;
		}

		/// <summary>Empties the icon so it can be filled again.</summary>
		public void Clear()
		{
			_config = null;
			_isSelected = false;
			RemoveElements((RemovableElement)~0);
			if (_icon != null)
				_icon.sprite = null;
		}

		public void Reset()
		{
			Clear();
			ResetBoostAnimation();
		}

		/// <summary>The parent goes away: a pooled icon goes back to its pool, any other is emptied and destroyed with it.</summary>
		public void OnParentIsAboutToDestroy()
		{
			if (IsPooledIcon)
			{
				PoolsManagerBehaviour.ReturnIcon(this, RemovedElements);
				return;
			}
			Clear();
			Destroy(gameObject);
		}

		/// <summary>Keeps the picture square at the configured size, or lets it take its sprite's size.</summary>
		public void FixSize(bool keepConfigSize)
		{
			if (_icon == null || _config == null)
				return;
			if (keepConfigSize && _config.IconSize > 0)
				_icon.rectTransform.sizeDelta = new Vector2(_config.IconSize, _config.IconSize);
			else if (_icon.sprite != null)
				_icon.SetNativeSize();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			_pointerDownTime = Time.realtimeSinceStartup;
			_holding = false;
		}

		/// <summary>A release that ends no hold is the tap: it selects the item.</summary>
		public void OnPointerUp(PointerEventData eventData)
		{
			if (_holding)
			{
				_holding = false;
				_config?.OnEndHolding?.Invoke();
			}
			else if (_pointerDownTime >= 0f && _config != null && _config.ColliderEnabled)
				ItemSelected();
			_pointerDownTime = -1f;
		}

		/// <summary>The click that follows a tap's release: the release has selected the item.</summary>
		public void OnPointerClick(PointerEventData eventData)
		{
		}

		protected virtual void Update()
		{
			if (_config == null || !_config.HoldActionEnabled || _holding || _pointerDownTime < 0f)
				return;
			if (Time.realtimeSinceStartup - _pointerDownTime < HoldTime)
				return;
			_holding = true;
			_config.OnStartHolding?.Invoke();
		}
	}
}
