// Stands in for the engine editor's UnityEditor.Events.UnityEventTools, with which a layout is made:
// AddPersistentListener sets a listener on an event as the layout keeps it (the call's target
// object and method name, and the int argument it may pass), so copies of the layout keep it too.
using System;
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        /// <summary>The call's target must be an engine object, its method one of that object's.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            UnityEngine.Object target = call.Target as UnityEngine.Object;
            if (target == null || call.Method.IsStatic)
                throw new ArgumentException("Could not register listener " + call.Method.Name + ": its target is no UnityEngine.Object.");
            unityEvent.AddPersistentCall(target, call.Method.Name);
        }

        /// <summary>A one-argument event's listener, a method of the target taking the event's argument.</summary>
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            UnityEngine.Object target = call.Target as UnityEngine.Object;
            if (target == null || call.Method.IsStatic)
                throw new ArgumentException("Could not register listener " + call.Method.Name + ": its target is no UnityEngine.Object.");
            unityEvent.AddPersistentCall(target, call.Method.Name);
        }

        /// <summary>A listener whose method takes the int argument the layout gives it.</summary>
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            UnityEngine.Object target = call.Target as UnityEngine.Object;
            if (target == null || call.Method.IsStatic)
                throw new ArgumentException("Could not register listener " + call.Method.Name + ": its target is no UnityEngine.Object.");
            unityEvent.AddPersistentCall(target, call.Method.Name, argument);
        }
    }
}
