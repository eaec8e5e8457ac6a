namespace Questland
{
	public class QLChatPopupBehaviour
	{
	}
}
