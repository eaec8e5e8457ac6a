/*
 * Renders one entry in a location pagination strip and reports clicks on it. The last entry hides
 * its connecting dots. A locked location shows a lock icon and background at half opacity, and the
 * current one shows its big icon with the button disabled. A click invokes the stored delegate
 * with the stored location index and reposition set to false.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BattleLocationType = Tornelia.Questland.Battle.BattleLocationType;
namespace Questland
{
    public class QLStagePaginationSlot : MonoBehaviour
    {
        [SerializeField] Image _leftDots;
        [SerializeField] Image _rightDots;
        [SerializeField] Image _lockedIcon;
        [SerializeField] Image _locationIcon;
        [SerializeField] Image _locationIconBig;
        [SerializeField] Image _lockerBackground;
        [SerializeField] Button _slotButton;
        [SerializeField] TextMeshProUGUI _locationName;
        [SerializeField] CanvasGroup _opacityGroup;
        
        public PaginationSelected _paginationSelectedDelegate;
        
        private int _locationIndex;
        
        /// <summary>
        /// A null config leaves the slot unchanged.
        /// </summary>
        public void SetSlot(Config config)
        {
            bool affirmative = true;
            
            if (config == null)
            {
                return;
            }

            _leftDots.gameObject.SetActive(!config.IsLast);
            _rightDots.gameObject.SetActive(!config.IsLast);
            _lockedIcon.gameObject.SetActive(!config.IsUnlocked);
            _lockerBackground.gameObject.SetActive(!config.IsUnlocked);

            _locationIconBig.gameObject.SetActive(config.IsCurrent == affirmative);
            _locationIndex = config.LocationIndex;
            _paginationSelectedDelegate = config.PaginationSelected;
            _slotButton.interactable = !config.IsCurrent;
            
            // Sprites load only when either icon has none yet, so a reused slot keeps its first
            // sprites even if config.Type changes later.
            if (_locationIcon.sprite == null || _locationIconBig.sprite == null)
            {
                ResourceLoader.LoadBattlePaginationSprite(config.Type, false, _locationIcon);
                ResourceLoader.LoadBattlePaginationSprite(config.Type, true, _locationIconBig);
            }
            
            _locationName.text = config.Name.ToUpper();
            _opacityGroup.alpha = !config.IsUnlocked ? 0.5f : 1f;
        }
        
        /// <summary>
        /// Does nothing when no delegate has been set by SetSlot.
        /// </summary>
        public void SlotSelected()
        {
            if (_paginationSelectedDelegate == null)
            {
                return;
            }
            _paginationSelectedDelegate.Invoke(_locationIndex,false);
        }

        /// <summary>
        /// Number and IsFirst are not read by this slot.
        /// </summary>
        public class Config
        {
            public string Name;
            public int Number;
            public bool IsUnlocked;
            public bool IsCurrent;
            public BattleLocationType Type;
            public bool IsFirst;
            public bool IsLast;
            public int LocationIndex;
            public PaginationSelected PaginationSelected;
        }

        public delegate void PaginationSelected(int index, bool reposition);
    }
}
