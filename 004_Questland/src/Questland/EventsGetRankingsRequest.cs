using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Fetches the rankings of the running event's sub-events.
	/// </summary>
	public class EventsGetRankingsRequest : HTTPRequest
	{
		public EventsGetRankingsRequest() : base(true)
		{
			WaitForServerResponse = true;
		}

		public override string URL()
		{
			return "events/getrankings/";
		}
	}
}
