/*
 * Lists cleaning kinds; values are implicit, starting with Unknown at zero.
 */
namespace Questland
{
    public enum ResourceCleaningType
    {
        Unknown,
        Heavy,
        Light,
        Empty
    }
}
