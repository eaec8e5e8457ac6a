/*
 * A VIP-level button. Setup stores the number, hides the active marker and shows the localized VIP
 * label followed by the number. SetActive toggles the marker, and Selected raises a VipSelected
 * game event that carries the stored number.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLVipInfoButtonBehaviour : MonoBehaviour
    {
        public int VipNumber { get; private set; }
        
        [SerializeField] private TextMeshProUGUI _vipLabel;
        [SerializeField] private GameObject _activeSprite;
        
        public void Setup(int vipNumber)
        {
            _activeSprite.SetActive(false);
            VipNumber = vipNumber;
            _vipLabel.text = Lexicon.Get(LexiconTags.T_VIP) + " " + vipNumber;
        }

        public void SetActive(bool active)
        {
            _activeSprite.SetActive(active);
        }

        public void Selected()
        {
            GameMaster.Events.Rise(GameEventType.VipSelected, VipNumber);
        }
    }
}
