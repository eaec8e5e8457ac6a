/*
 * Lists glyphs that can be docked into an equipment slot and sends a dock request for the one the
 * player selects. Show reads a QLOrbEnhancePopupBehaviour.Setup, stores its slot and glyph list,
 * rebuilds the loop grid with one entry per glyph, and toggles the no-items label. OnEnable wires
 * the grid's create and update callbacks, which build QLInventorySlotWide slots and record each
 * filled slot by item ID in _currentItems. An ItemSelected game event carries the chosen ID to
 * DockGlyph, which validates it, marks the glyph as docked locally, sends the request and hides
 * the popup.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Orb dock popup behaviour.
    /// </summary>
    public class QLOrbDockPopupBehaviour : GenericPopupBehaviour
    {

        [SerializeField]
        TextMeshProUGUI _labelTitle;
        [SerializeField]
        TextMeshProUGUI _labelSubTitle;
        [SerializeField]
        TextMeshProUGUI _noItemsLabel;
        [SerializeField]
        QLLoopGrid _grid;
        [SerializeField]
        GameObject _glyphSlotPrefab;

        /// <summary>
        /// Target equipment slot; while it is Unknown, DockGlyph refuses to dock.
        /// </summary>
        GearItem.EquipSlot _slot;
        List<GearItem> _itemsToShow;

        /// <summary>
        /// Filled slots keyed by item ID; filling the same ID again replaces the entry, and
        /// SetAdditionalWidgets reads its count.
        /// </summary>
        Dictionary<long, QLInventorySlotWide> _currentItems = new Dictionary<long, QLInventorySlotWide>();

        #region API

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            // A null parameter is logged and the empty popup is still animated in.
            if (parameter == null)
            {
                Log.Message(MessageType.Error, "OrbSwapPopup need correct parameter, current parameter is null");
                return ShowAnimation();
            }
            // A direct cast, so any other parameter type throws instead of being skipped like
            // null.
            QLOrbEnhancePopupBehaviour.Setup param = (QLOrbEnhancePopupBehaviour.Setup)parameter;
            _slot = param.Slot;
            _itemsToShow = param.GlyphsToShow;
            SetSlots();
            SetAdditionalWidgets();
            return ShowAnimation();
        }
        #endregion

        #region Override methods

        protected override void Awake()
        {
            // ItemSelected drives docking through OnGameEvent below.
            ListenToEvents(GameEventType.ItemSelected, GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void OnEnable()
        {
            // The callbacks are reassigned on every enable, before base.OnEnable runs.
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            base.OnEnable();
        }
        #region Localization

        protected override void UpdateLocalization()
        {
            _labelTitle.text = Lexicon.Get(LexiconTags.T_ORB_LIST);
            _labelSubTitle.text = Lexicon.Get(LexiconTags.T_ORB_SELECT_TO_DOCK);
            _noItemsLabel.text = Lexicon.Get(LexiconTags.I_ORB_ENHANCE_NO_ITEMS_TO_SHOW);
            base.UpdateLocalization();
        }
        #endregion

        /// <summary>
        /// Handle GameEvents
        /// </summary>
        /// <param name="gameEvent"> The GameEvent </param>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            GameEventType type = gameEvent.Type;
            switch (type)
            {
                case GameEventType.ItemSelected:
                    // The event parameter is unboxed as a long and must hold the selected item's
                    // ID.
                    DockGlyph((long)gameEvent.Parameter);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }
        #endregion

        #region Helpers methods

        private void SetAdditionalWidgets()
        {
            if (_currentItems == null)
                return;

            // The label shows when no slot has been filled through SetComponent by the time this
            // runs.
            _noItemsLabel.gameObject.SetActive(_currentItems.Count <= 0);
        }

        void SetSlots()
        {
            // Clearing the grid and the slot map first keeps repeated Show calls from stacking
            // duplicates.
            _grid.RemoveAllGridItems();
            _currentItems.Clear();

            List<GearItem> itemsToShow = _itemsToShow;
            for (int i = 0; i < itemsToShow.Count; i++)
            {
                _grid.AddGridItem(itemsToShow[i]);
            }
            _grid.Reposition(false);
        }

        /// <summary>
        /// Docks the glyph.
        /// </summary>
        /// <param name="dockOrbID">Dock orb I.</param>
        void DockGlyph(long dockOrbID)
        {
            // Checks in order: slot set, item found in world items, item belongs to the Glyphs
            // slot, item not yet docked; each failure logs and returns without sending anything.
            if (_slot == GearItem.EquipSlot.Unknown)
            {
                Log.Message(MessageType.Error, "Slot variable is required but is not set");
                return;
            }

            GearItem itemToDock = GameMaster.World.Items.GetItem(dockOrbID);
            if (itemToDock == null)
            {
                Log.Message(MessageType.Error, "Couldn't retrieve glyph from all items in world by id : " + dockOrbID);
                return;
            }

            if (itemToDock.Slot != GearItem.EquipSlot.Glyphs)
            {
                GLog.Info($"Trying to dock a non-orb item! ItemID: {dockOrbID}");
                return;
            }
            
            if (itemToDock.IsDocked)
            {
                GLog.Info($"Orb is already docked! ItemID: {dockOrbID}");
                return;
            }
            
            // DockOwner is set on the local item before the request is sent, and the popup is
            // hidden straight after.
            itemToDock.Data.DockOwner = _slot;
            GameMaster.Network.SendRequest(new ItemDockGlyphRequest(_slot, dockOrbID), null, false, true);
            PopupManager.Instance.HidePopup(Questland.PopupType.OrbDock);
            return;
        }

        MonoBehaviour CreateSlot()
        {
            // Created at the origin with no parent, unlike the details popup's slots; only the
            // layer is matched here.
            GameObject orbPrefab = GameObject.Instantiate(_glyphSlotPrefab, Vector3.zero, Quaternion.identity);

            if (orbPrefab == null)
                return null;

            ResourceLoader.SetLayer(orbPrefab.transform, this.gameObject.layer);
            return orbPrefab.GetComponent<QLInventorySlotWide>();
        }

        void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            GearItem item = itemObject as GearItem;
            var slotBehaviour = slot as QLInventorySlotWide;

            if (slotBehaviour == null)
            {
                Log.Message(MessageType.Warning, "GearItem orb slot behaviour is null");
                return;
            }

            if (item == null)
            {
                Log.Message(MessageType.Warning, "GearItem orb is null");
                return;
            }

            // The slot is keyed and shown by item ID with a fixed flag set and a select-button
            // title, then recorded for the no-items check.
            slotBehaviour.SetSlot(item.ID, false, true, false, false, false);
            slotBehaviour.SetButtonTittle(Lexicon.GetByTextTag("B_ORB_SELECT_BUTTON"));
            _currentItems[item.ID] = slotBehaviour;
        }
        #endregion
    }
}
