using System;

namespace Tornelia.Stone.Threading
{
    /// <summary>
    /// Moves work between threads; queued work only runs when TickOnMainThread is called.
    /// </summary>
    public interface IDispatcherImpl
    {
        bool IsMainThread { get; }
        /// <summary>
        /// onFinish receives the value returned by the action.
        /// </summary>
        void InvokeAsync(Func<object> action, Action<object> onFinish);
        void InvokeAsync(Action action);
        void Invoke(Func<object> action, Action<object> onFinish);
        void Invoke(Action action);

        /// <summary>
        /// Call this method on main thread every frame to supply multithreading.
        /// </summary>
        void TickOnMainThread();
    }
}
