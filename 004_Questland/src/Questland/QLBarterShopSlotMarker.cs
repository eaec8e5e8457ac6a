/*
 * Hands out the RectTransform assigned to this marker in the inspector.
 */
using UnityEngine;

namespace Questland
{
	public class QLBarterShopSlotMarker : MonoBehaviour
	{
		[SerializeField] private RectTransform _myCachedTransform;

		public RectTransform GetTransform()
		{
			return _myCachedTransform;
		}
	}
}
