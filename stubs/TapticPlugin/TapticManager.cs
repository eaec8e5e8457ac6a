// Stand-in for TapticPlugin.TapticManager, the haptic feedback plugin: there is no vibration
// motor here, so every call does nothing.
namespace TapticPlugin
{
    public enum ImpactFeedback
    {
        Light,
        Midium,
        Heavy,
    }

    public static class TapticManager
    {
        public static void Impact(ImpactFeedback feedback)
        {
        }

        public static void Selection()
        {
        }
    }
}
