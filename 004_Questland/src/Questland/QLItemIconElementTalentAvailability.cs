/*
 * Shows a lock overlay with the required star count on a talent icon and fades the icon when total
 * collected stars fall short.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemIconElementTalentAvailability : MonoBehaviour
    {
        [SerializeField] private GameObject _disabledParent;
        [SerializeField] private TextMeshProUGUI _number;

        public void Setup(GearItem item, Image itemIcon, bool? available)
        {
            // No item, a nonzero UserID or an explicit true hides the overlay; null or false falls
            // through to the star check.
            if (item == null || item.UserID != 0L || available is true)
            {
                _disabledParent.Deactivate();
                return;
            }

            var requiredStars = item.TalentRequiredStars;
            var totalStars = GameMaster.World.NewBattleLocations.TotalStarsCount;
            // E.g. 30 required stars against 25 collected shows "30", sets the icon alpha to 0.3
            // and shows the overlay.
            if (requiredStars <= totalStars)
            {
                _disabledParent.Deactivate();
                return;
            }
            _number.text = item.TalentRequiredStars.ToString();
            if (itemIcon != null)
            {
                itemIcon.SetAlpha(0.3f);
            }
            
            _disabledParent.Activate();
        }
    }
}
