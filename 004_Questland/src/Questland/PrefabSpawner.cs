/*
 * Creates one copy of a serialized prefab as a child at the local origin. This happens in Awake,
 * or earlier if SpawnedObject is read first, and the copy can be switched off at once.
 */
using UnityEngine;

namespace Questland
{
    [DisallowMultipleComponent]
    public class PrefabSpawner : ExtendedMonoBehaviour
    {
        [SerializeField] private GameObject _prefabToSpawn;

        [SerializeField] private bool _turnOffImmediately;

        private bool _isSpawned;

        private GameObject _spawnedObject;

        public GameObject SpawnedObject
        {
            get
            {
                if (!_isSpawned)
                    SpawnPrefab();

                return _spawnedObject;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            SpawnPrefab();
        }

        public void SpawnPrefab()
        {
            if (!IsSpawned())
            {
                var obj = Instantiate(_prefabToSpawn, transform, false);
                obj.transform.localPosition = Vector3.zero;

                if (_turnOffImmediately)
                    obj.SetActive(false);

                _spawnedObject = obj;
            }

            _isSpawned = true;
        }

        private bool IsSpawned()
        {
            // Any existing child counts as spawned. A spawner that already has children therefore
            // creates nothing, and SpawnedObject then returns null.
            return _isSpawned || gameObject.transform.childCount > 0;
        }
    }
}
