/*
 * Pairs two orb columns so that each shows its own orb against the other side's: the left column
 * gets the left orb compared to the right orb, and the right column the reverse.
 */
using UnityEngine;

namespace Questland
{
	public class QLCompareSpecificationSingleOrbStatBehaviour : MonoBehaviour
	{
		[SerializeField] private QLCompareSpecificationSingleOrbBehaviour _leftOrbBehaviour;
		[SerializeField] private QLCompareSpecificationSingleOrbBehaviour _rightOrbBehaviour;

		public void Setup(GearItem rightOrb, GearItem leftOrb)
		{
			_leftOrbBehaviour.Setup(leftOrb, rightOrb);
			_rightOrbBehaviour.Setup(rightOrb, leftOrb);
		}
	}
}
