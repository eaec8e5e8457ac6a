/*
 * Measures each screen in ScreensTest.ScreensMeta in turn for load time, memory, texture count and
 * frame rate, and writes the results as semicolon-separated text. StartTest launches one
 * coroutine. It first records a baseline with all screens destroyed. Then, for each screen, it
 * reads memory and textures, times the load, reads again once the screen settles, samples FPS,
 * tears the screen down and reads a third time. Every reading comes after AfterScreenLoaded, which
 * waits several frames and forces garbage collection and asset unloading, so freed memory is
 * released before it is measured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tornelia.Stone;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Resources = UnityEngine.Resources;
using Time = UnityEngine.Time;

namespace Questland.Tests
{
    /// <summary>
    /// One output row. Memory values are whole megabytes as returned by GetCurrentMemory.
    /// </summary>
    public class ScreenBenchmarkResult
    {
        public ScreenMetadata Screen;
        public float MemoryTotal;
        /// <summary>
        /// Memory after loading minus memory before it. MemoryLeak is memory after teardown minus
        /// memory before loading, so a positive value is memory not returned after the screen was
        /// destroyed.
        /// </summary>
        public float MemoryRelative;
        public float MemoryLeak;
        public int TexturesCountTotal;
        public int TexturesCountRelative;
        public int TexturesCountLeak;
        public float LoadDuration;
        public float AverageFPS;
        public float MedianFPS;

        public override string ToString()
        {
            return "Screen: '" + Screen.Name + "'" +
                " LoadTime: " + LoadDuration +
                " MemoryTotal: " + MemoryTotal +
                " MemoryRelative: " + MemoryRelative +
                " MemoryLeak: " + MemoryLeak +
                " TexturesTotal: " + TexturesCountTotal +
                " TeturesRelative: " + TexturesCountRelative +
                " TexturesLeak: " + TexturesCountLeak +
                " AverageFPS: " + AverageFPS + 
                " MedianFPS: " + MedianFPS;
        }
    }

    public class ScreensBenchmark : MonoBehaviour
    {
        #region Singleton

        private static ScreensBenchmark _instance = null;

        /// <summary>
        /// Created lazily on first access as a new GameObject. It is not marked DontDestroyOnLoad
        /// here, so a single-mode scene load destroys it and the next access creates another.
        /// </summary>
        public static ScreensBenchmark Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject();
                    go.name = "ScreensMemoryTests";
                    _instance = go.AddComponent<ScreensBenchmark>();
                }

                return _instance;
            }
        }
        #endregion

        #region Configuration

        private int _framesToWaitBetweenScreens = 5;
        private int _fpsMeasuringTimeInSeconds = 3;

        #endregion

        #region Runtime variables

        private int _currentScreenId = 0;
        private int _noScreensTexturesCount;
        private float _noScreensMemory;
        private List<ScreenBenchmarkResult> _benchmarkResults = new List<ScreenBenchmarkResult>();

        private float _averageFps;
        private float _medianFps;

        private List<float> _fpsPoints = new List<float>();

        #endregion

        #region Public API

        public bool IsTestStarted { get; private set; }

        public void StartTest()
        {
            // A second call during a run is ignored. IsTestStarted is cleared only at the end of
            // TestCorutine.
            if (IsTestStarted)
            {
                return;
            }

            IsTestStarted = true;
            _currentScreenId = 0;
            StartCoroutine(this.TestCorutine());
        }
        
        #endregion

        #region Private API

        private IEnumerator TestCorutine()
        {
            Log("Starting benchmark...");
            yield return LoadEmptyScene();
            yield return null;
            yield return AfterScreenLoaded();

            _noScreensMemory = GetCurrentMemory();
            _noScreensTexturesCount = GetCurrentTextureCount();

            Log("No screens test: Memory: " + _noScreensMemory + " Textures: " + _noScreensTexturesCount);
            var results = new List<ScreenBenchmarkResult>();

            for (_currentScreenId = 0; _currentScreenId < ScreensTest.ScreensMeta.Count; _currentScreenId++)
            {
                // Runs exactly once per screen. Raising the bound repeats the measurement and adds
                // one row per repetition.
                for (int iterationId = 0; iterationId < 1; iterationId++)
                {
                    var screen = ScreensTest.ScreensMeta[_currentScreenId];
                    float beforeLoadMemory = GetCurrentMemory();
                    int beforeLoadTextures = GetCurrentTextureCount();

                    var sw = Stopwatch.StartNew();
                    // The stopwatch spans the show action plus the wait for downloads, network
                    // requests and loading screens, so LoadDuration includes that time.
                    yield return WaitForSceneLoad(screen.ShowAction);
                    sw.Stop();

                    yield return AfterScreenLoaded();

                    float loadTime = (float)sw.Elapsed.TotalSeconds;
                    float afterLoadMemory = GetCurrentMemory();
                    int afterLoadTextures = GetCurrentTextureCount();

                    yield return MeasureFPS();

                    yield return LoadEmptyScene();
                    yield return null;
                    yield return AfterScreenLoaded();

                    float afterUnloadMemory = GetCurrentMemory();
                    int afterUnloadTextures = GetCurrentTextureCount();

                    // Worked example: 300 MB before, 340 after loading and 305 after teardown give
                    // MemoryTotal 340, MemoryRelative 40 and MemoryLeak 5.
                    var result = new ScreenBenchmarkResult
                    {
                        Screen = screen,
                        LoadDuration = loadTime,
                        MemoryTotal = afterLoadMemory,
                        MemoryRelative = afterLoadMemory - beforeLoadMemory,
                        MemoryLeak = afterUnloadMemory - beforeLoadMemory,
                        TexturesCountTotal = afterLoadTextures,
                        TexturesCountRelative = afterLoadTextures - beforeLoadTextures,
                        TexturesCountLeak = afterUnloadTextures - beforeLoadTextures,
                        AverageFPS = _averageFps,
                        MedianFPS = _medianFps
                    };

                    results.Add(result);

                    Log(result.ToString());
                }
            }

            Log("Benchmark finished!");
            _benchmarkResults = results;
            SaveToFile();
            IsTestStarted = false;
        }

        private void Log(string text)
        {
            GLog.Info("[Benchmark] " + text);
        }

        private void SaveToFile()
        {
            string separator = ";";

            var path = "results.csv";


            Log("[Benchmark] Saving benchmark results to file: '" + path + "'");
            var builder = new StringBuilder();

            // The header and every row end with the separator, so each line has a trailing empty
            // field. Column order here must match the Append order below.
            builder.AppendLine("Screen;Load duration;Memory total;Memory relative;Memory leak;Textures total;Textures relative;Textures leak;Average FPS;Median FPS;");
            foreach (var result in _benchmarkResults)
            {
                builder.Append(result.Screen.Name);
                builder.Append(separator);
                builder.Append(Format(result.LoadDuration));
                builder.Append(separator);
                builder.Append(Format(result.MemoryTotal));
                builder.Append(separator);
                builder.Append(Format(result.MemoryRelative));
                builder.Append(separator);
                builder.Append(Format(result.MemoryLeak));
                builder.Append(separator);
                builder.Append(result.TexturesCountTotal);
                builder.Append(separator);
                builder.Append(result.TexturesCountRelative);
                builder.Append(separator);
                builder.Append(result.TexturesCountLeak);
                builder.Append(separator);
                builder.Append(Format(result.AverageFPS));
                builder.Append(separator);
                builder.Append(Format(result.MedianFPS));
                builder.Append(separator);
                builder.AppendLine();
            }

            FileStorage.Default.SaveFile(path, builder.ToString());
        }

        private string Format(float number)
        {
            // Uses the current culture, so the decimal separator depends on the device locale.
            return number.ToString();
        }

        private IEnumerator LoadEmptyScene()
        {
            // Destroys every screen, clears the sprite cache and waits two frames before the
            // settle-and-collect step.
            GameMaster.Switcher.DestroyAllScreens();
            ResourceLoader.ForceClearSpriteCache();
            yield return null;
            yield return null;

            yield return AfterScreenLoaded();
        }

        private float GetCurrentMemory()
        {
            // Integer division truncates to whole megabytes before the result becomes a float:
            // 1,610,612,736 bytes gives 1536, and 1,611,000,000 bytes also gives 1536.
            return Profiler.GetTotalAllocatedMemoryLong() / 1024L / 1024L;
        }

        int GetCurrentTextureCount()
        {
            return GetCurrentTextures().Count();
        }

        IEnumerable<Texture> GetCurrentTextures()
        {
            // FindObjectsOfTypeAll also returns assets that are in no scene. Only textures with no
            // hide flags are counted, which leaves hidden ones out.
            return Resources.FindObjectsOfTypeAll<Texture>().Where(s => s.hideFlags == HideFlags.None);
        }

        private IEnumerator WaitForSceneLoad(Action loadAction)
        {
            yield return GameMaster.Switcher.WaitForNextSceneToLoad(loadAction);
            yield return null;

            // Polls once per frame until downloads, network requests, asset loading and the
            // visible loading screen have all stopped. If one never stops, the run waits
            // indefinitely.
            while (GameMaster.Resources.IsDownloading() || GameMaster.Network.IsRequestInProgress() ||
                GameMaster.Switcher.IsLoadingAssets() || GameMaster.Switcher.IsLoadingVisible())
            {
                yield return null;
            }

            yield return null;
        }

        private IEnumerator MeasureFPS()
        {
            var sw = Stopwatch.StartNew();
            _fpsPoints.Clear();
            // Three frames after the load are skipped before sampling starts.
            yield return null;
            yield return null;
            yield return null;
            while (true)
            {
                // Takes one instantaneous sample per frame from unscaled delta time; for example,
                // 0.02 s gives 50. The sample is added before the elapsed-time check, so the list
                // is never empty when Average runs.
                _fpsPoints.Add(1.0f / Time.unscaledDeltaTime);
                if (sw.Elapsed.TotalSeconds > _fpsMeasuringTimeInSeconds)
                {
                    break;
                }
                yield return null;
            }

            _averageFps = _fpsPoints.Average();
            _medianFps = 0;
            if (_fpsPoints.Count > 0)
            {
                _fpsPoints.Sort();
                // Upper median: for an even count such as sorted 30, 40, 50, 60, index 4 / 2 = 2
                // picks 50 instead of averaging the middle two.
                int medianIndex = _fpsPoints.Count / 2; 
                _medianFps = _fpsPoints[medianIndex];
            }
        }

        private IEnumerator AfterScreenLoaded()
        {
            // Five end-of-frame waits come first. Collection runs before and after
            // UnloadUnusedAssets, so assets held only by collectable objects can be released.
            for (int i = 0; i < _framesToWaitBetweenScreens; i++)
            {
                yield return new WaitForEndOfFrame();
            }

            RunGC();
            yield return Resources.UnloadUnusedAssets();
            RunGC();

            yield return null;
        }

        private void RunGC()
        {
            // A full collection, followed by forced collections of generations 0, 1 and 2 in turn.
            GC.Collect();
            GC.Collect(0, GCCollectionMode.Forced);
            GC.Collect(1, GCCollectionMode.Forced);
            GC.Collect(2, GCCollectionMode.Forced);
        }

        #endregion
    }
}
