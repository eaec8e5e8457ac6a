/*
 * Defines a resource-cleaning service with an optional completion callback and force flags.
 */
using System;

namespace Questland
{
    public interface IResourceCleaner
    {
        void Clean(Action onFinished = null, bool isFromScreenSwitch = false, bool force = false, bool forceResourcesUnload = false);
        void ResetWaitTime();
    }
}
