/*
 * Selects between indexing items and orbs, with Items as the zero default.
 */
namespace Questland
{
    public enum ItemsIndexType
    {
        Items,
        Orbs
    }
}
