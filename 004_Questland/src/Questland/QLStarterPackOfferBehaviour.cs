/*
 * A starter pack offer variant that draws each reward item as a plain icon at a fixed size of 90.
 */
using UnityEngine;

namespace Questland
{
    public class QLStarterPackOfferBehaviour : QLSpecialOfferBehaviour
    {
        protected override QLItemIcon.Config GetIconConfig(GearItem item)
        {
            return new QLItemIcon.Config
            {
                Item = item,
                IconType = IconType.Icon,
                IconSize = 90
            };
        }      
    }
}
