/*
 * Splits frame time into update, render and other parts and steers a shared FPS target from their
 * ten-frame averages. Update restarts a stopwatch and hooks up new cameras; LateUpdate, forwarded
 * by ProfilerLateUpdate, stores the elapsed update time; each camera's post-render callback
 * derives render time. Once every active camera has reported, EndFrame pushes a FrameData. The
 * next Update stamps that entry's frame time and recomputes the averages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tornelia.Stone.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using Time = UnityEngine.Time;

namespace Tornelia.Stone.Profiler
{
	public class ProfilerLateUpdate : MonoBehaviour
	{
		public Action OnLateUpdate;

		private void LateUpdate() {
			if (OnLateUpdate != null) {
				OnLateUpdate();
			}
		}
	}

	public class FrameProfiler : MonoBehaviour
	{
		private const int FRAME_BUFFER_SIZE = 10;
		
		private readonly List<CameraFrameProfiler> _cameraListeners = new List<CameraFrameProfiler>();
		private readonly CircularBuffer<FrameData> _frameBuffer = new CircularBuffer<FrameData>(FRAME_BUFFER_SIZE);
		private Camera[] _cameraCache = new Camera[6];
		
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly CircularBuffer<float> _frameTimes = new CircularBuffer<float>(10);

		private int _expectedCameraCount;
		
		private ProfilerLateUpdate _lateUpdateListener;
		private double _renderDuration;
		private int _reportedCameras;

		public double AverageFrameTime { get; private set; }
		public double AverageUpdateTime { get; private set; }
		public double AverageRenderTime { get; private set; }
		public double AverageOtherTime { get; private set; }

		private static readonly int[] FpsTargets = new[] {
			30,
			40,
			50,
			60
		};

		public static int FpsTarget {
			get { return FpsTargets[_fpsIndex]; }
		}

		public static bool IsLowestFps {
			get { return _fpsIndex == 0; }
		}
		
		public static int RealFps { get; private set; }
		
		/// <summary>
		/// Static, so every FrameProfiler shares one target, starting at FpsTargets[0], which is
		/// 30.
		/// </summary>
		private static int _fpsIndex;
		private double _updateDuration;
		private double _updateToRenderDuration;

		private const float MIN_REST_TIME = 0.01f;
		public double AvgRestTime
		{
			// Seconds left per frame after update and render: a target of 60 gives about 0.0167,
			// and averages of 0.004 and 0.006 leave about 0.0067.
			get { return 1f / Application.targetFrameRate - (AverageUpdateTime + AverageRenderTime); }
		}

		

		

		protected void PushFrame(double totalTime, double updateTime, double renderTime) {
			// Reuses the object in the slot this push will overwrite, so after the first wrap no
			// new FrameData is allocated; its FrameTime is rewritten later in Update.
			FrameData frame = _frameBuffer.GetNext() ?? new FrameData();
			frame.OtherTime = totalTime - updateTime - renderTime;
			frame.UpdateTime = updateTime;
			frame.RenderTime = renderTime;
			_frameBuffer.Push(frame);
		}

		protected void Awake() {
			_lateUpdateListener = gameObject.AddComponent<ProfilerLateUpdate>();
			_lateUpdateListener.OnLateUpdate = OnLateUpdate;
		}

		protected void Update() {
			_frameTimes.Push(Time.unscaledDeltaTime);
			// Once ten deltas are collected they are all drained, so RealFps refreshes every ten
			// frames: ten frames totalling 0.2 s give round(10 / 0.2) = 50.
			if (_frameTimes.IsFull) {
				var count = 0;
				var deltaTime = 0.0f;
				while (_frameTimes.Count > 0) {
					deltaTime += _frameTimes.Pop();
					count++;
				}

				RealFps = GMath.Round(count / deltaTime);
			}

			if (_frameBuffer.ContainsData()) {
				var frameData = _frameBuffer.GetLast();
				// The newest entry was pushed during the previous frame's rendering, so the delta
				// measured up to this Update is stored as its frame time.
				frameData.FrameTime = Time.unscaledDeltaTime;
			}

			var n = _frameBuffer.Count;
			AverageFrameTime = 0;
			AverageRenderTime = 0;
			AverageUpdateTime = 0;
			AverageOtherTime = 0;
			for (var i = 0; i < n; i++) {
				var buffer = _frameBuffer.Get(i);
				AverageFrameTime += buffer.FrameTime;
				AverageRenderTime += buffer.RenderTime;
				AverageUpdateTime += buffer.UpdateTime;
				AverageOtherTime += buffer.OtherTime;
			}

			if (n > 0) {
				AverageFrameTime /= n;
				AverageRenderTime /= n;
				AverageUpdateTime /= n;
				AverageOtherTime /= n;
			}

			if (_stopwatch.IsRunning) {
				_stopwatch.Stop();
				_stopwatch.Reset();
			}

			_updateDuration = _renderDuration = _updateToRenderDuration = 0;
			_reportedCameras = 0;

			CameraCheck();

			// Only listeners whose component and camera are both active are counted, and EndFrame
			// waits for that many render callbacks.
			_expectedCameraCount = 0;
			for (var i = 0; i < _cameraListeners.Count; i++) {
				if (!_cameraListeners[i].isActiveAndEnabled || !_cameraListeners[i].AttachedCamera.isActiveAndEnabled) {
					continue;
				}
				_expectedCameraCount++;
			}

			_stopwatch.Start();

			SetTargetFps();
		}

		private void SetTargetFps() {
			// Needs a full buffer, and any change of target empties it, so each adjustment rests
			// on ten fresh frames measured at the current setting.
			if (_frameBuffer.Count < FRAME_BUFFER_SIZE) return;
			var old = _fpsIndex;
			// A negative rest time steps the target down and one above MIN_REST_TIME steps it up;
			// between 0 and 0.01 s the target stays.
			if (AvgRestTime < 0) {
				_fpsIndex = Mathf.Max(0, _fpsIndex - 1);
			} else if (AvgRestTime > MIN_REST_TIME) {
				_fpsIndex = Mathf.Min(FpsTargets.Length - 1, _fpsIndex + 1);
			}
			if (old != _fpsIndex) {
				_frameBuffer.Reset();
			}
		}

		private void OnLateUpdate() {
			_updateDuration = _stopwatch.Elapsed.TotalSeconds;
		}

		private void EndFrame() {
			if (!_stopwatch.IsRunning) {
				return;
			}

			PushFrame(_stopwatch.Elapsed.TotalSeconds, _updateDuration, _renderDuration);

			_stopwatch.Reset();
			_stopwatch.Start();
		}

		private void CameraDurationCallback(double duration) {
			_reportedCameras++;
			// _updateToRenderDuration stays 0 from Update, so render time is everything elapsed
			// after LateUpdate up to this camera's post-render.
			_renderDuration = _stopwatch.Elapsed.TotalSeconds - _updateDuration - _updateToRenderDuration;

			if (_reportedCameras >= _expectedCameraCount) {
				EndFrame();
			}
		}

		private void CameraCheck() {
			// update listeners
			for (var i = _cameraListeners.Count - 1; i >= 0; i--) {
				if (_cameraListeners[i] == null) {
					_cameraListeners.RemoveAt(i);
				}
			}

			// Destroyed listeners compare equal to null under Unity's overloaded ==, so they are
			// pruned first; equal counts then mean no camera lacks a listener.
			if (Camera.allCamerasCount == _cameraListeners.Count) {
				return;
			}

			if (Camera.allCamerasCount > _cameraCache.Length) {
				_cameraCache = new Camera[Camera.allCamerasCount];
			}

			var all = Camera.GetAllCameras(_cameraCache);

			for (var ci = 0; ci < all; ci++) {
				var cam = _cameraCache[ci];

				var found = false;
				for (var i = 0; i < _cameraListeners.Count; i++) {
					if (_cameraListeners[i].AttachedCamera == cam) {
						found = true;
						break;
					}
				}

				if (found) {
					continue;
				}

				var listener = cam.gameObject.AddComponent<CameraFrameProfiler>();
				listener.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
				listener.RenderDurationCallback = CameraDurationCallback;
				_cameraListeners.Add(listener);
			}
		}
	}
}
