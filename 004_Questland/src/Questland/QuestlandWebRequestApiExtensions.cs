using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>Maps the game's choice of web request library to the framework's request kinds.</summary>
	public static class QuestlandWebRequestApiExtensions
	{
		/// <summary>Unity maps to the engine's web requests, BestHTTP to the custom factory, the rest to .NET.</summary>
		public static WebRequestApi ToWebRequestApi(this QuestlandWebRequestApi api)
		{
			switch (api)
			{
				case QuestlandWebRequestApi.Unity:
					return WebRequestApi.UnityWebRequest;
				case QuestlandWebRequestApi.BestHTTP:
					return WebRequestApi.Custom;
				default:
					return WebRequestApi.DotNet;
			}
		}
	}
}
