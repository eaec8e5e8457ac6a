/*
 * Plain data row pairing a guild with its shown rank and event points.
 */
namespace Questland
{
    public class HallOfFameGuildPosition
    {
        public Guild Guild;
        public int Position;
        public int EventPoints;
    }
}
