/*
 * Drives the new-device screen, where the player types a migration code from another device. Typed
 * text is normalised into a 12-character upper-case code and shown back in groups of four.
 * Confirming sends a CheckCode request with input blocked. The reply arrives as a game event and
 * sends the popup to one of three outcomes: back to entry with an alert, a hero preview, or a full
 * reload once the device is connected. The hero preview's confirm button resends the same stored
 * code with the ConfirmHero action.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Text.RegularExpressions;
using TMPro;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class ConnectDeviceNewDeviceScreenBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Exact length of the normalised code, not counting the display spaces.
        /// </summary>
        private const int REQUIRED_CHARACTERS_COUNT = 12;
        [SerializeField] private ConnectDevicePopupBehaviour _generalPopup;
        [SerializeField] private TMP_InputField _inputField;
        /// <summary>
        /// Turned on only while the typed code has a valid length, giving the player visual
        /// feedback.
        /// </summary>
        [SerializeField] private ColorSwitchBehaviour _colorSwitch;

        [Header("Hero Description")]
        [SerializeField] private TextMeshProUGUI _heroName;
        [SerializeField] private TextMeshProUGUI _heroLevel;
        [SerializeField] private RawImage _heroAvatar;
        [SerializeField] private Texture2D _defaultTexture;

        [Header("Exit button")]
        [SerializeField] private GameObject _exitButtonWrapper;

        /// <summary>
        /// The normalised code with no spaces or line breaks. This is what is sent to the server,
        /// not the spaced text shown in the field.
        /// </summary>
        private string _currentTextValue;
        /// <summary>
        /// The last server reply, kept so the hero setup methods and a later OnEnable can read it.
        /// </summary>
        private ConnectDeviceCodeValidationResponse _validationResponse;

        protected override void Awake()
        {
            _inputField.onValueChanged.AddListener(OnInputTextChanged);
            ListenToEvents(GameEventType.PlatformSwitchCodeValidationResponseReceived);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.PlatformSwitchCodeValidationResponseReceived:
                    OnCodeValidationResponseReceived(gameEvent.Parameter as ConnectDeviceCodeValidationResponse);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Ends the loading block started by either confirm button, before anything else, so input
        /// is released even when the parameter is null.
        /// </summary>
        private void OnCodeValidationResponseReceived(ConnectDeviceCodeValidationResponse connectDeviceCodeValidationResponse)
        {
            InputBlocker.EndBlocking(BlockGroup.Loading);
            if (connectDeviceCodeValidationResponse == null)
            {
                GLog.Error("OnCodeValidationResponse callback was called with null parameter.");
                return;
            }

            _validationResponse = connectDeviceCodeValidationResponse;
            // Error: clears both the stored code and the field, then returns the popup to the
            // entry screen so the player can retype.
            if (_validationResponse.ResponseStatus == ConnectDeviceCodeValidationResponse.Status.Error)
            {
                _currentTextValue = null;
                _inputField.text = string.Empty;
                AlertManager.Instance.ShowUntranslatedAlert(_validationResponse.StatusOrErrorMessage);
                _generalPopup.SwitchScreen(ConnectDevicePopupBehaviour.PopupScreen.NewDevice);
            }
            else if(_validationResponse.ResponseStatus == ConnectDeviceCodeValidationResponse.Status.ShowPlayer)
            {
                SetupHeroCharacter();
                _exitButtonWrapper.ChangeActive(false);
                _generalPopup.SwitchScreen(ConnectDevicePopupBehaviour.PopupScreen.HeroConfirmation);
            }
            else
            {
                //Force the player to go back to main page
                _generalPopup.OnClickExit();
                GameplaySettings.ClearHeroSpecificData();
                AlertManager.Instance.ShowAlert("I_ALERT_DEVICE_CONNECTED_SUCCESFULLY");
                NetworkManager.Reload();
            }
        }

        /// <summary>
        /// Resets the stored code on each reopen. The avatar is rebuilt from any response kept from
        /// an earlier visit, and it falls back to the default texture unless that response was
        /// ShowPlayer.
        /// </summary>
        protected override void OnEnable()
        {
            _currentTextValue = null;
            SetupHeroAvatar();
            _exitButtonWrapper.ChangeActive(true);
            base.OnEnable();
        }

        /// <summary>
        /// Upper-cases the input and strips "\r\n", "\n" and spaces, so lower-case or pasted codes
        /// count the same. Spaces inserted for display are also removed again on the next pass.
        /// </summary>
        private void OnInputTextChanged(string input)
        {
            _currentTextValue = input.ToUpper()
                                    .Replace("\r\n", string.Empty)
                                    .Replace("\n", string.Empty)
                                    .Replace(" ", string.Empty);

            if (string.IsNullOrEmpty(_currentTextValue))
            {
                _colorSwitch.Value = false;
                return;
            }

            // Inserts a space after every full group of four, then trims. Example: "ABCDEFGHIJKL"
            // becomes "ABCD EFGH IJKL", and "ABCDE" becomes "ABCD E".
            _inputField.text = Regex.Replace(_currentTextValue, ".{4}", "$0 ").Trim();
            _inputField.MoveTextEnd(false);
            _colorSwitch.Value = IsCodeValid();
        }

        /// <summary>
        /// True only for exactly 12 characters after normalisation, so shorter and longer codes
        /// both fail.
        /// </summary>
        private bool IsCodeValid()
        {
            return !string.IsNullOrEmpty(_currentTextValue) && _currentTextValue.Length == REQUIRED_CHARACTERS_COUNT;
        }

        #region Setup Hero Credentials
        private void SetupHeroCharacter()
        {
            SetupHeroName();
            SetupHeroLevel();
            SetupHeroAvatar();
        }

        /// <summary>
        /// The name, level and avatar setups all share the same guard: no response, a status other
        /// than ShowPlayer, or no ranking data blanks the field.
        /// </summary>
        private void SetupHeroName()
        {
            if (_validationResponse == null || _validationResponse.ResponseStatus != ConnectDeviceCodeValidationResponse.Status.ShowPlayer 
                || _validationResponse.RankingPosition == null)
            {
                _heroName.text = string.Empty;
                return;
            }

            _heroName.text = _validationResponse.RankingPosition.HeroName;
        }

        private void SetupHeroLevel()
        {
            if (_validationResponse == null || _validationResponse.ResponseStatus != ConnectDeviceCodeValidationResponse.Status.ShowPlayer
                || _validationResponse.RankingPosition == null)
            {
                _heroLevel.text = string.Empty;
                return;
            }

            _heroLevel.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", _validationResponse.RankingPosition.HeroLevel);
        }

        private void SetupHeroAvatar()
        {
            if (_validationResponse == null || _validationResponse.ResponseStatus != ConnectDeviceCodeValidationResponse.Status.ShowPlayer
                || _validationResponse.RankingPosition == null)
            {
                _heroAvatar.texture = _defaultTexture;
                return;
            }

            // The default texture is set first so no earlier hero's avatar stays visible while the
            // new one loads.
            _heroAvatar.texture = _defaultTexture;

            HeroAvatarGetter.GetAvatar(_validationResponse.RankingPosition.HeroId, avatar =>
            {
                // The avatar arrives asynchronously, and the screen may already be destroyed by
                // then. Unity's overloaded == reports destroyed objects as null.
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _heroAvatar.texture = avatar;
            }, this);
        }
        #endregion


        #region Buttons Logic
        /// <summary>
        /// Sends the code for checking. The InputBlocker block is released in
        /// OnCodeValidationResponseReceived.
        /// </summary>
        public void OnClickConfirm()
        {
            if (!IsCodeValid())
            {
                AlertManager.Instance.ShowUntranslatedAlert(string.Format("Code is not valid, it require at least {0} characters"
                    , REQUIRED_CHARACTERS_COUNT));
                return;
            }

            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new UserUseEmigrationCodeRequest(_currentTextValue, UserUseEmigrationCodeRequest.Action.CheckCode,
                GameplaySettings.UserID.Get()));
        }

        /// <summary>
        /// Reuses the code stored from the CheckCode step, so the confirmed hero matches the one
        /// previewed.
        /// </summary>
        public void OnClickConfirmHeroChange()
        {
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new UserUseEmigrationCodeRequest(_currentTextValue, UserUseEmigrationCodeRequest.Action.ConfirmHero,
                 GameplaySettings.UserID.Get()));
        }

        public void OnClickCancel()
        {
            _generalPopup.OnClickExit();
        }
        #endregion
    }
}
