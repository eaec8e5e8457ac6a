/*
 * Logs Apple Watch messages through GLog. Sending only logs the content and skips empty content. A
 * received message is logged and then shown as an alert through the shared AlertManager instance.
 * Initialize and Start do nothing.
 */
using UnityEngine;


using Questland;
using Tornelia.Stone;

public class AppleWatchConnector : MonoBehaviour
{
    public static void Initialize()
    {

    }

    private void Start()
    {
    }

    public static void SendWatchMessage(string content)
    {
        if(string.IsNullOrEmpty(content))
        {
            GLog.Info("APPLE WATCH > empty command, skipping");
            return;
        }
        
        GLog.Info("APPLE WATCH > sending message: ", content);
    }
    
    public void RecievedWatchMessage(string content)
    {
        GLog.Info("APPLE WATCH > recieved message: ", content);
        AlertManager.Instance.ShowUntranslatedAlert("message from apple watch:\n" + content);
    }
}
