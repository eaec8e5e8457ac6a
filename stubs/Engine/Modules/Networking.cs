// Stands in for the engine's UnityEngine.Networking web requests: a request is sent through .NET's
// HttpClient to the address given (a file:// address is read from disk, as the engine does) and
// finishes in the background; the operation a coroutine yields on is done once the answer is in.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        /// <summary>The bytes received; null until the request has succeeded.</summary>
        public byte[] data { get; internal set; }
    }

    /// <summary>The operation of one sent request; done when the answer (or the failure) is in.</summary>
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
        }

        public override bool isDone
        {
            get
            {
                if (!base.isDone && _request.TryComplete())
                    Finish();
                return base.isDone;
            }
        }
    }

    public class UnityWebRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _url;
        private readonly string _method;
        private Task<byte[]> _task;
        private UnityWebRequestAsyncOperation _operation;

        private UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
        }

        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                return _operation;
            _operation = new UnityWebRequestAsyncOperation(this);
            _task = Fetch(_url, _method);
            return _operation;
        }

        private static async Task<byte[]> Fetch(string address, string verb)
        {
            var uri = new Uri(address);
            if (uri.IsFile)
                return await File.ReadAllBytesAsync(uri.LocalPath).ConfigureAwait(false);
            using (var message = new HttpRequestMessage(new HttpMethod(verb), uri))
            using (HttpResponseMessage response = await Client.SendAsync(message).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        /// <summary>Hands the answer to the download handler once the background work is over;
        /// a failed request leaves the handler's data null.</summary>
        internal bool TryComplete()
        {
            if (_task == null || !_task.IsCompleted)
                return false;
            if (_task.Status == TaskStatus.RanToCompletion && downloadHandler != null)
                downloadHandler.data = _task.Result;
            return true;
        }
    }
}
