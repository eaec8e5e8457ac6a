using UnityEngine;

namespace Questland
{
	public class ParallaxChildBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Percent of the main parallax x: 100 moves this child as far as the main parallax.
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
			position.x = _parallaxMain.position.x * _movePercentage / 100f;
			transform.position = position;
		}
	}
}
