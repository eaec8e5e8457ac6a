/*
 * Caches component T from a PrefabSpawner's spawned object, spawning the object first if needed,
 * and converts implicitly to T. A missing component is logged once and Value holds null.
 */
namespace Questland
{
    public class SpawnedObjectProxy<T>
    {
        private readonly T _target;

        public SpawnedObjectProxy(PrefabSpawner spawner)
        {
            _target = spawner.SpawnedObject.GetComponent<T>();

            if (_target == null)
            {
                Log.Message(MessageType.Warning,
                    $"Spawned Object Proxy could not find component '{typeof(T).Name}' on spawned object");
            }
        }

        public T Value
        {
            get { return _target; }
        }

        public static implicit operator T(SpawnedObjectProxy<T> obj)
        {
            return obj.Value;
        }
    }
}
