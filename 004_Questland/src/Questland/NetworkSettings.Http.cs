using Tornelia.Stone;

namespace Questland
{
    public static partial class NetworkSettings
    {
        /// <summary>
        /// HTTP status codes the request handling tells apart.
        /// </summary>
        public static class Http
        {
            public const long OK = 200;
            public const long INTERNAL_SERVER_ERROR = 500;
            public const long SERVICE_UNAVAILABLE = 503;
        }

        /// <summary>
        /// The client plays on the beta server.
        /// </summary>
        public static bool IsSwitchedToBeta
        {
            get { return GameplaySettings.StoredServerType.Get() == ServerType.Beta; }
        }

        /// <summary>
        /// A worker host of the given server picked at random; null when the server has none.
        /// </summary>
        public static string GetRandomWorker(ServerType server)
        {
            WorkerAddresses address;
            if (!Addresses.TryGetValue(server, out address) || address == null)
            {
                return null;
            }
            var workers = address.GetFullWorker();
            if (workers == null || workers.Count == 0)
            {
                return null;
            }
            return workers[GMath.RandomInt(0, workers.Count)];
        }
    }
}
