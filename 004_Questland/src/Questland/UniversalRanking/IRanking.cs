/*
 * Exposes a ranking's positions and reward tiers as read-only collections marked as never null.
 */
using System.Collections.ObjectModel;
using JetBrains.Annotations;

namespace Questland.UniversalRanking
{
    public interface IRanking
    {
        [NotNull]
        ReadOnlyCollection<IRankingPosition> GetAllPositions();

        [NotNull]
        ReadOnlyCollection<ITier> GetAllTiers();
    }
}
