/*
 * After the base update each frame, hides the gift button while the input is focused. This happens
 * only when the gift-button flag is on and the button component is enabled.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLInputWithScrollExtendedBehaviour : QLInputWithScrollBehaviour
    {
        [SerializeField] private QLButtonLoader _openGiftButton;

        protected override void Update()
        {
            base.Update();
            if (!GameMaster.Flags.SendGiftButtonInPrivateMessages) return;
            if (_openGiftButton == null) return;
            if (_openGiftButton.enabled)
            {
                _openGiftButton.gameObject.ChangeActive(!InputIsFocused);
            }
        }
    }
}
