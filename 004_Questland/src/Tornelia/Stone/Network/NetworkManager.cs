/*
 * Queues HTTP requests and handles their completion. Each HTTPRequest is wrapped in an
 * HTTPProtocol and placed on the main RequestQueue, or on a separate error queue when the request
 * has IsError set. Update must be called regularly to move both queues forward. A failed main
 * request clears delayed requests, calls the fail handler and records a diagnostics snapshot. A
 * successful one runs its delegate, and if the main queue is then empty the all-completed callback
 * fires. LastApiResponse keeps the latest info from HTTPProtocol's static response event.
 */
using Questland;
using System;

namespace Tornelia.Stone.Network
{
    public class NetworkManager
    {
        private readonly RequestQueue _requestQueue = new RequestQueue();
        /// <summary>
        /// Holds requests flagged IsError; they get no fail handling and no all-completed callback.
        /// </summary>
        private readonly RequestQueue _errorRequestsQueue = new RequestQueue(isErrorsQueue: true);
        readonly ResponseInterpretter _responseInterpretter = new ResponseInterpretter();
        private OnRequestFail _onRequestFailAction = null;
        private Action _onRequestsCompleted = null;

        protected HTTPResponseInfo LastApiResponse;

        /// <summary>
        /// Subscribes to the static response event; the finalizer removes the subscription.
        /// </summary>
        public NetworkManager()
        {
            HTTPProtocol.OnServerResponseInfo += SaveLastApiResponse;
        }

        ~NetworkManager()
        {
            HTTPProtocol.OnServerResponseInfo -= SaveLastApiResponse;
        }

        private void SaveLastApiResponse(HTTPResponseInfo info)
        {
            LastApiResponse = info;
        }

        public void SendRequest<T>(T request, Action<T> requestDelegate = null, bool forceFirstRequest = false, bool invokeDelegateAfterScreenSwitch = true) where T : HTTPRequest
        {
            if (request.IsError)
            {
                SendErrorRequest(request, requestDelegate);
                return;
            }

            // The shared interpreter is attached, so responses are parsed with the parsers added
            // through RegisterParser.
            request.Interpretter = _responseInterpretter;
            request.InvokeDelegateAfterScreenSwitch = invokeDelegateAfterScreenSwitch;
            var protocol = new HTTPProtocol(request)
            {
                RequestCountDelegate = _requestQueue.RequestsCount,
                OnServerResponse = () => _requestQueue.ServerReplayed(request.IsSucces()),
                OnRequestFinished = () =>
                {
                    // On the fail path the request delegate is not called.
                    if (request.IsSucces() == false)
                    {
                        HTTPProtocol.ClearDelayedRequests();

                        if (_onRequestFailAction != null)
                        {
                            _onRequestFailAction(request.Error(), request.ErrorMessage());
                        }
                        LogRequestError(request, true, 0);
                    }
                    else if (requestDelegate != null && request.CanInvokeDelegate)
                    {
                        requestDelegate(request);
                    }

                    // Fires only after a successful request leaves the main queue empty, so a
                    // failure as the last request never triggers it.
                    if (request.IsSucces() && _requestQueue.RequestsCount() == 0 && _onRequestsCompleted != null)
                    {
                        _onRequestsCompleted();
                    }
                }
            };
            // forceFirstRequest puts the request at the front of the queue instead of the end.
            if (forceFirstRequest)
            {
                _requestQueue.AddFirst(protocol);
            }
            else
            {
                _requestQueue.Add(protocol);
            }
        }

        /// <summary>
        /// Error requests always allow the delegate after a screen switch and have no failure
        /// branch.
        /// </summary>
        private void SendErrorRequest<T>(T request, Action<T> requestDelegate = null) where T : HTTPRequest
        {
            request.Interpretter = _responseInterpretter;
            request.InvokeDelegateAfterScreenSwitch = true;
            var protocol = new HTTPProtocol(request)
            {
                OnServerResponse = () => _errorRequestsQueue.ServerReplayed(request.IsSucces()),
                OnRequestFinished = () =>
                {
                    if (requestDelegate != null && request.CanInvokeDelegate)
                    {
                        requestDelegate(request);
                    }
                }
            };

            _errorRequestsQueue.Add(protocol);
        }

        /// <summary>
        /// Takes snapshots only for CommunicationError and JSONDeserializationError failures of
        /// non-error requests. Other error types return early, and any exception while taking the
        /// snapshot is logged as a warning.
        /// </summary>
        public static void LogRequestError(HTTPRequest request, bool isCritical, int retryCount)
        {
            if(request.IsError)
            {
                return;
            }
            
            try
            {
                switch (request.Error())
                {
                    case HTTPRequest.ErrorType.CommunicationError:
                    case HTTPRequest.ErrorType.JSONDeserializationError:
                        break;
                    default:
                        return;
                }

                // Reading the worker URL may select a worker when none is chosen yet.
                var networkAddress = NetworkSettings.GetWorkerURL();
                GLog.Info ("Performing network request snapshot on HTTP request error...");
                QLNetworkDiagnostics.Instance.PerformRequestSnapshot(snapshot =>
                {
                    snapshot.TargetUri = networkAddress + request.URL();
                    snapshot.IsCritical = isCritical;
                    snapshot.RetryCount = retryCount;
                    snapshot.ProblemType = NetworkProblemType.Http;
                    snapshot.ProblemDescription = "Error while processing HTTPRequest";
                    snapshot.AddAuxiliaryInfo("HTTP Code", request.HttpCode.ToString());
                    if (request.HttpError != null)
                    {
                        snapshot.AddAuxiliaryInfo("HTTP Error", request.HttpError);
                    }
                    if (request.ErrorMessage() != null)
                    {
                        snapshot.AddAuxiliaryInfo("Error message", request.ErrorMessage());
                    }
                    snapshot.AddAuxiliaryInfo("Request error type", request.Error().ToString());
                    var requestResponse = "--null--";
                    if (request.ServerResponse() != null)
                    {
                        requestResponse = request.ServerResponse();
                        // Long responses are cut to 50 characters: an 80-character body is logged
                        // as its first 50 characters followed by "[...]".
                        if (requestResponse.Length > 50)
                        {
                            requestResponse = requestResponse.Substring(0, 50) + "[...]";
                        }
                    }
                    snapshot.AddAuxiliaryInfo("Request response", requestResponse);
                });
            }
            catch (Exception e)
            {
                GLog.Warning("Exception while logging request error", "Exception: ", e);
            }
        }
        
        /// <summary>
        /// Moves the main queue forward before the error queue on every call.
        /// </summary>
        public virtual void Update()
        {
            _requestQueue.Update();
            _errorRequestsQueue.Update();
        }

        public bool IsRequestInProgress()
        {
            return _requestQueue.RequestInProgress();
        }

        public int RequestsToSendCount()
        {
            return _requestQueue.RequestsCount();
        }

        protected void RegisterParser<TParser, TObject, TData>(string tag)
            where TParser : Parser<TObject, TData>, new()
            where TObject : DataObject<TData>, new()
            where TData : class, new()
        {
            _responseInterpretter.RegisterParser<TParser, TObject, TData>(tag);
        }

        public void SetOnRequestFailAction(OnRequestFail onFailAction)
        {
            _onRequestFailAction = onFailAction;
        }

        public void SetOnAllRequestsCompleted(Action onAllCompleted)
        {
            _onRequestsCompleted = onAllCompleted;
        }

        public ResponseInterpretter GetResponseInterpretter()
        {
            return _responseInterpretter;
        }

        /// <summary>
        /// Reports a problem while the main queue is retrying; the error queue is not checked.
        /// </summary>
        public bool NetworkProblem()
        {
            return _requestQueue.IsRetrying();
        }

        public void ClearRequestQueue()
        {
            _requestQueue.Clear();
            _errorRequestsQueue.Clear();
        }

        internal HTTPProtocol GetLastSendRequest()
        {
            return _requestQueue.LastSend;
        }
    }
}
