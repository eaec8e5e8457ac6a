using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// Opens community links; an empty URL is logged and ignored.
    /// </summary>
    public class QLCommunityPopupBehaviour : GenericPopupBehaviour
    {
        public void OnClickButton(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                GLog.Warning("null or empty community url");
                return;
            }

            Application.OpenURL(url);
        }

        /// <summary>
        /// Android and other platforms get different deep link formats for the same page.
        /// </summary>
        public void OnOpenFbButton()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL("fb://page/100000000000000?referrer=app_link");
            }
            else
            {
                Application.OpenURL("fb://page/?id=100000000000000");
            }
        }
    }
}
