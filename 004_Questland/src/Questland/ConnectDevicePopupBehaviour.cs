/*
 * Hosts the device-connection popup and decides which of its sub-screens is visible. Each screen
 * except the first has its own switch. SwitchScreen turns on only the switch matching the
 * requested screen and turns the rest off. The child screen behaviours call SwitchScreen and
 * OnClickExit to move through the flow.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    public class ConnectDevicePopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private SwitchBehaviour _oldDeviceChosenSwitch;
        [SerializeField] private SwitchBehaviour _newDeviceChosenSwitch;
        [SerializeField] private SwitchBehaviour _oldDeviceCurrentPlatformSwitch;
        [SerializeField] private SwitchBehaviour _oldDeviceOtherPlatformSwitch;

        [SerializeField] private SwitchBehaviour _newDeviceHeroConfirmationSwitch;
        [SerializeField] private SwitchBehaviour _newDeviceIsLinkedSwitch;

        public enum PopupScreen
        {
            /// <summary>
            /// Values start at 1. DeviceChosing has no switch, so choosing it turns all six
            /// switches off, leaving the base view.
            /// </summary>
            DeviceChosing = 1,
            PlatformChosing = 2,
            CurrentPlatform = 3,
            OtherPlatform = 4,
            NewDevice = 5,
            HeroConfirmation = 6,
            LinkingCompleted = 7,
        }

        /// <summary>
        /// Each opening starts from the device-choice view, whatever screen was shown when the
        /// popup last closed.
        /// </summary>
        public override TweenBase Show(object parameter)
        {
            SwitchScreen(PopupScreen.DeviceChosing);
            return base.Show(parameter);
        }

        /// <summary>
        /// Sets all six switches on every call, so at most one is on and screens never overlap.
        /// Example: HeroConfirmation turns on only _newDeviceHeroConfirmationSwitch.
        /// </summary>
        public void SwitchScreen(PopupScreen screen)
        {
            _oldDeviceChosenSwitch.Value = screen == PopupScreen.PlatformChosing;
            _newDeviceChosenSwitch.Value = screen == PopupScreen.NewDevice;
            _oldDeviceCurrentPlatformSwitch.Value = screen == PopupScreen.CurrentPlatform;
            _oldDeviceOtherPlatformSwitch.Value = screen == PopupScreen.OtherPlatform;
            _newDeviceHeroConfirmationSwitch.Value = screen == PopupScreen.HeroConfirmation;
            _newDeviceIsLinkedSwitch.Value = screen == PopupScreen.LinkingCompleted;
        }

        public void OnClickDeviceChosing()
        {
            SwitchScreen(PopupScreen.DeviceChosing);
        }

        #region Buttons Logic
        public void OnClickOldDevice()
        {
            SwitchScreen(PopupScreen.PlatformChosing);
        }

        public void OnClickCurrentPlatform()
        {
            SwitchScreen(PopupScreen.CurrentPlatform);
        }

        public void OnClickNewDevice()
        {
            SwitchScreen(PopupScreen.NewDevice);
        }

        /// <summary>
        /// Hides the popup through PopupManager using this popup's own type, rather than closing
        /// itself directly.
        /// </summary>
        public void OnClickExit()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }
        #endregion
    }
}
