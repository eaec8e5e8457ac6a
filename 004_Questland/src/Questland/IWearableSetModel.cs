/*
 * Wearable set description made of a uint id, a display name and an icon id.
 */
namespace Questland
{
    public interface IWearableSetModel
    {
        uint ID { get; }
        string Name { get; }
        uint IconID { get; }
    }
}
