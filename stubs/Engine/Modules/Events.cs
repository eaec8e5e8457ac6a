// Stands in for the engine's UnityEngine.Events module: UnityAction delegates and UnityEvent with
// run-time listeners (AddListener/RemoveListener/RemoveAllListeners/Invoke).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Holds run-time listeners and calls them in the order they were added.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added in code are not copied when the object is instantiated, as in the engine.
        [NonSerialized]
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
                _listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            int index = _listeners.LastIndexOf(call);
            if (index >= 0)
                _listeners.RemoveAt(index);
        }

        /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
        protected Delegate[] Listeners()
        {
            return _listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>Listeners set up in the editor; none exist here, only those added in code.</summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate call in Listeners())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Listeners())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
