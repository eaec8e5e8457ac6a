/*
 * Featured item data: template id, multiplier, place, start and end timestamps stored as doubles,
 * and name and description text, plus its GearItem and the seconds it has left.
 */
namespace Questland
{
    public interface IFeaturedItem
    {
        uint TplId { get; }
        uint Multiplier { get; }
        Place Place { get; }
        double TimestampStart { get; }
        double TimestampEnd { get; }
        string Description { get; }
        string Name { get; }

        GearItem GetGearItem();

        int SecondsLeft();
    }
}
