// Stand-in for the Prime31 mobile plugins. P31.Device reports this machine as the device;
// P31RestKit and Prime31 are imported by the code but none of their members is called, so each
// holds only its namespace's main class.
using System;

namespace P31
{
    public static class Device
    {
        /// <summary>This machine's name stands for the device identifier.</summary>
        public static string ID
        {
            get { return Environment.MachineName; }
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
