/*
 * Downloads data over HTTP, retrying failures and reporting progress, HTTP outcomes and final
 * errors through callbacks and events. ObtainData builds a RequestInfo and either queues it while
 * paused or hands it to Download. Download is the one place that decides whether to give up;
 * otherwise it schedules the LoadAssetBundle coroutine through the Dispatcher. That coroutine runs
 * the blocking request and the body read on Future workers, polls them each frame, and on failure
 * calls Download again. Shared state is the paused queue, the in-flight map keyed by URI, and each
 * request's Canceled flag, which Dispose sets.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Tornelia.Stone.Resources.Internal
{
    internal class RemoteDataProvider : IDisposable, IRemoteDataProvider
    {
        /// <summary>
        /// Error passed to the remote-error handler; the fields keep the raw URI, code and
        /// description that the message also embeds.
        /// </summary>
        public class DownloadException : Exception
        {
            public readonly string Uri;
            public readonly long ResponseCode;
            public readonly string Description;

            public DownloadException(string message, string uri, long httpCode, string description)
                : base(
                    message +
                    "\nDownload exception; code: " + httpCode + " [" + StringFormatter.ToAlphaText((int)httpCode) + "]" +
                    "\nerror description: " + description + "\n" +
                    "uri: " + uri + "\n" +
                    "http code: " + httpCode
                )
            {
                Uri = uri;
                ResponseCode = httpCode;
                Description = description;
            }
        }

        /// <summary>
        /// Per-request state carried unchanged through every retry of the same download.
        /// </summary>
        private class RequestInfo
        {
            public string Uri;
            public ObtainDataCallback Callback;
            public Action<long, float> Progress;
            /// <summary>
            /// Set only by Dispose; the coroutine checks it after each worker phase and then ends
            /// without invoking Callback.
            /// </summary>
            public bool Canceled;
            /// <summary>
            /// Optional reusable buffer; when present the body is read into it and may cause it to
            /// be resized.
            /// </summary>
            public StaticBuffer StaticBuffer;
            /// <summary>
            /// When false, the first failed attempt ends the request with Callback(null, 0) instead
            /// of retrying.
            /// </summary>
            public bool RetryOnFail = true;
        }

        public event Action<HTTPResponseInfo> OnHTTPResponse;
        private readonly ConcurrentQueue<RequestInfo> _pausedRequests = new ConcurrentQueue<RequestInfo>();
        /// <summary>
        /// Keyed by URI, so a second request for the same URI overwrites the first entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, RequestInfo> _downloading = new ConcurrentDictionary<string, RequestInfo>();
        private Action<DownloadException> _onRemoteError;
        private Action<string> _onLocalError;
        private bool _isPaused;
        /// <summary>
        /// Attempts with retryCount 0 through 30 run; the call that reaches 31 gives up, so at most
        /// 31 attempts happen.
        /// </summary>
        private const int LOAD_BUNDLE_RETRY_LIMIT = 30;
        private SharedObjects _shared;


        public RemoteDataProvider(Action<DownloadException> onRemoteError, Action<string> onLocalError, SharedObjects shared)
        {
            _onRemoteError = onRemoteError;
            _onLocalError = onLocalError;
            _shared = shared;
        }

        /// <summary>
        /// Clears queued requests and marks in-flight ones canceled; their running workers still
        /// finish, but the coroutine then raises OnHTTPResponse(null) instead of calling back. The
        /// local-error handler is left in place.
        /// </summary>
        public void Dispose()
        {
            _pausedRequests.Clear();
            var keys = _downloading.GetKeysArray();
            for (int i = 0; i < keys.Length; i++)
            {
                var key = keys[i];
                RequestInfo info;
                if (_downloading.TryGetValue(key, out info) && info != null)
                {
                    info.Canceled = true;
                }
            }
            _downloading.Clear();
            _onRemoteError = null;
        }

        /// <summary>
        /// Entries are added only once the coroutine starts, so a request still waiting in the
        /// Dispatcher or in the one-second retry delay is not counted.
        /// </summary>
        public bool IsCurrentlyDownloading { get { return _downloading.Count > 0; } }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                _isPaused = value;

                if (_isPaused)
                    return;

                // Unpausing drains every queued request and starts each as a fresh attempt with
                // retryCount 0.
                while (_pausedRequests.Count > 0)
                {
                    var info = _pausedRequests.Dequeue();
                    if (info != null)
                        Download(info, 0);
                }
            }
        }

        /// <summary>
        /// Plain concatenation, so the partial URI must carry any separator the host URI lacks.
        /// </summary>
        public string GetFullUriToStaticData(string partialUri)
        {
            return _shared.HostURI + partialUri;
        }

        public void ObtainStaticData(string partialUri, ObtainDataCallback callback, Action<long, float> progress, StaticBuffer staticBuffer,
            bool retryOnFail = true)
        {
            var fullUri = GetFullUriToStaticData(partialUri);
            ObtainData(fullUri, callback, progress, staticBuffer, retryOnFail);
        }

        public void ObtainData(string uri, ObtainDataCallback callback, Action<long, float> progress, StaticBuffer staticBuffer = null, bool retryOnFail = true)
        {
            var requestInfo = new RequestInfo
            {
                Uri = uri,
                Callback = callback,
                Progress = progress,
                StaticBuffer = staticBuffer,
                RetryOnFail = retryOnFail
            };

            // Paused requests are started later by the IsPaused setter.
            if (IsPaused)
            {
                _pausedRequests.Enqueue(requestInfo);
                return;
            }

            Download(requestInfo, 0);
        }

        /// <summary>
        /// Called for the first attempt and again after every failure; lastException, when present,
        /// comes from the attempt that just failed.
        /// </summary>
        private void Download(RequestInfo info, int retryCount, Exception lastException = null)
        {
            var webException = lastException as WebException;
            var webResponse = webException?.Response as System.Net.HttpWebResponse;
            // Logs status 0 when no HTTP response came with the failure, including on the first
            // attempt.
            GLog.ServerResponse(info.Uri, string.Empty, webResponse != null ? (int)webResponse.StatusCode : 0);
            // The error response is closed here because nothing else reads it.
            if (webResponse != null)
                webResponse.Close();
            // Example: with RetryOnFail false, a failed first attempt calls Download(info, 1, e),
            // which lands here and ends the request.
            if (!info.RetryOnFail && retryCount > 0)
            {
                GLog.Info("RemoteDataProvider Download failed: " + lastException);
                info.Callback(null, 0);
                return;
            }

            // Diagnostics are taken on the calling thread; the user-facing error is raised inside
            // the dispatched action below.
            if (retryCount > LOAD_BUNDLE_RETRY_LIMIT)
            {
                ReportException(info.Uri, lastException, LOAD_BUNDLE_RETRY_LIMIT);
            }

            Dispatcher.InvokeAsync(
                () =>
                    {
                        // A DNS failure stops the request at any retry count: the local-error
                        // handler is told and no callback is invoked.
                        if (webException != null && webException.Status == WebExceptionStatus.NameResolutionFailure)
                        {
                            GLog.Warning("DNS Failure", info.Uri);
                            if (_onLocalError != null)
                                _onLocalError.Invoke("DNS Failure. Status: " + webException.Status);
                            return;
                        }
                        // With an exception in hand, the message goes to the local-error handler.
                        // Without one (for example a repeated non-OK status), a DownloadException
                        // with code 0 goes to the remote-error handler.
                        if (retryCount > LOAD_BUNDLE_RETRY_LIMIT)
                        {
                            GLog.Info("Download failed. URI: " + info.Uri);
                            var toAdd = " Please check your internet connection and try again.";
                            if (webException != null)
                            {
                                if (webException.Status == WebExceptionStatus.ConnectFailure)
                                {
                                    GLog.Info("WebException when trying to download data", webException.ToString());
                                }
                                else
                                {
                                    GLog.Warning("WebException when trying to download data: " + webException.Status, webException.ToString());
                                }
                                var message = "Downloading failed after too many retries." + toAdd + " Status: " + webException.Status;
                                if (_onLocalError != null)
                                    _onLocalError.Invoke(message);
                                return;
                            }

                            if (_onRemoteError != null)
                                _onRemoteError.Invoke(new DownloadException("Downloading failed after too many retries. " + toAdd, info.Uri, 0, ""));
                            return;
                        }

                        // No limit was hit, so the next attempt starts.
                        CoroutineRunner.Run(LoadAssetBundle(info, retryCount));
                    }
                );
        }

        /// <summary>
        /// The snapshot reports retryCount as the limit passed in, not the actual count. Any error
        /// while building it is caught and logged, so diagnostics cannot disturb the retry path.
        /// </summary>
        private void ReportException(string uri, Exception exception, int retryCount)
        {
            if (!NetworkDiagnostics.Instance.ShouldPerformSnapshots()) return;

            try
            {
                GLog.Info("Performing network request snapshot on RemoteDataProvider error...");

                NetworkDiagnostics.Instance.PerformRequestSnapshot(
                    snapshot =>
                        {
                            snapshot.TargetUri = uri;
                            snapshot.IsCritical = true;

                            snapshot.RetryCount = retryCount;

                            var webException = exception as WebException;
                            if (webException != null)
                            {
                                // Maps the failure kind to a problem type; only DNS failure and
                                // timeout get their own types, and every other status counts as a
                                // connection failure.
                                switch (webException.Status)
                                {
                                    case WebExceptionStatus.NameResolutionFailure:
                                        snapshot.ProblemType = NetworkProblemType.StaticDataAddressResolveFailed;
                                        break;
                                    case WebExceptionStatus.Timeout:
                                        snapshot.ProblemType = NetworkProblemType.StaticDataTimeout;
                                        break;
                                    default:
                                        snapshot.ProblemType = NetworkProblemType.StaticDataConnectionFailed;
                                        break;
                                }

                                snapshot.AddAuxiliaryInfo("WebException Status", webException.Status.ToString());
                                snapshot.AddAuxiliaryInfo("WebException Content", webException.ToString());

                                snapshot.ProblemDescription = webException.Message;
                            }
                            else
                            {
                                snapshot.ProblemType = NetworkProblemType.StaticDataConnectionFailed;
                                snapshot.ProblemDescription = "Exception while downloading static data that is not a WebException";

                                if (exception != null)
                                    snapshot.AddAuxiliaryInfo("Exception Content", exception.ToString());
                                else
                                    snapshot.AddAuxiliaryInfo("Exception Content", "null");
                            }
                        }
                );

                NetworkDiagnostics.Instance.InvokeOnRemoteDataProviderError();
            }
            catch (Exception e)
            {
                GLog.Warning("Exception while generating request snapshot", e.ToString());
            }
        }

        /// <summary>
        /// Retries wait one second before starting, so a request that keeps failing takes at least
        /// about 30 seconds before it gives up.
        /// </summary>
        private IEnumerator LoadAssetBundle(RequestInfo info, int retryCount)
        {
            var requestUri = info.Uri;

            if (retryCount > 0)
                yield return new WaitForSeconds(1);

            // Brackets the attempt with created/destroyed notifications to the request factory.
            WebRequestFactory.Default.OnMiscRequestCreated(requestUri);
            
            yield return LoadAssetBundleInternal(info, retryCount);

            WebRequestFactory.Default.OnMiscRequestDestroyed(requestUri);

            // Runs after every attempt, failed ones included, because a retry is scheduled as a
            // new coroutine rather than looping here.
            _downloading.Remove(info.Uri);
        }

        private IEnumerator LoadAssetBundleInternal(RequestInfo info, int retryCount)
        {
            // An empty URI ends the attempt without a retry and without the callback; only
            // OnHTTPResponse is told.
            if (string.IsNullOrEmpty(info?.Uri))
            {
                if (OnHTTPResponse != null)
                    OnHTTPResponse.Invoke(new HTTPResponseInfo(0, "empty url"));
                yield break;
            }

            _downloading[info.Uri] = info;

            GLog.Info("Requesting reposnse from HttpWebRequest. URI: " + info.Uri);

            var waiter = new Tornelia.Stone.Threading.Future<object>();
            HttpWebResponse response = null;
            Exception exception = null;
            bool isFinished = false;

            // The blocking GetResponse runs on a Future worker. The memory barriers make the
            // response, exception and isFinished flag written there visible to this coroutine,
            // which checks the flag once per frame.
            waiter.Process(() =>
            {
                response = GetResponse(info.Uri, out exception);
                isFinished = true;
                Thread.MemoryBarrier();
                return null;
            });

            Thread.MemoryBarrier();
            while (!isFinished)
            {
                yield return null;
                Thread.MemoryBarrier();
            }

            // The request failed before any response, through a timeout, a DNS or connection
            // error, or an exception thrown for an error status. The attempt counts as a retry.
            if (exception != null)
            {
                var msg = exception.Message;
                if (exception.InnerException != null)
                    msg += "\n" + exception.InnerException.Message;

                if (OnHTTPResponse != null)
                    OnHTTPResponse.Invoke(new HTTPResponseInfo(0, "GetResponse exception: " + msg));

                Download(info, retryCount + 1, exception);
                yield break;
            }

            Action action;
            // The response is disposed when this block exits, including on every early yield
            // break.
            using (response)
            {
                GLog.Info("HttpWebRequest finished! URI: " + info.Uri);

                if (info.Canceled)
                {
                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(null);
                    yield break;
                }
                GLog.Info("Got response. Headers: " +response.Headers);

                // These three statuses and every other non-OK status below take the same path:
                // report, then retry with retryCount + 1.
                if (response.StatusCode == HttpStatusCode.Conflict ||
                    response.StatusCode == HttpStatusCode.GatewayTimeout ||
                    response.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    // Do nothing here, just retry!
                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(new HTTPResponseInfo((int) response.StatusCode,
                            "remote data: " + response.StatusDescription));
                    Download(info, retryCount + 1);
                    yield break;
                }
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(new HTTPResponseInfo((int) response.StatusCode,
                            "remote data: " + response.StatusDescription));
                    Download(info, retryCount + 1);
                    yield break;
                }

                byte[] data = null;
                int dataLength = 0;
                isFinished = false;
                exception = null;
                long dataProgress = 0;
                float normalizedProgress = 0;
                bool silentRetry = false;

                // Second phase: the body is read on a worker while progress values are pushed to
                // info.Progress each frame.
                waiter = new Tornelia.Stone.Threading.Future<object>();
                waiter.Process(() =>
                {
                    data = DownloadData(info.StaticBuffer, response, out dataLength, out exception, ref dataProgress, ref normalizedProgress, out silentRetry);
                    isFinished = true;
                    Thread.MemoryBarrier();
                    return null;
                });

                while (true)
                {
                    Thread.MemoryBarrier();
                    if (info.Progress != null)
                        info.Progress(dataProgress, normalizedProgress);
                    if (isFinished)
                        break;
                    yield return null;
                }

                // One last progress report after the worker ends, so the final values are
                // delivered even if it finished between polls.
                Thread.MemoryBarrier();
                if (info.Progress != null)
                    info.Progress(dataProgress, normalizedProgress);

                if (info.Canceled)
                {
                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(null);
                    yield break;
                }

                // Logged and reported only; the checks below still decide whether the data is
                // used.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    GLog.Warning("Got non-OK HTTP Statuc Code after data has been read", "Code: ", response.StatusCode, "Description: ", response.StatusDescription);
                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(new HTTPResponseInfo((int)response.StatusCode,
                            "remote data after downloading: " + response.StatusDescription));
                }

                // The body length did not match ContentLength; the attempt is repeated without
                // counting as a retry.
                if (silentRetry)
                {
                    GLog.Info("Silent retry...");
                    Download(info, retryCount, exception);
                    yield break;
                }

                if (exception != null)
                {
                    // DownloadData has already grown the StaticBuffer, so the download restarts
                    // from the beginning with the same retry count.
                    if (exception.GetType() == typeof(BufferTooSmallException))
                    {
                        Download(info, retryCount, exception);
                        yield break;
                    }

                    var msg = exception.Message;
                    if (exception.InnerException != null)
                        msg += "\n" + exception.InnerException.Message;

                    if (OnHTTPResponse != null)
                        OnHTTPResponse.Invoke(new HTTPResponseInfo(0, "DownloadingData exception: " + msg));
                    // Any other read error counts as a retry.
                    Download(info, retryCount + 1, exception);
                    yield break;
                }

                GLog.Info("Data length: " + dataLength);

                if (OnHTTPResponse != null)
                    OnHTTPResponse.Invoke(new HTTPResponseInfo((int)response.StatusCode, null));

                // Built inside the using block but run after it, so the response is already
                // disposed when the callback is scheduled. The callback runs through a new Future
                // rather than on this coroutine.
                action = new Action(() =>
                {
                    new Future<object>().Process(() =>
                    {
                        // With a StaticBuffer, data is the buffer's whole array and may be longer
                        // than dataLength; only the first dataLength bytes are the body.
                        info.Callback(data, dataLength);
                        return null;
                    });
                });
            }
            action();
        }

        /// <summary>
        /// Returns failures through the out parameter instead of throwing, because it runs inside a
        /// worker lambda whose result is only polled.
        /// </summary>
        private HttpWebResponse GetResponse(string requestUri, out Exception exception)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(requestUri);

                // Bypasses caches; allows 30 s to obtain the response and 60 s per read or write
                // on the body stream, using HTTP/1.0.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                request.Timeout = 30 * 1000; //30sec
                request.ReadWriteTimeout = 60 * 1000; // 60sec;
                request.ProtocolVersion = HttpVersion.Version10;

                var sb = new StringBuilder();
                for (int i = 0; i < request.Headers.Count; ++i)
                {
                    var key = request.Headers.Keys[i];
                    var val = request.Headers[i];
                    sb.Append(key);
                    sb.Append(": ");
                    sb.AppendLine(val);
                }

                GLog.Info("rdp request headers: \n" + sb);

                var response = (HttpWebResponse)request.GetResponse();

                sb = new StringBuilder();
                for (int i = 0; i < response.Headers.Count; ++i)
                {
                    var key = response.Headers.Keys[i];
                    var val = response.Headers[i];
                    sb.Append(key);
                    sb.Append(": ");
                    sb.AppendLine(val);
                }

                GLog.Info("rdp response headers: \n" + sb);

                exception = null;
                return response;
            }
            catch (Exception e)
            {
                exception = e;
                return null;
            }
        }

        private class BufferTooSmallException : Exception
        {
        }

        /// <summary>
        /// Every outcome is returned through the out parameters, with null data on failure.
        /// dataProgress and normalizedProgress are written as reading goes on, for the polling
        /// coroutine to pick up.
        /// </summary>
        private byte[] DownloadData(StaticBuffer buffer, HttpWebResponse response, out int dataLength, out Exception exception, ref long dataProgress, ref float normalizedProgress, out bool silentRetry)
        {
            silentRetry = false;

            try
            {
                using (var stream = response.GetResponseStream())
                {
                    if (buffer != null)
                    {
                        var contentLength = response.ContentLength;

                        var currentPos = 0;
                        while (true)
                        {
                            if (stream == null)
                            {
                                exception = new Exception("Stream from response.GetResponseStream() is null");
                                dataLength = 0;
                                return null;
                            }
                            // Reads into the space left in the buffer; a read of 0 bytes marks the
                            // end of the stream.
                            var sizeToRead = buffer.Data.Length - currentPos;
                            var readSize = stream.Read(buffer.Data, currentPos, sizeToRead);
                            if (readSize <= 0)
                                break;

                            currentPos += readSize;

                            var bufferSizeInsufficient = false;

                            // Check if new size is needed or not
                            // We need to check if Stream has maximum bytes that we expected...
                            if (currentPos == buffer.Data.Length)
                            {
                                // Check if we can read one more byte which means we have to grow the buffer
                                bufferSizeInsufficient = stream.ReadByte() != -1;
                            }
                            else if (currentPos > buffer.Data.Length)
                            {
                                // We defenitely have to grow the buffer
                                bufferSizeInsufficient = true;
                            }

                            if (bufferSizeInsufficient)
                            {
                                var newSize = 0;
                                // We have a content length from server...
                                if (contentLength > 0)
                                {
                                    if (contentLength >= currentPos)
                                    {
                                        newSize = (int)contentLength;
                                        GLog.Info("Downloaded data cannot fit in the given buffer! Resizing buffer to ContentLength and retrying...",
                                            "Old size: " + buffer.Data.Length + " New size: " + newSize);
                                    }
                                    else
                                    {
                                        GLog.Warning("ContentLength is smaller than received content size! ContentLength: " + contentLength + " CurrentPos: " +
                                                     currentPos);
                                    }
                                }
                                if (newSize == 0)
                                {
                                    // Add 1 MB to the current size...
                                    newSize = buffer.Data.Length + 1024 * 1024; // 1mb
                                    GLog.Info("Downloaded data cannot fit in the given buffer! Resizing buffer by 1MB and retrying...",
                                        "Old size: " + buffer.Data.Length + " New size: " + newSize);
                                }

                                buffer.ResizeAndClear(newSize);

                                // This exception type tells the coroutine to restart without
                                // counting a retry.
                                exception = new BufferTooSmallException();
                                dataLength = 0;
                                return null;
                            }

                            // Example: 1.5 MB read of a 6 MB ContentLength gives 0.25; with an
                            // unknown length, the progress fraction stays 0.
                            if (contentLength > 0)
                            {
                                dataProgress = currentPos;
                                normalizedProgress = (float)currentPos / contentLength;
                                Thread.MemoryBarrier();
                            }
                            else
                            {
                                dataProgress = currentPos;
                                normalizedProgress = 0;
                                Thread.MemoryBarrier();
                            }
                        }

                        // Example: ContentLength 6 MB but only 5 MB received means a truncated
                        // body, so the caller retries silently without an exception.
                        if (contentLength > 0 && contentLength != currentPos)
                        {
                            GLog.Info("ContentLength: " + contentLength + " currentPos: " + currentPos);
                            exception = null;
                            silentRetry = true;
                            dataLength = 0;
                            return null;
                        }

                        dataProgress = currentPos;
                        normalizedProgress = 1;
                        Thread.MemoryBarrier();

                        // The buffer is not trimmed; its DataLength and the out length mark the
                        // valid part.
                        buffer.DataLength = currentPos;
                        dataLength = currentPos;
                        exception = null;
                        return buffer.Data;
                    }

                    // Without a StaticBuffer the body is read into a new exact-length array, and
                    // normalizedProgress stays 0 even after completion.
                    var data = ReadFully(stream);
                    dataLength = data.Length;

                    dataProgress = data.Length;
                    normalizedProgress = 0;
                    Thread.MemoryBarrier();

                    exception = null;
                    return data;
                }
            }
            catch (Exception e)
            {
                dataLength = 0;
                exception = e;
                return null;
            }
        }

        /// <summary>
        /// Copies the stream in 16 KB chunks until a read returns 0; an empty stream yields an
        /// empty array.
        /// </summary>
        private static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
