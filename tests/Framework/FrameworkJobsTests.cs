/*
 * Exercises the framework services through FrameworkHost: flow profiling, logging levels, stall
 * detection, frame and memory stats, asset packs, shared bundles, queued remote data and two small
 * components. Results are read from FrameworkHost's lists of logged messages, the test servers'
 * request counts and file storage. The tests change shared state such as GLog's configuration,
 * Settings values, EngineLoop.FrameTime and StatsUrl. The "Framework" collection keeps them from
 * running in parallel with each other.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CodeStage.AntiCheat.Examples;
using Questland;
using Tornelia.Stone;
using Tornelia.Stone.FlowProfiler;
using Tornelia.Stone.Logging;
using Tornelia.Stone.PerformanceMonitoring;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Utils;
using UnityEngine;
using Xunit;
using MessageType = Tornelia.Stone.Logging.MessageType;
using Flows = Tornelia.Stone.FlowProfiler.Flows;

namespace GameTests.Framework
{
	/// <summary>
	/// One test per job of parts 002 and 003, each through the services as the program joins them.
	/// </summary>
	[Collection("Framework")]
	public class FrameworkJobsTests
	{
		public FrameworkJobsTests()
		{
			// xUnit builds a new instance for every test, so FrameworkHost.Start runs before each
			// one.
			FrameworkHost.Start();
		}

		[Fact]
		public void FlowProfilerTimesRegionsAndLogsItsReport()
		{
			var profiler = Flows.GetProfiler("job1_flow");
			using (profiler.Region("load"))
				Thread.Sleep(30);
			profiler.AddCustomMilestone("parse", 7);
			profiler.End();
			var report = profiler.GetResult();
			// The report is also logged as a warning, so its TOTAL line can be found among
			// FrameworkHost's warnings.
			GLog.Warning(report);

			var lines = report.Split('\n');
			Assert.Equal("PROFILER : job1_flow", lines[0]);
			// The region's lines are "load [start]", one timing line, then "load [end]".
			var loadIndex = Array.IndexOf(lines, "load [start]");
			Assert.True(loadIndex > 0);
			Assert.Equal("load [end]", lines[loadIndex + 2]);
			// The region's own section ("load [start]" to "load [end]") lasted the sleep.
			var loadMs = double.Parse(lines[loadIndex + 1].Trim().Split(' ')[0]);
			// A lower bound of 25 ms allows for timer granularity under the 30 ms sleep; the upper
			// bound allows for a slow machine.
			Assert.InRange(loadMs, 25, 2000);
			// The custom milestone is reported with the 7 ms as given and in seconds to four
			// places.
			Assert.Contains("    parse : 7 ms (0.0070 s)", lines);
			Assert.True(FrameworkHost.Logged(FrameworkHost.Warnings, "TOTAL      : "));
			Flows.Cancel("job1_flow");
		}

		[Fact]
		public void LogsEachLevelByTheVerboseSetting()
		{
			var logVerbose = new Setting<bool>("test_log_verbose");
			// Each output is routed to its own FrameworkHost list, and verbosity is read through
			// the setting, so changing the setting between calls changes where Info goes.
			GLog.Initialize(new GLog.Config
			{
				ErrorLogger = (m, s) => FrameworkHost.ErrorLogged.Add(m),
				StatLogger = (m, s) => FrameworkHost.Stats.Add(m),
				IsVerboseMode = () => logVerbose.Get(),
				LogInfo = m => FrameworkHost.Infos.Add(m.ToString()),
				LogWarning = m => FrameworkHost.Warnings.Add(m.ToString()),
				LogError = m => FrameworkHost.Errors.Add(m.ToString()),
				MaxServerResponseMessage = 10000
			});

			logVerbose.Set(false);
			GLog.Info("quiet info");
			GLog.Warning("a warning");
			GLog.Error("an error");
			GLog.Stat("a stat");
			logVerbose.Set(true);
			GLog.Info("loud info");
			GLog.Message(MessageType.Command, "a command");

			// Silent mode sends Info past the console to the error logger.
			Assert.True(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "quiet info"));
			Assert.False(FrameworkHost.Logged(FrameworkHost.Infos, "quiet info"));
			Assert.True(FrameworkHost.Logged(FrameworkHost.Warnings, "a warning"));
			Assert.True(FrameworkHost.Logged(FrameworkHost.Errors, "an error"));
			// A stat reaches the stat logger exactly once.
			Assert.Equal(new[] { "a stat" }, FrameworkHost.Stats);
			Assert.True(FrameworkHost.Logged(FrameworkHost.Infos, "loud info"));
			// A Command message is counted as info when verbose.
			Assert.True(FrameworkHost.Logged(FrameworkHost.Infos, "a command"));
		}

		[Fact]
		public void DetectsAStalledMainThreadAndReportsItWhenItRuns()
		{
			// PumpUntil with a condition that is never true simply runs frames up to its limit,
			// here three, so the monitors are running before old reports are cleared.
			var monitors = MonitorsBehaviour.StartMonitors(StatsConfig(), () => "recent log lines");
			FrameworkHost.PumpUntil(() => false, 3);
			// Earlier reports are removed so the single-file check below counts only this stall.
			foreach (var earlier in FileStorage.Default.GetFilesForDirectory("anr"))
				FileStorage.Default.RemoveFile("anr/" + earlier);

			// The main thread now runs no frame: after five seconds the detector saves a report.
			var waited = System.Diagnostics.Stopwatch.StartNew();
			while (FileStorage.Default.GetFilesForDirectory("anr").Length == 0 && waited.Elapsed.TotalSeconds < 15)
				Thread.Sleep(100);
			// About five seconds must pass before the report appears; 15 seconds is the give-up
			// limit.
			Assert.InRange(waited.Elapsed.TotalSeconds, 4.5, 15);
			var stalled = FileStorage.Default.GetFilesForDirectory("anr");
			Assert.Single(stalled);
			Assert.Contains("recent log lines", FileStorage.Default.LoadText("anr/" + stalled[0]));

			// Once frames run again, the saved report is logged as a warning, sent to the error
			// logger with the log text, and its file deleted.
			FrameworkHost.PumpUntil(() => false, 1);
			Assert.True(FrameworkHost.Logged(FrameworkHost.Warnings, "ANR warning"));
			Assert.True(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "recent log lines"));
			Assert.Empty(FileStorage.Default.GetFilesForDirectory("anr"));
			UnityEngine.Object.DestroyImmediate(monitors.gameObject);
		}

		[Fact]
		public void FrameAndMemoryFiguresReachTheStatsServer()
		{
			string posted = null;
			using (var server = new TestHttpServer((path, body) =>
			       {
				       // The body is form-encoded: plus signs become spaces before unescaping, so
				       // the JSON inside can be matched as text.
				       posted = Uri.UnescapeDataString(System.Text.Encoding.UTF8.GetString(body).Replace('+', ' '));
				       return TestHttpServer.Answer(200, "ok");
			       }))
			{
				// Set before StartMonitors because the config's GetUrl reads StatsUrl.
				StatsUrl = server.Root + "stats";
				var monitors = MonitorsBehaviour.StartMonitors(StatsConfig(), null);
				// A frame report every ten frames means one is sent well within the pump limit.
				monitors.FrameReportEveryFrames = 10;

				Assert.True(FrameworkHost.PumpUntil(() => posted != null && posted.Contains("\"Name\":\"frame\""), 600));
				Assert.Contains("device_id=test-device", posted);
				Assert.Matches("\"fps\":\"[1-9][0-9]*\"", posted);
				Assert.Matches("\"memory_kb\":\"[1-9][0-9]*\"", posted);
				Assert.Contains("\"version\":\"1.0\"", posted);
				UnityEngine.Object.DestroyImmediate(monitors.gameObject);
			}
		}

		[Fact]
		public void DownloadsPacksInBulkAndABundleLite()
		{
			using (var server = AssetServer.Start())
			{
				// The template's _ids_ part becomes the comma-separated file ids, as the counted
				// paths below show.
				var resources = AssetServer.NewResources(server, "packs/_ids_/");
				// With the cache emptied, every predownload asset has to be fetched.
				resources.CleanCache();
				AssetServer.LoadList(resources, "crc-5");

				int packs = -1;
				float downloaded = 0, installed = 0;
				bool? done = null;
				// Downloading is paused while the pack request and the completion callback are
				// registered, then resumed.
				resources.PauseDownload();
				// A memory budget of two files' bytes, with one job at a time, splits the three
				// predownload files into two packs, files 1,2 and file 3.
				resources.DownloadAssetPacks(n => packs = n,
					new PackDownloadingCallbacks { OnDownloadingProgress = p => downloaded = p, OnInstallationProgress = p => installed = p },
					null, new AssetsDownloadingConfig { MaxParallelDownloadingJobs = 1, AssetsDownloadingMemoryBudget = 2 * AssetServer.FileBytes(1).Length });
				resources.OnAssetPacksDownloadedOnce(ok => done = ok);
				resources.ResumeDownload();
				Assert.True(FrameworkHost.PumpUntil(() => done != null, 1500, resources));

				Assert.True(done);
				Assert.Equal(2, packs);
				Assert.Equal(1f, downloaded);
				Assert.Equal(1f, installed);
				// Each pack was requested exactly once.
				Assert.Equal(1, server.Count("/packs/1,2/"));
				Assert.Equal(1, server.Count("/packs/3/"));
				Assert.True(resources.HasCachedAssetBundle(12));
				Assert.False(resources.HasCachedAssetBundle(20));
				Assert.Equal("crc-5", Settings.Instance.CachedAssetsListCRC.Get());
				// The cached list holds only the predownloaded graphics 10, 11 and 12.
				Assert.Equal(new[] { 10, 11, 12 }, Settings.Instance.CachedAssetsList.Get().Select(e => e.GraphicId).OrderBy(i => i));

				// Graphics 20 is not predownloaded: the bundle manager fetches it on demand.
				Settings.Instance.AssetsDownloadURI.Set("lite/_ids_/");
				ResourceInfo loaded = null;
				resources.GetAssetBundle(20, (r, release) => loaded = r);
				Assert.True(FrameworkHost.PumpUntil(() => loaded != null, 1500, resources));
				Assert.True(loaded.IsLoaded);
				Assert.Equal(1, server.Count("/lite/4/"));
				Assert.True(resources.HasCachedAssetBundle(20));
				resources.Dispose();
			}
		}

		[Fact]
		public void SharesOneLoadedBundleAndUnloadsItWhenAllReleased()
		{
			using (var server = AssetServer.Start())
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				resources.CleanCache();
				AssetServer.LoadList(resources, "crc-6");

				ResourceInfo first = null, second = null;
				Action releaseFirst = null, releaseSecond = null;
				float progress = -1;
				// Progress arrives through TotalProgressDelegate once StartMeasureProgress has
				// run, and it must reach 1.
				resources.TotalProgressDelegate += p => progress = p;
				resources.GetAssetBundle(11, (r, release) => { first = r; releaseFirst = release; });
				// Both requests for graphics 11 are made before any pump, so they share one
				// download and one ResourceInfo.
				resources.GetAssetBundle(11, (r, release) => { second = r; releaseSecond = release; });
				resources.StartMeasureProgress();
				Assert.True(FrameworkHost.PumpUntil(() => first != null && second != null, 1500, resources));
				Assert.Equal(1f, progress);

				Assert.Same(first, second);
				// File 2 holds graphics 11 and was fetched once.
				Assert.Equal(1, server.Count("/lite/2/"));
				Assert.Equal(1, resources.AssetsInUseCount());
				var bundle = first.Bundle;

				// Each release is followed by a Tick before the check; the bundle stays loaded
				// while the second holder still has it.
				releaseFirst();
				resources.Tick();
				Assert.True(first.IsLoaded);
				releaseSecond();
				resources.Tick();
				Assert.False(first.IsLoaded);
				FrameworkHost.PumpUntil(() => false, 1);
				// Unity's == reports a destroyed object as null, so this shows the bundle was
				// unloaded after a frame.
				Assert.True(bundle == null);
				Assert.Equal(0, resources.AssetsInUseCount());
				resources.Dispose();
			}
		}

		[Fact]
		public void QueuedRemoteDataIsFetchedAndAFailureRetried()
		{
			// The first request gets a 500 and every later one a 200.
			var hits = 0;
			using (var server = new TestHttpServer((path, body) =>
				       Interlocked.Increment(ref hits) == 1 ? TestHttpServer.Answer(500, "busy") : TestHttpServer.Answer(200, "remote data")))
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				var remote = ResourcesManager.Container.Resolve<IRemoteDataProvider>();
				string received = null;
				float lastProgress = 0;

				remote.IsPaused = true;
				// The buffer starts at 4, smaller than the 11 bytes of the answer.
				remote.ObtainStaticData("data/info.txt",
					(data, length) => received = System.Text.Encoding.UTF8.GetString(data, 0, length),
					(bytes, progress) => lastProgress = progress, new StaticBuffer(4));
				FrameworkHost.PumpUntil(() => false, 5, resources);
				// While paused, five pumped frames send nothing to the server.
				Assert.Equal(0, server.Count("/data/info.txt"));

				remote.IsPaused = false;
				Assert.True(FrameworkHost.PumpUntil(() => received != null, 1500, resources));
				Assert.Equal("remote data", received);
				// One failure, one restart with the buffer grown to fit, one answer.
				Assert.Equal(3, server.Count("/data/info.txt"));
				Assert.Equal(1f, lastProgress);
				resources.Dispose();
			}
		}

		[Fact]
		public void RotatorTurnsBySpeedPerSecondAndScalerCarriesItsScale()
		{
			// Every frame lasts 0.1 s of game time; after these frames the rotator must stand at
			// 30 degrees, one second's turn at speed 30.
			EngineLoop.FrameTime = 0.1f;
			var go = new GameObject("rotator");
			var rotator = go.AddComponent<ActRotatorExample>();
			rotator.speed = 30;
			EngineLoop.Run(11);
			Assert.Equal(30f, go.transform.eulerAngles.y, 2);

			var effect = new GameObject("effect");
			effect.AddComponent<ParticleSystemScaler>().ParticlesScale = 2.5f;
			// The clone must keep the scale through Instantiate's copy.
			var copy = UnityEngine.Object.Instantiate(effect);
			Assert.Equal(2.5f, copy.GetComponent<ParticleSystemScaler>().ParticlesScale);
		}

		/// <summary>
		/// The stats address read through the config's GetUrl; a test reassigns it to its own
		/// server before starting monitors that send.
		/// </summary>
		internal static string StatsUrl = "http://127.0.0.1:1/stats";

		/// <summary>
		/// The monitor's settings; the sender is made on the first start, so it reads the url
		/// through StatsUrl.
		/// </summary>
		internal static PerfMonitor.Config StatsConfig()
		{
			// SendDelaySec of 0 lets reports go out without a wait, and GetUrl reads StatsUrl each
			// time it is asked.
			return new PerfMonitor.Config
			{
				Enabled = true,
				SendDelaySec = 0,
				OutputPath = "perf",
				DeviceName = "test-machine",
				DeviceID = "test-device",
				Platform = Stone.Performance.Platform.PC,
				OSLevel = "10",
				RamMemory = 4096,
				GameVersion = "1.0",
				GameRegion = Tornelia.Stone.Network.Region.EUROPE,
				GetUrl = () => StatsUrl
			};
		}
	}
}
