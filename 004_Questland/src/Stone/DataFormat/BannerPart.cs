/*
 * Lists banner parts as sbyte values, with Unknown as zero.
 */
namespace Stone.DataFormat
{
    public enum BannerPart : sbyte
    {
        Unknown = 0,
        Shape = 1,
        ShapeColor1 = 2,
        ShapeColor2 = 3,
        Crown = 4,
        Symbol = 5,
        SymbolColor = 6,
    }
}
