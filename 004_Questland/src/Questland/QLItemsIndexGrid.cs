/*
 * Fills a loop grid with every indexed gear item of one equip slot, or every orb of one stat type,
 * and shows how many of them the player has discovered. A caller picks the content with
 * SetupForItems or SetupForOrbs. Both rebuild _items, push the items into the grid, update the
 * count and title labels, then scroll to the first discovered item not yet seen. The grid calls
 * CreateSlot to build frames and SetupComponent to bind an item to a frame. Selecting an icon
 * opens a popup whose callback, MarkAsSeen, records the item as seen and refreshes badges on every
 * created frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemsIndexGrid : ExtendedMonoBehaviour
    {
        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private QLIndexItemFrame _indexItemFrameTemplate;
        [SerializeField] private TMPro.TextMeshProUGUI _nameLabel;
        [SerializeField] private TMPContentWidthFitter _nameLabelFitter;
        [SerializeField] private TMPro.TextMeshProUGUI _countLabel;
        [SerializeField] private GameObject _contentGameObject;
        [SerializeField] private Image _titleImageLeft;
        [SerializeField] private Image _titleImageRight;
        [SerializeField] private ScrollRectEx _scroll;

        public static QLItemIcon.RemovableElement IconPoolType =
            QLItemIcon.RemovableElement.Enahance |
            QLItemIcon.RemovableElement.Price |
            QLItemIcon.RemovableElement.Selected |
            QLItemIcon.RemovableElement.Amount |
            QLItemIcon.RemovableElement.Frame |
            QLItemIcon.RemovableElement.Level |
            QLItemIcon.RemovableElement.New |
            QLItemIcon.RemovableElement.Stats;

        public ItemsIndexGridData CurrentData;


        /// <summary>
        /// Chooses which of _itemSlot or _orbSlot drives the content; the other keeps whatever
        /// value it last had.
        /// </summary>
        private ItemsIndexType _indexType;
        private GearItem.EquipSlot _itemSlot;
        private GearItem.StatType _orbSlot;
        /// <summary>
        /// Every frame CreateSlot has built, kept so RefreshItemsIconsBadges can reach all of them;
        /// entries are only ever added.
        /// </summary>
        private List<QLIndexItemFrame> _itemsFrames = new List<QLIndexItemFrame>();
        /// <summary>
        /// Items in display order; their indices are the grid positions that SetScrollPosition
        /// turns into rows.
        /// </summary>
        private GearItem[] _items;
        private List<long> _itemsIdsList;
        /// <summary>
        /// Template ID of the item whose popup was opened last, or -1 after MarkAsSeen has handled
        /// it; it starts at 0.
        /// </summary>
        private int _nextItemToSee;

        protected override void Awake()
        {
            // Wires the grid's slot factory and binder before Setup can add any items.
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetupComponent;
            base.Awake();
        }

        public void SetParentScroll(ScrollRectEx scroll, ScrollRectSnap snap)
        {
            _scroll.SetParentScroll(scroll);
            _scroll.SetParentSnap(snap);
        }

        /// <summary>
        /// Scrolls to the first item, in display order, that is discovered but missing from the
        /// stored seen list for this category; if there is none, the scroll stays where the rebuild
        /// put it.
        /// </summary>
        private void SetScrollPosition()
        {
            var itemsIndex = Di.Resolve<ItemsIndex>();
            var indexType = WearableTypeHelper.GetIndexType(_itemSlot, GearItem.StatType.Unknown);
            if (_indexType == ItemsIndexType.Orbs)
                indexType = WearableTypeHelper.GetIndexType(GearItem.EquipSlot.Glyphs, _orbSlot);
            var discoveredItems = itemsIndex.GetDiscoveredItems(indexType);
            // Taking these seen IDs out of the discovered set leaves only items the player has not
            // opened yet.
            var seenItems = GameplaySettings.ItemsIndexSeenItemsType.Get()[indexType];
            var discoveredItemsToScroll = new HashSet<uint>(discoveredItems);
            discoveredItemsToScroll.ExceptWith(seenItems);

            // cols is a float so that i / cols divides exactly before the int cast truncates it to
            // a row number.
            float cols = _grid.GetColumnsCount();
            float contentHeight = (int)(_items.Length / cols) * _grid.GetSlotHeight();

            for (int i = 0, e = _items.Length; i < e; i++)
            {
                var item = _items[i];
                if (!discoveredItemsToScroll.Contains(item.TemplateID))
                    continue;
                // Example: 10 items, 4 columns, slot height 100 gives contentHeight (int)2.5*100 =
                // 200; item 6 sits in row 1, itemY 100, position 0.5; item 9 sits in row 2,
                // position 0.
                float itemY = _grid.GetSlotHeight() * (int)(i / cols);
                // With fewer items than columns contentHeight is 0, so the division is avoided and
                // the view stays at the top.
                var normalizedPosition = contentHeight > 0 ? 1f - itemY / contentHeight : 1f;
                _scroll.verticalNormalizedPosition = normalizedPosition;
                break;
            }
        }

        public GearItem.EquipSlot GetSlot()
        {
            return _itemSlot;
        }

        /// <summary>
        /// Switches to gear mode for one equip slot and rebuilds; SetupForOrbs does the same for
        /// one orb stat type.
        /// </summary>
        public void SetupForItems(GearItem.EquipSlot itemType)
        {
            _indexType = ItemsIndexType.Items;
            _itemSlot = itemType;

            Setup();
        }

        public void SetupForOrbs(GearItem.StatType orbType)
        {
            _indexType = ItemsIndexType.Orbs;
            _orbSlot = orbType;

            Setup();
        }

        public void SetupTitle(Sprite sprite)
        {
            _titleImageLeft.sprite = sprite;
            _titleImageRight.sprite = sprite;
        }

        /// <summary>
        /// The rebuild must run first because SetScrollPosition reads the new _items and overrides
        /// the top position the rebuild sets.
        /// </summary>
        private void Setup()
        {
            _grid.RemoveAllGridItems();

            if (_indexType == ItemsIndexType.Items)
                PostponedSetupItems();
            else
                PostponedSetupOrbs();

            SetScrollPosition();
        }

        private void PostponedSetupItems()
        {
            ItemsIndex itemsIndexObject = Di.Resolve<ItemsIndex>();
            // Each matching template becomes a new item, sorted by Quality then TemplateID, both
            // descending; this order fixes the grid layout and the popup's browse list.
            _items = itemsIndexObject.AllItemsToIndex.Where(x => x.Slot == _itemSlot)
                .Select(x => GearItem.CreateItem(x.ID)).OrderByDescending(x => x.Quality).ThenByDescending(x => x.TemplateID).ToArray();
            foreach (GearItem gearItem in _items)
            {
                gearItem.TemplateIDAsID = true;
            }
            // Assigned only here, in the same order as _items; the popup receives it together with
            // a lookup from ID back to item.
            _itemsIdsList = _items.Select(x => (long)x.TemplateID).ToList();

            int seenItems = 0;

            _grid.RemoveAllGridItems();
            foreach (GearItem item in _items)
            {
                if (itemsIndexObject.HasBeenDiscovered(item.TemplateID))
                    ++seenItems;
                _grid.AddGridItem(item);
            }

            _scroll.verticalNormalizedPosition = 1;
            _grid.Reposition(true);
            // For example, 7 discovered out of 20 templates shows "7/20".
            _countLabel.text = seenItems + "/" + _items.Length;
            SetLabelText(Lexicon.GetEquipSlot(_itemSlot).ToUpper());
        }

        private void PostponedSetupOrbs()
        {
            ItemsIndex itemsIndexObject = Di.Resolve<ItemsIndex>();
            // Orbs are glyph-slot templates whose type GetOrbType infers from their stats.
            _items = itemsIndexObject.AllItemsToIndex.Where(x => x.Slot == GearItem.EquipSlot.Glyphs && GetOrbType(x) == _orbSlot)
                .Select(x => GearItem.CreateItem(x.ID)).OrderByDescending(x => x.Quality).ThenByDescending(x => x.TemplateID).ToArray();

            _grid.RemoveAllGridItems();
            int seenItems = 0;
            foreach (GearItem itemSlot in _items)
            {
                if (itemsIndexObject.HasBeenDiscovered(itemSlot.TemplateID))
                    ++seenItems;
                _grid.AddGridItem(itemSlot);
            }

            _scroll.verticalNormalizedPosition = 1;
            _grid.Reposition(true);
            _countLabel.text = seenItems + "/" + _items.Length;

            // Line breaks in the orb name are flattened for a one-line label: CR is dropped and LF
            // becomes a space.
            SetLabelText(Lexicon.GetOrbType(_orbSlot).Replace("\r", string.Empty).Replace("\n", " "));
        }

        private void SetLabelText(string text)
        {
            _nameLabelFitter.SetText(text);
        }

        /// <summary>
        /// Checks Health, then Attack, then Defence and returns the first stat above zero, so a
        /// template with both Health and Attack counts as a Health orb; none above zero gives
        /// Unknown.
        /// </summary>
        private GearItem.StatType GetOrbType(ItemTemplateData itemTemplate)
        {
            if (itemTemplate.Stats.Get(GearItem.StatType.Health) > 0)
                return GearItem.StatType.Health;
            if (itemTemplate.Stats.Get(GearItem.StatType.Attack) > 0)
                return GearItem.StatType.Attack;
            if (itemTemplate.Stats.Get(GearItem.StatType.Defence) > 0)
                return GearItem.StatType.Defence;
            return GearItem.StatType.Unknown;
        }

        public void ShowContent(bool active)
        {
            _contentGameObject.SetActive(active);
        }

        /// <summary>
        /// Builds one grid slot, an icon wrapped in a copy of the frame template; returns null if
        /// the icon can't be created.
        /// </summary>
        private MonoBehaviour CreateSlot()
        {
            QLItemIcon iconBehaviour = ResourceLoader.CreateIcon(transform);
            if (iconBehaviour == null)
            {
                GLog.Error("Icon in create slot is null");
                return null;
            }

            iconBehaviour.SetBackgroundFrame(true);
            GameObject indexFrameGO = Instantiate(_indexItemFrameTemplate.gameObject);
            QLIndexItemFrame behaviour = indexFrameGO.GetComponent<QLIndexItemFrame>();
            behaviour.SetIcon(iconBehaviour);
            _itemsFrames.Add(behaviour);
            return behaviour;
        }

        public void RefreshItemsIconsBadges()
        {
            foreach (QLIndexItemFrame itemFrame in _itemsFrames)
            {
                // The list keeps every frame ever created, and Unity's overloaded null comparison
                // also skips frames whose objects were destroyed.
                if (itemFrame == null || itemFrame.ItemIcon == null)
                    continue;
                itemFrame.ItemIcon.RefreshNewItemIcon(false);
            }
        }

        /// <summary>
        /// Binds one item to a grid slot; each of the three warning cases returns early and leaves
        /// the slot as previously configured.
        /// </summary>
        private void SetupComponent(object itemObject, MonoBehaviour slot, int index)
        {
            ItemsIndex indexObject = Di.Resolve<ItemsIndex>();
            GearItem item = itemObject as GearItem;
            QLIndexItemFrame iconBehaviour = slot as QLIndexItemFrame;
            if (iconBehaviour == null)
            {
                Log.Message(MessageType.Warning, "Slot is not an object of type 'QLIndexItemFrame'");
                return;
            }

            if (iconBehaviour.ItemIcon == null)
            {
                Log.Message(MessageType.Warning, "iconBehaviour.ItemIcon is null");
                return;
            }

            if (item == null)
            {
                Log.Message(MessageType.Warning, "Item in ItemsIndexGrid is null", "Index: ", index);
                return;
            }

            bool hasBeenDiscovered = indexObject.HasBeenDiscovered(item.TemplateID);
            // Orbs never get the New badge.
            bool showNewBadge = _indexType == ItemsIndexType.Items && item.WearableSetID == 0; //do not show for set items
            if (_indexType == ItemsIndexType.Items)
                iconBehaviour.SetToItemsMode();
            else
                iconBehaviour.SetToOrbsMode();

            iconBehaviour.SetPoints(item.IndexPoints);
            iconBehaviour.SetActive(hasBeenDiscovered, showNewBadge);
            // Gear icons are 103 and orb icons 108 in size; undiscovered items are drawn at 0.3
            // alpha.
            iconBehaviour.ItemIcon.Set(new QLItemIcon.Config
            {
                Item = item,
                IconSize = _indexType == ItemsIndexType.Items ? 103 : 108,
                OnItemSelectedTemplate = (TemplateID) =>
                {
                    // Marks the item seen and stores its ID before opening the popup, so
                    // MarkAsSeen acts on this item when the popup calls back.
                    indexObject.MarkItemAsSeen(TemplateID);
                    iconBehaviour.ItemIcon.RefreshNewItemIcon(true);

                    _nextItemToSee = (int) TemplateID;
                    GearItem t = _items.FirstOrDefault(x => x.TemplateID == TemplateID);

                    // The popup gets the ID list and a resolver that maps an ID back to the
                    // matching GearItem in _items.
                    t.ShowPopup(_itemsIdsList, delegate(long id)
                    {
                        return _items.FirstOrDefault(x => x.TemplateID == id);
                    }, 
                    true, MarkAsSeen, true);
                },
                RefreshNewBadge = true,
				ShowEmblem = true,
				ShowLevel = false,
				Alpha = hasBeenDiscovered ? 1 : 0.3f,
	            IsIndexIcon = true,
            });
            iconBehaviour.ItemIcon.SetBackgroundFrame(false);
        }
        
		/// <summary>
		/// Popup callback. Items other than the one last opened are ignored unless the marker is
		/// already -1. Example: after opening template 512, a callback for 512 proceeds and sets
		/// the marker to -1, so a later callback for 600 also proceeds.
		/// </summary>
		private void MarkAsSeen(GearItem item)
        {
            if (_nextItemToSee != -1 && _nextItemToSee != item.TemplateID)
                return;
            _nextItemToSee = -1;
            ItemsIndex indexObject = Di.Resolve<ItemsIndex>();
            if (!indexObject.HasBeenDiscovered(item.TemplateID))
                return;
            
            GLog.Info("Marking item as seen: " + item.TemplateID);
            GearItem.StatType statType = GearItem.StatType.Unknown;
            if (item.IsOrb)
                statType = item.GetOrbType();
            // The seen category comes from the slot plus, for orbs only, the orb type.
            indexObject.MarkItemAsSeen(item.TemplateID, WearableTypeHelper.GetIndexType(item.Slot, statType));
            RefreshItemsIconsBadges();
        }
    }
}
