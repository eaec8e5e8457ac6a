/*
 * Restarts a particle effect from its start by activating, rewinding and playing it.
 */
using UnityEngine;

namespace Questland
{
	public class UpgradingAnimationBehaviour : ExtendedMonoBehaviour
	{
		public ParticleSystem _particleSystem;

		public void AnimateSparks()
		{
			_particleSystem.gameObject.SetActive(true);
			_particleSystem.time = 0;
			_particleSystem.Play();
		}
	}
}
