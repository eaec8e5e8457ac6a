/*
 * Keeps per-region lists of IP entries and full worker addresses, keyed by RegionType. Lookups use
 * the region read from GameplaySettings, with Unknown treated as the default region. Getters
 * return the stored list for that region. When none exists, they return a shared static default
 * list and log a warning once per instance. Update methods replace the current region's list with
 * a copy, so later reads see the new values.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
    public class WorkerAddresses
    {
        const RegionType DEFAULT_REGION = RegionType.Veterans;
        public static readonly List<string> DefaultIPs = new List<string> { "203.0.113.10", "203.0.113.11", "203.0.113.12" };
        public static readonly List<string> DefaultWorkerFull = new List<string> { "1.api.example", "2.api.example", "3.api.example" };

        /// <summary>
        /// Shared by both getters, so only the first missing-region lookup of either kind is logged
        /// for this instance.
        /// </summary>
        private bool _regionErrorLogged;
        private readonly Dictionary<RegionType, List<string>> _ips = new Dictionary<RegionType, List<string>>();
        private readonly Dictionary<RegionType, List<string>> _workersFull = new Dictionary<RegionType, List<string>>();

        //sometimes this enum returns server address, where the game knows only about global, so in this hardcoded approach, I am grabbing the veteranse instead
        static RegionType GetRegion()
        {
            var pregion = GameplaySettings.Region.Get();
            return pregion == RegionType.Unknown ? DEFAULT_REGION : pregion;
        }

        void LogError(string message)
        {
            if (_regionErrorLogged)
            {
                return;
            }
                
            _regionErrorLogged = true;

            // The logged region is the raw setting, not the one GetRegion mapped it to, so an
            // Unknown setting still shows as Unknown here.
            Log.Message(
                MessageType.Warning,
                message,
                "server: ",
                GameplaySettings.StoredServerType.Get(),
                "\nregion: ",
                GameplaySettings.Region.Get());
        }

        /// <summary>
        /// Stores both sequences only under the default region. Because Unknown also maps there,
        /// every other configured region falls back to the static defaults.
        /// </summary>
        public WorkerAddresses(IEnumerable<string> ips, IEnumerable<string> workersFull)
        {
            _ips[DEFAULT_REGION] = new List<string>(ips);
            _workersFull[DEFAULT_REGION] = new List<string>(workersFull);
        }

        /// <summary>
        /// Copies each region's sequence into a new list, so later changes to the source sequences
        /// are not seen here.
        /// </summary>
        public WorkerAddresses(Dictionary<RegionType, IEnumerable<string>> ips, Dictionary<RegionType, IEnumerable<string>> workersFull)
        {
            foreach (var ip in ips.Each())
            {
                _ips[ip.Key] = new List<string>(ip.Value);
            }

            foreach (var ip in workersFull.Each())
            {
                _workersFull[ip.Key] = new List<string>(ip.Value);
            }
        }

        public List<string> GetIpList()
        {
            var region = GetRegion();
            if (_ips.TryGetValue(region, out var ips))
            {
                // Returns the stored list itself, so changes the caller makes to it alter what
                // later calls return.
                return ips;
            }

            LogError("missing ips");

            return DefaultIPs;
        }

        public void UpdateIPs(List<string> prefixes)
        {
            var region = GetRegion();
            // Copies the given list and overwrites any entry for the current region; a region that
            // had no entry before gets one.
            _ips[region] = new List<string>(prefixes);
        }

        public List<string> GetFullWorker()
        {
            var region = GetRegion();
            if (_workersFull.TryGetValue(region, out var workersInfo))
            {
                return workersInfo;
            }

            LogError("missing full workers");

            return DefaultWorkerFull;
        }

        public void UpdateFullWorker(List<string> workers)
        {
            var region = GetRegion();
            _workersFull[region] = new List<string>(workers);
        }
    }
}
