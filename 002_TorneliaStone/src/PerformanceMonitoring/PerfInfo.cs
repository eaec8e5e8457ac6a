/*
 * Holds the device, build and session details that go with performance stats. Setup fills them in
 * and UpdateGameRegion changes the region. Each setter takes a lock on the instance. CountryCode
 * stays empty until AssignGeoIP, which Setup passes to the GeoIP lookup, runs.
 */
using Stone.Performance;
using Tornelia.Stone.Network;

namespace Tornelia.Stone.PerformanceMonitoring
{
    internal class PerfInfo
    {
        public string CountryCode { get; private set; } = string.Empty;
        public string GameVersion { get; private set; }
        public Region GameRegion { get; private set; }
        public string DeviceName { get; private set; }
        public Platform Platform { get; private set; }
        public string OsLevel { get; private set; }
        public int RamMemory { get; private set; }
        public uint HeroId { get; private set; }
        public long SessionId { get; private set; }

        public void Setup(string gameVersion, Region gameRegion, string deviceName, Platform platform, string osLevel, int ramMemory, uint heroId, long sessionId)
        {
            lock (this)
            {
                GameVersion = gameVersion;
                GameRegion = gameRegion;
                DeviceName = deviceName;
                Platform = platform;
                OsLevel = osLevel;
                RamMemory = ramMemory;
                HeroId = heroId;
                SessionId = sessionId;

                Network.GeoIP.Instance.Get(AssignGeoIP);
            }
        }

        private void AssignGeoIP()
        {
            lock (this)
            {
                CountryCode = Network.GeoIP.Instance.CountryCode;
            }
        }

        /// <summary>
        /// Only the region changes after Setup; every other field keeps its Setup value.
        /// </summary>
        public void UpdateGameRegion(Region gameRegion)
        {
            lock (this)
            {
                GameRegion = gameRegion;
            }
        }

        /// <summary>
        /// Reads without the lock and ignores CountryCode, RamMemory and HeroId. For example, Setup
        /// with sessionId 0 leaves this false whatever the other fields hold, and a region of
        /// Region.UNKNOWN or lower also fails.
        /// </summary>
        public bool IsReady()
        {
            return !string.IsNullOrEmpty(GameVersion) &&
                   GameRegion > Region.UNKNOWN &&
                   !string.IsNullOrEmpty(DeviceName) &&
                   Platform > Platform.None &&
                   !string.IsNullOrEmpty(OsLevel) &&
                   SessionId != 0;
        }
    }
}
