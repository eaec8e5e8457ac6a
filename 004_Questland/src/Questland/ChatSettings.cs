namespace Questland
{
	public class ChatSettings
	{
	}
}
