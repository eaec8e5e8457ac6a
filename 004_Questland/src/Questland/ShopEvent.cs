/*
 * Shop sub-event panel. After the base Setup, it shows either a sale tab with the discount
 * percentage or a new-products tab, and its button opens the item shop screen.
 */
using UnityEngine;
using TMPro;

namespace Questland
{
    public class ShopEvent : QLNewSubEventBehaviour
    {
        [SerializeField]
        private GameObject _saleTab;
        [SerializeField]
        private GameObject _newItemsTab;
        [SerializeField] 
        private TextMeshProUGUI _percentsDiscount;
        
        public override void Setup(SubEvent subEvent)
        {
            base.Setup(subEvent);
            
            SetupCorrectTab();
        }

        public void OnClickGoToShopButton()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ItemShop);
        }
        
        private void SetupCorrectTab()
        {
            // Both tabs start hidden, but only when both are assigned. Without the discount label
            // the method stops before choosing a tab.
            if (_saleTab != null && _newItemsTab != null)
            {
                _saleTab.SetActive(false);
                _newItemsTab.SetActive(false);
            }
            
            if (_percentsDiscount == null)
            {
                return;
            }
            _percentsDiscount.text = string.Empty;
            
            // ModifierValue is a fraction shown as a rounded percent, so 0.25 becomes "25%". The
            // SubEventType check also keeps a null SubEvent from being read.
            if (SubEventType == SubeventType.ShopSale && SubEvent.ModifierValue > 0f)
            {
                if (_saleTab != null)
                {
                    _saleTab.SetActive(true);
                }
                _percentsDiscount.text = $"{Mathf.RoundToInt(SubEvent.ModifierValue * 100f)}%";
            }

            if (_newItemsTab != null && SubEventType == SubeventType.NewShopProducts)
            {
                // The new-products tab stays hidden whenever the sale tab is showing.
                if (_saleTab == null || !_saleTab.activeSelf)
                {
                    _newItemsTab.SetActive(true);
                }
            }
            
        }
    }
}
