namespace Questland
{
	public class GuildSearchGuildRequest
	{
	}
}
