/*
 * Times one camera from the start of culling to the end of rendering with a stopwatch started in
 * OnPreCull and read in OnPostRender, then reports the seconds through RenderDurationCallback; if
 * no callback is set, the component destroys itself.
 */
using System;
using UnityEngine;

namespace Tornelia.Stone.Profiler
{
	[RequireComponent(typeof(Camera))]
	public class CameraFrameProfiler : MonoBehaviour
	{
		private System.Diagnostics.Stopwatch _stopwatch;
		public Action<double> RenderDurationCallback;

		public Camera AttachedCamera { get; private set; }
		
		private void OnEnable() {
			AttachedCamera = GetComponent<Camera>();
			_stopwatch = new System.Diagnostics.Stopwatch();
		}

		private void OnPreCull() {
			_stopwatch.Start();
		}

		private void OnPostRender() {
			var duration = _stopwatch.Elapsed.TotalSeconds;
			_stopwatch.Stop();
			_stopwatch.Reset();

			if (RenderDurationCallback == null) {
				Destroy(this);
				return;
			}

			RenderDurationCallback(duration);
		}
	}
}
