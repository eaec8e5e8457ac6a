using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The parts of the big boost animation that take the colours of the boosted item's quality:
	/// the energy ball and the lightning particles.
	/// </summary>
	public class QLBigBoostComponent : MonoBehaviour
	{
		[SerializeField] private ParticleSystem _energyBall;
		[SerializeField] private ParticleSystem _lightning;

		public ParticleSystem GetEnergyBall()
		{
			return _energyBall;
		}

		public ParticleSystem GetLightning()
		{
			return _lightning;
		}
	}
}
