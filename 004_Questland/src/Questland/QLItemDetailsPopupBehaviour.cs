/*
 * Shows details for one item or for a list of items in a looping carousel that snaps to one slot
 * at a time, with an optional row of pagination icons. Show clears the state of the previous
 * showing, reads the parameters, sets up the grid and the snap, builds the pagination and turns
 * scrolling on or off, then plays the show animation. The loop grid calls CreateSlot to spawn
 * slots and SetComponent to fill them, mapping each virtual index to a list position by modulo and
 * resolving items through the GetItem cache. When the snap starts centering a slot, OnCenter
 * writes that item into the shared parameters and recolors the pagination. DisableCanvas clears
 * the same state as Show and resets the slots.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemDetailsPopupBehaviour : GenericPopupBehaviour, INotDeactivatedPopup
    {
        /// <summary>
        /// The grid and the snap both use this many virtual slots so the carousel seems endless,
        /// and the start index sits near the middle of the range so the user can scroll either way.
        /// </summary>
        private const int MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP = 1000;
        [SerializeField] private QLLoopGrid                            _grid;
        [SerializeField] private ScrollRectSnap                        _snap;
        [SerializeField] private GameObject                            _contentPrefab;
        [SerializeField] private GameObject                            _paginationPrefab;
        [SerializeField] private GameObject                            _paginationParent;
        [SerializeField] private GameObject                            _orbsBackground;
        [SerializeField] private CanvasGroup                           _canvasGroup;
        /// <summary>
        /// Null means single-item mode. Show nulls it before SetupContent assigns the list from the
        /// parameters.
        /// </summary>
        private                  List<long>                            _itemsList = new List<long>();
        /// <summary>
        /// ID of the item last highlighted in the pagination, with 0 meaning none. SetPagination
        /// skips the redraw while this matches the current item.
        /// </summary>
        private                  long                                  _paginationItemId;
        private                  QLItemDetailsBehaviour.Parameters     _param;
        private                  int                                   _currentIndex;
        /// <summary>
        /// Set when there is no list but there is an item. It turns off scrolling and sends
        /// SetComponent down the single-item path.
        /// </summary>
        private                  bool                                  _oneItem;
        private                  ScrollRect                            _scroll;
        private                  GetItem                               _customItemProvider;

        /// <summary>
        /// Pagination icons keyed by item ID, reused across redraws until DestroyPagination removes
        /// them.
        /// </summary>
        private readonly Dictionary<long, QLItemPaginationIconBehaviour> _spawnedPaginations = new Dictionary<long, QLItemPaginationIconBehaviour>();
        /// <summary>
        /// Items already resolved, keyed by ID. The cache is cleared on Awake, Show and
        /// DisableCanvas, so each showing resolves its items again.
        /// </summary>
        private readonly Dictionary<long, GearItem>                      _cachedItems = new Dictionary<long, GearItem>();

        public override void SetDepth(int depth)
        {
            // Only slots that are QLItemDetailsBehaviour receive the depth. Other elements are
            // skipped.
            _grid.ForEachElement(inside =>
            {
                var behaviour = inside as QLItemDetailsBehaviour;
                if (behaviour != null)
                {
                    behaviour.SetDepth(depth);   
                }
            });
            
            base.SetDepth(depth);
        }

        public override void Enable()
        {
            _canvasGroup.Enable();
            base.Enable();
        }

        protected override void Awake()
        {
            // The grid delegates are set here so they exist before any Reposition call in
            // SetSlots.
            _grid.MinCount = MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP;
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;

            _snap.OnSnapBeginEvent += OnCenter;
            // The scroll rect is looked up on the snap's object. If it is missing,
            // DisableOrEnableScroll leaves scrolling as it is.
            _scroll = _snap.GetComponent(typeof(ScrollRect)) as ScrollRect;

            _cachedItems.Clear();
            base.Awake();
        }

        public override TweenBase Show(object parameter)
        {
            // If the parameter is not a Parameters, SetupContent returns early, so the list stays
            // null and _param keeps its value from an earlier showing.
            _cachedItems.Clear();
            DestroyPagination();
            _itemsList = null;

            var param = parameter as QLItemDetailsBehaviour.Parameters;
            // These calls must run in this order: SetSlots and SetPagination read the _itemsList
            // and _param that SetupContent assigns.
            SetupContent(param);
            SetSlots();
            SetPagination();
            DisableOrEnableScroll();
            
            return ShowAnimation();
        }

        private void DisableOrEnableScroll()
        {
            if (_scroll == null)
                return;

            _scroll.enabled = !_oneItem;
            _snap.enabled   = !_oneItem;
        }

        private void SetSlots()
        {
            // With no list, the popup shows _param.Item alone if there is one. Otherwise it only
            // logs a warning.
            if (_itemsList == null)
            {
                if (_param.Item != null)
                {
                    _grid.Reposition(false);
                    _oneItem = true;
                    return;
                }

                Log.Message(MessageType.Warning, "QLItemDetailsPopupBehaviour no item to show");
                return;
            }

            _oneItem = false;
            // The snap's child count matches the grid's minimum count, so snap indices and grid
            // indices refer to the same virtual slots.
            _snap.OverrideChildsCount(MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP);
            _grid.Reposition(false);
            
            var initIndex = GetInitialItemIndex();
            // initIndex is computed now, but the snap runs two frames later through the job queue.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                _snap.Snap(initIndex, true);
            }, this));
        }

        private int GetInitialItemIndex()
        {
            if (_itemsList == null || _itemsList.Count == 0)
                return 0;

            // The start index is rounded down to a multiple of the list count, then the item's
            // position is added. For example, with 3 items and a target at position 2: 500 - 2 =
            // 498, and 498 + 2 = 500, and 500 % 3 = 2. SetComponent and OnCenter reach the same
            // position by the same modulo.
            var index = 500;
            // The part's ID wins when ItemPart is set. Otherwise Item must be non-null.
            index = index - (index % _itemsList.Count) + GetItemIndexFromList(_param.ItemPart != null ? _param.ItemPart.ID : _param.Item.ID);
            return index;
        }

        private void SetupContent(QLItemDetailsBehaviour.Parameters parameter)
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

            _itemsList          = _param.ItemsList;
            _customItemProvider = _param.CustomItemProvider;
            // The position is found with the same part-or-item ID choice as GetInitialItemIndex.
            _currentIndex       = GetItemIndexFromList(_param.ItemPart != null ? _param.ItemPart.ID : _param.Item.ID);
        }

        /// <summary>
        /// A linear search where the first match wins if an ID appears twice. An empty list or a
        /// missing ID returns 0, so the first item is used.
        /// </summary>
        private int GetItemIndexFromList(long id)
        {
            if (_itemsList == null || _itemsList.Count == 0)
                return 0;

            for (var i = 0; i < _itemsList.Count; i++)
            {
                if (id == _itemsList[i])
                    return i;
            }

            Log.Message(MessageType.Error, $"Couldn't find id {id} on the list");
            return 0;
        }

        /// <summary>
        /// Slots are parented to the grid with their local transform kept. They take the popup's
        /// layer and depth so they render with it. The method returns null if the prefab has no
        /// QLItemDetailsBehaviour.
        /// </summary>
        private MonoBehaviour CreateSlot()
        {
            var obj = Instantiate(_contentPrefab, _grid.transform, false);
            if (obj == null)
                return null;

            ResourceLoader.SetLayer(obj.transform, gameObject.layer);

            var behaviour = obj.GetComponent<QLItemDetailsBehaviour>();
            if (behaviour != null)
            {
                behaviour.SetDepth(this.GetDepth());
            }
            
            return behaviour;
        }
        
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            // A null or empty list, or single-item mode, fills the slot from the popup's own
            // parameters.
            if (_itemsList == null || _itemsList.Count < 1 || _oneItem)
            {
                SetupSinngleItemContent(slot);
                return;
            }
            
            SetupMultipleItemsContent(slot, index);
        }
        
        /// <summary>
        /// The slot gets the shared _param itself rather than a copy, so it shows exactly the
        /// requested item and part.
        /// </summary>
        private void SetupSinngleItemContent(MonoBehaviour slot)
        {
            if (_param == null)
                return;
            
            var item = _param.Item;
            if (item == null)
                return;
            
            var behaviour = slot as QLItemDetailsBehaviour;
            var param = _param;
            if (behaviour == null)
                return;
            
            behaviour.SetupContent(param);
            behaviour.SetDepth(this.GetDepth());

            SetOrbsBackground(item, _param.ShowRunes);           
        }
        
        private void SetupMultipleItemsContent(MonoBehaviour slot, int index)
        {
            // The modulo maps the virtual index into the list. C# keeps the dividend's sign, so
            // the check rejects negative indices.
            var i = index % _itemsList.Count;
            if (i >= _itemsList.Count || i < 0)
            {
                Log.Message(MessageType.Warning, "Item index cant be bigger than item list, or smaller then 0");
                return;
            }

            var item = GetItem(_itemsList[i]);
            if (item == null)
                return;
            
            var behaviour = slot as QLItemDetailsBehaviour;
            // A shard part is shown as its combined item, with the part set as ItemPart. Runes,
            // profile and seen-marking settings are copied from the popup's parameters.
            var param = new QLItemDetailsBehaviour.Parameters
            {
                Item = item.IsPart ? item.ShardCombineItem : item,
                ItemPart = item.IsPart ? item : null,
                ShowRunes = _param.ShowRunes,
                HeroProfileID = _param.HeroProfileID,
                IsSpawnedFromIndex = _param.IsSpawnedFromIndex,
                CustomMarkItemAsSeen = _param.CustomMarkItemAsSeen
            };
            if (behaviour == null)
                return;
            
            behaviour.SetupContent(param);
            behaviour.SetDepth(this.GetDepth());

            SetOrbsBackground(item, _param.ShowRunes);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            if (_param != null)
            {
                // The seen-marking callback is dropped when the popup is disabled.
                _param.CustomMarkItemAsSeen = null;
            }
        }

        /// <summary>
        /// The orbs background is shown only when runes are requested and an item exists.
        /// </summary>
        private void SetOrbsBackground(GearItem item, bool showRunes)
        {
            if (item == null || !showRunes)
            {
                _orbsBackground.gameObject.Deactivate();
                return;
            }

            _orbsBackground.gameObject.ChangeActive(true);
        }
        
        private void OnCenter()
        {
            if (_oneItem || _itemsList == null || _itemsList.Count <= 0)
                return;

            // The snap's virtual index is reduced to a list position in the same way as in
            // SetupMultipleItemsContent.
            _currentIndex = _snap.GetCurrentIndex() % _itemsList.Count;
            
            SetCurrentParamItem(_currentIndex);
            SetPagination();
        }

        /// <summary>
        /// This writes into the shared _param, so SetPagination and any single-item setup then see
        /// the centered item.
        /// </summary>
        private void SetCurrentParamItem(int currentIndex)
        {
            if (_param == null || _itemsList == null || currentIndex >= _itemsList.Count)
                return;

            var itemId = _itemsList[currentIndex];
            var item = GetItem(itemId);
            if (item == null)
                return;

            _param.Item = item.IsPart ? item.ShardCombineItem : item;
            _param.ItemPart = item.IsPart ? item : null;
        }

        private void SetPagination()
        {
            // Nothing is done when pagination is off, nothing is shown, or the highlight already
            // marks this item.
            if (_param == null || _param.Item == null || _itemsList == null || _paginationItemId == _param.Item.ID || !_param.ShowPagination)
                return;

            _paginationItemId = _param.Item.ID;
            // Every list entry gets an icon, set up and colored by whether it is the current item.
            // Duplicate IDs share one icon.
            for (int i = 0, len = _itemsList.Count; i < len; i++)
            {
                var slot = GetSlot(_itemsList[i]);
                if (slot == null)
                    continue;

                slot.Setup(_itemsList[i], _param.HeroProfileID, _customItemProvider);
                slot.SetupColor(_itemsList[i] == _paginationItemId);
            }
        }

        private QLItemPaginationIconBehaviour GetSlot(long itemID)
        {
            // A cached icon whose object was destroyed compares equal to null under Unity's rules,
            // so a new one is spawned in its place.
            if (_spawnedPaginations.ContainsKey(itemID) && _spawnedPaginations[itemID] != null)
            {
                return _spawnedPaginations[itemID];
            }
            
            var spawnedObject = Instantiate(_paginationPrefab);
            if (spawnedObject == null)
            {
                Log.Message(MessageType.Error, "Spawned object is null");
                return null;
            }
            
            ResourceLoader.SetLayer(spawnedObject.transform, gameObject.layer);
            
            spawnedObject.transform.SetParent(_paginationParent.transform);
            spawnedObject.transform.localPosition = Vector3.zero;
            spawnedObject.transform.transform.localEulerAngles = Vector3.zero;
            // The icon is reset under the pagination parent with zero position and rotation and a
            // fixed scale of 1.3.
            spawnedObject.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            
            var behaviour = spawnedObject.GetComponent<QLItemPaginationIconBehaviour>();
            if (behaviour == null)
            {
                Log.Message(MessageType.Error, "Spawned object dont have behaviour");
                return null;
            }

            // An existing key means its earlier icon was destroyed, so the entry is replaced.
            if (!_spawnedPaginations.ContainsKey(itemID))
            {
                _spawnedPaginations.Add(itemID, behaviour);
            }
            else
            {
                _spawnedPaginations[itemID] = behaviour;
            }

            return _spawnedPaginations[itemID];
        }

        /// <summary>
        /// Resetting _paginationItemId to 0 makes the next SetPagination call redraw.
        /// </summary>
        private void DestroyPagination()
        {
            foreach (var element in _spawnedPaginations.Each())
            {
                UnityEngine.Object.Destroy(element.Value.gameObject);
            }
            
            _spawnedPaginations.Clear();
            _paginationItemId = 0;
        }
        
        /// <summary>
        /// Items are resolved in this order: the cache, then the custom provider, then world items
        /// when HeroProfileID is 0, otherwise that hero profile's items.
        /// </summary>
        private GearItem GetItem(long itemId)
        {
            if (_cachedItems.TryGetValue(itemId, out var cachedItem))
            {
                return cachedItem;
            }

            GearItem item;
            if (_customItemProvider != null)
            {
                item = _customItemProvider(itemId);
            }
            else
            {
                item = _param.HeroProfileID == 0
                    ? GameMaster.World.Items.GetItem(itemId)
                    : GameMaster.World.HeroProfileItems.GetItem(itemId, _param.HeroProfileID);
            }

            // Null results are not cached, so a later call tries the lookup again.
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
                return;

            // Only slots the grid has already created are reset. A slot that is not a details
            // behaviour is logged and skipped.
            var slots = _grid.GetCreatedBehaviours();
            if (slots == null)
                return;

            for (int i = 0, c = slots.Count; i < c; i++)
            {
                var behaviour = slots[i] as QLItemDetailsBehaviour;
                if (behaviour == null)
                {
                    GLog.Warning("Cannot get item details behaviour");
                    continue;
                }

                behaviour.Reset();
            }
        }

        public void EnableCanvas()
        {
            gameObject.Activate();
            _canvasGroup.Enable();
        }

        /// <summary>
        /// This clears the same state that Show clears, so the next Show starts with no list, no
        /// icons and an empty cache.
        /// </summary>
        public void DisableCanvas()
        {
            _canvasGroup.Disable();
            _cachedItems.Clear();
            DestroyPagination();
            _itemsList = null;
            
            ResetSlots();
        }
    }
}
