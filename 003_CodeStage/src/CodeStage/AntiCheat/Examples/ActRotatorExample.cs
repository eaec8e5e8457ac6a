/*
 * Spins the object about its vertical axis each frame, independent of frame rate.
 */
using UnityEngine;

namespace CodeStage.AntiCheat.Examples
{
	#pragma warning disable 0168
	#pragma warning disable 0219

	[AddComponentMenu("")]
	public class ActRotatorExample : MonoBehaviour
	{
		[Range(1, 100)]
		public float speed = 5;

		void Update()
		{
			#region Basics
			// Scaling by deltaTime makes speed degrees per second, so 5 at 50 fps turns 0.1
			// degrees a frame.
			transform.Rotate(0, speed * Time.deltaTime, 0);
			#endregion
		}
	}
}
