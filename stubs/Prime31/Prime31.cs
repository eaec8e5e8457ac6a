// Stand-in for the Prime31 mobile plugins. P31.Device reports the engine's device identifier;
// P31RestKit and Prime31 are imported by the code but none of their members is called, so each
// holds only its namespace's main class.
namespace P31
{
    public static class Device
    {
        public static string ID
        {
            get { return UnityEngine.SystemInfo.deviceUniqueIdentifier; }
        }
    }
}

namespace P31RestKit
{
    /// <summary>The REST client kit's base; no member of it is used.</summary>
    public class P31RestKit
    {
    }
}

namespace Prime31
{
    /// <summary>The plugins' prefs helper; no member of it is used.</summary>
    public static class P31Prefs
    {
    }
}
