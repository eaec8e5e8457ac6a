// Stand-in for the engine's UnityEngine.Debug: log lines go to the console and to
// Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    // Writes log lines to the console.
    sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Debug.Emit(logType, message, new StackTrace(2, false).ToString());
        }

        public void LogException(Exception exception, Object context)
        {
            Debug.Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }

        public bool IsLogTypeAllowed(LogType logType)
        {
            return logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Text(message));
        }

        public void Log(object message) { Log(LogType.Log, message); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag + ": " + Text(message)); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag + ": " + Text(message)); }
        public void LogException(Exception exception) { if (logEnabled) logHandler.LogException(exception, null); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public class Debug
    {
        static readonly ILogger defaultLogger = new Logger(new ConsoleLogHandler());

        public static ILogger unityLogger
        {
            get { return defaultLogger; }
        }

        public static bool isDebugBuild
        {
            get { return true; }
        }

        static readonly object consoleLock = new object();

        internal static void Emit(LogType type, string message, string stackTrace)
        {
            lock (consoleLock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(message);
                else Console.Error.WriteLine("[" + type + "] " + message);
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { defaultLogger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { defaultLogger.Log(LogType.Log, message); }
        public static void LogWarning(object message) { defaultLogger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { defaultLogger.Log(LogType.Warning, message); }
        public static void LogError(object message) { defaultLogger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { defaultLogger.Log(LogType.Error, message); }
        public static void LogException(Exception exception) { defaultLogger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { defaultLogger.LogException(exception, context); }
        public static void LogFormat(string format, params object[] args) { defaultLogger.LogFormat(LogType.Log, null, format, args); }
        public static void LogFormat(Object context, string format, params object[] args) { defaultLogger.LogFormat(LogType.Log, context, format, args); }
        public static void LogWarningFormat(string format, params object[] args) { defaultLogger.LogFormat(LogType.Warning, null, format, args); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { defaultLogger.LogFormat(LogType.Warning, context, format, args); }
        public static void LogErrorFormat(string format, params object[] args) { defaultLogger.LogFormat(LogType.Error, null, format, args); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { defaultLogger.LogFormat(LogType.Error, context, format, args); }
        public static void LogAssertion(object message) { defaultLogger.Log(LogType.Assert, message); }

        public static void Assert(bool condition)
        {
            if (!condition) defaultLogger.Log(LogType.Assert, "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) defaultLogger.Log(LogType.Assert, message);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition) defaultLogger.Log(LogType.Assert, message);
        }

        public static void Break()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
