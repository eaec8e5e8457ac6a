/*
 * Runs a bottom tab menu. OnEnable wires each tab button to OnClickBottomMenuTab with its Id and
 * refreshes the switches, so the tab whose Id equals the current id shows as active. A click runs
 * BeforeSwitch, stores the id and refreshes. It then runs OnTabChanged, the tab's own action, its
 * blink and its scroll snap, and finally raises RefreshTabMenuBadges. Badges are created lazily,
 * at most once per tab id, once a config is registered for a tab that has a BadgeParent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class TabMenuBehaviour : MonoBehaviour
    {
        [Serializable]
        protected class TabSetup
        {
            /// <summary>
            /// Id is matched against tab ids passed to SetCurrentTab and stored by clicks; the
            /// tab's list position plays no part.
            /// </summary>
            [Header("From 0")]
            public int Id;
            public GameObject SnapButtonTarget;

            public Button Button;
            public SwitchBehaviour IsActive;
            public SwitchBehaviour IsActiveTarget;

            public Transform BadgeParent;
            public QLBlinkAndBump Blink;
        }

        protected int _currentTabId;
        /// <summary>
        /// False until the first OnEnable has wired the buttons. Until then, RefreshTabs leaves
        /// IsActive alone, and SetCurrentTab only refreshes when forced.
        /// </summary>
        private bool _buttonsWereSet;

        public System.Action BeforeSwitch;
        public System.Action OnTabChanged;

        [SerializeField]
        protected List<TabSetup> _setups;
        [SerializeField]
        private ScrollRectSnap _bottomMenuscrollSnap;

        /// <summary>
        /// Holds one badge per tab id, never recreated or removed here, so a config registered
        /// after its badge exists has no effect.
        /// </summary>
        private readonly Dictionary<int, QLBadge> _createdBadges =
            new Dictionary<int, QLBadge>();

        private readonly Dictionary<int, QLBadge.Config> _badgeConfigs =
            new Dictionary<int, QLBadge.Config>();

        private readonly Dictionary<int, System.Action> _onButtonClick =
            new Dictionary<int, System.Action>();

        public int CurrentTabId
        {
            get { return _currentTabId; }
        }

        protected void OnEnable()
        {
            SetupButtons();
            RefreshTabs(false);
        }

        private void SetupButtons()
        {
            for (int i = 0, iMax = _setups.Count; i < iMax; i++)
            {
                var setup = _setups[i];
                if (setup == null) continue;

                var tmpId = setup.Id;

                // Clearing first keeps repeated enables from stacking duplicate click handlers.
                setup.Button.onClick.RemoveAllListeners();
                // The lambda captures the copied id, so the handler keeps the id the tab had when
                // it was wired.
                setup.Button.onClick.AddListener(() => OnClickBottomMenuTab(tmpId));
                CreateBadgeIfAble(setup);
            }
            _buttonsWereSet = true;
        }

        public void SetCurrentTab(int tabId, bool animate = true, bool force = false, bool blinkAndBump = false, bool snap = false)
        {
            _currentTabId = tabId;
            // Before the buttons are wired, the id is only stored, and the refresh in OnEnable
            // shows it later.
            if (_buttonsWereSet || force)
            {
                RefreshTabs(animate);
            }

            // Blink and snap run only when requested, unlike a click, which always does both.
            if (!blinkAndBump && !snap)
            {
                return;
            }

            var setup = GetTabById(tabId);
            if (setup != null)
            {
                if (setup.Blink != null && blinkAndBump)
                {
                    setup.Blink.StartBlinkAndBump();
                }

                if (_bottomMenuscrollSnap != null && setup.SnapButtonTarget != null && snap)
                {
                    _bottomMenuscrollSnap.Snap(setup.SnapButtonTarget);
                }
            }
        }

        protected virtual void RefreshTabs(bool animate=true)
        {
            for (int i = 0, iMax = _setups.Count; i < iMax; i++)
            {
                var setup = _setups[i];
                if (setup == null) continue;

                if (_buttonsWereSet)
                {
                    // IsActive switches instantly and has no null check, so every tab needs one.
                    // IsActiveTarget is optional and follows the animate flag.
                    setup.IsActive.SetValue(_currentTabId == setup.Id, false);
                }

                if (setup.IsActiveTarget != null)
                {
                    setup.IsActiveTarget.SetValue(_currentTabId == setup.Id, animate);
                }

                // Checked on every refresh, so tabs whose config arrived late still get their
                // badge.
                CreateBadgeIfAble(setup);
            }
        }

        public void SetBadgeConfig(int tabId, QLBadge.Config config)
        {
            // A null config is ignored, and a second config for the same id replaces the first.
            if (config == null) return;
            _badgeConfigs[tabId] = config;
        }

        public void SetButtonClick(int tabId, Action onClick)
        {
            // Passing null clears the tab's extra click action.
            if (onClick == null)
            {
                _onButtonClick.Remove(tabId);
                return;
            }
            _onButtonClick[tabId] = onClick;
        }

        private void CreateBadgeIfAble(TabSetup setup)
        {
            if (setup.BadgeParent == null) return;

            var id = setup.Id;
            if (_createdBadges.ContainsKey(id)) return;

            QLBadge.Config config;
            if (!_badgeConfigs.TryGetValue(id, out config)) return;

            // The stored config is modified in place. It gains the tab's parent and the
            // RefreshTabMenuBadges event, which each click raises, so the badge updates after tab
            // switches.
            config.Parent = setup.BadgeParent;
            if (config.Events == null)
            {
                config.Events = new HashSet<GameEventType> { GameEventType.RefreshTabMenuBadges };
            }
            else
            {
                config.Events.Add(GameEventType.RefreshTabMenuBadges);
            }

            _createdBadges[id] = QLBadge.CreateBadge(config, null);
        }

        protected virtual void OnClickBottomMenuTab(int id)
        {
            if (BeforeSwitch != null)
            {
                BeforeSwitch();
            }

            _currentTabId = id;
            RefreshTabs();

            if (OnTabChanged != null)
            {
                OnTabChanged();
            }

            System.Action action;
            if (_onButtonClick.TryGetValue(id, out action) && action != null)
            {
                action();
            }

            var setup = GetTabById(id);
            if (setup != null)
            {
                if (setup.Blink != null)
                {
                    setup.Blink.StartBlinkAndBump();
                }

                if (_bottomMenuscrollSnap != null && setup.SnapButtonTarget != null)
                {
                    _bottomMenuscrollSnap.Snap(setup.SnapButtonTarget);
                }
            }

            // Raised last, so badges update after the tab state and any click action have changed.
            GameMaster.Events.Rise(GameEventType.RefreshTabMenuBadges);
        }

        private TabSetup GetTabById(int id)
        {
            // Returns the first setup with a matching Id, or null if there is none.
            for (int i = 0, iMax = _setups.Count; i < iMax; i++)
            {
                var s = _setups[i];
                if (s.Id == id)
                {
                    return s;
                }
            }
            return null;
        }
    }
}
