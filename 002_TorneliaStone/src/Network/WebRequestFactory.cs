using System;
using System.Collections.Generic;

namespace Tornelia.Stone.Network
{
	/// <summary>
	/// Makes the requests of the whole program. The engine's HTTP stack is not part of this
	/// build, so UnityWebRequest is served by the runtime's client too; Custom uses the factory
	/// method the game sets and falls back to the runtime's client while none is set.
	/// </summary>
	public class WebRequestFactory : IWebRequestFactory
	{
		public delegate IWebRequest CustomFactoryMethod(WebRequestMethod method, string uri, StoneWWWForm form, bool useDynamicTimeouts);

		public static WebRequestFactory Default { get; } = new WebRequestFactory();

		private readonly HashSet<string> _miscRequests = new HashSet<string>();

		public WebRequestApi CurrentApi { get; set; } = WebRequestApi.DotNet;

		public int MaxAliveConnections { get; set; } = 8;

		public bool SendCompressHeader { get; set; } = true;

		public WebTimeout Timeout { get; set; } = new WebTimeout();

		public CustomFactoryMethod CustomWebRequestFactoryMethod { get; set; }

		public IWebRequest Create(WebRequestMethod method, string uri, StoneWWWForm form = null, bool useDynamicTimeouts = false)
		{
			return Create(method, uri, CurrentApi, form, useDynamicTimeouts);
		}

		public IWebRequest Create(WebRequestMethod method, string uri, WebRequestApi webRequestApi, StoneWWWForm form = null, bool useDynamicTimeouts = false)
		{
			if (string.IsNullOrEmpty(uri))
				throw new ArgumentException("uri cannot be empty", nameof(uri));
			if (webRequestApi == WebRequestApi.Custom && CustomWebRequestFactoryMethod != null)
				return CustomWebRequestFactoryMethod(method, uri, form, useDynamicTimeouts);
			return new DotNetWebRequest(method, uri, form, Timeout.GetTotal(useDynamicTimeouts), SendCompressHeader);
		}

		/// <summary>
		/// Requests made outside this factory (raw downloads) are counted here, so the number of
		/// open connections can be read in one place.
		/// </summary>
		public void OnMiscRequestCreated(string uri)
		{
			lock (_miscRequests)
				_miscRequests.Add(uri);
		}

		public void OnMiscRequestDestroyed(string uri)
		{
			lock (_miscRequests)
				_miscRequests.Remove(uri);
		}

		public int MiscRequestsCount
		{
			get { lock (_miscRequests) return _miscRequests.Count; }
		}
	}
}
