/*
 * Common base for battle GUI pieces. If the inspector flag is set, Awake makes this object's own
 * Canvas override sorting with the chosen order.
 */
using UnityEngine;

namespace Questland
{
	public class QLBattleGuiBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private bool _overrideSorting;
        
		[SerializeField]
		private int _sortingOrder;

		protected Canvas Canvas;

		protected override void Awake()
		{
			if (_overrideSorting)
			{
				Canvas = GetComponent(typeof(Canvas)) as Canvas;
				if (Canvas != null)
				{
					Canvas.overrideSorting = true;
					Canvas.sortingOrder = _sortingOrder;
				}
			}
			base.Awake();
		}
	}
}
