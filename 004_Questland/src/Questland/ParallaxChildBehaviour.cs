using UnityEngine;

namespace Questland
{
	public class ParallaxChildBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Multiplier, not percent: 100 moves this child 100 times the main parallax x.
		/// </summary>
		[Range(0, 1e3f)]
		[SerializeField]
		private int _movePercentage = 100;

		private Transform _parallaxMain = null;

		public void Update()
		{
			// The parent is searched every frame until found, so it may appear later in the
			// hierarchy.
			if (_parallaxMain == null)
			{
				var parallaxMain = gameObject.GetComponentInParent<ParallaxMainBehaviour>();
				if (parallaxMain != null)
				{
					_parallaxMain = parallaxMain.transform;
				}
			}

			if (_parallaxMain == null)
			{
				return;
			}

			var position = transform.position;
			position.x = _parallaxMain.position.x * _movePercentage;
			transform.position = position;
		}
	}
}
