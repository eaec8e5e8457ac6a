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
    }
}
