/*
 * Collects frame timing, trace intervals and network traces for one shared instance, records them
 * through a logger and uploads them through a sender. Initialize stores the config, picks a
 * session id and fills the shared PerfInfo. It builds the logger before the sender because the
 * default sender is handed that logger. Until Initialize has run with Enabled set, the trace
 * methods return null or do nothing. Tick adds each frame's time to a running total that traces
 * read back through the IPerfTimer methods, and it also drives the sender's Tick.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Stone.Performance;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;

namespace Tornelia.Stone.PerformanceMonitoring
{
    
    [PublicAPI]
    public partial class PerfMonitor : IDisposable, IPerfTimer
    {
        [PublicAPI] 
        public class Config
        {

            public bool Enabled;
            public bool IsNewSession;
            public int SendDelaySec = 10;
            public string OutputPath;
            public FileStorage FileStorage;
            public string DeviceName;
            public string DeviceID;
            public Platform Platform;
            public string OSLevel;
            public int RamMemory;
            public string GameVersion;
            public Region GameRegion;
            public uint HeroID;
            /// <summary>
            /// Used only to build the default PerfStatsSender, like SendDelaySec and GetUrl; all of
            /// these are ignored when Sender is supplied.
            /// </summary>
            public int MaxSendFailsToStopSending = 10;
            public bool RemoveStatsFileOnFormatError = true;
            public ITraceLogger Logger;
            public IPerfStatsSender Sender;
            public Func<string> GetUrl;
        }

        private double _lastFrameTimeMs;
        private double _totalTimeMs;
        private int _frameCount;

        // Store sessionID
        private long _sessionId;
        private Config _config;
        private ITraceLogger _logger;
        private IPerfStatsSender _sender;
        public bool LogsEnabled;

        public static PerfMonitor Instance { get; } = new PerfMonitor();
        private bool IsInitialized => _config != null && _config.Enabled;

        private readonly ConcurrentDictionary<string, PerfNetwork> _networkTraces = new ConcurrentDictionary<string, PerfNetwork>();
        private readonly PerfInfo _general = new PerfInfo();
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly Regex _staticDataRegex = new Regex(@"(staticdata/key/).+/(.+)");

        internal PerfMonitor()
        {
        }

        public void Initialize(Config config)
        {
            // _config is assigned before the null check, so Initialize(null) makes IsInitialized
            // false and stops new traces while keeping the existing logger and sender.
            _config = config;
            if (config == null)
            {
                return;
            }

            if (_config.FileStorage == null)
            {
                // Writes the default back into the caller's Config object, so the same storage
                // reaches both the logger and the sender.
                _config.FileStorage = FileStorage.Default;
            }

            // A new session disposes the current logger, including one supplied through
            // Config.Logger, and drops the sender so that both are rebuilt below.
            if (_sessionId == 0 || _config.IsNewSession)
            {
                _logger?.Dispose();
                _logger = null;
                _sender = null;
                DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                double secondsSinceEpoch = (DateTime.UtcNow - unixEpoch).TotalSeconds;
                // Whole seconds since the Unix epoch, truncated by the cast; for example, 1000.9
                // seconds gives the id 1000.
                _sessionId = (long)secondsSinceEpoch;
            }

            // Runs on every call, so PerfInfo follows the latest config even when the session is
            // kept.
            _general.Setup(_config.GameVersion, _config.GameRegion, _config.DeviceName, _config.Platform, _config.OSLevel, _config.RamMemory, _config.HeroID, _sessionId);

            // The logger is built first because the default sender below takes _logger. After
            // Dispose, this branch creates a fresh logger for the same session id.
            if (_logger == null)
            {
                if (_config.Logger != null)
                {
                    _logger = _config.Logger;
                }
                else
                {
                    _logger = new PerfStatsLogger(new PerfStatsLogger.Config
                                                  {
                                                      OutputPath = _config.OutputPath,
                                                      FileStorage = _config.FileStorage,
                                                      PerfInfo = _general,
                                                      StartThreadAutomatically = true,
                                                  });
                }
            }

            // A sender is built once per session; later Initialize calls keep it even if the config
            // changes, and only the session id below is refreshed.
            if (_sender == null)
            {
                if (_config.Sender != null)
                {
                    _sender = _config.Sender;
                }
                else
                {
                    _sender = new PerfStatsSender(new PerfStatsSender.Config
                                                  {
                                                      Enabled = _config.Enabled,
                                                      OutputPath = _config.OutputPath,
                                                      FileStorage = _config.FileStorage,
                                                      SendDelaySec = _config.SendDelaySec,
                                                      RequestFactory = WebRequestFactory.Default,
                                                      GetUrl = _config.GetUrl,
                                                      MaxSendFailsToStopSending = _config.MaxSendFailsToStopSending,
                                                      Logger = _logger,
                                                      DeviceID = _config.DeviceID,
                                                      RemoveFileOnFormatError = _config.RemoveStatsFileOnFormatError,
                                                  });
                }
            }
            // Called on every Initialize, so a reused sender, or one supplied by Config.Sender, is
            // given the current id.
            _sender?.SetCurrentSession(_sessionId);
        }

        [PublicAPI]
        public void UpdateGameRegion(Region gameRegion)
        {
            // _general is readonly and always set, so this check only skips the locked write when
            // the region is unchanged.
            if (_general?.GameRegion == gameRegion)
            {
                return;
            }

            _general?.UpdateGameRegion(gameRegion);
        }

        /// <summary>
        /// Start trace interval
        /// </summary>
        /// <param name="name">Trace name</param>
        /// <returns>PerfTrace (null - if not initialized)</returns>
        [CanBeNull]
        public IPerfTrace StartTrace(string name)
        {
            if (!IsInitialized)
            {
                return null;
            }

            var perfTrace = new PerfTrace(name, _logger, this);
            perfTrace.Start();
            return perfTrace;
        }

        /// <summary>
        /// Create new Network trace object
        /// If one with the same URL was already created then existing object will be returned
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <returns>PerfNetwork (null - if not initialized)</returns>
        [CanBeNull]
        public IPerfNetwork CreateNetwork(Uri uri)
        {
            if (!IsInitialized)
            {
                return null;
            }

            PerfNetwork network;
            string host = uri.Host;
            // trim '/' and skip query string, and shorten 'staticdata' paths to the key prefix and last segment
            string source = uri.LocalPath.Trim('/');
            // The pattern is unanchored and its first .+ is greedy, so
            // 'cdn/staticdata/key/a/b/c.json' becomes 'staticdata/key/c.json'. Both the prefix
            // before staticdata and every middle segment are dropped.
            Match match = _staticDataRegex.Match(source);
            if (match.Success && match.Groups.Count >= 3)
            {
                source = match.Groups[1].Value + match.Groups[2].Value;
            }
            // Entries are keyed by host and shortened path and are never removed. All staticdata
            // files with the same last segment on one host therefore share one PerfNetwork.
            string key = string.Format("{0}/{1}", host, source);
            if (!_networkTraces.TryGetValue(key, out network))
            {
                network = new PerfNetwork(host, source, _logger, this);
                _networkTraces[key] = network;
            }
            return network;
        }

        public void Tick(double frameTimeMs, int frameCount)
        {
            if (!IsInitialized)
            {
                return;
            }

            // The frame count is replaced by the caller's value, while frame time is summed. For
            // example, Tick(16.5, 1) then Tick(17, 2) leaves GetCurrentTime at 33.5 and
            // GetFrameCount at 2.
            _frameCount = frameCount;
            _lastFrameTimeMs = frameTimeMs;
            _totalTimeMs += _lastFrameTimeMs;

            if (_sender != null)
            {
                _sender.Tick();
            }
        }

        public void Dispose()
        {
            // Only the logger is released; the sender and session id stay. A later Initialize then
            // builds a new logger for the same session unless IsNewSession is set.
            _logger?.Dispose();
            _logger = null;
        }

        /// <summary>
        /// Force save after new record
        /// </summary>
        [PublicAPI]
        public void ForceSave()
        {
            _logger?.ForceSave();
        }

        // Interface IPerfTimer methods implementation /////////////////////////////////////////////////////////////////
        public double GetCurrentTime()
        {
            // Game time built only from Tick calls, so it stays 0 until the first Tick and does
            // not advance while Tick is not called.
            return _totalTimeMs;
        }

        public double GetStopwatchTime()
        {
            // Wall time since the singleton's field initializers ran, independent of Tick.
            return _stopwatch.Elapsed.TotalMilliseconds;
        }

        public int GetFrameCount()
        {
            return _frameCount;
        }

        public void CreateCustomTrace(string name, double duration, string argName = null, string argValue = null)
        {
            if (!IsInitialized)
            {
                return;
            }

            // The trace is given perfTimer instead of this monitor. Start comes before SetEndState
            // and Stop after it, so the trace's two time readings fall on either side of the
            // timer's change to the end state set by duration.
            var perfTimer = new PredefinedTimer(duration);
            var perfTrace = new PerfTrace(name, _logger, perfTimer);
            // An attribute is added only when both name and value are given; either one alone is
            // ignored.
            if (argName != null && argValue != null)
            {
                perfTrace.PutAttribute(argName, argValue);
            }

            perfTrace.Start();
            perfTimer.SetEndState();
            perfTrace.Stop();
        }
    }
}
