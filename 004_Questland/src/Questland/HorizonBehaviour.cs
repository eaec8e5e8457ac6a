/*
 * Each call to HorizonAnimationEnds swaps the local positions of the two element groups, so
 * successive calls alternate them.
 */
using UnityEngine;

namespace Questland
{
	public class HorizonBehaviour : MonoBehaviour
	{
		public GameObject _firstElements;
		public GameObject _secondElements;

		public void HorizonAnimationEnds()
		{

			Vector3 oldPosition = _firstElements.transform.localPosition;
			_firstElements.transform.localPosition = _secondElements.transform.localPosition;
			_secondElements.transform.localPosition = oldPosition;
		}
	}
}
