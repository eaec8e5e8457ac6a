/*
 * Measures frame rate from a coroutine. StartNew replaces Current with a fresh instance and starts
 * the sampling loop. The loop records one instantaneous FPS value per frame until Stop sets the
 * flag, then logs the average and minimum of the samples.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Tornelia.Stone.Utils;

using UnityEngine;
using Time = UnityEngine.Time;

namespace Questland
{
    public class FPSTest 
    {
        public static FPSTest Current
        {
            get;
            private set;
        }

        public static void StartNew()
        {
            Current = new FPSTest();
            Current.Start();
        }

        public void Stop()
        {
            _stopRequested = true;
        }

        private void Start()
        {
            CoroutineRunner.Run( MeasureCoroutine() );
        }

        private IEnumerator MeasureCoroutine()
        {
            Debug.Log("FPS Tests started");

            while( !_stopRequested )
            {
                // Unscaled delta time keeps the reading independent of Time.timeScale; a 0.016 s
                // frame gives 62.5.
                _fpsPoints.Add( 1 / Time.unscaledDeltaTime );
                yield return null;
            }

            // Both statistics are computed once, after the loop exits, from every sample gathered
            // since StartNew.
            _averageFPS = _fpsPoints.Average();
            _minFps = _fpsPoints.Min();

            Debug.Log("FPS Test results: Average: " + _averageFPS + " Min: " + _minFps );
        }

        private bool _stopRequested = false;

        private float _averageFPS = 0;
        private float _minFps = 0;
        private List< float > _fpsPoints = new List<float>();
    }
}
