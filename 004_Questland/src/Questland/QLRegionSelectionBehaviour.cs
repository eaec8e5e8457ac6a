/*
 * Region picker that shows the selected data-center region and a drop-down list of the available
 * ones. Awake chooses the starting region: the saved region if there is one. Otherwise it uses the
 * device locale's region when a data center serves it, and Unknown when none does. On enable the
 * list rows are rebuilt, the current choice is shown, and the list is collapsed. When a row raises
 * GUI_RegionSelected, the choice is updated and the list closes. Only
 * GameplaySettings.TemporaryRegion is written here; the saved Region setting is only read.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLRegionSelectionBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private GameObject _regionOpenImage;

        [SerializeField]
        private GameObject _regionCloseImage;

        [SerializeField]
        private GameObject _allRegions;

        [SerializeField]
        private GameObject _regionSlot;

        [SerializeField]
        private RectTransform _resizable;

        [SerializeField]
        private int _initialHeight;

        [SerializeField]
        private int _slotSize;

        [SerializeField]
        private Transform _slotsContainer;

        [SerializeField]
        private TextMeshProUGUI _regionName;

        [SerializeField]
        private TextMeshProUGUI _regionInfo;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.GUI_RegionSelected, GameEventType.LocalizationChanged);

            base.Awake();

            // With no saved region, the device locale is used only if one of the available data
            // centers matches it. Otherwise the temporary choice stays Unknown.
            if (GameplaySettings.Region.Get() == RegionType.Unknown)
            {
                var regions = NetworkSettings.GetAvailableDataCenters();
                var locale = Locale.GetRegion();
                var selectedRegion = RegionType.Unknown;
                for (var i = 0; i < regions.Count; ++i)
                {
                    if (regions[i].Region == locale)
                    {
                        selectedRegion = locale;
                        break;
                    }
                }
                GameplaySettings.TemporaryRegion = selectedRegion;
            }
            else
            {
                GameplaySettings.TemporaryRegion = GameplaySettings.Region.Get();
            }
        }

        protected override void UpdateLocalization()
        {
            // This is a fixed string, not looked up in Lexicon, so it does not change when the
            // language changes.
            _regionInfo.text = "CHOOSE YOUR AREA";
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CreateRegionSlots();
            // SetRegion runs after the slots are built, so the label shows the temporary region
            // that the slots were marked against.
            SetRegion(GameplaySettings.TemporaryRegion);
            ShowAllRegions(false);
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.GUI_RegionSelected:
                    var parameter = gameEvent.Parameter as RegionSelectedEventParam;

                    if (parameter != null)
                    {
                        SetRegion(parameter.Region);
                        // Picking a region also collapses the list.
                        ShowAllRegions(false);
                    }
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void CreateRegionSlots()
        {
            // Old rows are destroyed before rebuilding, so enabling again does not duplicate
            // slots.
            foreach (Transform child in _slotsContainer)
            {
                Destroy(child.gameObject);
            }

            //tworzenie slotów regionów
            var counter = 0;
            var availableDataCenters = NetworkSettings.GetAvailableDataCenters();
            for (var i = 0; i < availableDataCenters.Count; ++i)
            {
                var go = Instantiate(_regionSlot, _slotsContainer);
                if (go == null)
                {
                    continue;
                }            
                var regionSlot = go.GetComponent<QLRegionSlotBehaviour>();
                if (regionSlot == null)
                {
                    // An instance without the slot component is removed, and it is left out of the
                    // count used for sizing.
                    Destroy(go);
                    continue;
                }
              
                var region = availableDataCenters[i];
                // A slot starts highlighted only when its region matches the current temporary
                // choice.
                regionSlot.Setup(region.Region, GameplaySettings.TemporaryRegion == region.Region, region.Recommended);
                go.Activate();
                counter++;
            }

            // Adjust resizable container size
            _resizable.sizeDelta = new Vector2(_resizable.sizeDelta.x, _initialHeight + counter * _slotSize);
        }

        public void ToggleAllRegions()
        {
            // This toggles the list based on whether it is currently visible.
            ShowAllRegions(!_allRegions.gameObject.activeSelf);
        }

        private void ShowAllRegions(bool show)
        {
            _allRegions.gameObject.ChangeActive(show);
            // The open and close images are always set opposite to each other, following the
            // list's visibility.
            _regionOpenImage.ChangeActive(!show);
            _regionCloseImage.ChangeActive(show);
        }

        private void SetRegion(RegionType region)
        {
            GameplaySettings.TemporaryRegion = region;
            _regionName.text = Lexicon.GetRegion(region);
        }
    }
}
