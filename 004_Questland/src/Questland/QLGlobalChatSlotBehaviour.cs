/*
 * Adds nothing to the base chat slot; it only gives it a separate type.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using PygmyMonkey.ColorPalette;
using TMPro;

namespace Questland
{
    public class QLGlobalChatSlotBehaviour : QLChatSlotBehaviour
    {
    }
}
