/*
 * Sets the sortingOrder of every Renderer under each listed element to that element's array index,
 * so later elements sort above earlier ones (0, 1, 2…). DeOptimize puts all of them back to 0.
 */
using UnityEngine;

namespace Questland
{
	public class LayerOrderOptimizer : MonoBehaviour
	{
		[SerializeField] private GameObject[] _elements;

		public void Optimize()
		{
			for (int i = 0, count = _elements.Length; i < count; i++)
			{
				var rendererComponents = _elements[i].GetComponentsInChildren<Renderer>();
				foreach (var renderer in rendererComponents)
				{
					renderer.sortingOrder = i;
				}
			}
			Debug.Log("Optimized");
		}

		public void DeOptimize()
		{
			for (int i = 0, count = _elements.Length; i < count; i++)
			{
				var rendererComponents = _elements[i].GetComponentsInChildren<Renderer>();
				foreach (var renderer in rendererComponents)
				{
					renderer.sortingOrder = 0;
				}
			}
			Debug.Log("DeOptimized");
		}
		
	}
}
