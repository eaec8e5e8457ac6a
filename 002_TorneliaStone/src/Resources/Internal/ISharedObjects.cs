/*
 * Exposes shared resource state: reload and quit events, an exit flag, the host URI, manager
 * configuration and an internal error hook.
 */
using System;

namespace Tornelia.Stone.Resources.Internal
{
    public interface ISharedObjects
    {
        event EventHandler OnReloadEvent;
        event EventHandler OnApplicationQuitEvent;

        bool HasApplicationExited { get; }

        string HostURI { get; }

        ResourcesManager.Config ResourceManagerConfig { get; }

        void OnInternalError(string message, params object[] description);
    }
}
