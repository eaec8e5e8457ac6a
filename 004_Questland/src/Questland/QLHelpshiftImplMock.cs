/*
 * Implements the support interface without the SDK: each call only logs with a [MOCK] tag and
 * nothing opens, and the unread count is always 0.
 */
using Tornelia.Stone;
namespace Questland
{
	public class QLHelpshiftImplMock : QLHelpshiftAPI
	{
		public QLHelpshiftImplMock()
		{
		}
		

		// QLHelpshiftAPI

		public void Initialize()
		{
			Log("Initialize");
		}

		public void ShowFAQ()
		{
			Log("Show FAQ");
		}

		public void ShowFAQSection(string sectionId)
		{
			Log("Show FAQ, section: " + sectionId);
		}

		public int GetUnreadMessagesCount()
		{
			return 0;
		}

		public void Refresh()
		{
			Log("Refresh");
		}
		
		private void Log(string message)
		{
			GLog.Info("[Helpshift][MOCK] " + message);
		}
	}
}
