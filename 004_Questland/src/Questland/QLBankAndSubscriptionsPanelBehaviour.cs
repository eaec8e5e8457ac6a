/*
 * Panel type that only holds a serialized reference to its tab menu.
 */
namespace Questland
{
    using UnityEngine;

    public class QLBankAndSubscriptionsPanelBehaviour : GenericPanel  
    {
        [SerializeField]
        private TabMenuBehaviour _tabsMenu;
    }
}
