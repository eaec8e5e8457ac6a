/*
 * Drives the old-device side of the connection flow: it requests a migration code and shows it
 * with a live expiry countdown. The button blocks input and sends the generate request. The reply
 * arrives as a game event, which unblocks input, shows the code in groups of four, and switches
 * the popup to the other-platform screen. Update then refreshes the countdown text once per
 * whole-second change until the code expires.
 */
using Tornelia.Stone;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class ConnectDevicePlatformSelectionScreenBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _informationAboutCode;
        [SerializeField] private ConnectDevicePopupBehaviour _generalPopup;
        [SerializeField] private TextMeshProUGUI _codeValue;
        [SerializeField] private TextMeshProUGUI _codeValidity;

        /// <summary>
        /// Rich-text markup that TextMeshPro renders in red.
        /// </summary>
        private const string TAG_CODE_EXPIRED = "<color=red>EXPIRED</color>";
        private ConnectDeviceCodeInfo _currentCode;
        /// <summary>
        /// -1 means no countdown value has been shown yet, so the next reading is written out.
        /// </summary>
        private int _lastSecondsLeft = -1;

        /// <summary>
        /// Polls every frame, but only rewrites the text when the whole-second value changes. This
        /// avoids rebuilding the string each frame.
        /// </summary>
        private void Update()
        {
            if (_currentCode == null)
            {
                return;
            }

            var secondsLeft = _currentCode.SecondsLeft;
            if (_lastSecondsLeft == secondsLeft)
            {
                return;
            }

            _lastSecondsLeft = secondsLeft;
            // On expiry the code is dropped, so Update returns early from then on and the expired
            // label stays.
            if (_lastSecondsLeft <= 0)
            {
                _currentCode = null;
                _codeValidity.text = TAG_CODE_EXPIRED;
                _lastSecondsLeft = -1;
                return;
            }

            _codeValidity.text = StringFormatter.Stopper(_lastSecondsLeft);
        }

        /// <summary>
        /// Clears any code and countdown from a previous visit, so a stale or expired code is not
        /// shown when the screen reopens.
        /// </summary>
        protected override void OnEnable()
        {
            _codeValidity.text = string.Empty;
            _lastSecondsLeft = -1;
            _currentCode = null;
            _codeValue.text = string.Empty;
            SetupInformationAboutTheCode();
            base.OnEnable();
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.PlatformSwitchCodeReceived);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.PlatformSwitchCodeReceived:
                    OnPlatformCodeReceived(gameEvent.Parameter as ConnectDeviceCodeInfo);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Clears the current code first, so a null reply also stops the countdown of any earlier
        /// code.
        /// </summary>
        private void OnPlatformCodeReceived(ConnectDeviceCodeInfo codeInfo)
        {
            _currentCode = null;
            InputBlocker.EndBlocking(BlockGroup.Loading);

            if (codeInfo == null)
            {
                GLog.Error("OnPlatformCodeReceived is called but code info is null");
                return;
            }

            GLog.Info("Connect device code info received", codeInfo.ToString());
            _currentCode = codeInfo;
            // Display only: spaces are inserted after every four characters, e.g. "ABCDEFGHIJKL"
            // becomes "ABCD EFGH IJKL".
            _codeValue.text = Regex.Replace(_currentCode.UniqueCode, ".{4}", "$0 ").Trim();
            _generalPopup.SwitchScreen(ConnectDevicePopupBehaviour.PopupScreen.OtherPlatform);
        }

        #region Buttons Logic
        public void OnClickOtherPlatformButton()
        {
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new UserGenerateMigrationCodeRequest());
        }
        #endregion

        #region Setup elements
        /// <summary>
        /// Builds the localised explanation with the player's region name inserted into the text.
        /// </summary>
        public void SetupInformationAboutTheCode()
        {
            _informationAboutCode.text = Lexicon.GetByTextTag("I_INFORMATION_ABOUT_MIGRATION_CODE",
                Lexicon.GetRegion(GameplaySettings.Region.Get()));
        }
        #endregion
    }
}
