namespace Questland
{
	public class GuildGetGuildRequest
	{
	}
}
