/*
 * Measures round-trip ping to game servers one at a time, cycling through a fixed server list.
 * StartCollectingPingStats begins the cycle, and CollectPing posts to a random worker's ping path
 * and records the elapsed milliseconds per server. It then raises OnPingUpdated and schedules the
 * next server after half a second, while a failed request reports null and moves on at once.
 * FinishCollectingPingStats only clears _isRunning, so a request in flight still completes and
 * records its time. GetPings, GetAllPings and GetPing read the recorded history.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using Questland;

namespace Tornelia.Stone.Network
{
    public class MultiServerData
    {
        /// <summary>
        /// Checked only in StartCollectingPingStats; clearing it does not stop a cycle that is
        /// already running.
        /// </summary>
        public bool PingEnabled;

        public struct PingStats
        {
            public float Average;
            public float Median;
            public float Last;

            public PingStats(float average, float median, float last)
            {
                Average = average;
                Median = median;
                Last = last;
            }
        }

        /// <summary>
        /// Receives null as the value when a request fails.
        /// </summary>
        public event System.Action<ServerType, float?> OnPingUpdated;

        private readonly WebRequestFactory _requestFactory = new WebRequestFactory();

        private void CollectPing(ServerType server)
        {
            var url = NetworkSettings.GetRandomWorker(server);
            if (string.IsNullOrEmpty(url))
            {
                GLog.Warning("ping stats: cannot get url for server: " + server);
                // A server without a worker address is skipped straight away, with no delay.
                PingNextServer();
                return;
            }

            var finalUrl = "http://" + NetworkSettings.GetRandomWorker(server) + "/test/ping/";
            var request = _requestFactory.Create(WebRequestMethod.POST, finalUrl, new StoneWWWForm());

            // Timed from just before Send until the completion callback runs on the main thread.
            var stopwatch = Stopwatch.StartNew();

            request.Send().WaitOnMainThread(new CoroutineRunnerDefault(), () =>
            {
                // Failures record no time and go to the next server without the half-second delay.
                if (request.ResponseCode != NetworkSettings.Http.OK)
                {
                    GLog.Info("ping stats: error server " + server, request.Error);
                    if (OnPingUpdated != null)
                    {
                        OnPingUpdated(server, null);
                    }
                    PingNextServer();
                    return;
                }

                stopwatch.Stop();

                List<float> pingTimes = null;
                // The list for a server is created on its first successful ping.
                _pings.TryGetValue(server, out pingTimes);

                if (pingTimes == null)
                {
                    pingTimes = new List<float>();
                    _pings[server] = pingTimes;
                }

                var ping = (float)stopwatch.Elapsed.TotalMilliseconds;
                pingTimes.Add(ping);
                if (OnPingUpdated != null)
                {
                    OnPingUpdated(server, ping);
                }

                // After a stop, no further ping is scheduled.
                if (_isRunning)
                {
                    GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.5, PingNextServer, this));
                }
            });
        }

        private bool _isRunning;
        private int _currentServerIndex;
        private readonly Dictionary<ServerType, List<float>> _pings = new Dictionary<ServerType, List<float>>();

        private readonly List<ServerType> _serverList = new List<ServerType>
        {
            ServerType.Global,
            ServerType.Europe,
            ServerType.USA,
            ServerType.Asia,
            ServerType.Veterans,
            ServerType.Beta,
            ServerType.Dev,
            ServerType.Test
        };

        private void PingNextServer()
        {
            if (!_isRunning)
                return;

            var pingServer = ServerType.None;

            // The pre-decrement allows 19 passes; with eight servers that visits each at least
            // twice, so if every one is skipped the loop ends with None.
            var loopSecurity = 20;

            while (pingServer == ServerType.None && --loopSecurity > 0)
            {
                var currentServer = _serverList[_currentServerIndex];
                // The index advances before filtering, so the next call resumes after the last
                // server checked, wrapping to 0.
                if (++_currentServerIndex >= _serverList.Count)
                    _currentServerIndex = 0;

                // In production, Beta is pinged only when switched to beta, and Dev and Test never
                // are; outside production all eight are candidates.
                if (currentServer == ServerType.Beta && GameplaySettings.IsProd() && !NetworkSettings.IsSwitchedToBeta)
                    continue;

                if ((currentServer == ServerType.Dev || currentServer == ServerType.Test) && GameplaySettings.IsProd())
                    continue;

                pingServer = currentServer;
            }

            if (pingServer == ServerType.None)
            {
                // Having no eligible server ends collection.
                _isRunning = false;
                return;
            }

            CollectPing(pingServer);
        }

        public void StartCollectingPingStats()
        {
            if (!PingEnabled)
                return;

            // Calling start while running does nothing, which keeps a single request chain.
            if (_isRunning)
                return;

            _isRunning = true;
            PingNextServer();
        }

        public void FinishCollectingPingStats()
        {
            _isRunning = false;
        }

        /// <summary>
        /// get average ping of each server so far
        /// </summary>
        public Dictionary<ServerType, PingStats> GetPings()
        {
            // Servers without any successful ping are left out; Last is the most recent time.
            var averages = new Dictionary<ServerType, PingStats>();

            foreach (var entry in _pings.Each())
            {
                var pings = entry.Value;

                if (pings == null || pings.Count == 0)
                    continue;

                averages[entry.Key] = new PingStats(pings.Average(), pings.Median(), pings.Last());
            }

            return averages;
        }

        /// <summary>
        /// Each value is the latest ping per server, not an average.
        /// </summary>
        public Dictionary<ServerType, float> GetAllPings()
        {
            var latestPings = new Dictionary<ServerType, float>();

            foreach (var entry in _pings.Each())
            {
                var pings = entry.Value;

                if (pings == null || pings.Count == 0)
                    continue;

                latestPings[entry.Key] = pings[pings.Count - 1];
            }

            return latestPings;
        }

        public float? GetPing(ServerType server)
        {
            List<float> pings = null;

            _pings.TryGetValue(server, out pings);

            if (pings == null || pings.Count == 0)
                return null;

            // Latest successful ping, or null if the server has none yet.
            return pings[pings.Count - 1];
        }
    }
}
