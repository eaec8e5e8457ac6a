// Stand-in for Helpshift.HelpshiftSdk, the support desk client: no desk is reached, so no FAQ
// or conversation is shown and no unread count ever arrives; requests are written to the log.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk _instance;

        HelpshiftSdk()
        {
        }

        public static HelpshiftSdk getInstance()
        {
            return _instance ?? (_instance = new HelpshiftSdk());
        }

        public void install()
        {
        }

        public void registerDelegates()
        {
        }

        public void requestUnreadMessagesCount(bool isAsync)
        {
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
            Debug.Log("[support desk] FAQs requested; no support desk is available.");
        }

        public void showFAQSection(string sectionPublishId, Dictionary<string, object> configMap)
        {
            Debug.Log("[support desk] FAQ section " + sectionPublishId + " requested; no support desk is available.");
        }

        public void updateMetaData(Dictionary<string, object> metaData)
        {
        }

        public void setNameAndEmail(string userName, string email)
        {
        }
    }
}
