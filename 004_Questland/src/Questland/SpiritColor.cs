/*
 * Lists spirit colors, with Unknown as the zero default value.
 */
namespace Questland
{
    public enum SpiritColor
    {
        Unknown = 0,
        Red = 1,
        Blue = 2,
        White = 3,
    }
}
