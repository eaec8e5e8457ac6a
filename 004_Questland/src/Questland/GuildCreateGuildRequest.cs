namespace Questland
{
	public class GuildCreateGuildRequest
	{
	}
}
