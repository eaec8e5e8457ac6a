/*
 * Compares two vectors component by component, passing x, y and z separately to GMath.AlmostEquals
 * with a tolerance of 0.001.
 */
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public static class VectorExtensions
    {
        public static bool AlmostEqual(this Vector3 vec, Vector3 toCheck)
        {
            return GMath.AlmostEquals(vec.x, toCheck.x, 0.001f) && GMath.AlmostEquals(vec.y, toCheck.y, 0.001f) && GMath.AlmostEquals(vec.z, toCheck.z, 0.001f);
        }
    }
}
