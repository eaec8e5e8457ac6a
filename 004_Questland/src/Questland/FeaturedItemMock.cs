/*
 * Implements IFeaturedItem with settable values and no entity data. Name and GearItem are set
 * independently, and SecondsLeft is always 0.
 */
namespace Questland
{
    public class FeaturedItemMock : IFeaturedItem
    {
        public uint TplId { get; set; }
        public uint Multiplier { get; set; }
        public Place Place { get; set; }
        public double TimestampStart { get; set; }
        public double TimestampEnd { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public GearItem GearItem { get; set; }
        public GearItem GetGearItem()
        {
            return GearItem;
        }

        public int SecondsLeft()
        {
            return 0;
        }
    }
}
