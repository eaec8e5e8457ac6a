/*
 * Shows the guild shop purchase log in a recycling loop grid. Opening the popup blocks input and
 * requests the log from the server. The request callback unblocks input and rebuilds the grid from
 * the world's stored log list. The grid calls back here to create slot objects from a prefab and
 * to bind each log entry to a slot.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLGuildShopLogPopup : GenericPopupBehaviour
    {
        [Header("Prefabs")]
        [SerializeField] private GameObject _logSlotPrefab;

        [Header("Loop grid")]
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private QLLoopGrid _logLoopGrid;

        /// <summary>
        /// The delegates are hooked before base.Awake so the grid can create and fill slots as soon
        /// as items are added.
        /// </summary>
        protected override void Awake()
        {
            _logLoopGrid.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
            _logLoopGrid.OnGridItemCreateDelegate += OnGridItemCreate;
            base.Awake();
        }

        public override TweenBase Show(object parameter)
        {
            InputBlocker.StartBlocking(BlockGroup.Loading);
            // Input stays blocked until the callback runs, so the list cannot be used before the
            // data arrives.
            GameMaster.Network.SendRequest(new GetGuildShopLogRequest(), (GetGuildShopLogRequest request) =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                SetLogs();
            });
            return base.Show(parameter);
        }

        /// <summary>
        /// Removes all previous items before adding, so reopening does not duplicate entries.
        /// </summary>
        private void SetLogs()
        {
            var logs = GameMaster.World.GuildShopLogs.GetAll();

            _logLoopGrid.RemoveAllGridItems();

            for (int i = 0; i < logs.Count; i++)
            {
                _logLoopGrid.AddGridItem(logs[i]);
            }

            // Repositions once after all items are added. Setting verticalNormalizedPosition to 1
            // scrolls a Unity ScrollRect to the top.
            _logLoopGrid.Reposition();
            _scrollView.verticalNormalizedPosition = 1;
        }

        private QLGuildShopLogSlot OnGridItemCreate()
        {
            // Instantiates under the grid's transform with worldPositionStays false, so the slot
            // takes the grid's local layout.
            return Instantiate(_logSlotPrefab, _logLoopGrid.transform, false).GetComponent<QLGuildShopLogSlot>();
        }

        private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
        {
            // The log may be null here. SetSlot then hides the slot, because it is activated just
            // before.
            var log = item as GuildShopSingleLog;
            var slot = behaviour as QLGuildShopLogSlot;
            if (slot == null)
            {
                GLog.Warning("[GuildShop] Guild shop log slot is null");
                return;
            }

            slot.gameObject.Activate();
            slot.SetSlot(log);
        }

        #region Buttons Logic

        public void OnClickClose()
        {
            CloseSelf();
        }
        #endregion
    }
}
