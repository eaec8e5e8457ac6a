/*
 * Lookup list that the popup searches by ItemTplId when it is shown with a uint template id; the
 * first match wins.
 */
using UnityEngine;

namespace Questland
{
    public class NotEnoughResourcesPopupPredefinedSettings : ScriptableObject
    {
        [Header("Predefined settings")]
        public NotEnoughResourcesPopupSettings[] Popups;
    }
}
