/*
 * Derives a graphic layer's sorting order and coloring type from its name through Guild lookups; a
 * null or empty name logs a warning and leaves both fields at their default values.
 */
using System;

namespace Questland
{
    public class AvatarTextureGraphicSetup
    {
        public readonly int SortingOrder;
        public readonly AvatarColoringType ColoringType;

        public AvatarTextureGraphicSetup(string graphicName)
        {
            if (string.IsNullOrEmpty(graphicName))
            {
                GLog.Warning("Graphic name is null or empty");
                return;
            }

            SortingOrder = Guild.GetBannerPartSortingOrder(graphicName);
            // A negative color index is clamped to 0 before the cast.
            ColoringType = (AvatarColoringType) Math.Max(0, Guild.GetColorIndex(graphicName));
        }
    }
}
