using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Fetches the running event with its sub-events, so the event panel can tell whether an event
	/// is active and started.
	/// </summary>
	public class EventsListSubeventRequest : HTTPRequest
	{
		public EventsListSubeventRequest()
		{
			WaitForServerResponse = true;
		}

		public override string URL()
		{
			return "events/listsubevent/";
		}
	}
}
