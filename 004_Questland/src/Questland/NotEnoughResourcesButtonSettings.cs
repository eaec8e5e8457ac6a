/*
 * Asset describing one button of the not-enough-resources popup: its color and content type, a
 * title tag with up to two price and icon pairs, description text tags, an optional get-extra
 * line, and the place to open when clicked.
 */
using UnityEngine;

namespace Questland
{
    public class NotEnoughResourcesButtonSettings : ScriptableObject
    {
        //general
        [Header("Button settings")]
        public QLButtonColor Color = QLButtonColor.Blue;
        public QLButtonContentType ContentType = QLButtonContentType.IconText;

        [Tooltip("Translation tag"), Space]
        public string TitleLexiconTag;
        /// <summary>
        /// Price, Icon, Price2 and Icon2 are all passed to the button's UpdateContent together with
        /// the title.
        /// </summary>
        public int Price;
        public QLTextIconType Icon;
        public int Price2;
        public QLTextIconType Icon2;

        [Header("Extra text/icon settings"), Space]
        public bool UseBigDescription = true;
        public string BigDescriptionTranslation;
        public string[] BigDescriptionTranslationParameters;
        [Space]
        public string SmallDescriptionTranslation;
        public string[] SmallDescriptionTranslationParameters;
        [Space]
        public string SmallStillLeftTranslation;
        public string[] SmallStillLeftTranslationParameters;
        [Space]
        public bool UseGetExtra;
        [Space]
        public string GetExtraTranslation = "I_GET_X";
        public string[] GetExtraTranslationParameters;

        [Header("Action"), Tooltip("Where to move after button is clicked")]
        public Place OnClickGoToPlace;
    }
}
