namespace Questland
{
	public class GuildGetGuildStatsRequest
	{
	}
}
