/*
 * Walks toCheck and then its base classes, comparing each one's open generic definition with
 * generic; toCheck itself can match, and interfaces are never checked.
 */
using System;
using UnityEngine;

namespace Tornelia.Stone.Utils {
    public class Check
    {
        public static bool IsSubclassOfRawGeneric(Type generic, Type toCheck) {
            while (toCheck != null && toCheck != typeof(object)) {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur) {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
