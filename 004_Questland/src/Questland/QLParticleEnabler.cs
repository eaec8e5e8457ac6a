/*
 * When enabled, queues a job that plays the particle system after _delay frames, and skips it if
 * the system was destroyed in the meantime.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
[RequireComponent(typeof(ParticleSystem))]
public class QLParticleEnabler : MonoBehaviour {
    [SerializeField] private ParticleSystem _particle;
    [SerializeField] private int _delay = 3;

    private void OnEnable() {
        Play();
    }

    public void Play() {
        GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( _delay, () => {
            if (_particle == null || _particle.Destroyed() ) {
                return;
            }
            // false plays only this system, not its children.
            _particle.Play( false );
        }, this ) );
    }
}
}
