/*
 * Asset describing one not-enough-resources popup: the item it is about, optional translation tags
 * that replace the item's own name and description, its buttons, and the gap between buttons.
 */
using UnityEngine;

namespace Questland
{
    public class NotEnoughResourcesPopupSettings : ScriptableObject
    {
        [Header("Item")]
        [Tooltip("Item template ID")]
        public uint ItemTplId;
        [Tooltip("Translation Tag - leave empty to use default")]
        public string ItemNameTranslation;
        public string[] ItemNameTranslationParameters;
        [Tooltip("Translation Tag - leave empty to use default")]
        public string ItemDescriptionTranslation;
        public string[] ItemDescriptionTranslationParameters;

        /// <summary>
        /// Only the first three entries are shown; any more are skipped after a warning.
        /// </summary>
        public NotEnoughResourcesButtonSettings[] Buttons;

        [Header("Buttons")]
        public float SpacingWithTwoButtons = 40;
        public float SpacingWithThreeButtons = 10;
    }
}
