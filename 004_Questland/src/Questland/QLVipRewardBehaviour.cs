/*
 * Shows one reward in a single slot as gold, premium currency or a gear item. Each setter turns on
 * its own view and turns off the other two, so the last call decides what is shown. Currency
 * amounts are written as x followed by the BigNumberSymbolicated form of the amount.
 */
using UnityEngine;

namespace Questland
{
    public class QLVipRewardBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _gold;
        [SerializeField] private GameObject _premium;
        [SerializeField] private RectTransform _item;
        
        [SerializeField] private TMPro.TextMeshProUGUI _goldAmount;
        [SerializeField] private TMPro.TextMeshProUGUI _premiumAmount;

        [SerializeField] private GameObject _itemTemplate;

        /// <summary>
        /// Created on the first SetItem call and reused for every later item in this slot.
        /// </summary>
        private QLItemIcon _icon;
        
        public void SetPremium(int amount)
        {
            _gold.SetActive(false);
            _item.gameObject.SetActive(false);
            _premium.SetActive(true);
            _premiumAmount.text = "x" + amount.BigNumberSymbolicated();
        }
        
        public void SetGold(int amount)
        {
            _premium.SetActive(false);
            _item.gameObject.SetActive(false);
            _gold.SetActive(true);
            _goldAmount.text = "x" + amount.BigNumberSymbolicated();
        }

        public void SetItem(GearItem item)
        {
            _gold.SetActive(false);
            _premium.SetActive(false);
            _item.gameObject.SetActive(true);

            if (_icon == null)
            {
                // The template is instantiated at the origin, given this object's layer and
                // parented under _item. Its scale and local position are then reset so the icon
                // sits centred in the slot.
                var go = Instantiate(_itemTemplate, Vector3.zero, Quaternion.identity);
                ResourceLoader.SetLayer(go.transform, gameObject.layer);
                go.transform.SetParent(_item.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                _icon = go.GetComponent<QLItemIcon>();
            }

            // The icon is sized to the width of the _item rect, and its amount and level are
            // hidden.
            _icon.Set(new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)_item.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
            });
        }
    }
}
