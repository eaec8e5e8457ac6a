/*
 * Factory for IWebRequest objects built from a method and URI, with an optional form, an explicit
 * API and dynamic timeouts, and it exposes its connection, compression-header and timeout
 * settings.
 */
namespace Tornelia.Stone.Network
{
	public interface IWebRequestFactory
	{
		WebRequestApi CurrentApi { get; }

		int MaxAliveConnections { get; }

		bool SendCompressHeader { get; }

		WebTimeout Timeout { get; }

		IWebRequest Create(WebRequestMethod method, string uri, StoneWWWForm form = null, bool useDynamicTimeouts = false);

		IWebRequest Create(WebRequestMethod method, string uri, WebRequestApi webRequestApi, StoneWWWForm form = null, bool useDynamicTimeouts = false);
	}
}
