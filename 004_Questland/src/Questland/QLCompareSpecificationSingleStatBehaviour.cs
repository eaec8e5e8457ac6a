/*
 * Sets up one stat row for the given stat type, giving each side its own item with the opposite
 * item as the comparison, the same pairing the orb row uses.
 */
using UnityEngine;

namespace Questland
{
	public class QLCompareSpecificationSingleStatBehaviour : MonoBehaviour
	{
		[SerializeField] private QLCompareItemStatSpecificationBehaviour _rightItemBehaviour;
		[SerializeField] private QLCompareItemStatSpecificationBehaviour _leftItemBehaviour;
		
		public void Setup(GearItem rightItem, GearItem leftItem, GearItem.StatType stat)
		{
			_rightItemBehaviour.Setup(rightItem, leftItem, stat);
			_leftItemBehaviour.Setup(leftItem, rightItem, stat);
		}
	}
}
