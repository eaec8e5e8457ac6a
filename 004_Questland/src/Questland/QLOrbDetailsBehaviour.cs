/*
 * Shows glyph details in a looping, snapping scroll grid so the user can swipe through the items
 * of a supplied ID list, or see a single glyph when no list is given. Show clears the cache and
 * list, stores the setup through SetupContent, then SetSlots either sets single-item mode or lays
 * out a loop of virtual slots and snaps to the starting item. The grid calls CreateSlot and
 * SetComponent to build and fill slots; SetComponent maps a virtual index onto the list by modulo
 * and resolves IDs through the caching GetItem. When a snap begins, OnCenter writes the centred
 * item back into the shared setup's Glyph. DisableCanvas hides the view, drops the cache and list,
 * and resets the created slots.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;


namespace Questland
{
    public class QLOrbDetailsBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Number of virtual slots given to both the loop grid and the snap; a short list repeats
        /// across them, and the start position sits near the middle so the user can swipe either
        /// way.
        /// </summary>
        private const int MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP = 1000;
        [SerializeField]
        private QLLoopGrid _grid;
        [SerializeField]
        private ScrollRectSnap _snap;
        [SerializeField]
        private GameObject _orbPrefab;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// The same setup object the caller passed to Show, not a copy; OnCenter overwrites its
        /// Glyph and OnDisable clears its CustomMarkItemAsSeen, so the caller sees both changes.
        /// </summary>
        QLOrbPopupBehaviour.GlyphPopupSetup _param;
        /// <summary>
        /// Position within _itemsList, not the grid's virtual index, of the item last centred.
        /// </summary>
        int _currentIndex;
        /// <summary>
        /// True when no list was supplied and only the setup's Glyph is shown; it disables
        /// scrolling and makes SetComponent fill every slot with that glyph.
        /// </summary>
        bool _oneItem;
        ScrollRect _scroll;

        List<long> _itemsList = new List<long>();
        GetItem _customItemProvider;

        /// <summary>
        /// Resolved items keyed by ID; cleared in Awake, Show and DisableCanvas so each showing
        /// resolves items afresh.
        /// </summary>
        readonly Dictionary<long, GearItem> _cachedItems = new Dictionary<long, GearItem>();

        /// <summary>
        /// Sets the depth on every grid element that is an orb popup before applying it to this
        /// popup.
        /// </summary>
        public override void SetDepth(int depth)
        {
            _grid.ForEachElement(inside =>
            {
                QLOrbPopupBehaviour behaviourCast = inside as QLOrbPopupBehaviour;
                if (behaviourCast != null)
                    behaviourCast.SetDepth(depth);
            });
            base.SetDepth(depth);
        }

        #region API
        public override void Enable()
        {
            _canvasGroup.Enable();
            base.Enable();
        }

        protected override void Awake()
        {
            // MinCount and the two callbacks are set here, before the grid builds or updates any
            // slot through them.
            _grid.MinCount = MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP;
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            _snap.OnSnapBeginEvent += OnCenter;

            // Taken from the snap's object and may be null; DisableOrEnableScroll returns early in
            // that case.
            _scroll = _snap.GetComponent(typeof(ScrollRect)) as ScrollRect;

            _cachedItems.Clear();

            base.Awake();
        }

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            // Setting the list to null here means a setup without ItemsList leaves it null, which
            // SetSlots treats as single-item mode.
            _cachedItems.Clear();
            _itemsList = null;
            QLOrbPopupBehaviour.GlyphPopupSetup param = parameter as QLOrbPopupBehaviour.GlyphPopupSetup;

            // With no glyph the popup asks to be hidden but still returns its show animation.
            if (param.Glyph == null)
            {
                PopupManager.Instance.HidePopup(Questland.PopupType.Glyph);
                return ShowAnimation();
            }

            SetupContent(param);
            SetSlots();

            DisableOrEnableScroll();
            return ShowAnimation();
        }

        MonoBehaviour CreateSlot()
        {
            // Parented to the grid and keeping local placement (worldPositionStays false); the
            // layer and depth then follow this popup's.
            GameObject orbPrefab = GameObject.Instantiate(_orbPrefab, _grid.transform, false);

            if (orbPrefab == null)
                return null;

            ResourceLoader.SetLayer(orbPrefab.transform, this.gameObject.layer);

            QLOrbPopupBehaviour behaviour = orbPrefab.GetComponent<QLOrbPopupBehaviour>();

            if(behaviour != null)
                behaviour.SetDepth(GetDepth());

            orbPrefab.SetActive(true);

            return behaviour;
        }
        #endregion

        #region Helper methods

        void DisableOrEnableScroll()
        {
            if (_scroll == null)
                return;

            // Single-item mode turns off both scrolling and snapping so the lone slot cannot be
            // dragged.
            _scroll.enabled = !_oneItem;
            _snap.enabled = !_oneItem;
        }
        void SetSlots()
        {
            // A null list means single-item mode if the setup has a glyph; otherwise only a
            // warning is logged and nothing is positioned.
            if (_itemsList == null)
            {
                if (_param.Glyph != null)
                {
                    _grid.Reposition(false);
                    _oneItem = true;
                }

                else
                    Log.Message(MessageType.Warning, "QLItemDetailsPopupBehaviour no item to show");
                return;
            }

            _oneItem = false;

            // The snap is told about the same virtual slot count as the grid, so a snap index
            // equals a grid index.
            _snap.OverrideChildsCount(MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP);
            _grid.Reposition(false);

            int moveToIndex = GetInitialItemIndex();
            _snap.Snap(moveToIndex, true);
        }

        private int GetInitialItemIndex()
        {
            if (_itemsList == null || _itemsList.Count == 0)
                return 0;

            // Starts from the middle, rounds down to a multiple of the list size, then adds the
            // glyph's list position so modulo maps it back. Example: 3 items, glyph at 2: 500 -
            // 500 % 3 = 498, plus 2 gives 500, and 500 % 3 = 2.
            int index = (MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP / 2);
            index = index - index % _itemsList.Count + GetItemIndexFromList(_param.Glyph.ID);
            return index;
        }

        void SetupContent(QLOrbPopupBehaviour.GlyphPopupSetup parameter)
        {
            if (parameter == null)
            {
                Log.Message(MessageType.Error, "Wrong parameter type, should be: Parameters");
                return;
            }

            _param = parameter;

            if (_param == null)
            {
                Log.Message(MessageType.Error, "Parameter for ItemDetailsPopup is null");
                return;
            }

            _itemsList = _param.ItemsList;
            _customItemProvider = _param.CustomItemProvider;

            // Records where the opened glyph sits in the list; 0 when it is absent or the list is
            // empty.
            _currentIndex = GetItemIndexFromList(_param.Glyph.ID);
        }

        /// <summary>
        /// Linear search returning the first match; an empty list or a missing ID yields 0 (the
        /// latter with an error log), so the view falls back to the first entry.
        /// </summary>
        int GetItemIndexFromList(long id)
        {
            if (_itemsList == null || _itemsList.Count == 0)
                return 0;

            for (int i = 0; i < _itemsList.Count; i++)
                if (id == _itemsList[i])
                    return i;

            Log.Message(MessageType.Error, "Couldn't find id " + id + " on the list");
            return 0;
        }

        /// <summary>
        /// Grid update callback; itemObject is ignored and the content is chosen from index alone.
        /// </summary>
        void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            if (_itemsList == null || _itemsList.Count < 1 || _oneItem)
            {
                SetupSinngleItemContent(slot);
                return;
            }

            SetupMultipleItemsContent(slot, index);
        }

        /// <summary>
        /// Hands the caller's setup object itself to the slot rather than a copy.
        /// </summary>
        void SetupSinngleItemContent(MonoBehaviour slot)
        {
            if (_param == null)
                return;

            GearItem element = _param.Glyph;

            if (element == null)
                return;

            QLOrbPopupBehaviour behaviourCast = slot as QLOrbPopupBehaviour;

            QLOrbPopupBehaviour.GlyphPopupSetup param = _param;

            if (behaviourCast == null)
                return;

            behaviourCast.SetupContent(param);
            behaviourCast.SetDepth(GetDepth());
        }

        void SetupMultipleItemsContent(MonoBehaviour slot, int index)
        {
            // Maps a virtual slot to a list entry, e.g. index 500 with 3 items gives 2; the range
            // check below catches negative indexes, since C# % keeps the dividend's sign.
            int listIndex = index % _itemsList.Count;

            if (listIndex >= _itemsList.Count || listIndex < 0)
            {
                Log.Message(MessageType.Warning, "Item index cant be bigger than item list, or smaller then 0");
                return;
            }

            GearItem element = GetItem(_itemsList[listIndex]);

            if (element == null)
                return;
			
            QLOrbPopupBehaviour behaviourCast = slot as QLOrbPopupBehaviour;
            // A fresh setup per slot copies only the display options; ItemsList and
            // CustomItemProvider are left unset on it.
            var param = new QLOrbPopupBehaviour.GlyphPopupSetup
            {
                Glyph = element,
                ShowRunes = _param.ShowRunes, 
                HeroProfileID = _param.HeroProfileID,
                IsSpawnedFromIndex = _param.IsSpawnedFromIndex,
                CustomMarkItemAsSeen = _param.CustomMarkItemAsSeen
            };

            if (behaviourCast == null)
                return;

            behaviourCast.SetupContent(param);
            behaviourCast.SetDepth(GetDepth());
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Drops the CustomMarkItemAsSeen reference from the shared setup once the popup is
            // disabled.
            if (_param != null)
                _param.CustomMarkItemAsSeen = null;
        }

        #region callbacks

        void OnCenter()
        {
            if (_oneItem || _itemsList == null || _itemsList.Count <= 0)
                return;

            // The snap's virtual index is reduced to a list position before use.
            _currentIndex = _snap.GetCurrentIndex() % _itemsList.Count;
            SetCurrentParamItem(_currentIndex);
        }
        #endregion

        void SetCurrentParamItem(int currentIndex)
        {
            if (_param == null ||
                _itemsList == null || currentIndex >= _itemsList.Count)
                return;

            long itemId = _itemsList[currentIndex];
            GearItem ItemData = GetItem(itemId);
            if (ItemData == null)
                return;
            // Orbs are replaced by their ShardCombineItem in the setup; other items are stored as
            // they are.
            _param.Glyph = ItemData.IsOrb ? ItemData.ShardCombineItem : ItemData;
        }

        GearItem GetItem(long itemId)
        {
            // Lookup order: cache, then the custom provider, then world items when HeroProfileID
            // is 0, otherwise that hero profile's items. Null results are not cached, so a missing
            // item is looked up again on every call.
            GearItem item;
            if (_cachedItems.TryGetValue(itemId, out item))
            {
                return item;
            }

            if (_customItemProvider != null)
            {
                item = _customItemProvider(itemId);
            }
            else
            {
                item = _param.HeroProfileID == 0 ? GameMaster.World.Items.GetItem(itemId) : GameMaster.World.HeroProfileItems.GetItem(itemId, _param.HeroProfileID);
            }

            if (item == null)
            {
                return null;
            }
            
            _cachedItems[itemId] = item;
            return item;
        }

        public void ResetSlots()
        {
            if (_grid == null)
            {
                return;
            }
            
            // Only created behaviours that are QLItemDetailsBehaviour are reset; any other kind is
            // logged and skipped.
            var behaviours = _grid.GetCreatedBehaviours();
            if (behaviours == null)
            {
                return;
            }

            var count = behaviours.Count;
            for (int i = 0; i < count; ++i)
            {
                var behaviour = behaviours[i] as QLItemDetailsBehaviour;
                if (behaviour == null)
                {
                    GLog.Warning("Cannot get item details behaviour");
                    continue;
                }
                
                behaviour.Reset();
            }
        }
        #endregion

        #region Lazy Loading
        public void EnableCanvas()
        {
            gameObject.Activate();
            _canvasGroup.Enable();
        }

        public void DisableCanvas()
        {
            // Clearing the cache and list means the next Show resolves everything again.
            _canvasGroup.Disable();
            _cachedItems.Clear();
            _itemsList = null;
            ResetSlots();
        }
        #endregion
    }
}
