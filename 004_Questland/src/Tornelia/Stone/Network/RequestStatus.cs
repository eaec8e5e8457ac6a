/*
 * Status strings a server reply can carry, which ResponseInterpretter compares against the reply's
 * status value.
 */
namespace Tornelia.Stone.Network
{
    public class RequestStatus
    {
        public const string ERROR = "error";
        public const string OK = "ok";
        public const string OUTDATED = "outdated";
        public const string MAINTENANCE = "maintenance";
        public const string TOO_FRESH = "toofresh";
        public const string DEVICE_CHANGED = "device_changed";
    }
}
