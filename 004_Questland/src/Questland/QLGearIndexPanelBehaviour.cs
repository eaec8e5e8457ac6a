/*
 * Builds a paged gear index panel with one page per equip slot or orb stat. Each page is a grid
 * data entry with its own layout marker. Only two grid views exist: Preload supplies them and
 * creates the page data, and SetInUse moves them into the scroll view. On each Update while in use
 * they are reassigned to the two nearest pages and moved onto those pages' markers. Leaving a page
 * records its discovered items as seen, both in ItemsIndex and in the saved per-type seen list,
 * then raises ItemsIndexSeenChanged so the tab and icon badges re-evaluate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

public class ButtonsBadgeSpawner : MonoBehaviour
{
	[SerializeField]
	private GameObject _badgeTemplate;

	[SerializeField]
	private GameObject[] _targets;

	/// <summary>
	/// The clone is parented with world position kept, then its local position is overwritten so it
	/// sits at the same offset from its target as the template does from its own parent. Copying
	/// the name drops the "(Clone)" suffix Unity adds.
	/// </summary>
	private void Awake()
	{
		GameObject[] targets = _targets;
		foreach (GameObject gameObject in targets)
		{
			GameObject obj = Object.Instantiate(_badgeTemplate, gameObject.transform, true);
			obj.transform.localPosition = _badgeTemplate.transform.localPosition;
			obj.name = _badgeTemplate.name;
		}
	}
}

namespace Questland
{
	public class ItemsIndexButton : MonoBehaviour
	{
		public Button Button;
		public TextMeshProUGUI Label;
	}
	public class ItemsIndexGridsCollection
	{
		private readonly List<QLItemsIndexGrid> _items = new List<QLItemsIndexGrid>();
		/// <summary>
		/// -1 means no grid has been shown yet in that slot.
		/// </summary>
		private int _firstActive = -1;
		private int _secondActive = -1;

		public int Length => _items.Count;

		public QLItemsIndexGrid this[int index] => _items[index];

		public void Add(QLItemsIndexGrid newGrid)
		{
			_items.Add(newGrid);
		}

		/// <summary>
		/// Both indices are checked first, and either one being out of range makes the call do
		/// nothing. Each slot that changed hides its old grid, unless that grid is still active in
		/// the other slot, then shows the new one. Example: active (0,1), call (1,2): grid 0 is
		/// hidden and first becomes 1; the old second, 1, now equals first, so it stays shown while
		/// 2 is shown.
		/// </summary>
		public void SetNewActive(int indexFirst, int indexSecond)
		{
			if (indexFirst < 0 || indexFirst >= _items.Count)
			{
				GLog.Warning("First index has invalid value: " + indexFirst);
				return;
			}
			if (indexSecond < 0 || indexSecond >= _items.Count)
			{
				GLog.Warning("Second index has invalid value: " + indexSecond);
				return;
			}
			// A pure swap of the two indices keeps the same two grids visible, so only the
			// bookkeeping changes.
			if (_firstActive == indexSecond && _secondActive == indexFirst)
			{
				_firstActive = indexFirst;
				_secondActive = indexSecond;
				return;
			}
			if (_firstActive != indexFirst)
			{
				if (_firstActive != indexSecond && _firstActive != -1)
				{
					GetItem(_firstActive).ShowContent(false);
				}
				_firstActive = indexFirst;
				GetItem(_firstActive).ShowContent(true);
			}
			if (_secondActive != indexSecond)
			{
				// This compares against the already updated first index, so a grid that just moved
				// from second to first is not hidden.
				if (_firstActive != _secondActive && _secondActive != -1)
				{
					GetItem(_secondActive).ShowContent(false);
				}
				_secondActive = indexSecond;
				GetItem(_secondActive).ShowContent(true);
			}
		}

		/// <summary>
		/// Both indices must already be set by SetNewActive, because -1 is not a valid list index.
		/// </summary>
		public void ForceRefresh()
		{
			GetItem(_firstActive).ShowContent(true);
			GetItem(_secondActive).ShowContent(true);
		}

		public QLItemsIndexGrid GetItem(int index)
		{
			return _items[index];
		}
	}
	public class ItemsIndexPointsBar : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _pointsText;

		public void SetPoints(int points)
		{
			_pointsText.text = points.ToString();
		}
	}
	public class ItemsIndexGridData
	{
		public ItemsIndexType IndexType;
		public GearItem.EquipSlot ItemSlot;
		public GearItem.StatType OrbSlot;
		public RectTransform Marker;

		public void SetupForItems(GearItem.EquipSlot itemType)
		{
			IndexType = ItemsIndexType.Items;
			ItemSlot = itemType;
		}

		public void SetupForOrbs(GearItem.StatType orbType)
		{
			IndexType = ItemsIndexType.Orbs;
			OrbSlot = orbType;
		}

		/// <summary>
		/// Orb pages map to the Orb slot with their stat, and item pages map to their slot with
		/// StatType.None. For example, an Attack orb page gives (Orb, Attack).
		/// </summary>
		public WearableType GetWearableType()
		{
			GearItem.EquipSlot equipSlot = ((IndexType == ItemsIndexType.Orbs) ? GearItem.EquipSlot.Orb : ItemSlot);
			GearItem.StatType orbType = ((IndexType == ItemsIndexType.Items) ? GearItem.StatType.None : OrbSlot);
			return WearableTypeHelper.GetIndexType(equipSlot, orbType);
		}
	}
	public class QLGearIndexPanelBehaviour : GenericPanel
	{
		[SerializeField]
		private GameObject _itemsCollectionMarker;

		[SerializeField]
		private Transform _itemsCollectionParent;

		[SerializeField]
		private Transform _itemsMarkersParent;

		[SerializeField]
		private ScrollRectEx _scroll;

		[SerializeField]
		private ScrollRectSnap _snap;

		[SerializeField]
		private List<Image> _menuHovers;

		[SerializeField]
		private ItemsIndexType _indexType;

		[SerializeField]
		private ScrollRectSnap _bottomMenuSnap;

		[SerializeField]
		private Sprite[] _tabImages;

		[SerializeField]
		private Button[] _buttons;

		/// <summary>
		/// Page index used for the menu hovers, seen marking and tab jumps. It must match positions
		/// in _gridsDatas.
		/// </summary>
		private int _currentPageIndex;

		private bool _wasItemsCreated;

		/// <summary>
		/// The two grid views are reused for every page and swap roles as the scroll moves.
		/// </summary>
		private QLItemsIndexGrid _currentGrid;

		private QLItemsIndexGrid _secondGrid;

		private bool _isInUse;

		/// <summary>
		/// Page order here is creation order, and it indexes the menu hovers, buttons and tab
		/// images alike.
		/// </summary>
		private List<ItemsIndexGridData> _gridsDatas = new List<ItemsIndexGridData>();

		protected override void Awake()
		{
			base.Awake();
			_snap.OnDragEndEvent += SnapOnOnDragEndEvent;
			_snap.OnDragStartEvent += SnapOnOnDragStartEvent;
			_itemsCollectionMarker.gameObject.SetActive(false);
		}

		/// <summary>
		/// The i-th menu hover's "BadgeNew" child is paired with the i-th page, so the hovers must
		/// be in page order and no more numerous than the pages. Each badge re-runs its delegate on
		/// ItemsIndexSeenChanged, comparing that type's saved seen list with the discovered items.
		/// </summary>
		private void SetupBadges()
		{
			ItemsIndex itemsClass = Di.Resolve<ItemsIndex>();
			itemsClass.IntializeItemsIndexSeenItemsType();
			Transform[] array = _menuHovers.Select((Image x) => x.gameObject.transform.Find("BadgeNew")).ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				Transform parent = array[i];
				WearableType indexType = _gridsDatas[i].GetWearableType();
				// Outside production, any discovered ids missing from the saved seen list are
				// logged.
				if (!GameplaySettings.IsProd())
				{
					HashSet<uint> discoveredItems = itemsClass.GetDiscoveredItems(indexType);
					List<uint> items = GameplaySettings.ItemsIndexSeenItemsType.Get()[indexType];
					HashSet<uint> hashSet = new HashSet<uint>(discoveredItems);
					hashSet.ExceptWith(items);
					if (hashSet.Count > 0)
					{
						StringBuilder stringBuilder = new StringBuilder();
						stringBuilder.Append("[INDEX] found unseen index of type: ");
						stringBuilder.Append(indexType);
						stringBuilder.Append(": ");
						foreach (uint item in hashSet)
						{
							stringBuilder.Append(item);
							stringBuilder.Append(", ");
						}
						GLog.Info(stringBuilder.ToString());
					}
				}
				QLBadge.CreateBadge(new QLBadge.Config
				{
					Parent = parent,
					Events = new HashSet<GameEventType>
					{
						GameEventType.ItemsIndexSeenChanged
					},
					NewTextDelegate = () => itemsClass.HasNewItems(GameplaySettings.ItemsIndexSeenItemsType.Get()[indexType], itemsClass.GetDiscoveredItems(indexType))
				}, null);
			}
		}

		/// <summary>
		/// Must run before SetInUse, because it provides both grids and creates the pages on first
		/// use.
		/// </summary>
		public void Preload(QLItemsIndexGrid grid1, QLItemsIndexGrid grid2)
		{
			_currentGrid = grid1;
			_secondGrid = grid2;
			Initialize();
			NavigateToTab(0, instant: true);
			UpdateActiveScreens(force: true);
		}

		private void SnapOnOnDragStartEvent()
		{
		}

		private void SnapOnOnDragEndEvent(Transform snapTransform)
		{
			OnIndexChanged();
		}

		/// <summary>
		/// newIndex only decides whether the previous page is marked as seen; the stored page index
		/// is read back from the snap.
		/// </summary>
		private void SetNewCurrentIndex(int newIndex)
		{
			if (_currentPageIndex != -1 && newIndex != _currentPageIndex)
			{
				MarkCurrentTabAsSeend();
			}
			_currentPageIndex = _snap.GetCurrentIndex();
		}

		public void MarkCurrentTabAsSeend()
		{
			if (_currentPageIndex != -1)
			{
				UpdateSeenItems(_currentPageIndex);
				UpdateSeenTabs(_currentPageIndex);
			}
		}

		/// <summary>
		/// Called when a drag ends, so the seen marking, bottom menu, grids and hovers all follow
		/// the page the snap settled on.
		/// </summary>
		private void OnIndexChanged()
		{
			SetNewCurrentIndex(_snap.GetCurrentIndex());
			_bottomMenuSnap.Snap(_currentPageIndex, false);
			UpdateActiveScreens(force: true);
			UpdateMenu();
		}

		/// <summary>
		/// Merges the page's discovered ids into the saved seen list for its type, removing
		/// duplicates through a HashSet. Example: seen [1,2] and discovered {2,3} give {1,2,3}.
		/// </summary>
		private void UpdateSeenTabs(int pageIndex)
		{
			if (pageIndex == -1)
			{
				return;
			}
			ItemsIndexGridData currentData = _gridsDatas[pageIndex];
			WearableType wearableType = currentData.GetWearableType();
			ItemsIndex itemsClass = Di.Resolve<ItemsIndex>();
			itemsClass.IntializeItemsIndexSeenItemsType();
			GameplaySettings.ItemsIndexSeenItemsType.Modify((Dictionary<WearableType, List<uint>> x) =>
			{
				HashSet<uint> seen = new HashSet<uint>(x[wearableType]);
				seen.UnionWith(itemsClass.GetDiscoveredItems(wearableType));
				x[wearableType] = seen.ToList();
				return x;
			});
			GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
		}

		/// <summary>
		/// Pages whose wearable type is the enum default are skipped. Otherwise the discovered
		/// items are marked seen and both grids refresh their icon badges.
		/// </summary>
		private void UpdateSeenItems(int prevIndex)
		{
			if (prevIndex >= 0 && _gridsDatas != null && _gridsDatas.Count > 0)
			{
				ItemsIndexGridData itemsIndexGridData = _gridsDatas[prevIndex];
				WearableType wearableType = itemsIndexGridData.GetWearableType();
				if (wearableType == default(WearableType))
				{
					return;
				}
				ItemsIndex itemsClass = Di.Resolve<ItemsIndex>();
				itemsClass.MarkItemsAsSeen(itemsClass.GetDiscoveredItems(wearableType));
				GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
				_currentGrid.RefreshItemsIconsBadges();
				_secondGrid.RefreshItemsIconsBadges();
			}
		}

		public void Update()
		{
			TryUpdateActiveScreens();
			UpdateGridsPositions();
		}

		public void LateUpdate()
		{
		}

		private void TryUpdateActiveScreens()
		{
			if (_isInUse)
			{
				UpdateActiveScreens(force: true);
			}
		}

		/// <summary>
		/// Asks the snap for the two nearest pages. If a grid already shows the page the other one
		/// needs, the references are swapped so that grid keeps its content. Example: current shows
		/// 2 and second shows 3, then nearest becomes (3,4): the grids swap and only one is set up
		/// for page 4. force only skips the early return; SetupTab still runs just for grids whose
		/// page differs.
		/// </summary>
		private void UpdateActiveScreens(bool force = false)
		{
			_snap.GetNearestScreens(out var index, out var secondIndex);
			if (index < 0 || secondIndex < 0 || index >= _gridsDatas.Count || secondIndex >= _gridsDatas.Count)
			{
				return;
			}
			ItemsIndexGridData firstData = _gridsDatas[index];
			ItemsIndexGridData secondData = _gridsDatas[secondIndex];
			if (firstData == _secondGrid.CurrentData || secondData == _currentGrid.CurrentData)
			{
				QLItemsIndexGrid currentGrid = _currentGrid;
				_currentGrid = _secondGrid;
				_secondGrid = currentGrid;
			}
			if (firstData == _currentGrid.CurrentData && secondData == _secondGrid.CurrentData && !force)
			{
				return;
			}
			if (_currentGrid.CurrentData != firstData)
			{
				SetupTab(_currentGrid, firstData);
			}
			if (_secondGrid.CurrentData != secondData)
			{
				SetupTab(_secondGrid, secondData);
			}
		}

		/// <summary>
		/// The current page's hover image is turned off, and every other page's hover is turned on.
		/// </summary>
		private void UpdateMenu()
		{
			for (int i = 0; i < _menuHovers.Count; i++)
			{
				_menuHovers[i].enabled = i != _currentPageIndex;
			}
		}

		/// <summary>
		/// Each enable jumps instantly back to the first page.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			NavigateToTab(0, instant: true);
			UpdateActiveScreens(force: false);
		}

		/// <summary>
		/// Pages, badges and button labels are created only once, because _gridsDatas is appended
		/// to and never cleared.
		/// </summary>
		private void Initialize()
		{
			if (!_wasItemsCreated)
			{
				if (_indexType == ItemsIndexType.Items)
				{
					CreateItems();
				}
				else
				{
					CreateOrbs();
				}
				SetupBadges();
				SetupButtonsNames();
				_wasItemsCreated = true;
			}
		}

		/// <summary>
		/// Button i is labelled with page i's localized slot or orb name in upper case. A button
		/// without text is skipped with a warning.
		/// </summary>
		private void SetupButtonsNames()
		{
			for (int i = 0; i < _buttons.Length; i++)
			{
				GameObject gameObject = _buttons[i].gameObject;
				TextMeshProUGUI componentInChildren = gameObject.GetComponentInChildren<TextMeshProUGUI>();
				if (componentInChildren == null)
				{
					GLog.Warning("[GearIndex] Could not find buttons text");
					continue;
				}
				ItemsIndexGridData itemsIndexGridData = _gridsDatas[i];
				string text = ((itemsIndexGridData.IndexType != ItemsIndexType.Items) ? Lexicon.GetOrbType(itemsIndexGridData.OrbSlot) : Lexicon.GetEquipSlot(itemsIndexGridData.ItemSlot));
				componentInChildren.text = text.ToUpper();
			}
		}

		private void UpdateGridsPositions()
		{
			if (_isInUse)
			{
				UpdateGrid(_currentGrid);
				UpdateGrid(_secondGrid);
			}
		}

		/// <summary>
		/// Copies the marker's world position, so the grid tracks its page while the content
		/// scrolls.
		/// </summary>
		private void UpdateGrid(QLItemsIndexGrid grid)
		{
			if (!(grid == null) && grid.CurrentData != null)
			{
				grid.transform.position = grid.CurrentData.Marker.transform.position;
			}
		}

		/// <summary>
		/// This call order fixes the page order that the tab images, buttons and menu hovers must
		/// follow.
		/// </summary>
		private void CreateItems()
		{
			CreateGridItem(GearItem.EquipSlot.MainHand);
			CreateGridItem(GearItem.EquipSlot.OffHand);
			CreateGridItem(GearItem.EquipSlot.Head);
			CreateGridItem(GearItem.EquipSlot.Chest);
			CreateGridItem(GearItem.EquipSlot.Hands);
			CreateGridItem(GearItem.EquipSlot.Legs);
			CreateGridItem(GearItem.EquipSlot.Amulet);
			CreateGridItem(GearItem.EquipSlot.Ring);
			CreateGridItem(GearItem.EquipSlot.Talisman);
		}

		private void CreateOrbs()
		{
			CreateGridItemOrb(GearItem.StatType.Health);
			CreateGridItemOrb(GearItem.StatType.Attack);
			CreateGridItemOrb(GearItem.StatType.Defence);
		}

		private void CreateGridItem(GearItem.EquipSlot slot)
		{
			ItemsIndexGridData itemsIndexGridData = new ItemsIndexGridData();
			itemsIndexGridData.SetupForItems(slot);
			itemsIndexGridData.Marker = CreateMarker(slot.ToString());
			_gridsDatas.Add(itemsIndexGridData);
		}

		private void CreateGridItemOrb(GearItem.StatType type)
		{
			ItemsIndexGridData itemsIndexGridData = new ItemsIndexGridData();
			itemsIndexGridData.SetupForOrbs(type);
			itemsIndexGridData.Marker = CreateMarker(type.ToString());
			_gridsDatas.Add(itemsIndexGridData);
		}

		/// <summary>
		/// The template is deactivated in Awake, so each clone is activated explicitly. Parenting
		/// without keeping world position places it by local layout under the marker parent. The
		/// cast requires the template to carry a RectTransform.
		/// </summary>
		private RectTransform CreateMarker(string name)
		{
			GameObject obj = Object.Instantiate(_itemsCollectionMarker, _itemsMarkersParent, worldPositionStays: false);
			obj.name = "_" + name + "Marker";
			obj.SetActive(value: true);
			return (RectTransform)obj.transform;
		}

		/// <summary>
		/// Activates the grid, fills it for the page's slot or orb, snaps it onto the marker and
		/// refreshes its badges.
		/// </summary>
		private void SetupTab(QLItemsIndexGrid tab, ItemsIndexGridData gridData)
		{
			tab.gameObject.SetActive(value: true);
			tab.CurrentData = gridData;
			if (gridData.IndexType == ItemsIndexType.Items)
			{
				tab.SetupForItems(gridData.ItemSlot);
			}
			else
			{
				tab.SetupForOrbs(gridData.OrbSlot);
			}
			tab.transform.position = gridData.Marker.transform.position;
			tab.ShowContent(active: true);
			// The page's position in _gridsDatas selects its title sprite, so _tabImages needs one
			// entry per page.
			int index = _gridsDatas.IndexOf(gridData);
			Sprite title = _tabImages[index];
			tab.SetupTitle(title);
			tab.RefreshItemsIconsBadges();
		}

		public void GoToCollection(int equipSlot)
		{
			NavigateToTab(equipSlot);
		}

		/// <summary>
		/// The index is bounded by the scroll content's child count. Any jump of more than one page
		/// is made instant; for example, going from page 0 to 5 skips the animation. The bottom
		/// menu always animates.
		/// </summary>
		private void NavigateToTab(int index, bool instant = false)
		{
			if (index >= 0 && index < _scroll.content.childCount)
			{
				if (Mathf.Abs(index - _currentPageIndex) > 1)
				{
					instant = true;
				}
				SetNewCurrentIndex(index);
				_snap.Snap(index, instant);
				_bottomMenuSnap.Snap(index, false);
			}
		}

		/// <summary>
		/// Turning it on reparents both grids into the scroll, resets the scroll to its start, then
		/// assigns the grids and places them at once. Turning it off only stops the per-Update
		/// work.
		/// </summary>
		public void SetInUse(bool isInUse)
		{
			_isInUse = isInUse;
			if (isInUse)
			{
				AdoptTab(_currentGrid);
				AdoptTab(_secondGrid);
				_scroll.horizontalNormalizedPosition = 0f;
				UpdateActiveScreens(force: true);
				UpdateGridsPositions();
			}
		}

		/// <summary>
		/// With sizeDelta zero, the rect's size equals the span between its anchors inside the new
		/// parent.
		/// </summary>
		private void AdoptTab(QLItemsIndexGrid tab)
		{
			tab.transform.SetParent(_itemsCollectionParent, worldPositionStays: false);
			((RectTransform)tab.transform).sizeDelta = Vector2.zero;
			tab.SetParentScroll(_scroll, _snap);
		}

		[System.Serializable]
		private class Title
		{
			public string Name;
			public Sprite Image;
		}
	}
}
