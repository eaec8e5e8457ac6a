/*
 * Wraps TemplateSpawner as a component. Awake builds it from the inspector config and spawns at
 * Awake or Start according to _autospawnMoment, then raises OnAllSpawnedEvent with itself.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Questland
{
    public class TemplateSpawnerBehaviour : MonoBehaviour
    {
        [SerializeField] private TemplateSpawnerMoment _autospawnMoment;
        [SerializeField] private TemplateSpawnerConfig _config;
        [SerializeField] private UnityEngine.Object _customOnSpawnMessageParameter;

        [SerializeField] private AllSpawned OnAllSpawnedEvent = new AllSpawned();

        public TemplateSpawner Spawner { get; private set; }

        [Serializable]
        public class AllSpawned : UnityEvent<TemplateSpawnerBehaviour>
        {
        }

        private void Awake()
        {
            // Copied in Awake before the spawner is built: Unity does not serialize the config's
            // plain object field, but it does serialize this Object field.
            _config.CustomOnSpawnMessageParameter = _customOnSpawnMessageParameter;

            Spawner = new TemplateSpawner(_config);

            if (_autospawnMoment == TemplateSpawnerMoment.Awake)
                Spawn();
        }

        private void Start()
        {
            if (_autospawnMoment == TemplateSpawnerMoment.Start)
                Spawn();
        }

        private void Spawn()
        {
            Spawner.Spawn();

            OnAllSpawnedEvent.Invoke(this);
        }
    }
}
