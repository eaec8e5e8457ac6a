/*
 * Keeps a row of tab buttons in step with a snapping scroll view. On enable the view jumps back to
 * the remembered tab, each button is wired to snap to its own tab, and the highlight then follows
 * both button clicks and drag-end snaps. _currentTabId is the shared state: OnCentered and
 * OnClickBottomMenuTab both write it and then call RefreshButtons. RefreshButtons shows a button
 * only while its target object is active and highlights the button whose Id matches.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLScrollableGenericPanel : GenericPanel
    {
        [Serializable]
        protected class TabSetup
        {
            [Header("From 0")]
            public int Id;
            public Button Button;
            public SwitchBehaviour IsActive;
            public GameObject ButtonGo;   
            public GameObject Target;
        }

        protected int _currentTabId;

        [Space, Header("Scrollable tabs setup")]
        [SerializeField] protected List<TabSetup> _setups;
        [SerializeField] protected ScrollRectSnap _snap;

        protected override void OnEnable()
        {
            // Restores the tab chosen before the panel was disabled, since _currentTabId is kept
            // across disable.
            _snap.Snap(_currentTabId, true);
            _snap.OnDragEndIndexEvent += OnCentered;

            SetupButtons();
            RefreshButtons();

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // Pairs with the += in OnEnable, so repeated enable and disable cycles do not stack
            // handlers.
            _snap.OnDragEndIndexEvent -= OnCentered;
            base.OnDisable();
        }

        protected virtual void OnCentered(int id)
        {
            _currentTabId = id;
            RefreshButtons();
        }

        private void SetupButtons()
        {
            int i = 0, l = _setups.Count;
            while (i < l)
            {
                var s = _setups[i];
                if (s == null)
                {
                    ++i;
                    continue;
                }
                
                s.ButtonGo.ChangeActive(s.Target != null && s.Target.activeSelf);

                // The local copy makes each listener keep the Id the setup had when it was
                // registered.
                var tmpId = s.Id;
                // Clearing first stops every re-enable from adding one more listener to the same
                // button.
                s.Button.onClick.RemoveAllListeners();
                s.Button.onClick.AddListener(() => OnClickBottomMenuTab(tmpId));
                
                ++i;
            }
        }

        protected virtual void RefreshButtons()
        {
            int i = 0, l = _setups.Count;
            while (i < l)
            {
                var s = _setups[i];
                if (s == null)
                {
                    ++i;
                    continue;
                }
                s.ButtonGo.ChangeActive(s.Target != null && s.Target.activeSelf);
                s.IsActive.Value = _currentTabId == s.Id;
                ++i;
            }
        }
        
        protected virtual void OnClickBottomMenuTab(int id)
        {
            // A click sets the tab and snaps the view; a drag reaches the same state through
            // OnCentered.
            _currentTabId = id;
            _snap.Snap(id);
            RefreshButtons();
        }
    }
}
