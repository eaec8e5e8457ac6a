/*
 * Opens the chat popup with no argument when OpenChat is invoked.
 */
using UnityEngine;

namespace Questland
{
	public class QLChatButton : MonoBehaviour
	{
		public void OpenChat()
		{
			PopupManager.Instance.ShowPopup(PopupType.Chat, null);
		}
	}
}
