// Stands in for the game's bridge to the Android platform plugin. This machine is no Android
// device, so Google Play services are never there.
namespace Questland
{
    public static class AndroidExtensions
    {
        /// <summary>
        /// Whether Google Play services can be used; false off Android, so notifications and
        /// analytics take their stand-in implementations.
        /// </summary>
        public static bool IsPlayServicesAvailable()
        {
            return false;
        }
    }
}
