namespace Questland
{
	public class GuildEditGuildRequest
	{
	}
}
