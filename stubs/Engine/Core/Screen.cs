// Stand-in for the engine's UnityEngine.Screen: the size and settings of the (absent) display.
namespace UnityEngine
{
    public sealed class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
