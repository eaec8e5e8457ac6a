/*
 * Callback type that looks up a GearItem by its long item id.
 */
namespace Questland
{
    public delegate GearItem GetItem(long itemID);
}
