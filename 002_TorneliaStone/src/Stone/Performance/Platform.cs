/*
 * Lists target platforms as sbyte values, with None as zero.
 */
namespace Stone.Performance
{
    public enum Platform : sbyte
    {
        None = 0,
        IOS = 1,
        Android = 2,
        PC = 3,
    }
}
