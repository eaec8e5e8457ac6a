/*
 * Shows the featured gear of the current battle event in a looping grid, with the promoted
 * wearable set's emblem icon in a left and a right container. Show closes the popup at once if no
 * event is available; otherwise it hooks the grid's create and update delegates, builds the emblem
 * icons and refills the grid. The grid gets optional placeholder items first, then the event's
 * featured items. _popupOpened makes the scroll jump to the top only on the first Show after
 * enabling, and OnDisable clears it.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class QLFeaturedItemsPopupBehaviour : GenericPopupBehaviour
    {
        public const string ITEM_NAME_TAG = "T_FEATURED_GEAR_NAME";
        public const string ITEM_DESCRIPTION_TAG = "T_FEATURED_GEAR_DESC";

        [Header("Prefabs")]
        [SerializeField] private GameObject _featuredItemSlotPrefab;

        [Header("Containers")]
        [SerializeField] private RectTransform _emblemRightContainer;
        [SerializeField] private RectTransform _emblemLeftContainer;

        [Header("Grid item scroll")]
        [SerializeField] private QLLoopGrid _grid;        
        [SerializeField] private ScrollRectEx _scroll;        

        private QLItemIcon _emblemRightIcon;
        private QLItemIcon _emblemLeftIcon;


        /// <summary>
        /// False until the first Show after enabling, so the scroll is reset only on that first
        /// Show.
        /// </summary>
        private bool _popupOpened = false;

        /// <summary>
        /// Read fresh on each access from the battle event, so every use sees the current
        /// multipliers.
        /// </summary>
        BattleEventMultipliers Multipliers
        {
            get { return GameMaster.World.BattleEvent.EventMultipliers; }
        }

        protected override void OnDisable()
        {
            _popupOpened = false;
            base.OnDisable();
        }

        public override TweenBase Show(object parameter)
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                CloseSelf();
                return null;
            }

            // Hooked before SetItems fills the grid, so the slots it creates and refreshes go
            // through OnCreateSlot and UpdateSlot.
            _grid.OnGridItemCreateDelegate = OnCreateSlot;
            _grid.OnUpdateGridItemDelegate = UpdateSlot;

            SetupEmblemIcons();
            SetItems(!_popupOpened);
            _popupOpened = true;

            return base.Show(parameter);
        }        

        private void SetupEmblemIcons()
        {            
            // The same set icon item feeds both containers.
            var emblemItem =  GameMaster.World.WearableSets.GetSetIconItem(Multipliers.PromotedWearableSet);            
            SetupIcon(emblemItem, _emblemRightContainer, ref _emblemRightIcon);
            SetupIcon(emblemItem, _emblemLeftContainer, ref _emblemLeftIcon);            
        }

        IEnumerable<IFeaturedItem> GetAdditionalItems()
        {
            // Placeholders are shown only when the game flag enables them; otherwise nothing is
            // added ahead of the real items.
            if (!GameMaster.Flags.ShowFeaturedGearPlaceholders)
                return Enumerable.Empty<IFeaturedItem>();

            var setId = Multipliers.PromotedWearableSet;

            // Creates the placeholders in grid order: legendary, then epic, then rare.
            var legendary = CreateMockItem(setId, GearItem.ItemQuality.Legendary);
            var epic = CreateMockItem(setId, GearItem.ItemQuality.Epic);
            var rare = CreateMockItem(setId, GearItem.ItemQuality.Rare);

            var additionalItems = new List<IFeaturedItem>() { legendary, epic, rare };
            return additionalItems;
        }

        /// <summary>
        /// Builds a GearItem from empty ItemData whose forced template carries the localized name
        /// and description (tags filled with the quality name and set name), a Usable slot, the
        /// quality and the set id, and marks it as a placeholder. The multiplier is taken from
        /// QualityMultipliers and cast to uint, which truncates (2.5 becomes 2); when there is no
        /// entry for the quality, the mock keeps its default.
        /// </summary>
        IFeaturedItem CreateMockItem(uint wearableSetId, GearItem.ItemQuality quality)
        {
            var itemData = new ItemData();
            var qualityName = Lexicon.GetItemQuality(quality);
            var featuredSetName = GameMaster.World.WearableSets.GetSetName(wearableSetId);
            var itemName = Lexicon.GetByTextTag(ITEM_NAME_TAG, qualityName, featuredSetName);
            var itemDesc = Lexicon.GetByTextTag(ITEM_DESCRIPTION_TAG, qualityName, featuredSetName);

            var template = new ItemTemplateData()
            {
                Name = itemName,
                Description = itemDesc,
                Slot = GearItem.EquipSlot.Usable,
                Quality = quality,
                WearableSetID = wearableSetId
            };
            var gear = DataObject<ItemData>.Create<GearItem>(itemData);
            gear.SetForcedTemplate(template);
            gear.IsFeatureItemSlotPlaceholder = true;

            var featuredItemMock = new FeaturedItemMock()
            {
                GearItem = gear,
                Name = itemName,
                Description = itemDesc,
            };
            float multiplier;
            if (Multipliers.QualityMultipliers.TryGetValue(quality, out multiplier))
            {
                featuredItemMock.Multiplier = (uint)multiplier;                
            }

            return featuredItemMock;
        }

        private void SetItems(bool resetScrollPosition)
        {
            // Cleared first so that repeated Shows do not stack duplicate entries.
            _grid.RemoveAllGridItems();

            var additionalItems = GetAdditionalItems();
            foreach (var additionalItem in additionalItems)
                _grid.AddGridItem(additionalItem);

            // Adds the value of each featured-item entry after the placeholders.
            foreach (var featuredItem in Multipliers.FeaturedItems)
                _grid.AddGridItem(featuredItem.Value);

            _grid.Reposition(false);


            // Magic trick to take scrolling view to the top
            if (resetScrollPosition)
                _scroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// A null item passes the cast and is caught by the check below; the slot's button flag is
        /// true whenever the item's Place is known.
        /// </summary>
        void UpdateSlot(object item, MonoBehaviour behaviour, int slotindex)
        {
            var featuredItem = (IFeaturedItem)item;
            var slot = behaviour as QLFeaturedItemSlot;
            if (slot == null || featuredItem == null) return;
            slot.SetSlot(featuredItem.GetGearItem(), featuredItem.Name, featuredItem.Description, featuredItem.Place != Place.Unknown,featuredItem.TimestampStart, featuredItem.TimestampEnd, featuredItem.Place);
        }

        MonoBehaviour OnCreateSlot()
        {
            // Parented to the grid's transform with local coordinates kept, because
            // worldPositionStays is false.
            var createdObj = Instantiate(_featuredItemSlotPrefab, _grid.transform, false);

            if (createdObj == null)
            {
                Log.Message(MessageType.Warning, "Couldn't instantiate slot");
                return null;
            }

            return createdObj.GetComponent<QLFeaturedItemSlot>();
        }

        /// <summary>
        /// Creates the icon once per container and keeps it through the ref field, so later Shows
        /// reuse it. A null item leaves the created icon unconfigured. The icon size follows the
        /// container width, and a click opens the item's popup.
        /// </summary>
        void SetupIcon(GearItem item, RectTransform parent, ref QLItemIcon icon)
        {            
            if (icon == null)
            { 
                var createdObj = ResourceLoader.CreateIcon(parent);
                icon =  createdObj.GetComponent<QLItemIcon>();
            }

            if (item == null)
            {
                return;
            }

            var config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)parent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                ShowEmblem = true,
                IconType = IconType.Icon,
                OnItemSelected = l => item.ShowPopup(null, null, false, null, true),
                ElementsToRemove = QLItemIcon.RemovableElement.Price
                                 | QLItemIcon.RemovableElement.Selected
                                 | QLItemIcon.RemovableElement.Amount
                                 | QLItemIcon.RemovableElement.Frame
                                 | QLItemIcon.RemovableElement.Level
            };

            icon.Set(config);
        }

        public class TempSlotConfig
        {
            public GearItem item;
            public string name;
            public string desc;
            public bool hasButton;            
            public double availableAt;
            public Place place;
        }
    }
}
