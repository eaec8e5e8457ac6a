// Stand-in for the engine's physics types (UnityEngine.Collider, BoxCollider, Rigidbody, Rigidbody2D,
// Physics, Ray, RaycastHit, Bounds): they keep what is set on them and simulate nothing.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
    }

    public sealed class Rigidbody : Component
    {
        // No simulation: the force moves nothing.
        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode)
        {
        }
    }

    public struct Ray
    {
        internal Vector3 m_Origin;
        internal Vector3 m_Direction;

        internal Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;

        public Collider collider
        {
            get { return hitCollider; }
        }
    }

    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
        public Vector3 min { get { return m_Center - m_Extents; } }
    }

    public class Physics
    {
        // No physics world here: nothing is hit.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }
    }
}
