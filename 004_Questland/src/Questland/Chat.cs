namespace Questland
{
	public class Chat
	{
	}
}
