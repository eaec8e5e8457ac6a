/*
 * Turns held keys into callbacks and handles the Android back button. Any number of actions can be
 * registered per key and are combined into one multicast delegate. Update fires the delegate of
 * every held key, then blocks all input for 0.2 seconds through a delayed job. Without this block,
 * a held key would fire on every frame. The Escape handler is added in OnEnable and removed in
 * OnDisable, so each enable cycle keeps one registration.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class InputListenerBehaviour : MonoBehaviour
    {
        private readonly Dictionary<KeyCode, Action> _actionsPerKey = new Dictionary<KeyCode, Action>();
        /// <summary>
        /// Set after any key fires and cleared by the delayed job. Update checks it only at the
        /// start, so every key held in the same frame still fires.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Unity's current Android activity, used to send the app to the background.
        /// </summary>
        private AndroidJavaObject _activity;

        public void OnEnable()
        {
            _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                .GetStatic<AndroidJavaObject>("currentActivity");

            AddAction(KeyCode.Escape, OnBackButtonClicked);
        }

        public void OnDisable()
        {
            RemoveAction(KeyCode.Escape, OnBackButtonClicked);
        }

        public void Update()
        {
            if (_isLocked)
            {
                return;
            }
            foreach (var pair in _actionsPerKey.Each())
            {
                if (!Input.GetKey(pair.Key))
                {
                    continue;
                }
                // A key whose actions were all removed stays in the map with a null delegate. It
                // invokes nothing but still triggers the lock.
                if (pair.Value != null)
                {
                    pair.Value.Invoke();
                }
                _isLocked = true;
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.2f, () => { _isLocked = false; }, this));
            }
        }

        public void AddAction(KeyCode code, Action action)
        {
            Action subscribers;
            if (_actionsPerKey.TryGetValue(code, out subscribers))
            {
                // Adding the same action twice makes it run twice per press.
                _actionsPerKey[code] = subscribers + action;
                return;
            }
            _actionsPerKey[code] = action;
        }

        public void RemoveAction(KeyCode code, Action action)
        {
            Action subscribers;
            if (_actionsPerKey.TryGetValue(code, out subscribers))
            {
                // Delegate subtraction removes one occurrence of the action; if none is left, the
                // key maps to null.
                _actionsPerKey[code] = subscribers - action;
            }
        }

        /// <summary>
        /// This also drops the Escape handler until the next OnEnable.
        /// </summary>
        public void UnregisterAllActions()
        {
            _actionsPerKey.Clear();
        }

        /// <summary>
        /// Checks in priority order. An active tutorial swallows the press. An open popup is
        /// dismissed through the popup blocker. A panel with a back button goes back. On the World
        /// screen, the player is asked to confirm leaving. Otherwise, a visible bottom menu returns
        /// to World. If no panel is current, nothing happens.
        /// </summary>
        private void OnBackButtonClicked()
        {
            if (QLTutorialManager.Instance != null && QLTutorialManager.Instance.IsAnyTutorialActive())
            {
                return;
            }

            if (PopupManager.Instance.IsAnyPopupOpened())
            {
                PopupManager.Instance.OnClickPopupManagerInputBlocker();
                return;
            }

            GenericPanel panel = GameMaster.Switcher.GetCurrentPanel();
            if (panel == null)
            {
                return;
            }

            if (panel.HasBackButton)
            {
                panel.Back();
                return;
            }

            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.World)
            {
                Action confirmAction = () =>
                {
                    // moveTaskToBack(true) moves the app's task to the background rather than
                    // finishing the activity.
                    _activity.Call<bool>("moveTaskToBack", true);
                };
                PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup,
                        new Dictionary<string, object>()
                        {
                            {"confirmAction", confirmAction},
                            {"textToShow", Lexicon.GetByTextTag("I_ALERT_ARE_YOU_SURE_CLOSE_GAME")}
                        }
                    );
                return;
            }

            if (GameMaster.Switcher.IsBottomMenuVisible())
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
            }
        }
    }
}
