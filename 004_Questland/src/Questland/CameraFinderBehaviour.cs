/*
 * Assigns Camera.main as the world camera of the Canvas on the same object when it awakes.
 */
using UnityEngine;

namespace Questland
{
	[RequireComponent(typeof(Canvas))]
	public class CameraFinderBehaviour : MonoBehaviour
	{
		private void Awake()
		{
			Canvas currentCanvas = GetComponent<Canvas>();

			if (currentCanvas != null)
				currentCanvas.worldCamera = Camera.main;
		}
	}
}
