/*
 * Scene-wide source of the prefabs that QLItemIconOptimized instantiates for each optional
 * element. It also creates new optimized icons. GetIcon builds an icon under _iconsRoot, moves it
 * to the requested parent, and then spawns the requested elements on it.
 */
using UnityEngine;

namespace Questland
{
    public class QLItemIconsManager : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Assigned in Awake and null before it runs. If several managers exist, the last one to
        /// wake is used.
        /// </summary>
        public static QLItemIconsManager Instance { get; private set; }
        public QLItemIconElementLevel LevelElementPrefab => _levelElementPrefab;
        public GameObject AmountElementPrefab => _amountElementPrefab;
        public GameObject BoostLevelElementPrefab => _boostLevelElementPrefab;
        public GameObject EnhanceLevelElementPrefab => _enhanceLevelElementPrefab;
        public GameObject InventoryFrameElementPrefab => _inventoryFrameElementPrefab;
        public GameObject EmblemElementPrefab => _emblemElementPrefab;
        public GameObject TextNewElementPrefab => _textNewElementPrefab;
        public GameObject TextPriceElementPrefab => _textPriceElementPrefab;
        public GameObject LoadingElementPrefab => _loadingElementPrefab;
        public GameObject SelectedElementPrefab => _selectedElementPrefab;
        public QLItemIconElementMultiplier ItemMultiplierElementPrefab => _itemMultiplierElementPrefab;
        public QLItemIconElementMultiplier OrbMultiplierElementPrefab => _orbMultiplierElementPrefab;
        public GameObject MultiplierPreviewPosElementPrefab => _multiplierPreviewPosElementPrefab;
        public QLItemIconElementTalentAvailability TalentAvailabilityPrefab => _talentsAvailabilityPrefab;
        #endregion

        #region Private fields

        /// <summary>
        /// New icons are created here first, then moved to the caller's parent by SetParent.
        /// </summary>
        [SerializeField] private Transform _iconsRoot;
        
        [SerializeField] private QLItemIconElementLevel _levelElementPrefab;
        [SerializeField] private GameObject _amountElementPrefab;
        [SerializeField] private GameObject _boostLevelElementPrefab;
        [SerializeField] private GameObject _enhanceLevelElementPrefab;
        [SerializeField] private GameObject _inventoryFrameElementPrefab;
        [SerializeField] private GameObject _emblemElementPrefab;
        [SerializeField] private GameObject _textNewElementPrefab;
        [SerializeField] private GameObject _textPriceElementPrefab;
        [SerializeField] private GameObject _loadingElementPrefab;
        [SerializeField] private GameObject _selectedElementPrefab;
        [SerializeField] private QLItemIconElementMultiplier _itemMultiplierElementPrefab;
        [SerializeField] private QLItemIconElementMultiplier _orbMultiplierElementPrefab;
        [SerializeField] private GameObject _multiplierPreviewPosElementPrefab;
        [SerializeField] private QLItemIconElementTalentAvailability _talentsAvailabilityPrefab;
        #endregion

        #region Methods

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Elements are added only after reparenting, so each spawned child is created under the
        /// icon at its final place in the hierarchy.
        /// </summary>
        public QLItemIconOptimized GetIcon(Transform parent, QLItemIconElements elements)
        {
            var spawnedIcon = SpawnIcon(_iconsRoot);
            spawnedIcon.SetParent(parent);
            spawnedIcon.AddElements(elements);
            return spawnedIcon;
        }

        private QLItemIconOptimized SpawnIcon(Transform parent)
        {
            // Creation is delegated to InitialAssetsPreloader; this manager only reparents the
            // icon and adds elements.
            return InitialAssetsPreloader.CreateIconOptimized(parent);
        }
        #endregion
    }
}
