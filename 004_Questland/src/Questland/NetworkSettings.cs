/*
 * Chooses which worker server and which CDN the client talks to, and moves away from ones that
 * fail. All state is static and shared. The worker getters pick lazily through SetNextWorker and
 * the CDN getter through SetRandomCdnUrl; each takes a random entry that is not in the neglect
 * sets. ResetFromWorker and ResetFromCdn put the current picks into those sets and clear the
 * cached choice, so the next getter call picks again. Each side runs in domain mode or IP mode. IP
 * mode starts on the SSL handshake error code, or when ResolveWorkerHost or ResolveContentHost
 * cannot resolve the host. It ends only through ClearCachedSettings, which Reset also runs.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Questland
{
    public static partial class NetworkSettings
    {
        /// <summary>
        /// Chosen worker entry, a host name or an address string depending on _isWorkerUsingIP;
        /// null means the next getter call selects one.
        /// </summary>
        private static string _currentWorker = null;
        /// <summary>
        /// Position of _currentWorker in the filtered candidate list SetNextWorker drew from. The
        /// host getters use it to pick the matching entry from the other list, and -1 means no
        /// pick.
        /// </summary>
        private static int _currentWorkerIndex = -1;
        /// <summary>
        /// Chosen CDN base URL, which always has an http prefix once SetRandomCdnUrl sets it; null
        /// forces a new pick.
        /// </summary>
        private static string _currentCdn = null;
        /// <summary>
        /// True when workers come from the IP lists and worker URLs use plain http instead of
        /// https.
        /// </summary>
        private static bool _isWorkerUsingIP = false;
        /// <summary>
        /// Set once ResolveWorkerHost has run its DNS check; ClearCachedSettings resets it, so the
        /// check runs again after a reset.
        /// </summary>
        private static bool _isWorkerChecked = false;
        private static bool _isCDNUsingIP = false;
        /// <summary>
        /// Whether the CDN DNS check has run; only ResolveContentHost sets it and only
        /// ClearCachedSettings clears it.
        /// </summary>
        public static bool IsCdnChecked { get; private set; }

        /// <summary>
        /// Worker URL shape for IP mode: plain http with a trailing slash.
        /// </summary>
        private const string IP_FORMAT = "http://{0}/";
        private const string FULL_WORKER_FORMAT = "https://{0}/";

        private const string CDN_IP_PREFIX = "http";
        private const string CDN_IP_FORMAT = "http://{0}";

        /// <summary>
        /// Compared against the worker and CDN HTTP codes in Reset; a match switches that side to
        /// IP mode.
        /// </summary>
        private const long SSL_HANDSHAKE_ERROR_CODE = -1202;

        /// <summary>
        /// Pairs a region with whether it is marked recommended; both fields are readonly, so a
        /// value never changes after construction.
        /// </summary>
        public struct DataCenter
        {
            public DataCenter(Tornelia.Stone.Network.RegionType type, bool recommended)
            {
                Region = type;
                Recommended = recommended;
            }
            public readonly Tornelia.Stone.Network.RegionType Region;
            public readonly bool Recommended;
        }

        /// <summary>
        /// Builds a new list on every call, so callers may change it freely; Veterans is the only
        /// region not marked recommended.
        /// </summary>
        public static List<DataCenter> GetAvailableDataCenters()
        {
            return new List<DataCenter>()
            {
                new DataCenter(Tornelia.Stone.Network.RegionType.Veterans, false),
                new DataCenter(Tornelia.Stone.Network.RegionType.Europe, true),
                new DataCenter(Tornelia.Stone.Network.RegionType.USA, true),
                new DataCenter(Tornelia.Stone.Network.RegionType.Asia, true),
            };
        }

        public static string ForcedWorker = null;
        /// <summary>
        /// On non-Live server types, domain-mode worker URLs have every ".com" rewritten to
        /// "_broken.com".
        /// </summary>
        public static bool CorruptWorkerDomain = false;
        /// <summary>
        /// Same for CDN URLs in domain mode, rewriting both ".net" and ".com".
        /// </summary>
        public static bool CorruptCdnDomain = false;
        
        /// <summary>
        /// Worker lists per ServerType, read by GetAddress through the stored server type. Live
        /// passes per-region dictionaries, numeric addresses first and host names second; Test, Dev
        /// and U2017 pass the same host names in both positions.
        /// </summary>
        private static readonly Dictionary<ServerType, WorkerAddresses> Addresses = new Dictionary<ServerType, WorkerAddresses>
        {
            {ServerType.Live, new WorkerAddresses(
             new Dictionary<RegionType, IEnumerable<string>>
             {
                 {RegionType.Veterans, new[]
                 {
                     "203.0.113.1",
                     "203.0.113.2",
                     "203.0.113.3",
                 }},
                 {RegionType.Europe, new[]
                 {
                     "203.0.113.4",
                     "203.0.113.5",
                     "203.0.113.6",
                 }},
                 {RegionType.USA, new[]
                 {
                     "203.0.113.7",
                     "203.0.113.8",
                     "203.0.113.9",
                 }},
                 {RegionType.Asia, new[]
                 {
                     "203.0.113.10",
                     "203.0.113.11",
                     "203.0.113.12",
                 }},
             },
             new Dictionary<RegionType, IEnumerable<string>>
             {
                 {RegionType.Veterans, new[]
                 {
                     "1.eu-api.vendor.example",
                     "2.eu-api.vendor.example",
                     "3.eu-api.vendor.example",
                 }},
                 {RegionType.Europe, new[]
                 {
                     "eu2-wrk-01.workers.example",
                     "eu2-wrk-02.workers.example",
                     "eu2-wrk-03.workers.example",
                 }},
                 {RegionType.USA, new[]
                 {
                     "bhs-wrk-01.workers.example",
                     "bhs-wrk-02.workers.example",
                     "bhs-wrk-03.workers.example",
                 }},
                 {RegionType.Asia, new[]
                 {
                     "as-wrk-01.workers.example",
                     "as-wrk-02.workers.example",
                     "as-wrk-03.workers.example",
                 }},
             })
            },
            {ServerType.Test, new WorkerAddresses(new []
            {
                "1.test-api.vendor.example",
                "2.test-api.vendor.example",
                "3.test-api.vendor.example",
            }, new []
            {
                "1.test-api.vendor.example",
                "2.test-api.vendor.example",
                "3.test-api.vendor.example",
            })},
            {ServerType.Dev, new WorkerAddresses(new []
            {
                "1.dev-api.vendor.example",
                "2.dev-api.vendor.example",
                "3.dev-api.vendor.example",
            }, new []
            {
                "1.dev-api.vendor.example",
                "2.dev-api.vendor.example",
                "3.dev-api.vendor.example",
            })},
            {ServerType.U2017, new WorkerAddresses(new []
            {
                "1.2017-api.vendor.example",
            }, new []
            {
                "1.2017-api.vendor.example",
            })}
        };

        /// <summary>
        /// Filled only through AddCdnDomain and AddCdnIP and emptied only by the Clear methods. The
        /// list instances are never replaced, so SetRandomCdnUrl filters a copy.
        /// </summary>
        private static readonly List<string> CdnDomains =  new List<string>();
        private static readonly List<string> CdnIPs =  new List<string>();

        /// <summary>
        /// Entries that failed. SetNextWorker and SetRandomCdnUrl skip them until every candidate
        /// is in the set, and then the set is cleared. ClearCachedSettings does not touch these
        /// sets, so they last across resets.
        /// </summary>
        private static readonly HashSet<string> UnwantedWorkers = new HashSet<string>();
        private static readonly HashSet<string> UnwantedCdns = new HashSet<string>();

        public static void ResetFromCdn(long httpCode)
        {
            // A worker code of 0 never matches the SSL code, so only the CDN side can switch to IP
            // mode here, yet both current picks are still neglected.
            Reset(0, httpCode);
        }

        public static void ResetFromWorker(long httpCode)
        {
            // Mirror of ResetFromCdn, where only the worker side can switch to IP mode.
            Reset(httpCode, 0);
        }

        private static void Reset(long workerHttpCode, long cdnHttpCode)
        {
            // Both neglect calls read _currentWorker and _currentCdn, so they must run before
            // ClearCachedSettings sets them to null.
            DisableCurrentWorker();
            DisableCurrentCDN();
            ClearCachedSettings();
            
            // ClearCachedSettings has just turned IP mode off, so forcing it afterwards is what
            // keeps it on. The DisableCurrentWorker call inside ForceWorkerIP finds no current
            // worker and adds nothing.
            if (workerHttpCode == SSL_HANDSHAKE_ERROR_CODE)
            {
                ForceWorkerIP();
            }
            
            if (cdnHttpCode == SSL_HANDSHAKE_ERROR_CODE)
            {
                ForceCdnIP();
            }
        }

        /// <summary>
        /// Drops the current picks, both IP modes and both DNS-check flags; the neglect sets and
        /// CDN lists stay.
        /// </summary>
        public static void ClearCachedSettings()
        {
            _currentWorker = null;
            _isWorkerUsingIP = false;
            _isCDNUsingIP = false;
            _currentCdn = null;
            _isWorkerChecked = false;
            IsCdnChecked = false;
        }

        private static WorkerAddresses GetAddress()
        {
            WorkerAddresses address;
            // The server type is read on every call, so changing it moves all lookups to another
            // entry of Addresses. An unknown type logs an error and returns null, which callers
            // treat as no address.
            if (!Addresses.TryGetValue(GameplaySettings.StoredServerType.Get(), out address))
            {
                Log.Message(MessageType.Error, "cannot find worker address for server type " +
                    GameplaySettings.StoredServerType.Get());
            }
            return address;
        }

        private static void DisableCurrentWorker()
        {
            if (_currentWorker != null)
            {
                Log.Message(MessageType.Debug, "network settings > neglecting worker: ", _currentWorker);
                UnwantedWorkers.Add(_currentWorker);
            }
        }

        private static void DisableCurrentCDN()
        {
            if (_currentCdn != null)
            {
                Log.Message(MessageType.Debug, "network settings > neglecting cdn: ", _currentCdn);
                UnwantedCdns.Add(_currentCdn);
            }
        }

        /// <summary>
        /// Returns the host-name form of the current worker. In domain mode that is the worker
        /// itself. In IP mode it is the entry at _currentWorkerIndex in the full-worker list, or
        /// the last entry when the index runs past the end. Returns an empty string when no worker
        /// or address is available.
        /// </summary>
        public static string GetWorkerNormalHost()
        {
            string result = string.Empty;
            // The body runs through Dispatcher.Invoke and writes to the captured result, which is
            // returned after Invoke comes back.
            Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrEmpty(_currentWorker))
                {
                    SetNextWorker();
                }
                if (string.IsNullOrEmpty(_currentWorker))
                {
                    result = string.Empty;
                    return;
                }
                if (!IsValidIPAddress(_currentWorker))
                {
                    result = _currentWorker;
                    return;
                }
                if (_currentWorkerIndex == -1)
                {
                    result = string.Empty;
                    return;
                }
                var address = GetAddress();
                if (address == null)
                {
                    result = string.Empty;
                    return;
                }
                var fullWorkers = address.GetFullWorker();
                // Example: index 2 against a two-entry list returns the second entry through
                // LastOrDefault instead of throwing.
                if (_currentWorkerIndex >= fullWorkers.Count)
                {
                    result = fullWorkers.LastOrDefault();
                    return;
                }
                result = fullWorkers[_currentWorkerIndex];
            });
            return result;
        }

        /// <summary>
        /// Mirror of GetWorkerNormalHost for the address form: an IP worker is returned as it is,
        /// and a host-name worker is mapped by index into GetIpList.
        /// </summary>
        public static string GetWorkerIP()
        {
            string result = string.Empty;
            Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrEmpty(_currentWorker))
                {
                    SetNextWorker();
                }
                if (string.IsNullOrEmpty(_currentWorker))
                {
                    result = string.Empty;
                    return;
                }
                if (IsValidIPAddress(_currentWorker))
                {
                    result = _currentWorker;
                    return;
                }
                if (_currentWorkerIndex == -1)
                {
                    result = string.Empty;
                    return;
                }
                var address = GetAddress();
                if (address == null)
                {
                    result = string.Empty;
                    return;
                }
                var ipList = address.GetIpList();
                if (_currentWorkerIndex >= ipList.Count)
                {
                    result = ipList.LastOrDefault();
                    return;
                }
                result = ipList[_currentWorkerIndex];
            });
            return result;
        }

        /// <summary>
        /// Always the first registered domain, or the first IP in GetCDNIP, regardless of the
        /// rotating _currentCdn; null when the list is empty.
        /// </summary>
        public static string GetCDNNormalHost()
        {
            return CdnDomains.FirstOrDefault();
        }

        public static string GetCDNIP()
        {
            return CdnIPs.FirstOrDefault();
        }

        /// <summary>
        /// Uses IPAddress.TryParse, so both IPv4 and IPv6 text count as addresses and a host name
        /// returns false.
        /// </summary>
        public static bool IsValidIPAddress(string address)
        {
            IPAddress parsed;
            return IPAddress.TryParse(address, out parsed);
        }

        public static string GetWorkerURL()
        {
            string url = string.Empty;
            if (ForcedWorker != null)
            {
                return string.Format(FULL_WORKER_FORMAT, ForcedWorker);
            }
            Dispatcher.Invoke(() =>
            {
                if (string.IsNullOrEmpty(_currentWorker))
                {
                    SetNextWorker();
                }
                if (_isWorkerUsingIP)
                {
                    url = string.Format(IP_FORMAT, _currentWorker);
                }
                else
                {
                    url = string.Format(FULL_WORKER_FORMAT, _currentWorker);
                }
                // Never applied in IP mode or on Live; Replace changes every ".com" in the string,
                // not only the suffix.
                if (!_isWorkerUsingIP && CorruptWorkerDomain && GameplaySettings.StoredServerType.Get() != ServerType.Live)
                {
                    url = url.Replace(".com", "_broken.com");
                }
            });
            return url;
        }

        /// <summary>
        /// Unlike the worker getters, this does not go through Dispatcher.Invoke. It picks a CDN
        /// lazily and returns the chosen URL, applying the CorruptCdnDomain rewrite in domain mode
        /// outside Live.
        /// </summary>
        public static string GetCdnURL()
        {
            if (string.IsNullOrEmpty(_currentCdn))
            {
                SetRandomCdnUrl();
            }
            string url = _currentCdn;
            if (!_isCDNUsingIP && CorruptCdnDomain && GameplaySettings.StoredServerType.Get() != ServerType.Live)
            {
                url = url.Replace(".net", "_broken.net");
                url = url.Replace(".com", "_broken.com");
            }
            return url;
        }

        /// <summary>
        /// Clears the pick first, so on any early return the worker stays unset and the next getter
        /// tries again. Following _isWorkerUsingIP, candidates come from the active server type, or
        /// from the WorkerAddresses defaults when GetAddress returns null.
        /// </summary>
        private static void SetNextWorker()
        {
            _currentWorker = null;
            _currentWorkerIndex = -1;
            var address = GetAddress();
            List<string> workers;
            if (_isWorkerUsingIP)
            {
                workers = address != null ? address.GetIpList() : WorkerAddresses.DefaultIPs;
            }
            else
            {
                workers = address != null ? address.GetFullWorker() : WorkerAddresses.DefaultWorkerFull;
            }
            if (workers == null)
            {
                GLog.Warning("empty workers", "use ip: ", _isWorkerUsingIP);
                return;
            }
            // Works on a copy, so removing neglected entries never changes the lists held by
            // WorkerAddresses.
            workers = new List<string>(workers);
            for (int i = workers.Count - 1; i >= 0; i--)
            {
                if (UnwantedWorkers.Contains(workers[i]))
                {
                    workers.RemoveAt(i);
                }
            }
            // If every candidate is neglected, the neglect set is cleared and selection runs again
            // over the full list. Example: all three workers have failed, the set is emptied, and
            // any of the three may be picked.
            if (workers.Count == 0)
            {
                UnwantedWorkers.Clear();
                SetNextWorker();
                return;
            }
            // The range check leaves _currentWorker unset if the random value falls outside the
            // list.
            var chosenIndex = GMath.RandomInt(0, workers.Count);
            if (chosenIndex >= 0 && chosenIndex < workers.Count)
            {
                _currentWorker = workers[chosenIndex];
                _currentWorkerIndex = chosenIndex;
                Log.Message(MessageType.Info, "network settings > worker choosen: ", _currentWorker);
            }
            else
            {
                GLog.Warning("cannot find worker", string.Join(", ", workers.ToArray()), "\nindex: " + chosenIndex);
            }
        }

        /// <summary>
        /// Null or empty input is ignored and the current lists are kept. Otherwise the list goes
        /// to the active server type's WorkerAddresses, and a new worker is drawn so _currentWorker
        /// and _currentWorkerIndex are picked again.
        /// </summary>
        public static void UpdateWorkersIPs(List<string> workers)
        {
            if (workers == null || workers.Count == 0)
            {
                return;
            }
            var address = GetAddress();
            if (address != null)
            {
                address.UpdateIPs(workers);
                Log.Message(MessageType.Info, "network settings > updated worker ips: ", string.Join(", ", workers.ToArray()));
                SetNextWorker();
            }
            else
            {
                Log.Message(
                    MessageType.Warning, "cannot update ips"
                    );
            }
        }

        /// <summary>
        /// Same as UpdateWorkersIPs, but for the host-name list.
        /// </summary>
        public static void UpdateFullWorkers(List<string> workers)
        {
            if (workers == null || workers.Count == 0)
            {
                return;
            }
            var address = GetAddress();
            if (address != null)
            {
                address.UpdateFullWorker(workers);
                Log.Message(MessageType.Info, "network settings > updated full workers: ", string.Join(", ", workers.ToArray()));
                SetNextWorker();
            }
            else
            {
                Log.Message(
                    MessageType.Warning, "cannot update full workers"
                    );
            }
        }

        /// <summary>
        /// Picks a random non-neglected entry from CdnIPs or CdnDomains, chosen by _isCDNUsingIP,
        /// and stores it as a URL. An empty list returns with _currentCdn still null, and that
        /// early return also keeps the retry below from recursing without end.
        /// </summary>
        private static void SetRandomCdnUrl()
        {
            _currentCdn = null;
            var cdns = _isCDNUsingIP ? CdnIPs : CdnDomains;
            if (cdns == null)
            {
                GLog.Warning("null cdn, using ip: " + _isCDNUsingIP);
                return;
            }

            if (cdns.Count == 0)
            {
                return;
            }

            cdns = new List<string>(cdns);
            for (int i = cdns.Count - 1; i >= 0; i--)
            {
                if (UnwantedCdns.Contains(cdns[i]))
                {
                    cdns.RemoveAt(i);
                }
            }
            if (cdns.Count == 0)
            {
                // All entries are neglected: the set is cleared and selection runs again, and the
                // list is known to be non-empty here.
                UnwantedCdns.Clear();
                SetRandomCdnUrl();
                return;
            }

            var chosenIndex = GMath.RandomInt(0, cdns.Count);
            if (chosenIndex >= 0 && chosenIndex < cdns.Count)
            {
                _currentCdn = cdns[chosenIndex];
                if (!_currentCdn.StartsWith(CDN_IP_PREFIX))
                {
                    _currentCdn = string.Format(CDN_IP_FORMAT, _currentCdn);
                }
                Log.Message(MessageType.Info, "network settings > cdn choosen: ", _currentCdn);
            }
            else
            {
                GLog.Warning("cannot find cdn", string.Join(", ", cdns.ToArray()), "\nindex: " + chosenIndex);
            }
        }

        /// <summary>
        /// Clearing _currentCdn makes the next GetCdnURL pick again with the new entry included.
        /// </summary>
        public static void AddCdnDomain(string url)
        {
            CdnDomains.AddUnique(url);
            _currentCdn = null;
        }

        public static void AddCdnIP(string ip)
        {
            CdnIPs.AddUnique(ip);
            _currentCdn = null;
        }

        /// <summary>
        /// Also drops the current pick, so GetCdnURL has nothing to choose from this list until
        /// entries are added again.
        /// </summary>
        public static void ClearCdnDomains()
        {
            CdnDomains.Clear();
            _currentCdn = null;
        }

        public static void ClearCdnIPs()
        {
            CdnIPs.Clear();
            _currentCdn = null;
        }

        /// <summary>
        /// Tells LogDnsResolutionFailure which problem type to record; Other records nothing.
        /// </summary>
        public enum ResolverUrlType { Worker, Cdn, Other }
        
        /// <summary>
        /// Resolves the host part of url through the Future and reports through onComplete whether
        /// at least one address came back. onComplete is queued with Dispatcher.InvokeAsync rather
        /// than called inline.
        /// </summary>
        public static void ResolveHost(string url, Action<bool> onComplete, ResolverUrlType urlType)
        {
            var uri = new Uri(url);
            var future = new Future<IPAddress[]>();
            Log.Message(MessageType.Debug, "resolving host: ", uri.Host);
            // The completion handler is attached before Process starts the lookup.
            future.OnComplete(result =>
            {
                IPAddress[] ips = null;
                switch (result.State)
                {
                    case FutureState.Error:
                        LogDnsResolutionFailure(uri.ToString(), result.Error, urlType);
                        Log.Message(MessageType.Info, "cannot find host: ", uri.Host);
                        break;
                    case FutureState.Completed:
                        ips = result.Value;
                        if (ips != null && ips.Length > 0)
                        {
                            var sb = new StringBuilder();
                            sb.AppendLine("resolving host successfully");
                            sb.AppendLine("ips:");
                            for (int i = 0; i < ips.Length; i++)
                            {
                                var address = ips[i];
                                if (address != null)
                                {
                                    sb.AppendLine(address.ToString());
                                }
                            }
                            Log.Message(MessageType.Debug, 
                                sb.ToString()
                                );
                        }
                        else
                        {
                            Log.Message(MessageType.Debug, "resolving host failed");
                        }
                        break;
                    default:
                        Log.Message(MessageType.Warning, "host resolve not finished, shouldn't be here");
                        break;
                }
                if (onComplete != null)
                {
                    // Success needs a Completed state and a non-empty address array; Error or any
                    // other state gives false.
                    bool success = result.State == FutureState.Completed && ips != null && ips.Length > 0;
                    Dispatcher.InvokeAsync(() => onComplete(success));
                }
            });
            future.Process(() => Dns.GetHostAddresses(uri.Host));
        }
        
        /// <summary>
        /// Records a diagnostics snapshot only for failed worker or CDN lookups. An exception
        /// thrown by the snapshot call is caught and logged as a warning.
        /// </summary>
        private static void LogDnsResolutionFailure(string host, Exception exception, ResolverUrlType urlType)
        {
            if (urlType != ResolverUrlType.Cdn && urlType != ResolverUrlType.Worker)
            {
                return;
            }
            
            try
            {
                GLog.Info ("Performing network request snapshot on DNS resolution failure...");
                QLNetworkDiagnostics.Instance.PerformRequestSnapshot(snapshot =>
                {
                    snapshot.TargetUri = host;
                    snapshot.ProblemType = urlType == ResolverUrlType.Cdn ? NetworkProblemType.ResolvingCdnDomain : NetworkProblemType.ResolvingWorkerDomain;
                    snapshot.ProblemDescription = "Exception while resolving hostname";
                    if (exception != null)
                    {
                        snapshot.AddAuxiliaryInfo("Exception Content", exception.ToString());
                    }
                    else
                    {
                        snapshot.AddAuxiliaryInfo("Exception Content", "null");
                    }
                });
            }
            catch (Exception e)
            {
                GLog.Warning("Exception while creating dns failure request snaphot", "Exception: ", e);
            }
        }

        /// <summary>
        /// Neglects the current worker, then switches to IP mode and clears the pick, so the next
        /// getter draws from the IP list.
        /// </summary>
        public static void ForceWorkerIP()
        {
            DisableCurrentWorker();
            _isWorkerUsingIP = true;
            _currentWorker = null;
            _currentWorkerIndex = -1;
        }

        /// <summary>
        /// Runs at most one DNS check until the cached state is cleared. If the check already ran
        /// or IP mode is already on, it marks the check done and completes at once. Otherwise it
        /// resolves the worker URL, and a failed lookup switches to IP mode before onComplete runs.
        /// </summary>
        public static void ResolveWorkerHost(Action onComplete)
        {
            if (_isWorkerChecked || _isWorkerUsingIP)
            {
                _isWorkerChecked = true;
                onComplete?.Invoke();
                return;
            }
            ResolveHost(
                GetWorkerURL(),
                success =>
                {
                    // The second condition skips forcing when IP mode was turned on while the
                    // lookup was running.
                    if (!success && !_isWorkerUsingIP)
                    {
                        ForceWorkerIP();
                    }
                    _isWorkerChecked = true;
                    onComplete?.Invoke();
                },
                ResolverUrlType.Worker
            );
        }

        /// <summary>
        /// CDN counterpart of ForceWorkerIP; the next GetCdnURL draws from CdnIPs.
        /// </summary>
        public static void ForceCdnIP()
        {
            DisableCurrentCDN();
            _isCDNUsingIP = true;
            _currentCdn = null;
        }

        /// <summary>
        /// CDN counterpart of ResolveWorkerHost, using GetCdnURL and the Cdn problem type.
        /// </summary>
        public static void ResolveContentHost(Action onComplete)
        {
            if (_isCDNUsingIP || IsCdnChecked)
            {
                IsCdnChecked = true;
                onComplete?.Invoke();
                return;
            }
            ResolveHost(
                GetCdnURL(),
                success =>
                {
                    if (!success && !_isCDNUsingIP)
                    {
                        ForceCdnIP();
                    }
                    IsCdnChecked = true;
                    onComplete?.Invoke();
                },
                ResolverUrlType.Cdn
            );
        }
    }
}
