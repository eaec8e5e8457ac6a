// Stand-in for Firebase.Analytics: nothing is sent anywhere; each call is written to the log
// through UnityEngine.Debug.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    /// <summary>One named value attached to an analytics event.</summary>
    public class Parameter
    {
        public Parameter(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; }

        internal object Value { get; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    public static class FirebaseAnalytics
    {
        static void Write(string text)
        {
            Debug.Log("[analytics] " + text);
        }

        /// <summary>
        /// Only logs the flag: later calls keep writing to the log after false, whereas Firebase
        /// stops collecting once collection is disabled.
        /// </summary>
        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            Write("collection enabled: " + enabled);
        }

        public static void SetUserId(string userId)
        {
            Write("user id: " + userId);
        }

        public static void SetUserProperty(string name, string property)
        {
            Write("user property " + name + "=" + property);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Write("screen " + screenName + " (" + screenClass + ")");
        }

        /// <summary>
        /// Names are written as given, unlike Firebase, which checks event names and drops invalid
        /// ones.
        /// </summary>
        public static void LogEvent(string name)
        {
            Write("event " + name);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Write("event " + name + " " + parameterName + "=" + parameterValue);
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            Write("event " + name + " " + parameterName + "=" + parameterValue);
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            Write("event " + name + " " + parameterName + "=" + parameterValue);
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            Write("event " + name + " " + parameterName + "=" + parameterValue);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Write("event " + name + " " + string.Join(", ", (parameters ?? new Parameter[0]).Select(p => p.ToString())));
        }
    }
}
