/*
 * Wraps Firebase Analytics logging behind an interface: user ID, current screen, user properties,
 * and events with no parameter, one typed parameter or several.
 */
using Firebase.Analytics;

namespace Questland
{
    public interface IQLFirebaseAnalytics
    {
        int MaxEventsPerSecond { get; set; }

        int MaxEventsQueueLength { get; set; }

        void SetUserId(string userId);

        void LogEvent(string name);

        void LogEvent(string name, string parameterName, string parameterValue);

        void LogEvent(string name, string parameterName, double parameterValue);

        void LogEvent(string name, string parameterName, int parameterValue);

        void LogEvent(string name, string parameterName, long parameterValue);

        /// <summary>
        /// The params overload accepts any number of Firebase Parameter objects, including none.
        /// </summary>
        void LogEvent(string name, params Parameter[] parameters);

        void SetCurrentScreen(string screenName, string screenClass);

        void SetUserProperty(string name, string property);
    }
}
