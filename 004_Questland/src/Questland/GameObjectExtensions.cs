/*
 * Builds a dot-separated path from the scene root down to the target. For root "UI" with child
 * "Panel", the loop makes "Panel." and then "UI.Panel.", and the trim leaves "UI.Panel"; null or
 * Destroyed() input gives an empty string.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public static class GameObjectExtensions
    {
        public static string GetHierarchy(this GameObject target)
        {
            if (target == null || target.Destroyed())
                return string.Empty;

            var result = string.Empty;
            var curr = target.transform;
            while (curr != null)
            {
                result = curr.name + "." + result; 
                curr = curr.transform.parent;
            }

            return result.TrimEnd('.');
        }
    }
}
