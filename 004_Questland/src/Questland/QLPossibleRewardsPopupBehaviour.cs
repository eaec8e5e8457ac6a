/*
 * Shows a list of possible reward items. The first few go to large highlighted slots that show
 * name, quality and potential; the rest go into a scrolling grid of icons. Drop-rate details
 * appear when a global flag allows them and the config provides them. Tapping any icon opens that
 * item's own popup.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
	/// <summary>
	/// Large slot for one item; a null item blanks every text and hides the icon.
	/// </summary>
	public class HighlightedItemSlotBehaviour : MonoBehaviour
	{
		#region Fields

		[SerializeField] private TextMeshProUGUI _labelPotential;
		[SerializeField] private TextMeshProUGUI _nameLabel;
		[SerializeField] private TextMeshProUGUI _quality;
		[SerializeField] private UUITextMeshProColorPalette _qualityColor;
		[SerializeField] private RectTransform _itemIconParent;

		private GearItem _item;

		private QLItemIcon _itemIconBehaviour;

		#region LifeCycle

		#region Inspector

		#endregion
		#endregion
		/// <summary>
		/// Each part handles a null item separately, so calling Setup with null clears the slot.
		/// </summary>
		public void Setup(GearItem item)
		{
			_item = item;

			SetupItemIcon();
			SetupItemQuality();
			SetupItemPotential();
			SetupItemName();
		}

		private void SetupItemName()
		{
			if (null == _item)
			{
				_nameLabel.text = string.Empty;
				return;
			}

			_nameLabel.text = _item.Name.ToUpper();
		}

		private void SetupItemQuality()
		{
			if (null == _item)
			{
				_quality.text = string.Empty;
				return;
			}

			_quality.text = Lexicon.GetItemQuality(_item.Quality);
			
			// The colour palette needs updateColor after the index changes for the new colour to
			// show.
			_qualityColor.ColorIndex = _item.GetQualityColorIndex();
			
			_qualityColor.updateColor();
		}

		private void SetupItemPotential()
		{
			if (null == _item)
			{
				_labelPotential.text = string.Empty;
				return;
			}

			// For an item part with a combine item, the potential shown is the combined item's,
			// not the part's.
			_labelPotential.text = string.Format("{0}: <color=#FFCE2F>{1}</color>",Lexicon.GetByTextTag("I_POTENTIAL"), _item.IsPart && null != _item.ShardCombineItem ? _item.ShardCombineItem.Potential: _item.Potential);
		}
		
		private void SetupItemIcon()
		{
			if (null == _item)
			{
				_itemIconParent.gameObject.Deactivate();
				return;
			}
			
			// A failed icon spawn hides the icon area instead of leaving it empty.
			QLItemIcon icon = GetIcon();

			if (null == icon)
			{
				_itemIconParent.gameObject.Deactivate();
				return;
			}

			var config = new QLItemIcon.Config
			{
				Item = _item,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
				                   QLItemIcon.RemovableElement.Price |
				                   QLItemIcon.RemovableElement.Level |
				                   QLItemIcon.RemovableElement.New |
				                   QLItemIcon.RemovableElement.Stats,
				OnItemSelected = (l => { _item.ShowPopup(); }),
				HoldActionEnabled = true,
				ColliderEnabled = true,
				IconSize = (int)_itemIconParent.sizeDelta.x
			};

			_itemIconParent.gameObject.Activate();
			icon.Set(config);
		}

		/// <summary>
		/// Spawns the icon on first use and reuses it afterwards; a failed spawn is not cached, so
		/// the next call tries again.
		/// </summary>
		private QLItemIcon GetIcon()
		{
			if (null != _itemIconBehaviour)
			{
				return _itemIconBehaviour;
			}

			QLItemIcon spawnedIcon = ResourceLoader.CreateIcon(_itemIconParent);

			if (null == spawnedIcon)
			{
				Log.Message(MessageType.Error, "Spawned icon is null");
				return null;
			}

			_itemIconBehaviour = spawnedIcon;

			return spawnedIcon;
		}
		#endregion
	}

	public class QLPossibleRewardsPopupBehaviour : GenericPopupBehaviour
	{
		#region Fields

		[SerializeField] private RectTransform _highlightedParent;
		/// <summary>
		/// Items at an index below this value go to highlighted slots, and the rest go to the grid.
		/// </summary>
		[SerializeField] private int _amountOfHighlightedItems;
		[SerializeField] private List<HighlightedItemSlotBehaviour> _highlightedSlots;
		[SerializeField] private QLLoopGrid _grid;
		[SerializeField] private QLContentHeightFitter _contentFitter;

		[Header("Drop rates information")]
		[SerializeField]
		private UUIDropRateInfo _dropRateInfo;
		
		private Config _config;

		/// <summary>
		/// Icon size used for grid icons; highlighted icons take their size from their parent
		/// instead.
		/// </summary>
		[SerializeField] private int _itemIconSize = 100;

		private static bool isHacked;
		#endregion
		#region LifeCycle

		#region Funcs

		/// <summary>
		/// Hooks the grid's create, update and layout callbacks before the base setup.
		/// </summary>
		protected override void Awake()
		{
			_grid.OnGridItemCreateDelegate += OnCreateItemIcon;
			_grid.OnUpdateGridItemDelegate += OnUpdateGridIcon;
			_grid.OnPositionsSetDelegate += OnPositionsSetDelegate;
			
			base.Awake();
		}

		/// <summary>
		/// Refits the content height whenever the grid lays out its items.
		/// </summary>
		private void OnPositionsSetDelegate()
		{
			if (this.Destroyed())
			{
				return;
			}
			
			_contentFitter.Refresh();
		}
		#endregion
		#region Inspector

		#endregion
		#endregion
		#region Public methods

		public override TweenBase Show(object parameter)
		{
			_config = parameter as Config;

			Setup();
			
			return base.Show(parameter);
		}

		/// <summary>
		/// Every highlighted slot is hidden first, then only the used ones are shown. An empty or
		/// missing list returns right after that. Example: with 3 highlighted and 5 items, indices
		/// 0–2 go to slots and 3–4 to the grid. A null item is skipped but still uses up its index.
		/// Items beyond the slot list's length are dropped.
		/// </summary>
		private void Setup()
		{
			DisableAll();
			
			if (null == _config || null == _config.ItemsToDisplay || _config.ItemsToDisplay.Count <= 0)
			{
				return;
			}
			
			_grid.RemoveAllGridItems();

			int count = _config.ItemsToDisplay.Count;
			
			for (int i = 0; i < count; i++)
			{
				GearItem item = _config.ItemsToDisplay[i];
				
				if (null == item)
				{
					continue;
				}
				
				if (i >= _amountOfHighlightedItems)
				{
					_grid.AddGridItem(item);
					continue;
				}
				
				HighlightedItemSlotBehaviour slot = GetHighlightedSlot(i);
				
				if (null == slot)
				{
					continue;
				}
				
				slot.gameObject.Activate();
				slot.Setup(item);
			}

			_grid.Reposition();
			_contentFitter.Refresh();
			
			SetupDropRates();
		}

		/// <summary>
		/// Drop rates need both the global flag and data in the config; otherwise the panel is
		/// hidden.
		/// </summary>
		private void SetupDropRates()
		{
			if (!GameMaster.Flags.DropRates)
			{
				DisableDropRateInfo();
				return;
			}
			if (_config.dropRates == null)
			{
				DisableDropRateInfo();
				return;
			}
			
			_dropRateInfo.Setup(_config.dropRates);
		}

		private void DisableDropRateInfo()
		{
			if (null == _dropRateInfo)
			{
				return;
			}
			
			_dropRateInfo.gameObject.ChangeActive(false);
		}


		#endregion
		#region Protected methods
		#endregion
		#region Private methods
		private void DisableAll()
		{
			foreach (HighlightedItemSlotBehaviour slot in _highlightedSlots.Each())
			{
				slot.gameObject.Deactivate();
			}
		}

		private HighlightedItemSlotBehaviour GetHighlightedSlot(int i)
		{
			if (i >= _highlightedSlots.Count)
			{
				return null;
			}
			
			return _highlightedSlots[i];
		}

		/// <summary>
		/// Every grid icon is created under the grid's own transform.
		/// </summary>
		private MonoBehaviour OnCreateItemIcon()
		{
			return ResourceLoader.CreateIcon(_grid.transform);
		}

		/// <summary>
		/// The grid reuses icons, so each update rebuilds the config for the item now assigned to
		/// that icon. A non-GearItem hides the icon.
		/// </summary>
		private void OnUpdateGridIcon(object item, MonoBehaviour behaviour, int slotindex)
		{
			QLItemIcon icon = behaviour as QLItemIcon;

			if (null == icon)
			{
				GLog.Warning("cant cast given item to QLItemIcon");
				return;
			}

			GearItem gearItem = item as GearItem;

			if (null == gearItem)
			{
				GLog.Warning("cant cast given item to Gear Item");
				icon.gameObject.Deactivate();
				return;
			}
			
			icon.gameObject.Activate();

			var config = new QLItemIcon.Config
			{
				Item = gearItem,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
				                   QLItemIcon.RemovableElement.Price |
				                   QLItemIcon.RemovableElement.Level |
				                   QLItemIcon.RemovableElement.New |
				                   QLItemIcon.RemovableElement.Stats,
				OnItemSelected = (l => { gearItem.ShowPopup(); }),
				HoldActionEnabled = true,
				ColliderEnabled = true,
				IconSize = _itemIconSize
			};

			icon.Set(config);
		}

		#endregion
		#region Event handlers

		/// <summary>
		/// Hides through the manager using this popup's own type.
		/// </summary>
		public void OnClickClose()
		{
			PopupManager.Instance.HidePopup(PopupType);
		}
		
		#endregion
		#region Classes, enums, structs

		/// <summary>
		/// Passed as Show's parameter; any other type makes Setup show nothing.
		/// </summary>
		public class Config
		{
			public DropRatesData dropRates;
			public List<GearItem> ItemsToDisplay;
		}

		#endregion
	}
}
