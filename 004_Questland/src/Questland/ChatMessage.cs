namespace Questland
{
	public class ChatMessage
	{
	}
}
