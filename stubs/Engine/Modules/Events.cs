// Stands in for the engine's UnityEngine.Events module: UnityAction delegates and UnityEvent with
// run-time listeners (AddListener/RemoveListener/RemoveAllListeners/Invoke) and the persistent
// listeners a layout sets (a target object, a method name and the int it may pass, serialized, so that a copy made by
// Instantiate keeps them, their target pointed at its clone; called by reflection before the
// run-time ones, a one-argument event's with its argument).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener set up in a layout: the method of the target object it calls.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public bool m_HasIntArgument;
        public int m_IntArgument;
    }

    /// <summary>
    /// Holds the layout's listeners and the run-time ones; an event calls the layout's first, then
    /// the run-time ones in the order they were added.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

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

        /// <summary>Removes the run-time listeners; those of the layout stay.</summary>
        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>Listeners set up in the layout.</summary>
        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        internal void AddPersistentCall(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        internal void AddPersistentCall(Object target, string methodName, int argument)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasIntArgument = true, m_IntArgument = argument });
        }

        /// <summary>Calls the layout's listeners whose target is alive, each a method without arguments or with its int.</summary>
        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null)
                    continue;
                MethodInfo method = call.m_Target.GetType().GetMethod(call.m_MethodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    call.m_HasIntArgument ? new[] { typeof(int) } : Type.EmptyTypes, null);
                if (method == null)
                    continue;
                if (call.m_HasIntArgument)
                    ((UnityAction<int>)Delegate.CreateDelegate(typeof(UnityAction<int>), call.m_Target, method))(call.m_IntArgument);
                else
                    ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.m_Target, method))();
            }
        }

        /// <summary>Calls the layout's listeners of a one-argument event, each a method taking the event's argument.</summary>
        protected void InvokePersistentCalls<T0>(T0 arg0)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null)
                    continue;
                MethodInfo method = call.m_Target.GetType().GetMethod(call.m_MethodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(T0) }, null);
                if (method != null)
                    ((UnityAction<T0>)Delegate.CreateDelegate(typeof(UnityAction<T0>), call.m_Target, method))(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            InvokePersistentCalls();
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
            InvokePersistentCalls(arg0);
            foreach (Delegate call in Listeners())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
