/*
 * Drives the gear upgrade popup. Show takes an item id, and Setup fills the labels, the current
 * and next-level stats, the reforge points and the button states from that item. All three upgrade
 * buttons lead to Upgrade, which snapshots the current stats and calls Item.Upgrade with two
 * callbacks: one for the completed request and AnimateCallback, which starts the animation and
 * locks the buttons. The flags _receivedResponse and _isAnimating are shared by these paths, so
 * the popup only refreshes and raises StatsUpdateUnfreeze once both the response and the animation
 * have finished. Item events rebuild the view only while no animation runs.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
	public class QLItemUpgradePopupBehaviour : GenericPopupBehaviour
	{
		#region Private_Classes

		/// <summary>
		/// One inspector row that binds a stat kind to its name, value and difference labels; the
		/// _currentStats and _nextStats lists are built from these rows.
		/// </summary>
		[Serializable]
		private class Stat
		{
			public GearItem.StatType Kind;
			public TextMeshProUGUI Name;
			public TextMeshProUGUI Value;
			public TextMeshProUGUI Difference;
		}

		/// <summary>
		/// Pairs an item quality with a background and a frame sprite.
		/// </summary>
		[Serializable]
		private class QualitySprite
		{
			public GearItem.ItemQuality Quality;
			public Sprite Background;
			public Sprite Frame;
		}

		#endregion

		#region Constants

		private const string TAG_B_UPGRADE = "B_UPGRADE";
		private const string TAG_B_ITEM_UPGRADE_X10 = "B_ITEM_UPGRADE_X10";
		private const string TAG_B_ITEM_UPGRADE_MAX = "B_ITEM_UPGRADE_MAX";

		private const string TAG_I_LEVEL_UP_COST = "I_LEVEL_UP_COST";
		private const string TAG_I_MEGA_SUCCESS_LINE_1 = "I_MEGA_SUCCESS_LINE_1";
		private const string TAG_I_MEGA_SUCCESS_LINE_2 = "I_MEGA_SUCCESS_LINE_2";
		private const string TAG_I_REFORGE_GEAR_VIGOR = "I_REFORGE_GEAR_VIGOR";
		private const string TAG_I_ITEM_UPGRADE_POPUP_CURRENT_LEVEL = "I_ITEM_UPGRADE_POPUP_CURRENT_LEVEL";
		private const string TAG_I_ITEM_UPGRADE_POPUP_NEXT_LEVEL = "I_ITEM_UPGRADE_POPUP_NEXT_LEVEL";

		/// <summary>
		/// Shown in a stat's value label when there is no item or the item lacks that stat.
		/// </summary>
		private const string DEFAULT_STAT_VALUE = "+0";
		private const string ANIMATOR_TRIGGER_NAME = "Animate";
		/// <summary>
		/// Used for both the current and the next level line: the localized label, a space, then
		/// the level number, for example the label followed by 5.
		/// </summary>
		private const string CURRENT_LEVEL_TEXT_FORMAT = "{0} {1}";
		/// <summary>
		/// Wraps a stat gain, so a gain of 12 renders as "[+12]".
		/// </summary>
		private const string CURRENT_LEVEL_DIFFERENCE_FORMAT = "[+{0}]";

		#endregion

		#region Inspector_Variables

		//--------------------------------------------------------------------------------------------------------------

		[Header("Texts")]
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _itemName;
		[SerializeField] private TextMeshProUGUI _itemQuality;
		[SerializeField] private TextMeshProUGUI _levelUpCost;
		[SerializeField] private TextMeshProUGUI _currentLevel;
		[SerializeField] private TextMeshProUGUI _nextLevel;
		[SerializeField] private TextMeshProUGUI _megaSuccessUpperText;
		[SerializeField] private TextMeshProUGUI _megaSuccessLowerText;

		//--------------------------------------------------------------------------------------------------------------

		[Header("Values")]
		[SerializeField] private TextMeshProUGUI _etherniumAmount;
		[SerializeField] private TextMeshProUGUI _goldAmount;
		[SerializeField] private TextMeshProUGUI _etherniumCost;
		[SerializeField] private TextMeshProUGUI _reforgeNowPoints;
		[SerializeField] private TextMeshProUGUI _reforgeAfterPoints;

		//--------------------------------------------------------------------------------------------------------------

		[Header("Buttons")]
		[SerializeField] private QLButtonLoader _buttonUpgrade;
		[SerializeField] private QLButtonLoader _buttonUpgradeX10;
		[SerializeField] private QLButtonLoader _buttonUpgradeMax;

		//--------------------------------------------------------------------------------------------------------------

		[Header("Misc")]
		[SerializeField] private UUITextMeshProColorPalette _itemColorPalette;
		[SerializeField] private Canvas _currentStatsParent;
		[SerializeField] private Canvas _nextStatsParent;
		[SerializeField] private GameObject _megaSuccessParent;
		[SerializeField] private GameObject _buttonExitParent;
		[SerializeField] private Image _glow;
		/// <summary>
		/// Index i here also indexes _statsBeforeUpgrade, which has exactly four slots, so this
		/// list must hold at most four rows.
		/// </summary>
		[SerializeField] private List<Stat> _currentStats;
		[SerializeField] private List<Stat> _nextStats;
		[SerializeField] private Animator _animator;
		[SerializeField] private ParticleSystem _particles;
		/// <summary>
		/// Each non-null renderer is given a sorting order 20 above the popup depth in SetDepth.
		/// </summary>
		[SerializeField] private List<Renderer> _particleRenders;
		[SerializeField] private Transform _iconParent;
		[SerializeField] private Canvas _shadowCanvas;
		[SerializeField] private HorizontalLayoutGroup _menuLayoutsGroup;

		//--------------------------------------------------------------------------------------------------------------

		[Header("Lexicon Tags")]
		[SerializeField] private string _textSubscriptionRequired;

		[Header("Lexicon Tags")]
		[SerializeField] private string _textLowHeroLevel;

		//--------------------------------------------------------------------------------------------------------------

		#endregion

		#region Private_Variables

		private bool _isAnimating;
		/// <summary>
		/// Cleared just before each upgrade request and set by the response callback, or by
		/// AnimateCallback when the popup is gone. UnfreezeStats needs it to be true.
		/// </summary>
		private bool _receivedResponse;
		private long _itemId;
		/// <summary>
		/// Reforge points captured just before the request. SetupCurrentDifferences subtracts this
		/// value to show the reforge gain.
		/// </summary>
		private int _reforgePointsBeforeUpgrade;
		/// <summary>
		/// Per-row snapshot of the current stat values before an upgrade. A slot whose stat the
		/// item lacks keeps its previous value, which starts at zero.
		/// </summary>
		private readonly List<int> _statsBeforeUpgrade = new List<int> { 0, 0, 0, 0 };
		private GearItem _item;
		/// <summary>
		/// The last bonus reported by an ItemUpgradeStatus event. Each Setup call resets it to
		/// Unknown.
		/// </summary>
		private ItemUpgradeBonus _upgradeStatus;
		private QlItemIconBig _itemIcon;

		#endregion

		#region Properties

		/// <summary>
		/// Lazy lookup cached in _item. Show clears both fields, so a new id is resolved again. A
		/// null result is not cached, so the lookup is repeated on every access until it succeeds.
		/// </summary>
		private GearItem Item => _item ?? (_item = GameMaster.World.Items.GetItem(_itemId));

		#endregion

		#region Public_API

		/// <summary>
		/// The parameter must be a boxed long. Any other value leaves the id at 0, so Setup logs an
		/// error and blanks the view. Particles and difference labels are reset before Setup so the
		/// effects of a previous upgrade do not show for the new item.
		/// </summary>
		public override TweenBase Show(object parameter)
		{
			_item = null;
			_itemId = 0;

			if (parameter is long)
			{
				_itemId = (long)parameter;
			}

			_isAnimating = false;

			ResetParticles();
			ResetCurrentDifferences();
			Setup();

			return base.Show(parameter);
		}

		public override void SetDepth(int depth)
		{
			// Returns early when the popup or its glow has already been destroyed, so a late depth
			// change touches no dead objects.
			if (this == null || this.Destroyed() || _glow == null || _glow.Destroyed())
			{
				return;
			}

			base.SetDepth(depth);

			if (_particleRenders != null)
			{
				for (int i = 0, count = _particleRenders.Count; i < count; i++)
				{
					if (_particleRenders[i] == null)
					{
						continue;
					}

					// The layers are stacked at fixed offsets from the popup depth. For depth 100,
					// the stat columns get 101, the shadow 108, the glow 115 and the particles
					// 120.
					_particleRenders[i].sortingOrder = depth + 20;
				}
			}

			if (_currentStatsParent != null)
			{
				// Both stat columns share one override and one order, one above the popup. Only
				// the current column is null-checked, so the next column is expected to be
				// assigned with it.
				_currentStatsParent.overrideSorting = _nextStatsParent.overrideSorting = true;
				_currentStatsParent.sortingOrder = _nextStatsParent.sortingOrder = depth + 1;
			}

			if (_glow != null && _glow.gameObject != null)
			{
				var canvas = _glow.GetComponent<Canvas>();

				if (canvas != null)
				{
					canvas.overrideSorting = true;
					canvas.sortingOrder = depth + 15;
				}
			}

			if (_shadowCanvas != null)
			{
				_shadowCanvas.sortingOrder = depth + 8;
			}
		}

		//-------------------------------------------------------------------------------------

		public void OnClickUpgrade()
		{
			// Upgrade type 0 is passed to Item.Upgrade for the single-step button.
			Upgrade( 0 );
		}

		//-------------------------------------------------------------------------------------

		public void OnClickUpgradeX10()
		{
			// Upgrade type 1 is passed to Item.Upgrade for the x10 button.
			Upgrade( 1 );
		}

		//-------------------------------------------------------------------------------------

		public void OnClickUpgradeMax()
		{
			// The checks run in order: subscription, then level cap, then the cost of one level.
			// Only after all three pass are the total cost and the reachable level computed for
			// the confirmation popup. Confirming calls Upgrade(2), which runs the level and
			// currency checks again.
			if (!GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic))
			{
				AlertManager.Instance.ShowAlert(_textSubscriptionRequired);
				return;
			}

			if (Item == null)
			{
				return;
			}

			if (Item.Level >= GearItem.GetMaxLvlOfItem())
			{
				AlertManager.Instance.ShowAlert(_textLowHeroLevel);
				return;
			}

			if (!CheckIfEnoughCurrency())
			{
				return;
			}

			int costOfTotalUpgrade;
			int maxLevelPossible;
			Item.CalculateItemUpgradeData(out costOfTotalUpgrade, out maxLevelPossible, true);

			PopupManager.Instance.ShowPopup(PopupType.ConfirmUpgradePopup, new QLConfirmUpgradePopupBehaviour.Parameters
			{
				ConfirmAction = () => Upgrade(2),
				Type = QLConfirmUpgradePopupBehaviour.Type.Gear,
				UpgradeCurrencyCost = costOfTotalUpgrade,
				LevelFrom = Item.Level,
				LevelTo = maxLevelPossible
			});
		}

		//-------------------------------------------------------------------------------------

		public void OnClickClose()
		{
			// Closes every open popup, not just this one, and unlike OnClickBack it does not go
			// through the animation check in CloseSelf.
			PopupManager.Instance.CloseAllPopups();
		}

		//-------------------------------------------------------------------------------------

		public void OnClickBack()
		{
			CloseSelf();
		}

		//-------------------------------------------------------------------------------------

		public override void CloseSelf()
		{
			// While an upgrade animation runs, close requests are dropped, so the popup stays open
			// until AnimationEnd clears the flag.
			if (_isAnimating)
			{
				return;
			}

			base.CloseSelf();
		}

		//-------------------------------------------------------------------------------------

		#endregion

		#region Protected_&_Private_Methods

		protected override void Awake()
		{
			// Subscribes before base.Awake runs. OnGameEvent also has a HeroInventoryChanged case,
			// which needs that event to reach it.
			ListenToEvents(GameEventType.ItemUpgradeStatus, GameEventType.LocalizationChanged);

			base.Awake();
		}

		//-------------------------------------------------------------------------------------

		protected override void UpdateLocalization()
		{
			_buttonUpgrade.UpdateContent(Lexicon.GetByTextTag(TAG_B_UPGRADE));
			_buttonUpgradeX10.UpdateContent(Lexicon.GetByTextTag(TAG_B_ITEM_UPGRADE_X10));
			_buttonUpgradeMax.UpdateContent(Lexicon.GetByTextTag(TAG_B_ITEM_UPGRADE_MAX));

			// The mega-success labels are optional in the prefab, but the button and cost label
			// references are required.
			_levelUpCost.text = Lexicon.GetByTextTag(TAG_I_LEVEL_UP_COST);

			if (_megaSuccessUpperText != null)
			{
				_megaSuccessUpperText.text = Lexicon.GetByTextTag(TAG_I_MEGA_SUCCESS_LINE_1);
			}

			if (_megaSuccessLowerText != null)
			{
				_megaSuccessLowerText.text = Lexicon.GetByTextTag(TAG_I_MEGA_SUCCESS_LINE_2);
			}

			base.UpdateLocalization();
		}

		//-------------------------------------------------------------------------------------

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ItemUpgradeStatus:
					if (this == null || this.Destroyed() || gameEvent.Parameter == null || _megaSuccessParent == null || _megaSuccessParent.Destroyed())
					{
						break;
					}

					// The bonus is always stored. The mega-success banner is shown only when a
					// Super result arrives while the animation is running; otherwise the value
					// just waits until the next Setup resets it.
					_upgradeStatus = (ItemUpgradeBonus)gameEvent.Parameter;
					if (_upgradeStatus == ItemUpgradeBonus.Super && _isAnimating)
					{
						_megaSuccessParent.SetActive(true);
						break;
					}
					break;
				case GameEventType.HeroInventoryChanged:
					if (this == null || this.Destroyed())
					{
						break;
					}

					// A rebuild during an animation is skipped, because AnimationEnd calls Setup
					// itself when it finishes.
					if (!_isAnimating)
					{
						Setup();
					}

					break;
			}

			base.OnGameEvent(gameEvent);
		}

		//-------------------------------------------------------------------------------------

		#endregion

		#region Screen_Setup_Methods

		//-------------------------------------------------------------------------------------

		private void Setup()
		{
			// A missing item is only logged. Each Setup step handles a null item by blanking its
			// widgets, and the stat and cost steps show defaults.
			_upgradeStatus = ItemUpgradeBonus.Unknown;

			if (Item == null)
			{
				Log.Message( MessageType.Error, "Item is null : id : " + _itemId );
			}

			_buttonExitParent.SetActive( true );

			SetupName();
			SetupQuality();
			SetupGoldAmount();
			SetupCurrencyAmount();
			SetupButtons();
			SetupCurrentStats();
			SetupNextStats();
			SetupCurrencyCostLabel();
			// Clears the difference labels after the stat labels are filled. Only AnimationEnd
			// fills them again, through SetupCurrentDifferences.
			ResetCurrentDifferences();
			SetupIcon();
			SetupSlot();
			SetupReforgePoints();
		}

		//-------------------------------------------------------------------------------------

		private void SetupReforgePoints()
		{
			// Reads the backing field directly; by this point Setup has already resolved Item.
			if (_item == null)
			{
				_reforgeNowPoints.text = string.Empty;
				_reforgeAfterPoints.text = string.Empty;

				return;
			}

			int currentReforgePoints = _item.ReforgePoints;
			// The "after" value comes from the equation for level + 1 with the item's potential
			// and boost level, not from the item itself.
			int nextReforgePoints = Equations.GetReforgePoints(_item.Potential, _item.Level + 1, _item.BoostLevel);

			_reforgeNowPoints.text = Lexicon.GetByTextTag(TAG_I_REFORGE_GEAR_VIGOR, string.Format(REFORGE_POINTS_FORMAT, StringFormatter.StatNumber(currentReforgePoints)));
			_reforgeAfterPoints.text = Lexicon.GetByTextTag(TAG_I_REFORGE_GEAR_VIGOR, string.Format(REFORGE_POINTS_FORMAT, StringFormatter.StatNumber(nextReforgePoints)));
		}

		//-------------------------------------------------------------------------------------

		private void SetupSlot()
		{
			_title.text = Item == null ? string.Empty : Lexicon.GetByTextTag(TAG_B_UPGRADE).ToUpperInvariant();
		}

		//-------------------------------------------------------------------------------------

		private void SetupName()
		{
			_itemName.text = Item == null ? string.Empty : Item.Name.ToUpper();
		}

		//-------------------------------------------------------------------------------------

		private void SetupQuality()
		{
			if (Item == null)
			{
				_itemQuality.text = string.Empty;
				_itemColorPalette.ColorIndex = 0;
				_itemColorPalette.updateColor();

				return;
			}

			_itemQuality.text = Lexicon.GetItemQuality(Item.Quality).ToUpperInvariant();
			_itemColorPalette.ColorIndex = Item.GetQualityColorIndex();
			_itemColorPalette.updateColor();
		}

		//-------------------------------------------------------------------------------------

		private void SetupCurrencyCostLabel()
		{
			// The cost shown is for the next single level only, abbreviated by
			// BigNumberSymbolicated.
			_etherniumCost.SetText(Item == null ? string.Empty : StringFormatter.BigNumberSymbolicated(Equations.GetNextLevelCost(Item.Level)));
		}

		//-------------------------------------------------------------------------------------

		private void SetupCurrentStats()
		{
			_currentLevel.text = Item == null ? string.Empty : string.Format(CURRENT_LEVEL_TEXT_FORMAT, Lexicon.GetByTextTag(TAG_I_ITEM_UPGRADE_POPUP_CURRENT_LEVEL).ToUpperInvariant(), Item.Level);

			for (int i = 0, count = _currentStats.Count; i < count; i++)
			{
				Stat stat = _currentStats[i];
				GearItem.StatType kind = stat.Kind;

				if (stat.Name != null)
				{
					stat.Name.text = Lexicon.GetStatShortcut(kind).ToUpperInvariant();
				}

				if (Item == null || !Item.HasStat(kind))
				{
					if (stat.Value != null)
					{
						stat.Value.text = DEFAULT_STAT_VALUE;
					}

					continue;
				}

				if (stat.Value != null)
				{
					// The value comes from the item at its current level; SetupNextStats uses the
					// next-level equation for the matching column.
					stat.Value.text = "+" + StringFormatter.StatNumber(Equations.GetCurrentItemStat(kind, Item));
				}
			}
		}

		//-------------------------------------------------------------------------------------

		private void SetupCurrentDifferences()
		{
			for (int i = 0, count = _currentStats.Count; i < count; i++)
			{
				Stat stat = _currentStats[i];
				GearItem.StatType kind = stat.Kind;

				if (Item == null || !Item.HasStat(kind))
				{
					if (stat.Difference != null)
					{
						stat.Difference.text = string.Empty;
					}

					continue;
				}

				if (stat.Difference != null)
				{
					// Gain is the current stat minus the snapshot at the same row index. For
					// example, 150 now after 130 before renders "[+20]".
					stat.Difference.text = string.Format(CURRENT_LEVEL_DIFFERENCE_FORMAT, StringFormatter.StatNumber(Equations.GetCurrentItemStat(kind, Item) - _statsBeforeUpgrade[i]));
				}
			}

			int power = (Item != null) ? Item.ReforgePoints : 0;
			// Overwrites the "now" reforge text set by SetupReforgePoints with the value plus its
			// gain. For example, 40 points after 35 shows 40 and [+5].
			_reforgeNowPoints.text = Lexicon.GetByTextTag(TAG_I_REFORGE_GEAR_VIGOR, string.Format(REFORGE_POINTS_DIFFERENCE_FORMAT, StringFormatter.StatNumber(power), power - _reforgePointsBeforeUpgrade));
		}

		//-------------------------------------------------------------------------------------

		private void ResetCurrentDifferences()
		{
			for (int i = 0, count = _currentStats.Count; i < count; i++)
			{
				Stat stat = _currentStats[i];
				if (stat.Difference != null)
				{
					stat.Difference.text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Rich-text color tags. {0} is the formatted point count and {1} the raw difference.
		/// </summary>
		private const string REFORGE_POINTS_FORMAT = "<color=#00DDFFFF>{0}</color>";
		private const string REFORGE_POINTS_DIFFERENCE_FORMAT = "<color=#00DDFFFF>{0}</color> <color=#A5E102FF>[+{1}]</color>";

		//-------------------------------------------------------------------------------------

		private void SetupNextStats()
		{
			// Shows the level number one above the current level, using the same format as the
			// current level line.
			_nextLevel.text = Item == null ? string.Empty : string.Format(CURRENT_LEVEL_TEXT_FORMAT, Lexicon.GetByTextTag(TAG_I_ITEM_UPGRADE_POPUP_NEXT_LEVEL).ToUpperInvariant(), Item.Level + 1);

			for (int i = 0, count = _nextStats.Count; i < count; i++)
			{
				Stat stat = _nextStats[i];
				GearItem.StatType kind = stat.Kind;

				if (stat.Name != null)
				{
					stat.Name.text = Lexicon.GetStatShortcut(kind).ToUpperInvariant();
				}

				if (Item == null || !Item.HasStat(kind))
				{
					if (stat.Value != null)
					{
						stat.Value.text = DEFAULT_STAT_VALUE;
					}

					continue;
				}

				if (stat.Value != null)
				{
					stat.Value.text = "+" + StringFormatter.StatNumber(Equations.GetNextItemLevelItemStat(kind, Item));
				}
			}
		}

		//-------------------------------------------------------------------------------------

		private void SetupGoldAmount()
		{
			_goldAmount.text = StringFormatter.BigNumberSymbolicated(GameMaster.World.Hero.Stats.Money.Basic);
		}

		//-------------------------------------------------------------------------------------

		private void SetupCurrencyAmount()
		{
			// Reads the owned amount of the upgrade-currency item from the configured template id.
			int tutorialEthernium = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
			
			_etherniumAmount.text = StringFormatter.BigNumberSymbolicated(tutorialEthernium);
		}

		//-------------------------------------------------------------------------------------

		private void SetupButtons()
		{
			// Every button is disabled for a missing item or one already at the level cap.
			if (Item == null || Item.Level >= GearItem.GetMaxLvlOfItem())
			{
				_buttonUpgrade.IsEnabled = false;
				_buttonUpgradeX10.IsEnabled = false;
				_buttonUpgradeMax.IsEnabled = false;

				return;
			}
			// With the not-enough-resources popup flag off, the buttons are disabled outright when
			// the owned currency is below the one-level cost. With it on, they stay enabled and
			// CheckIfEnoughCurrency decides at click time.
			if (!GameMaster.Flags.NotEnoughResourcesPopupEnabled)
			{
				int currentItemUpgradeCost = Equations.GetNextLevelCost(Item.Level);
				int currentOwnedCurrency = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.ItemUpgradeCurrencyTplId);

				if (currentOwnedCurrency <= 0)
				{
					_buttonUpgrade.IsEnabled = false;
					_buttonUpgradeX10.IsEnabled = false;
					_buttonUpgradeMax.IsEnabled = false;

					return;
				}

				if (currentOwnedCurrency < currentItemUpgradeCost)
				{
					_buttonUpgrade.IsEnabled = false;
					_buttonUpgradeX10.IsEnabled = false;
					_buttonUpgradeMax.IsEnabled = false;

					return;
				}
			}
			bool isActive = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
			_buttonUpgrade.IsEnabled = true;
			_buttonUpgradeX10.IsEnabled = true;
			// The max button needs an active Basic subscription, and its subscription icon shows
			// only when that subscription is inactive.
			_buttonUpgradeMax.IsEnabled = isActive;
			
			_buttonUpgradeMax.SetSubscriptionIcon(!isActive);
			_buttonUpgradeMax.gameObject.ChangeActive(true);

			if (_menuLayoutsGroup != null)
			{
				// Recomputes the horizontal layout at once, so that a newly activated max button
				// is placed correctly.
				_menuLayoutsGroup.CalculateLayoutInputHorizontal();
				_menuLayoutsGroup.SetLayoutHorizontal();
			}
		}
		//--------------------------------------------------------------------------------------------------------------

		private void SetupIcon()
		{
			// The big icon is created once under _iconParent and reused on later Show calls. Only
			// its item and depth are reapplied.
			if (_itemIcon == null)
			{
				_itemIcon = ResourceLoader.CreateBigIcon( _iconParent );
			}

			_itemIcon.SetItem( Item );
			_itemIcon.SetDepth( GetDepth() );
		}

		#endregion

		//--------------------------------------------------------------------------------------------------------------

		#region Actions

		private void Upgrade(int upgradeType)
		{
			if (Item == null)
			{
				return;
			}

			if (Item.Level >= GearItem.GetMaxLvlOfItem())
			{
				AlertManager.Instance.ShowAlert(_textLowHeroLevel);
				return;
			}

			if (!CheckIfEnoughCurrency())
			{
				return;
			}

			// Hides any banner left from the previous upgrade before the new request.
			_megaSuccessParent.Deactivate();
			Audio.PlaySound( "item_upgrade" );
			for (int i = 0, count = _currentStats.Count; i < count; i++)
			{
				Stat stat = _currentStats[i];
				GearItem.StatType kind = stat.Kind;
				if (!Item.HasStat(kind))
				{
					continue;
				}
				// Snapshot used later by SetupCurrentDifferences. It is taken before the animation
				// check below, so a click during an animation still refreshes it.
				_statsBeforeUpgrade[i] = Equations.GetCurrentItemStat(kind, Item);
			}
			if (_isAnimating)
			{
				return;
			}
			_reforgePointsBeforeUpgrade = Item.ReforgePoints;
			
			_receivedResponse = false;
			
			// Lifts the icon 10 above the popup while the upgrade runs. The next Setup call,
			// through SetupIcon, restores the popup depth.
			_itemIcon.SetDepth(GetDepth() + 10);
			Item.Upgrade(upgradeType, () =>
			{
				// If the popup is already destroyed, only the flag is set, so no destroyed widgets
				// are touched.
				if (this == null || this.Destroyed())
				{
					_receivedResponse = true;
					return;
				}
				
				_receivedResponse = true;
				// Ends the loading block that AnimationEnd starts when the animation finishes
				// before the response arrives.
				InputBlocker.EndBlocking( BlockGroup.Loading );
				if (!_isAnimating)
				{
					Setup();
				}
				// If the animation is still running, this call does nothing and AnimationEnd
				// raises the unfreeze event instead.
				UnfreezeStats();
			}, AnimateCallback );
		}

		//-------------------------------------------------------------------------------------

		private bool CheckIfEnoughCurrency()
		{
			// Checks only the cost of one level, even for the x10 and max upgrades. Item must be
			// non-null, which every caller checks first.
			int upgradeCost = Equations.GetNextLevelCost(Item.Level);

			if (!HeroActivity.HasEnoughItems(GameMaster.World.Config.ItemUpgradeCurrencyTplId, upgradeCost))
			{
				return false;
			}

			return true;
		}

		//--------------------------------------------------------------------------------------------------------------

		private void AnimateCallback()
		{
			if (this == null || this.Destroyed() || _animator == null || _animator.Destroyed())
			{
				// Without a live popup or animator no animation will follow, so the response flag
				// is set.
				_receivedResponse = true;
				return;
			}
			
			_animator.SetTrigger( ANIMATOR_TRIGGER_NAME );
			_isAnimating = true;
			_buttonExitParent.SetActive( false );
			_buttonUpgradeMax.IsEnabled = false;
			_buttonUpgrade.IsEnabled = false;
			_buttonUpgradeX10.IsEnabled = false;
			// Paired with the StatsUpdateUnfreeze event raised in UnfreezeStats.
			GameMaster.Events.Rise(GameEventType.StatsUpdateFreeze);
		}

		//-------------------------------------------------------------------------------------

		private void AnimationEnd()
		{
			// Setup clears the differences first. If the response is still pending, they stay
			// empty and loading input is blocked until the response callback ends the block;
			// otherwise the gains are filled in.
			Setup();
			_isAnimating = false;

			if (!_receivedResponse)
			{
				ResetCurrentDifferences();
				InputBlocker.StartBlocking(BlockGroup.Loading);
			}
			else
			{
				SetupCurrentDifferences();
			}

			UnfreezeStats();
		}
		
		//-------------------------------------------------------------------------------------

		private void UnfreezeStats()
		{
			// Called from both the response callback and AnimationEnd, so the event is raised by
			// whichever of the two finishes last. For example, if the response arrives
			// mid-animation, its call is skipped and AnimationEnd's call raises the event.
			if (_receivedResponse && !_isAnimating)
			{
				GameMaster.Events.Rise( GameEventType.StatsUpdateUnfreeze );
			}
		}

		#endregion

		//--------------------------------------------------------------------------------------------------------------

		#region Particles

		//--------------------------------------------------------------------------------------------------------------

		private void ResetParticles()
		{
			// Clears and stops the particle system including its children, and hides the
			// mega-success banner.
			_particles.Clear(true);
			_particles.Stop(true);
			_megaSuccessParent.SetActive(false);
		}

		//--------------------------------------------------------------------------------------------------------------

		private void EmitParticles()
		{
			_particles.Clear(true);
			_particles.Play(true);
		}

		#endregion

		//--------------------------------------------------------------------------------------------------------------
	}
}
