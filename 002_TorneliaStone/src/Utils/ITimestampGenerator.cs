/*
 * Supplies a timestamp as a double through a single method.
 */
namespace Tornelia.Stone.Utils
{
    public interface ITimestampGenerator
    {
        double GetTimestamp();
    }
}
