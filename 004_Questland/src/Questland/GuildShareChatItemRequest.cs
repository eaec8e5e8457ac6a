namespace Questland
{
	public class GuildShareChatItemRequest
	{
	}
}
