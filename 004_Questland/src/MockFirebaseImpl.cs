/*
 * Implements the analytics interface with empty methods, so every call is ignored and nothing is
 * queued or sent. The two limit properties only store whatever values are assigned; nothing in
 * this class reads them.
 */
using Questland;
using Firebase.Analytics;

public class MockFirebaseImpl : IQLFirebaseAnalytics
{
    public int MaxEventsPerSecond { get; set; }
    public int MaxEventsQueueLength { get; set; }

    public void SetUserId(string userId) { }

    public void LogEvent(string name) { }

    public void LogEvent(string name, string parameterName, string parameterValue) { }

    public void LogEvent(string name, string parameterName, double parameterValue) { }

    public void LogEvent(string name, string parameterName, int parameterValue) { }

    public void LogEvent(string name, string parameterName, long parameterValue) { }

    public void LogEvent(string name, params Parameter[] parameters) { }

    public void SetCurrentScreen(string screenName, string screenClass) { }

    public void SetUserProperty(string name, string property) { }
}
