/*
 * Lists item groups as sbyte values, with Unknown as zero.
 */
namespace Stone.DataFormat
{
    public enum ItemGroup : sbyte
    {
        Unknown = 0,
        Wearable = 1,
        Orb = 2,
        Part = 3,
        Usable = 4,
        UsableGiftboxLockbox = 5
    }
}
