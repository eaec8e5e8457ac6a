// Stands in for the game's guard around Firebase start-up. Firebase is not there on this machine,
// so it never becomes safe to use and analytics events stay queued locally.
using System;

namespace Questland
{
    public static class FirebaseSafeguard
    {
        /// <summary>
        /// Calls back once with whether Firebase may be used; here at once, with false.
        /// </summary>
        public static void ExecuteWhenInitialized(Action<bool> onInitialized)
        {
            onInitialized?.Invoke(false);
        }
    }
}
