/*
 * Stores a particle scale factor on a component that also runs in edit mode.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Questland
{
    [ExecuteInEditMode]
    public class ParticleSystemScaler : MonoBehaviour
    {
        public float ParticlesScale = 1f;
    }
}
