/*
 * Drives one tab button in the challenge-craft tab row. Setup stores the tab, shows its
 * upper-cased name, starts the tab as inactive and loads its artwork into _bundleParent. A click
 * marks the tab active, records a visit time for the tab ID, then calls the delegate with the
 * tab's sibling index and false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using static Questland.GameEventType;

namespace Questland
{
    public class ChallengeCraftTabBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _tabName;
        [SerializeField] private GameObject _activeBackground;
        [SerializeField] private GameObject _notActiveBackground;
        [SerializeField] private RectTransform _bundleParent;  
        [SerializeField] private Transform _badgeParent;
        
        private Action<int, bool> _onClickButtonDelegate;
        private ChallengeCraftTab _tab;
        private GameObject _cachedBundle;
        private bool _isActive;
        
        public ChallengeCraftTab Tab => _tab;
        /// <summary>
        /// Setting it swaps this tab's active and inactive backgrounds; no other tab is changed.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                _activeBackground.ChangeActive(_isActive);
                _notActiveBackground.ChangeActive(!_isActive);
            }
        }
        public Transform BadgeParent => _badgeParent;

        /// <summary>
        /// A null tab returns early and leaves the earlier tab, name and delegate in place.
        /// </summary>
        public void Setup(Action<int, bool> onClickButtonDelegate, ChallengeCraftTab tab)
        {
            if (tab == null)
            {
                return;
            }

            _tab = tab;
            _tabName.text = tab.Name.ToUpper();
            _onClickButtonDelegate = onClickButtonDelegate;
            IsActive = false;

            SetBundle();
        }

        #region UI callbacks
        public void OnClickTabButton()
        {
            IsActive = true;
            SaveVisitTime();
            // The index passed is the tab's position under its parent, so reordering the tabs
            // changes which index the caller receives.
            _onClickButtonDelegate?.Invoke(transform.GetSiblingIndex(), false);
        }

        #endregion

        /// <summary>
        /// Overwrites the visit time stored for this tab ID, writes the dictionary back and raises
        /// RefreshForgeBadge; skipped when no tab is set.
        /// </summary>
        private void SaveVisitTime()
        {
            if (_tab != null)
            {
                var craftTabsVisitTimes = GameplaySettings.CraftTabsVisitTimes.Get();
                craftTabsVisitTimes[_tab.ID] = Timer.Timestamp();
                GameplaySettings.CraftTabsVisitTimes.Set(craftTabsVisitTimes);
                GameMaster.Events.Rise(RefreshForgeBadge);
            }
        }

        private void RemoveBundle()
        {
            if (_cachedBundle == null)
            {
                return;
            }

            Destroy(_cachedBundle);
            _cachedBundle = null;
        }

        /// <summary>
        /// Tabs without a GraphicID hide the bundle parent. Otherwise the old artwork is destroyed,
        /// the loaded prefab is instantiated under _bundleParent with unit scale at the origin, and
        /// the parent is activated only after that succeeds.
        /// </summary>
        private void SetBundle()
        {
            if (_tab == null ||
                _tab.GraphicID == 0)
            {
                _bundleParent.gameObject.Deactivate();
                return;
            }

            RemoveBundle();

            ResourceLoader.LoadGameObjectFromBundle(GameMaster.Resources.GetAssetBundleInfo(_tab.GraphicID), OnBundleLoaded);

            void OnBundleLoaded(GameObject obj)
            {
                if (obj == null)
                {
                    return;
                }

                var bundle = Instantiate(obj, _bundleParent);

                if (bundle == null ||
                    _bundleParent == null ||
                    _bundleParent.Destroyed())
                {
                    return;
                }

                bundle.transform.localScale = Vector3.one;
                bundle.transform.localPosition = Vector3.zero;
                _cachedBundle = bundle;
                _bundleParent.gameObject.Activate();
            }
        }

        /// <summary>
        /// Returns 0 when no tab has been set.
        /// </summary>
        public int GetTabID()
        {
            return _tab == null ? 0 : _tab.ID;
        }
    }
}
