/*
 * Holds three Unity ParticleSystem.MinMaxGradient values in one internal struct, so assigning it
 * copies all three together.
 */
namespace Questland
{
    using UnityEngine;
    using ParticleSystem = UnityEngine.ParticleSystem;

    internal struct ParticleSystemColorParams
    {
        public ParticleSystem.MinMaxGradient StartColorGradient;
        public ParticleSystem.MinMaxGradient ColorOverLife;
        public ParticleSystem.MinMaxGradient ColorBySpeed;
    }
}
