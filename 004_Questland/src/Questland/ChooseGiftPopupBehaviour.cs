/*
 * Fills a pooled, scrolling grid with every gift item the player holds, so that one can be sent to
 * a chosen hero. Awake connects the grid's create and update callbacks to this popup. Show records
 * the recipient from an optional Config and then rebuilds the grid. The grid calls CreateGridSlot
 * to make slot instances and UpdateGridSlot to bind a gift and the stored hero ID to each visible
 * slot.
 */
using Tornelia.Stone;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland
{
    public class ChooseGiftPopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Hosts the slot instances; its create and update delegates are hooked up in Awake.
        /// </summary>
        [SerializeField] private QLLoopGrid _grid;
        /// <summary>
        /// Template cloned for each new grid slot; UpdateGridSlot expects it to be a
        /// ChooseGiftPopupSlotBehaviour.
        /// </summary>
        [SerializeField] private MonoBehaviour _prefab;

        private PoolObjectsSaver _saver;

        /// <summary>
        /// Recipient passed to every slot on update; 0 when Show got no Config.
        /// </summary>
        private int _memberHeroID;

        protected override void Awake()
        {
            _grid.OnGridItemCreateDelegate += CreateGridSlot;
            _grid.OnUpdateGridItemDelegate += UpdateGridSlot;
            // The null check keeps a repeated Awake from adding a second PoolObjectsSaver to the
            // grid object.
            if (_saver == null)
            {
                _saver = _grid.gameObject.AddComponent<PoolObjectsSaver>();
            }
            base.Awake();
        }

        public override TweenBase Show(object parameter)
        {
            // Reset first so a Show without a Config never reuses the recipient from an earlier
            // opening.
            _memberHeroID = 0;

            if (parameter != null && parameter is Config)
            {
                _memberHeroID = ((Config)parameter).memberHeroID;
            }

            // The grid is rebuilt before the base show runs, so slots already carry the new
            // recipient.
            Setup();
            return base.Show(parameter);
        }

        #region Setup
        private void Setup()
        {
            SetupItemSlots();
        }

        void SetupItemSlots()
        {
            // Clearing first drops slots from the previous opening, so the grid holds exactly the
            // current gift list.
            _grid.RemoveAllGridItems();

            List<GearItem> items = GameMaster.World.Items.GetAllGifts();

            // An empty or missing list still repositions the grid, leaving an empty grid laid out
            // rather than stale content.
            if (items == null || items.Count <= 0)
            {
                _grid.Reposition(false);
                return;
            }

            _grid.AddGridItems(items, true);
            _grid.Reposition(false);
        }

        private void UpdateGridSlot(object item, MonoBehaviour behaviour, int slotindex)
        {
            GearItem gearItem = item as GearItem;
            ChooseGiftPopupSlotBehaviour slot = behaviour as ChooseGiftPopupSlotBehaviour;
            // A slot of the wrong type is skipped with a warning; the other slots are still bound.
            if (slot == null)
            {
                GLog.Warning("slot of ql loop grid is null");
                return;
            }

            slot.Setup(gearItem, _memberHeroID);
        }

        private MonoBehaviour CreateGridSlot()
        {
            // New slots are parented under the grid without keeping world position, so the grid's
            // layout places them.
            return Instantiate(_prefab, _grid.transform, false);
        }
        #endregion
        public class Config
        {
            public int memberHeroID;
        }
    }
}
