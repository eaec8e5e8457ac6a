/*
 * A Unity component that initializes the support layer on Awake, keeps the unread message count it
 * receives as text, and raises a game event on each callback.
 */
namespace Questland
{
	using UnityEngine;

	public class QLHelpshiftBehaviour : MonoBehaviour
	{
		public static QLHelpshiftBehaviour Instance { get; private set; }
		public int UnreadMessagesCount { get; private set; }

		public void Awake()
		{
			Instance = this;
			QLHelpshift.Initialize();
		}

		public void didReceiveUnreadMessagesCount(string count)
		{
			int result;

			// Non-numeric text keeps the previous count, yet the event below still fires.
			if (int.TryParse(count, out result))
			{
				UnreadMessagesCount = result;
			}

			GameMaster.Events.Rise(GameEventType.HelpshiftUnreadMessagesCountChanged);
		}

		public void helpshiftSessionEnded()
		{
			QLHelpshift.Instance.Refresh();
		}
	}
}
