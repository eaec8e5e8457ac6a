/*
 * Drives one bottom tab button of the barter shop. The main panel calls Setup with a shop type,
 * wires a click delegate, and switches the button between two states: selected (non-interactable,
 * highlight shown, new label cleared) and idle. Selecting a tab whose shop should be shown also
 * records the current time as that shop's last visit. The panel compares that time against the
 * shop's start time to decide the "new" label.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLBarterShopBottomButttonBehaviour : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _buttonActiveSprite;
        [SerializeField] private TMPro.TextMeshProUGUI _newLabel;
        private BarterShopType _barterShopType;
        
        public System.Action _onClick;
        
        public void Setup(BarterShopType barterShopType)
        {
            _barterShopType = barterShopType;
        }

        /// <summary>
        /// Setup must have run first, since both the unlock check and the saved visit time use
        /// _barterShopType.
        /// </summary>
        public void SetActive()
        {
            SetNewLabel(false);
            
            if(GameMaster.World.FeaturesUnlock.ShouldShowShop(_barterShopType))
                SaveNewVisitTime();
            
            _button.interactable = false;
            _buttonActiveSprite.gameObject.Activate();
        }

        public void Deactivate()
        {
            _button.interactable = true;
            _buttonActiveSprite.gameObject.Deactivate();
        }
        
        public void SetDelegate( System.Action action )
        {
            _onClick = action;
        }

        /// <summary>
        /// An empty string leaves the label blank, which is how "not new" is shown.
        /// </summary>
        public void SetNewLabel(bool isNew)
        {
            _newLabel.text = isNew ? Lexicon.GetByTextTag("I_NEW") : string.Empty;
        }

        public void OnClickButton()
        {
            _onClick?.Invoke();
        }

        /// <summary>
        /// Reads the whole saved dictionary of visit times, adds or overwrites the entry for this
        /// shop type, and writes the whole dictionary back.
        /// </summary>
        private void SaveNewVisitTime()
        {
            var timesDic = GameplaySettings.TradeShopVisitTimes.Get();
            var currentTimestamp = Timer.Timestamp();
            timesDic[_barterShopType] = currentTimestamp;
            GameplaySettings.TradeShopVisitTimes.Set(timesDic);
        }
    }
}
