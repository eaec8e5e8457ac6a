using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Icon is 0 and the default for an unset value.
    /// </summary>
    public enum IconType
    {
        Icon,
        Preview,
        Part,
        IconMini,
        // Chest slots name the kind of item shown; these draw like Icon.
        Gear,
        Orb,
        Default
    }
}
