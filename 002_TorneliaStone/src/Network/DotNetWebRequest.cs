/*
 * Sends one HTTP request through a single shared HttpClient and records the status, response
 * headers and whole body on the request object. Send starts Run through a Future only once. Run
 * builds the message from RequestHeaders and the form, streams the body into memory while counting
 * bytes for Progress, and sets IsDone last, even when it throws. Callers read the result through
 * GetDownloadedData, GetDownloadedText and GetResponseHeader. Dispose cancels a request that is
 * still in flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Tornelia.Stone.Threading;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// A request sent with the runtime's HTTP client on a worker thread. A status outside
	/// 200..299 counts as failed, with the status text as the error.
	/// </summary>
	internal class DotNetWebRequest : IWebRequest
	{
		/// <summary>
		/// Shared by every request. Cookies are off, so no cookie state carries from one request to
		/// another.
		/// </summary>
		private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

		private readonly TimeSpan _timeout;
		private readonly bool _sendCompressHeader;
		private readonly Future<IWebRequest> _future = new Future<IWebRequest>();
		/// <summary>
		/// Case-insensitive, so GetResponseHeader("content-length") finds a header sent as
		/// Content-Length.
		/// </summary>
		private readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private byte[] _data;
		/// <summary>
		/// Body length from Content-Length, or -1 when the server gives none. It is written by Run
		/// and read by Progress, hence the Interlocked calls.
		/// </summary>
		private long _expected;
		private long _received;
		private CancellationTokenSource _cancel;

		public string Uri { get; }
		public WebRequestMethod Method { get; }
		public StoneWWWForm Form { get; }
		public Dictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
		public bool IsDone { get; private set; }
		public bool HasFailed { get; private set; }
		public string Error { get; private set; }
		public long ResponseCode { get; private set; }

		public float Progress
		{
			get
			{
				if (IsDone)
					return 1f;
				var expected = Interlocked.Read(ref _expected);
				// Example: 40000 of 160000 bytes gives 0.25. With no known length Progress stays 0
				// until IsDone makes it 1.
				return expected > 0 ? (float)Interlocked.Read(ref _received) / expected : 0f;
			}
		}

		public DotNetWebRequest(WebRequestMethod method, string uri, StoneWWWForm form, TimeSpan timeout, bool sendCompressHeader)
		{
			Method = method;
			Uri = uri;
			Form = form;
			_timeout = timeout;
			_sendCompressHeader = sendCompressHeader;
		}

		public void SetRequestHeader(string name, string value)
		{
			RequestHeaders[name] = value;
		}

		public string GetRequestHeader(string name)
		{
			RequestHeaders.TryGetValue(name, out var value);
			return value;
		}

		public string GetResponseHeader(string name)
		{
			_responseHeaders.TryGetValue(name, out var value);
			return value;
		}

		public IFuture<IWebRequest> Send()
		{
			// A second call returns the same future without sending again.
			if (_cancel != null)
				return _future;
			// The token source cancels itself once the timeout passes, so the limit covers the
			// whole request, including the body read.
			_cancel = new CancellationTokenSource(_timeout);
			return _future.Process(() =>
			{
				Run();
				return this;
			});
		}

		private void Run()
		{
			try
			{
				using (var message = new HttpRequestMessage(ToHttpMethod(Method), Uri))
				{
					foreach (var header in RequestHeaders)
						message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					if (_sendCompressHeader)
						message.Headers.TryAddWithoutValidation("Accept-Encoding", "gzip");
					// GET requests never carry a body. A form with binary data goes as multipart;
					// any other form goes as URL-encoded text.
					if (Form != null && Method != WebRequestMethod.Get)
						message.Content = Form.HasBinaryData ? Form.ToMultipart() : new StringContent(Form.ToUrlEncoded(), Encoding.UTF8, StoneWWWForm.CONTENT_TYPE);

					// ResponseHeadersRead returns as soon as the headers arrive, so the body can
					// be read in chunks below and counted for Progress.
					using (var response = Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _cancel.Token).GetAwaiter().GetResult())
					{
						ResponseCode = (long)response.StatusCode;
						foreach (var header in response.Headers)
							_responseHeaders[header.Key] = string.Join(",", header.Value);
						foreach (var header in response.Content.Headers)
							_responseHeaders[header.Key] = string.Join(",", header.Value);
						Interlocked.Exchange(ref _expected, response.Content.Headers.ContentLength ?? -1);

						using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
						using (var memory = new MemoryStream())
						{
							var buffer = new byte[16 * 1024];
							int read;
							// Reads 16 KB at a time and adds each chunk to _received before
							// reading the next, so Progress rises during the download.
							while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
							{
								memory.Write(buffer, 0, read);
								Interlocked.Add(ref _received, read);
							}
							_data = memory.ToArray();
						}

						// The body is kept even for a failing status, so callers can still read
						// it. In that case Error becomes, for example, "404 Not Found".
						if (!response.IsSuccessStatusCode)
						{
							HasFailed = true;
							Error = ResponseCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				HasFailed = true;
				// Cancellation by the timeout surfaces as an OperationCanceledException and is
				// reported as a timeout. Any other exception keeps its own message.
				Error = e is OperationCanceledException ? "Request timeout" : e.Message;
				// A failed TLS handshake reports the code the game's network settings read as one.
				if (e is HttpRequestException http && http.HttpRequestError == HttpRequestError.SecureConnectionError)
					ResponseCode = -1202;
			}
			finally
			{
				// In finally, so IsDone is true after every path through Run, including an
				// exception.
				IsDone = true;
			}
		}

		private static HttpMethod ToHttpMethod(WebRequestMethod method)
		{
			switch (method)
			{
				case WebRequestMethod.Post: return HttpMethod.Post;
				case WebRequestMethod.Put: return HttpMethod.Put;
				case WebRequestMethod.Delete: return HttpMethod.Delete;
				case WebRequestMethod.Head: return HttpMethod.Head;
				// Any other method value is sent as GET.
				default: return HttpMethod.Get;
			}
		}

		public byte[] GetDownloadedData()
		{
			return _data;
		}

		public string GetDownloadedText()
		{
			return _data == null ? null : Encoding.UTF8.GetString(_data);
		}

		public void Dispose()
		{
			// Cancels only a request that is still running, so a finished request's data stays
			// readable.
			if (_cancel != null && !IsDone)
				_cancel.Cancel();
		}
	}
}
