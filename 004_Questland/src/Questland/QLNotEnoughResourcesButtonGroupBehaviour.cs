/*
 * Holds the parts of one button row in the not-enough-resources popup, which the popup's
 * SetupButton fills in and turns on or off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{ 
    public class QLNotEnoughResourcesButtonGroupBehaviour : MonoBehaviour
    {
        public LayoutElement LayoutElement;

        public QLButtonLoader Button;
        public TextMeshProUGUI BigDescriptionTF;
        public TextMeshProUGUI SmallDescriptionTF;
        public TextMeshProUGUI SmallStillLeftTF;
        public TextMeshProUGUI GetXTF;

        public RectTransform GetXIconParent;
        /// <summary>
        /// Created on first use by the popup and stored here through a ref argument, so later shows
        /// reuse the same icon.
        /// </summary>
        [HideInInspector]
        public QLItemIcon GetXIcon;
    }
}
