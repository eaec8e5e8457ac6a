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

    public class Debug
    {
        static readonly object consoleLock = new object();

        static void Emit(LogType type, string message, string stackTrace)
        {
            lock (consoleLock)
            {
                if (type == LogType.Log) Console.Out.WriteLine(message);
                else Console.Error.WriteLine("[" + type + "] " + message);
                // As the engine's player log, an exception is followed by where it was thrown.
                if (type == LogType.Exception && stackTrace.Length > 0) Console.Error.WriteLine(stackTrace);
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        static void Write(LogType type, object message)
        {
            Emit(type, message == null ? "Null" : message.ToString(), new StackTrace(2, false).ToString());
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        /// <summary>
        /// The context argument is dropped here, while in Unity it names the object that the editor
        /// console highlights when the entry is selected.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }
    }
}
