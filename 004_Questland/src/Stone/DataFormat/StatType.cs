/*
 * Lists stat types as sbyte values, with Unknown as zero.
 */
namespace Stone.DataFormat
{
    public enum StatType : sbyte
    {
        Unknown = 0,
        Attack = 1,
        Defence = 2,
        Health = 3, 
        Magic = 4
    }
}
