/*
 * Describes a reward tier by its place range, its display cosmetics and its reward items, with the
 * cosmetics in a separate interface.
 */
namespace Questland.UniversalRanking
{
    public interface ITier
    {
        int MaxPlace { get; }

        int MinPlace { get; }

        ITierCosmetics Cosmetics { get; }

        IItemModel[] Rewards { get; }
    }

    public interface ITierCosmetics
    {
        string Name { get; }

        int CupGraphicsID { get; }

        int ChestGraphicsID { get; }
    }
}
