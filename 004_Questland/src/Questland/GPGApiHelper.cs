/*
 * Checks whether Google Play services can be used on the device by calling the Android
 * GoogleApiAvailability singleton through Unity's Java bridge. The Java class, its singleton
 * instance, the UnityPlayer class and the current activity are each fetched lazily on first use
 * and kept in fields, so later checks reuse the same handles.
 */
using UnityEngine;

namespace Questland
{
    public class GPGApiHelper
    {
        private const string GOOGLE_API_AVAILABILITY_CLASSNAME = "com.google.android.gms.common.GoogleApiAvailability";

        private AndroidJavaClass _javaClassInstance;
        private AndroidJavaObject _javaObjectInstance;

        private AndroidJavaClass _unityPlayerClass;
        private AndroidJavaObject _activity;

        private AndroidJavaClass ClassInstance
        {
            get
            {
                return _javaClassInstance ?? (_javaClassInstance = new AndroidJavaClass(GOOGLE_API_AVAILABILITY_CLASSNAME));
            }
        }

        private AndroidJavaObject JavaObject
        {
            get
            {
                if (ClassInstance == null)
                {
                    GLog.Warning("Class instance == null");
                    return null;
                }
                // getInstance is a static call on the class fetched above; a null result is stored
                // as null, so the next access tries again.
                return _javaObjectInstance ?? (_javaObjectInstance = ClassInstance.CallStatic<AndroidJavaObject>("getInstance"));
            }
        }

        private AndroidJavaClass UnityPlayerClass
        {
            get 
            {
                return _unityPlayerClass ?? (_unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"));
            }
        }

        private AndroidJavaObject Activity
        {
            get
            {
                return _activity ?? (_activity = UnityPlayerClass?.GetStatic<AndroidJavaObject>("currentActivity"));
            }
        }

        public bool IsPlayServicesAvailable()
        {
            // The Java bridge exists only on Android, so other platforms report false before any
            // Java object is created.
            if (Application.platform != RuntimePlatform.Android)
            {
                return false;
            }
            if (Activity == null)
            {
                return false;
            }
            if (JavaObject == null)
            {
                return false;
            }
            // The current activity is passed as the context that Play services checks against.
            int responseCode = JavaObject.Call<int>("isGooglePlayServicesAvailable", Activity);

            // Only a response code of zero counts as available; any other code yields false.
            return responseCode == 0;
        }
    }
}
