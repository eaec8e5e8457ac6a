/*
 * Event payload naming the region that was selected.
 */
using Tornelia.Stone.Network;

namespace Questland
{
public class RegionSelectedEventParam
{
    public RegionType Region;
}
}
