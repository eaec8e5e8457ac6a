/*
 * Builds the list of league slots on the all-leagues tab each time the object is enabled, reusing
 * slots spawned on earlier enables. Setup first hides every cached slot, then asks GetSlot for
 * league numbers 1 through the configured league count. GetSlot either reactivates a cached slot
 * or instantiates a new one under the content transform and caches it by number. Each slot
 * returned is set up with its number. Last, a single unranked slot is spawned the first time and
 * only set up again on later enables.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLLeagueAllLeaguesTabBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private GameObject _slotPrefab;
        [SerializeField] private GameObject _slotPrefabSmall;
        [SerializeField] private GameObject _slotUnrankedPrefab;
        [SerializeField] private RectTransform _slotsContent;

        private QLUnrankedLeagueSlotBehaviour _spawnedUnrankedSlot;
        /// <summary>
        /// Slots keyed by their 1-based league number. Entries outlive disable/enable cycles, so a
        /// number that was spawned once is not instantiated again.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, QLLeagueSlotBehaviour> _spawnedSlots = new System.Collections.Generic.Dictionary<int, QLLeagueSlotBehaviour>();

        #region monobehaviour
        protected override void OnEnable()
        {
            Setup();
            base.OnEnable();
        }

        #endregion

        #region setup

        private void Setup()
        {
            // Hiding everything first means a cached slot whose number is above the current league
            // count stays hidden after setup.
            foreach (var spawnedSlot in _spawnedSlots.Each())
            {
                spawnedSlot.Value.gameObject.SetActive(false);
            }

            for (var i = 1; i <= GameMaster.World.Config.PvpLeaguesCount; i++)
            {
                var slot = GetSlot(i);

                // A slot that could not be created is skipped, and the remaining numbers are still
                // processed.
                if (slot == null)
                    continue;

                slot.Setup(i);
            }

            CreateUnrankedLeagueSlot();
        }

        #endregion

        private QLLeagueSlotBehaviour GetSlot(int i)
        {
            QLLeagueSlotBehaviour slot;

            if (_spawnedSlots.TryGetValue(i, out slot))
            {
                slot.gameObject.SetActive(true);
                return slot;
            }

            // Leagues 1 to 3 use the large prefab and higher numbers use the small one. For
            // example, i = 4 spawns _slotPrefabSmall.
            var prefab = Instantiate(i <= 3 ? _slotPrefab : _slotPrefabSmall, _slotsContent);

            if (prefab == null)
            {
                Log.Message(MessageType.Error, "prefab is null");
                return null;
            }

            slot = prefab.GetComponent<QLLeagueSlotBehaviour>();

            if (slot == null)
            {
                Log.Message(MessageType.Warning, "Spawned slot don't have correct behaviour");
                // The broken instance is destroyed and not cached, so the next Setup tries to
                // spawn this number again.
                Destroy(prefab);
                return null;
            }

            _spawnedSlots[i] = slot;
            return slot;
        }
        
        private void CreateUnrankedLeagueSlot()
        {
            // An existing unranked slot is only refreshed, so at most one is kept under the
            // content.
            if (_spawnedUnrankedSlot != null)
            {
                _spawnedUnrankedSlot.Setup();
                return;
            }

            var go = Instantiate(_slotUnrankedPrefab, _slotsContent);

            if (go == null)
            {
                Log.Message(MessageType.Error, "cannot create unranked slot in leagues preview");
                return;
            }

            _spawnedUnrankedSlot = go.GetComponent<QLUnrankedLeagueSlotBehaviour>();

            if (_spawnedUnrankedSlot == null)
            {
                Log.Message(MessageType.Warning, "Spawned unranked slot don't have correct behaviour");
                Destroy(go);
                return;
            }

            _spawnedUnrankedSlot.Setup();
        }
    }
}
