/*
 * Lists target places as sbyte values, with None as zero.
 */
namespace Stone.DataFormat
{
    public enum TargetPlace : sbyte
    {
        None = 0,
        CityCraft = 1,
        EventCraft = 2,
        GuildShop = 3,
        GuildResearch = 4,
    }
}
