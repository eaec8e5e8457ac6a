namespace Questland
{
	public class PrivateChatMessage
	{
	}
}
