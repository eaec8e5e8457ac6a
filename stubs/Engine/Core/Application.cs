// Stand-in for the engine's UnityEngine.Application: the running program's platform (its host may set it), folders
// (under GAME_DATA_DIR, else a folder in the system temp folder), version and log event.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        static string root;

        // The thread the frame loop runs on (set by its first frame).
        internal static int MainThreadId = -1;

        // Every log line goes to logMessageReceivedThreaded; only those of the loop's thread go to
        // logMessageReceived, as in the engine.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            if (threaded != null) threaded(condition, stackTrace, type);
            if (MainThreadId >= 0 && System.Threading.Thread.CurrentThread.ManagedThreadId != MainThreadId) return;
            LogCallback main = logMessageReceived;
            if (main != null) main(condition, stackTrace, type);
        }

        // The folder all data of the running program goes under.
        internal static string RootFolder
        {
            get
            {
                if (root == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    root = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "game-data") : env;
                    Directory.CreateDirectory(root);
                }
                return root;
            }
        }

        static string Sub(string name)
        {
            string p = Path.Combine(RootFolder, name);
            Directory.CreateDirectory(p);
            return p;
        }

        public static string persistentDataPath { get { return Sub("persistent"); } }
        public static string dataPath { get { return Sub("data"); } }
        public static string streamingAssetsPath { get { return Sub("streaming"); } }

        /// <summary>The platform the program runs as: this machine's, unless its host sets another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string identifier
        {
            get { return "local.game.client"; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
