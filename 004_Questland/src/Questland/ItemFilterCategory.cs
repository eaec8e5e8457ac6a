/*
 * Broad item category that a filter is restricted to, with None as the zero default.
 */
namespace Questland
{
    public enum ItemFilterCategory
    {
        None,
        Orbs,
        Parts,
        Wearable,
        Pets
    }
}
