/*
 * Attaches a component to a Unity object's GameObject that runs registered callbacks when that
 * object is disabled or destroyed; TweenBase uses it to stop a tween whose target goes away.
 * AddToObject finds or adds the guard and stores callbacks keyed by the target object. Reset
 * removes one target's callbacks and switches the guard off once none remain. The OnDisable and
 * OnDestroy messages each invoke, then clear, their own dictionary.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    /// <summary>
    /// Assign callback to short-living Unity object. If object is destroyed also call the callback.
    /// Use to remove a tween from the update list, when object is destroyed.
    /// </summary>
    public class DestroyActionGuard : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the target passed to AddToObject, so a second registration for the same target
        /// replaces the earlier action rather than adding another.
        /// </summary>
        private readonly Dictionary<object, Action> _onDestroyActions = new Dictionary<object, Action>();
        private readonly Dictionary<object, Action> _onDisableActions = new Dictionary<object, Action>();
        
        public DestroyActionGuard()
        {
            
        }
        
        protected void OnDestroy()
        {
            foreach (var kvp in _onDestroyActions.Each())
            {
                kvp.Value.Invoke();
            }
            
            _onDestroyActions.Clear();
        }

        /// <summary>
        /// Disable actions are one-shot: they are cleared after a disable, while destroy actions
        /// stay registered until OnDestroy.
        /// </summary>
        protected void OnDisable()
        {
            foreach (var kvp in _onDisableActions.Each())
            {
                kvp.Value.Invoke();
            }
            
            _onDisableActions.Clear();
        }

        public static DestroyActionGuard AddToObject(object target, Action onDestroyAction, Action onDisableAction = null)
        {
            // Returns null when there is nothing to register; TweenBase then keeps no guard.
            if (target == null || onDestroyAction == null && onDisableAction == null) return null;
            
            // Only a GameObject, a Transform or a MonoBehaviour resolves to a GameObject; any
            // other target, such as a Material or a delegate, leaves gameObject null, so the
            // method returns null.
            var gameObject = target as GameObject;
            if (gameObject == null)
            {
                var transform = target as Transform;
                if (transform != null)
                    gameObject = transform.gameObject;
                else
                {
                    var monoBehaviour = target as MonoBehaviour;
                    if (monoBehaviour != null)
                        gameObject = monoBehaviour.gameObject;
                }
            }

            DestroyActionGuard guard = null;
            
            if (gameObject != null) guard = gameObject.GetComponent<DestroyActionGuard>();
            if (gameObject != null && guard == null) guard = gameObject.AddComponent<DestroyActionGuard>();
            
            if (guard == null) return null;
            
            // Reset switches an emptied guard off, so a reused guard is re-enabled here; Unity
            // sends OnDisable only to enabled components.
            guard.enabled = true;

            if (onDestroyAction != null) guard._onDestroyActions[target] = onDestroyAction;
            if (onDisableAction != null) guard._onDisableActions[target] = onDisableAction;

            return guard;
        }

        public void Reset(object target)
        {
            _onDestroyActions.Remove(target);
            _onDisableActions.Remove(target);
            
            // Setting enabled to false itself raises OnDisable, which does nothing here because
            // both dictionaries are already empty.
            if (_onDestroyActions.Count <= 0 && _onDisableActions.Count <= 0) enabled = false;
        }
    }
}
