using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// The game's requests made through the BestHTTP library. That library is not part of this
	/// build, so its factory method hands out the framework's .NET requests, and there is no
	/// library state to pump each frame.
	/// </summary>
	public static class QuestlandBestHTTP
	{
		public static IWebRequest CreateWebRequestBestHTTP(WebRequestMethod method, string uri, StoneWWWForm form, bool useDynamicTimeouts)
		{
			return WebRequestFactory.Default.Create(method, uri, WebRequestApi.DotNet, form, useDynamicTimeouts);
		}

		public static void Update()
		{
		}
	}
}
