/*
 * Each frame it syncs a local ScheduledMaintenance timer to the maintenance timestamp HTTPRequest
 * reports, then drives a notifier label and two NPC characters. General maintenance takes
 * priority: while its timer runs, the label shows that countdown, MikeTenance appears outside the
 * loading screen, and the arena branch is skipped. Otherwise, while PvP maintenance is locked, the
 * label shows the arena countdown on the League and PvP winstreak screens, and Holger is shown
 * there. The *Showed flags allow each NPC at most one show per component lifetime, while the
 * *Visible flags track what is on screen and decide whether the shared NPC parent stays active.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;
using System;

namespace Questland {
    public class QLMaintenanceNotifierBehaviour : ExtendedMonoBehaviour {
        [SerializeField] private GameObject _notifier;
        [SerializeField] private TextMeshProUGUI _time;
        [SerializeField] public GameObject _npcParent;
        [SerializeField] public Transform _npcPosition;

        /// <summary>
        /// Holds the last timestamp copied from HTTPRequest. It starts at 0, so any nonzero
        /// reported timestamp resets the timer on the first frame.
        /// </summary>
        private double _scheduledMaintenanceTimestamp;

        private NpcCharacter _npcMikeTenanceCharacter;
        private NpcCharacter _npcHolgerCharacter;


        /// <summary>
        /// Set on the first show attempt and never cleared, so once hidden an NPC does not come
        /// back while this component lives.
        /// </summary>
        private bool _npcForMaintenanceShowed = false;
        private bool _npcForArenaMaintenanceShowed = false;
        private bool _isMaintenanceMikeVisible = false;
        private bool _isHolgerVisible = false;
        /// <summary>
        /// Holds ShowHolger when Holger is asked for while Mike is visible. It is invoked and
        /// cleared when Mike hides or when a prefab load fails.
        /// </summary>
        private Action _onMikeTenanceHided;

        private bool IsMaintenanceSheduled {
            get {
                var leftSec = Timer.GetSecondsLeft(TimerType.ScheduledMaintenance);
                return leftSec > 0;
            }
        }

        private bool IsArenaMaintenanceSheduled {
            get {
                return GameMaster.World.PvpMaintenance.IsLocked;
            }
        }

        protected override void Awake() {
            _npcForMaintenanceShowed = false;
            _npcForArenaMaintenanceShowed = false;
            base.Awake();
        }

        /// <summary>
        /// Flags are set before the prefab loads, so even a failed load counts as shown. The
        /// instance is placed at _npcPosition, re-parented with unit scale and zero local position,
        /// and given this object's layer.
        /// </summary>
        private void ShowMikeTenance() {
            if (_npcMikeTenanceCharacter != null || _npcForMaintenanceShowed) {
                return;
            }
            _isMaintenanceMikeVisible = true;
            _npcForMaintenanceShowed = true;
            if (!_npcParent.activeSelf)
                _npcParent.SetActive(true);

            var prefab = ResourceLoader.LoadNPCPrefab();
            if (prefab == null) {
                Log.Message(MessageType.Warning, new object[] { "npc generic prefab is null" });

                if (_onMikeTenanceHided != null) {
                    _onMikeTenanceHided();
                    _onMikeTenanceHided = null;
                }
                return;
            }

            var npcObject = Instantiate(prefab, this._npcPosition.position, Quaternion.identity);

            ResourceLoader.SetLayer(npcObject.transform, gameObject.layer);
            npcObject.transform.SetParent(this._npcPosition);
            npcObject.transform.localScale = Vector3.one;
            npcObject.transform.localPosition = Vector3.zero;

            _npcMikeTenanceCharacter = npcObject.GetComponent<NpcCharacter>();
            if (_npcMikeTenanceCharacter == null) {
                Log.Message(MessageType.Warning, new object[] { "Can't get maintenance npc behaviour" });
                HideMikeTenanceNPC();
                return;
            }
            this._npcMikeTenanceCharacter.LoadNpc(NPCType.MikeTenance);

            var maintenanceText = Lexicon.Get(LexiconTags.I_MAINTENANCE_PLANNED_NPC_TEXT);
            this._npcMikeTenanceCharacter.Show(QLNPCBehaviour.NPCPosition.Left, maintenanceText);
        }

        private void ShowHolger() {
            // Registering the callback does not stop this call: if Holger has not been shown yet,
            // he is shown right away as well.
            if (_isMaintenanceMikeVisible && _onMikeTenanceHided == null) {
                _onMikeTenanceHided += this.ShowHolger;
            }

            if (_npcHolgerCharacter != null || _npcForArenaMaintenanceShowed || _isHolgerVisible) {
                return;
            }

            _isHolgerVisible = true;
            _npcForArenaMaintenanceShowed = true;

            if (!_npcParent.activeSelf)
                _npcParent.SetActive(true);

            var holgerPrefab = ResourceLoader.LoadNPCPrefab();

            if (holgerPrefab == null) {
                Log.Message(MessageType.Warning, new object[] { "npc generic prefab is null" });

                if (_onMikeTenanceHided != null) {
                    _onMikeTenanceHided();
                    _onMikeTenanceHided = null;
                }
                return;
            }

            var npcObject = Instantiate(holgerPrefab, _npcPosition.position, Quaternion.identity);

            ResourceLoader.SetLayer(npcObject.transform, this.gameObject.layer);
            npcObject.transform.SetParent(_npcPosition);
            npcObject.transform.localScale = Vector3.one;
            npcObject.transform.localPosition = Vector3.zero;

            _npcHolgerCharacter = npcObject.GetComponent<NpcCharacter>();
            if (_npcHolgerCharacter == null) {
                Log.Message(MessageType.Warning, new object[] { "Can't get maintenance npc behaviour" });
                HideHolger();
                return;
            }
            _npcHolgerCharacter.LoadNpc(NPCType.Holger);

            // The arena countdown is baked into the text when Holger appears and is not updated
            // afterwards.
            var maintenanceText = Lexicon.Get(LexiconTags.I_ARENA_MAINTENANCE_PLANNED_NPC_TEXT, StringFormatter.Clock(Timer.GetSecondsLeft(TimerType.ScheduledArenaMaintenance)));

            _npcHolgerCharacter.Show(QLNPCBehaviour.NPCPosition.Left, maintenanceText);
        }

        protected void Update() {
            // Doubles are compared with a 0.001 tolerance. On a change, the timer is reset to the
            // target minus the current time, and a PingRequest is sent when it runs out.
            if (Math.Abs(HTTPRequest.ScheduledMaintenanceTimestamp - _scheduledMaintenanceTimestamp) > 0.001f) {
                _scheduledMaintenanceTimestamp = HTTPRequest.ScheduledMaintenanceTimestamp;
                Timer.ResetTimer(TimerType.ScheduledMaintenance, _scheduledMaintenanceTimestamp - Timer.Timestamp(), () => {
                    GameMaster.Network.SendRequest(new PingRequest());
                });
            }

            if (IsMaintenanceSheduled) {
                var leftSec = Timer.GetSecondsLeft(TimerType.ScheduledMaintenance);

                _notifier.SetActive(true);
                _time.text = string.Format("{0} {1}", Lexicon.Get(LexiconTags.T_MAINTENANCE), StringFormatter.Clock(leftSec));

                // On the loading screen the notifier still shows but Mike does not. He appears on
                // the first frame after the screen changes, if he has not been shown before.
                if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.Loading)
                    ShowMikeTenance();
                // Returning here skips the arena branch entirely, so Holger is neither shown nor
                // hidden while general maintenance runs.
                return;
            }
            else {
                HideMikeTenanceNPC();
            }

            if (IsArenaMaintenanceSheduled) {
                var leftSec = Timer.GetSecondsLeft(TimerType.ScheduledArenaMaintenance);

                _time.text = string.Format("{0} {1}", Lexicon.Get(LexiconTags.T_ARENA_CLEANING), StringFormatter.Clock(leftSec));

                // The label is active only on the League and winstreak screens. Holger is not
                // hidden on leaving them; he goes only when arena maintenance ends.
                _notifier.SetActive(
                    GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.League ||
                    GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PvpWinstreakScreen);

                if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.League ||
                    GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PvpWinstreakScreen)
                    ShowHolger();
            } else {
                HideHolger();
                _notifier.SetActive(false);
            }
        }

        /// <summary>
        /// The deferred callback runs after _isMaintenanceMikeVisible is cleared, so a pending
        /// ShowHolger sees Mike as hidden. The parent stays active only while some NPC is still
        /// visible.
        /// </summary>
        public void HideMikeTenanceNPC() {
            if (!_isMaintenanceMikeVisible) {
                return;
            }
            _isMaintenanceMikeVisible = false;

            if (_onMikeTenanceHided != null) {
                _onMikeTenanceHided();
                _onMikeTenanceHided = null;
            }

            _npcParent.SetActive(_isHolgerVisible || _isMaintenanceMikeVisible);

            if (_npcMikeTenanceCharacter == null) {
                return;
            }
            Destroy(_npcMikeTenanceCharacter.gameObject);

            _npcMikeTenanceCharacter = null;
        }

        /// <summary>
        /// Mirrors HideMikeTenanceNPC but has no deferred callback to run.
        /// </summary>
        public void HideHolger() {

            if (!_isHolgerVisible) {
                return;
            }
            _isHolgerVisible = false;

            _npcParent.SetActive(_isHolgerVisible || _isMaintenanceMikeVisible);

            if (_npcHolgerCharacter == null) {
                return;
            }

            Destroy(_npcHolgerCharacter.gameObject);

            _npcHolgerCharacter = null;
        }
    }
}
