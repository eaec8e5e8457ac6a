namespace Questland
{
	public class EventsGetRankingsRequest
	{
	}
}
