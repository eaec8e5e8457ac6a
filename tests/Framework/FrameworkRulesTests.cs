/*
 * Checks the framework's rules one at a time. These cover flow profiler milestones, server
 * response logging, network trace naming, the stats sender's failure limit, asset list caching and
 * retries, bundle size checks, pack cutting and reading, stored settings, MD5 prefix matching,
 * value conversion, bit packing, block profiling, queue insertion, the main-thread dispatcher,
 * futures, file storage and the web request factory. Shared logs live in FrameworkHost's Errors,
 * ErrorLogged and Warnings lists, which tests read through FrameworkHost.Logged. Network tests
 * pump with FrameworkHost.PumpUntil, which must see its condition come true before the given
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tornelia.Stone;
using Tornelia.Stone.FlowProfiler;
using Tornelia.Stone.Network;
using Tornelia.Stone.PerformanceMonitoring;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Resources.AssetsDownloading;
using Tornelia.Stone.Resources.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using Xunit;

namespace GameTests.Framework
{
	/// <summary>
	/// The rules, branches and error paths the jobs rest on.
	/// </summary>
	[Collection("Framework")]
	public class FrameworkRulesTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so FrameworkHost.Start runs before each one.
		/// Sharing the "Framework" collection keeps these tests from running in parallel with each
		/// other.
		/// </summary>
		public FrameworkRulesTests()
		{
			FrameworkHost.Start();
		}

		[Fact]
		public void FlowCustomMilestonesAddUpAndEndStopsRecording()
		{
			// Two custom milestones with the same name add up: 30 + 20 gives the single report
			// line "    load : 50 ms".
			var profiler = new FlowProfiler("rules_flow");
			profiler.AddCustomMilestone("load", 30);
			profiler.AddCustomMilestone("load", 20);
			// After End, the profiler stops, so the later SetMilestone leaves nothing in the
			// report.
			profiler.End();
			profiler.SetMilestone("after end");

			var report = profiler.GetResult();
			Assert.Contains("    load : 50 ms", report);
			Assert.DoesNotContain("after end", report);
			Assert.False(profiler.IsRunning);
		}

		[Fact]
		public void CancelledFlowIsBuiltAfreshOnTheNextRequest()
		{
			// GetProfiler hands back a profiler by name, and a cancelled one is replaced by a new
			// instance on the next request.
			var first = Flows.GetProfiler("rules_cancel");
			first.Cancel();
			Assert.NotSame(first, Flows.GetProfiler("rules_cancel"));
			// Cancels the fresh profiler so no running flow named "rules_cancel" is left in Flows
			// after the test.
			Flows.Cancel("rules_cancel");
		}

		[Fact]
		public void ServerResponseIsCutInSilentModeAndA404AlsoLogsTheWholeMessageAsError()
		{
			// LogError feeds Errors and ErrorLogger feeds ErrorLogged. MaxServerResponseMessage =
			// 5 cuts the kept copy, so "0123456789" becomes "01234".
			GLog.Initialize(new GLog.Config { LogError = m => FrameworkHost.Errors.Add(m.ToString()), ErrorLogger = (m, s) => FrameworkHost.ErrorLogged.Add(m), MaxServerResponseMessage = 5 });
			GLog.ServerResponse("http://127.0.0.1/x", "0123456789", 404);

			// The 404 also goes to LogError with the code, its name and the whole uncut message.
			Assert.True(FrameworkHost.Logged(FrameworkHost.Errors, "http code: 404 (NotFound)\nmessage: 0123456789"));
			Assert.True(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "message:\n01234"));
			// If "012345" is absent, the cut really stopped at five characters.
			Assert.False(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "012345"));
		}

		[Fact]
		public void NetworkTracesShortenStaticDataPathsAndAreSharedPerEndpoint()
		{
			PerfMonitor.Instance.Initialize(FrameworkJobsTests.StatsConfig());
			// The expected Source drops the segments between "key" and the file name, and the
			// query as well: ".../staticdata/key/abc/def/items.bin?v=2" becomes
			// "staticdata/key/items.bin".
			var network = PerfMonitor.Instance.CreateNetwork(new Uri("http://127.0.0.1/staticdata/key/abc/def/items.bin?v=2"));

			Assert.Equal("staticdata/key/items.bin", ((PerfNetwork)network).Source);
			// A URL with other middle segments maps to the same Source, so the same network trace
			// object comes back.
			Assert.Same(network, PerfMonitor.Instance.CreateNetwork(new Uri("http://127.0.0.1/staticdata/key/xyz/items.bin")));
		}

		[Fact]
		public void StatsSenderKeepsTheFileAndStopsAfterTheAllowedFailures()
		{
			// The server answers 500 to every request, so every send fails.
			using (var server = new TestHttpServer((path, body) => TestHttpServer.Answer(500, "down")))
			{
				var logger = new PerfStatsLogger(new PerfStatsLogger.Config { OutputPath = "perf_fail" });
				// SendDelaySec = 0 lets each Tick try at once. MaxSendFailsToStopSending = 2 means
				// the second failure stops the sender.
				var sender = new PerfStatsSender(new PerfStatsSender.Config
				{
					Enabled = true, SendDelaySec = 0, MaxSendFailsToStopSending = 2, Logger = logger,
					RequestFactory = WebRequestFactory.Default, GetUrl = () => server.Root + "stats"
				});
				logger.Log(new PerfRecord { Kind = "trace", Name = "t" });

				// Each Tick is followed by a check of IsStopped. Exactly two posts reach /stats,
				// the saved file stays on disk, and SentFiles stays 0.
				Assert.True(FrameworkHost.PumpUntil(() => { sender.Tick(); return sender.IsStopped; }, 500));
				Assert.Equal(2, server.Count("/stats"));
				Assert.Single(logger.GetSavedFiles());
				Assert.Equal(0, sender.SentFiles);
			}
		}

		[Fact]
		public void AssetsListIsFetchedAgainOnlyWhenItsCrcChanges()
		{
			using (var server = AssetServer.Start())
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				// The CRC is the list's key: a second load with "crc-a" makes no new request,
				// while "crc-b" fetches the list again.
				AssetServer.LoadList(resources, "crc-a");
				AssetServer.LoadList(resources, "crc-a");
				Assert.Equal(1, server.Count("/assets/list.json"));
				AssetServer.LoadList(resources, "crc-b");
				Assert.Equal(2, server.Count("/assets/list.json"));
				resources.Dispose();
			}
		}

		[Fact]
		public void AssetsListThatKeepsFailingEndsInFalse()
		{
			// Every request gets 503, so the list download cannot succeed.
			using (var server = new TestHttpServer((path, body) => TestHttpServer.Answer(503, "busy")))
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				// listOk starts as null, so PumpUntil waits until the callback has actually run.
				bool? listOk = null;
				resources.DownloadAssetsList(ok => listOk = ok, "crc-f");

				Assert.True(FrameworkHost.PumpUntil(() => listOk != null, 1500, resources));
				Assert.False(listOk);
				// The expected request count is one first try plus LIST_DOWNLOAD_RETRY_LIMIT
				// retries.
				Assert.Equal(AssetsListProcessor.LIST_DOWNLOAD_RETRY_LIMIT + 1, server.Count("/assets/list.json"));
				resources.Dispose();
			}
		}

		[Fact]
		public void UnknownGraphicsIdAsksTheGameToReload()
		{
			using (var server = AssetServer.Start())
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				AssetServer.LoadList(resources, "crc-u");

				// An id the list does not hold gives null and logs "reload: missing graphic info
				// 999" to Errors. Id 10, which the list holds, gives its info.
				Assert.Null(resources.GetAssetBundleInfo(999));
				Assert.NotNull(resources.GetAssetBundleInfo(10));
				Assert.Contains("reload: missing graphic info 999", FrameworkHost.Errors);
				resources.Dispose();
			}
		}

		[Fact]
		public void LiteDownloadRefusesABundleOfTheWrongSizeAndTriesAgain()
		{
			// tries counts only bundle requests. It uses Interlocked because the handler runs on
			// the server's thread.
			var tries = 0;
			// The first bundle request gets the five-byte "short" answer, and every later one gets
			// the full FileBytes(3).
			using (var server = new TestHttpServer((path, body) => path == "/assets/list.json"
				? TestHttpServer.Answer(200, AssetServer.ListJson())
				: Interlocked.Increment(ref tries) == 1 ? TestHttpServer.Answer(200, "short") : TestHttpServer.Answer(200, AssetServer.FileBytes(3))))
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				// Clearing the cache first makes bundle 12 come from the server rather than from
				// an earlier test's files.
				resources.CleanCache();
				AssetServer.LoadList(resources, "crc-l");
				ResourceInfo loaded = null;
				resources.GetAssetBundle(12, (r, release) => loaded = r);

				// The short answer is refused; the next try a second later gets the whole bundle.
				Assert.True(FrameworkHost.PumpUntil(() => loaded != null, 1500, resources));
				Assert.True(loaded.IsLoaded);
				// Both requests for bundle 12 go to "/lite/3/": the refused short one and the
				// accepted full one.
				Assert.Equal(2, server.Count("/lite/3/"));
				Assert.True(resources.HasCachedAssetBundle(12));
				Assert.True(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "Downloaded bundle size is invalid"));
				resources.Dispose();
			}
		}

		[Fact]
		public void BulkSingleBundleDownloaderFetchesOneBundleAsAPack()
		{
			using (var server = AssetServer.Start())
			{
				var resources = AssetServer.NewResources(server, "packs/_ids_/");
				// Clears the cache so bundle 20 must be downloaded.
				resources.CleanCache();
				AssetServer.LoadList(resources, "crc-s");
				// After this switch, a single bundle request goes through the bulk downloader, so
				// bundle 20 arrives in one request to "/packs/4/".
				ResourcesManager.Container.Resolve<SingleBundleDownloaderFactory>().ChangeType(SingleBundleDownloaderFactory.DownloaderType.UsingBulkDownloader);
				ResourceInfo loaded = null;
				resources.GetAssetBundle(20, (r, release) => loaded = r);

				Assert.True(FrameworkHost.PumpUntil(() => loaded != null, 1500, resources));
				Assert.Equal(1, server.Count("/packs/4/"));
				Assert.True(resources.HasCachedAssetBundle(20));
				resources.Dispose();
			}
		}

		[Fact]
		public void PacksCloseBeforeAnEntryThatWouldPassTheBudget()
		{
			// Each AssetEntry takes file id i and graphics id i, and the sizes are 60, 30, 50, 200
			// and 10.
			var entries = new[] { 60, 30, 50, 200, 10 }.Select((size, i) => new AssetEntry(i, i, size, MD5.FromString("a"), 0)).ToList();
			// With a budget of 100, 60 + 30 = 90 fits and adding 50 would make 140, so the pack
			// closes. 50 + 200 passes the budget too, and 200 alone stays in a pack of its own
			// even though it is over the budget. 10 then starts the last pack.
			var packs = AssetsDownloadingProcess.CutIntoPacks(entries, 100);
			Assert.Equal(new[] { "60,30", "50", "200", "10" }, packs.Select(p => string.Join(",", p.Select(e => e.Size))));
		}

		[Fact]
		public void PackWithAWrongHeaderOrCutShortIsRefused()
		{
			var pack = AssetServer.Pack(new[] { 1 });
			// A pack of one asset reads back with one entry. Passing one byte less than its length
			// gives null.
			Assert.Single(AssetPackReader.Read(pack, pack.Length).Assets);
			Assert.Null(AssetPackReader.Read(pack, pack.Length - 1));
			// Flipping every bit of the first byte breaks the header, so Read gives null and logs
			// "Wrong asset pack header!".
			pack[0] ^= 0xFF;
			Assert.Null(AssetPackReader.Read(pack, pack.Length));
			Assert.True(FrameworkHost.Logged(FrameworkHost.ErrorLogged, "Wrong asset pack header!"));
		}

		[Fact]
		public void RemoteDataWithoutRetriesReportsNullAfterOneFailure()
		{
			using (var server = new TestHttpServer((path, body) => TestHttpServer.Answer(503, "busy")))
			{
				var resources = AssetServer.NewResources(server, "lite/_ids_/");
				// The provider is resolved from the container that NewResources set up against
				// this server.
				var remote = ResourcesManager.Container.Resolve<IRemoteDataProvider>();
				int length = -1;
				// received starts as a non-null array and length as -1. This proves the callback
				// ran and passed null.
				byte[] received = new byte[1];
				// The final false means no retries, so one 503 ends the request and /data/none is
				// asked for only once.
				remote.ObtainStaticData("data/none", (data, len) => { received = data; length = len; }, null, new StaticBuffer(16), false);

				Assert.True(FrameworkHost.PumpUntil(() => length >= 0, 1500, resources));
				Assert.Null(received);
				Assert.Equal(1, server.Count("/data/none"));
				resources.Dispose();
			}
		}

		[Fact]
		public void SettingIsClampedStoredAndReadBackFromTheFile()
		{
			var storage = new StoredSettings("rules_settings", null);
			// BeforeSet clamps values to at most 10, so Set(25) stores 10. The default 7 is
			// returned while nothing is stored.
			var volume = new Setting<int>(storage, "volume", 7) { BeforeSet = v => Math.Min(v, 10) };
			Assert.Equal(7, volume.Get());
			volume.Set(25);
			storage.Store();
			// Store writes the file and ReloadFromFile reads it back. A fresh Setting with no
			// default then sees the clamped 10.
			storage.ReloadFromFile();

			Assert.Equal(10, new Setting<int>(storage, "volume").Get());
			volume.Delete();
			Assert.False(volume.Exists());
			// After Delete the key no longer exists, so Get falls back to the default 7.
			Assert.Equal(7, volume.Get());
		}

		[Fact]
		public void CachedAssetEntriesSurviveTheirFlatBuffersFile()
		{
			var file = new AssetEntriesSettingsFile("rules_entries.bin");
			// The argument order is file id, graphics id, length, MD5, graphics type, then the
			// predownload flag. ToString shows GraphicsID 20 with FileID 4.
			file.Set(new List<AssetEntry> { new AssetEntry(4, 20, 123, MD5.FromString("ABCDEF"), 2, false), new AssetEntry(5, 21, 9, MD5.FromString(""), 0) });
			file.Store();

			var read = new AssetEntriesSettingsFile("rules_entries.bin").Get();
			// The MD5 text "ABCDEF" is written back in lower case, and an empty MD5 prints as
			// nothing between the two labels.
			Assert.Equal(new[] { "GraphicsID: 20 FileID: 4 PackedMD5: abcdef PackedLength 123", "GraphicsID: 21 FileID: 5 PackedMD5:  PackedLength 9" }, read.Select(e => e.ToString()));
			Assert.False(read[0].ShouldBePredownloaded);
			Assert.Equal(2, read[0].GraphicsType);
		}

		[Fact]
		public void Md5MatchesOnTheCommonBeginningAndNeverWhenEmpty()
		{
			var full = MD5.CalculateFromBytes(Encoding.ASCII.GetBytes("abc"));
			// This is the standard MD5 digest of "abc".
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", full.MD5String);
			// A shorter MD5 matches when it is the beginning of the full one. One wrong digit
			// fails, and an empty MD5 never matches.
			Assert.True(MD5.FromString("900150").Match(full));
			Assert.False(MD5.FromString("900151").Match(full));
			Assert.False(MD5.FromString("").Match(full));
		}

		[Fact]
		public void AlphaTextNamesNumbersLikeColumns()
		{
			// The mapping works like spreadsheet columns: 27 is "AA", and 404 = 15 × 26 + 14 gives
			// O (15th letter) then N (14th). Zero gives "-".
			Assert.Equal(new[] { "A", "Z", "AA", "ON", "-" }, new[] { 1, 26, 27, 404, 0 }.Select(StringFormatter.ToAlphaText));
		}

		[Fact]
		public void ServerValuesConvertToTheGamesTypesAndAFailureKeepsTheOldValue()
		{
			// Server values arrive as longs and strings, and each one is converted to the asked
			// type. The list mixes a long and a string and still becomes {1, 2}.
			var data = new Dictionary<string, object> { { "stage", 3L }, { "rate", "2.5" }, { "on", 1L }, { "ids", new List<object> { 1L, "2" } }, { "bad", "x" } };
			Assert.Equal(3, Converter.ConvertDictValueTo<int>("stage", data));
			Assert.Equal(2.5, Converter.ConvertDictValueTo<double>("rate", data));
			Assert.True(Converter.ConvertDictValueTo<bool>("on", data));
			Assert.Equal(new List<int> { 1, 2 }, Converter.ConvertDictValueTo<List<int>>("ids", data));
			Assert.Equal(FlowKind.Second, Converter.ConvertToObject<FlowKind>("Second"));

			int kept = 7;
			// Both a value that cannot be parsed and a missing key return false and leave kept at
			// 7.
			Assert.False(Converter.TryConvertDictValueTo("bad", data, ref kept));
			Assert.False(Converter.TryConvertDictValueTo("missing", data, ref kept));
			Assert.Equal(7, kept);
		}

		/// <summary>
		/// Serves only as a target for converting an enum from its name.
		/// </summary>
		private enum FlowKind
		{
			First,
			Second
		}

		[Fact]
		public void BitFieldsPackLowestFirstAndReadBack()
		{
			// Each field is 5 bits wide, so 40 (binary 101000) keeps only its low bits, 01000 = 8.
			// The fields go in lowest first at bits 0, 5 and 10.
			var packed = Converter.ValueFromBits(new uint[] { 3, 12, 40 }, 5);
			Assert.Equal((3u) | (12u << 5) | (8u << 10), packed);
			// GetBits reads field i back from bit 5 × i.
			Assert.Equal(new uint[] { 3, 12, 8 }, new[] { 0, 1, 2 }.Select(i => Converter.GetBits(packed, 5, i)));
		}

		[Fact]
		public void ProfiledBlocksAddUpByNameAndASlowOneIsLogged()
		{
			// Profiling is on as the game's profiler setting turns it on (the game's settings may have turned it off).
			ProfilerFactory.ProfilingEnabled = true;
			// The first block sleeps 15 ms, past the 5 ms threshold. It raises the "Slow block"
			// warning and makes the max at least 14 ms, which allows for timer rounding.
			ProfilerFactory.SlowSampleMs = 5;
			using (ProfilerFactory.GetAndStartProfiler("rules.block", true))
				Thread.Sleep(15);
			using (ProfilerFactory.GetAndStartProfiler("rules.block"))
			{
			}

			var totals = ProfilerFactory.Get("rules.block");
			// Both blocks share the name "rules.block", so their totals add up to a count of 2.
			Assert.Equal(2, totals.Count);
			Assert.InRange(totals.MaxMs, 14, 2000);
			Assert.True(FrameworkHost.Logged(FrameworkHost.Warnings, "Slow block: rules.block"));
		}

		[Fact]
		public void EnqueueBeforeGoesAheadOfTheFirstMatchingItem()
		{
			var queue = new ConcurrentQueue<string>();
			queue.Enqueue("cached-1");
			queue.Enqueue("remote-1");
			queue.Enqueue("remote-2");
			// The new item goes in just before "remote-1", the first item the predicate accepts,
			// so the items keep their order.
			queue.EnqueueBefore("cached-2", item => item.StartsWith("remote"));
			Assert.Equal(new[] { "cached-1", "cached-2", "remote-1", "remote-2" }, queue.ToArray());
		}

		[Fact]
		public void InvokeFromAWorkerWaitsForTheMainThreadAndPassesItsFailureBack()
		{
			var mainThread = Thread.CurrentThread.ManagedThreadId;
			int ranOn = 0;
			Exception error = null;
			// The worker's Invoke calls run their actions on the thread that ticks the dispatcher.
			// That is this test's thread, which ticks until the worker ends.
			var worker = new Thread(() =>
			{
				Dispatcher.Invoke(() => ranOn = Thread.CurrentThread.ManagedThreadId);
				try { Dispatcher.Invoke(() => throw new InvalidOperationException("boom")); }
				catch (Exception e) { error = e; }
			});
			worker.Start();
			while (worker.IsAlive)
				Dispatcher.TickOnMainThread();

			Assert.Equal(mainThread, ranOn);
			// The exception thrown on the main thread comes back to the worker wrapped, with the
			// original exception as InnerException.
			Assert.Equal("boom", error.InnerException.Message);
		}

		// A listener of work on a worker thread (a screen's sorted list) is called on the main thread.
		[Fact]
		public void AProcessedFuturesListenerRunsOnTheThreadThatTicksTheDispatcher()
		{
			var gate = new ManualResetEventSlim();
			// The gate keeps the work from finishing before OnSuccess is attached, so the listener
			// has to be delivered through the dispatcher.
			var future = new Future<int>().Process(() => { gate.Wait(); return 3; });
			int ranOn = 0;
			future.OnSuccess(f => ranOn = Thread.CurrentThread.ManagedThreadId);
			gate.Set();
			while (ranOn == 0)
				Dispatcher.TickOnMainThread();
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
		}

		[Fact]
		public void FutureOfFailedWorkEndsInErrorAndLateListenersAreCalledAtOnce()
		{
			// The work throws on another thread. The loop waits until the future's State reaches
			// Error.
			var future = new Future<int>().Process(() => throw new FormatException("bad"));
			while (future.State != FutureState.Error)
				Thread.Sleep(1);
			string seen = null;
			// A listener attached after the failure is called at once, so seen is already set on
			// the next line. Value stays at 0.
			future.OnError(f => seen = f.Error.Message);
			Assert.Equal("bad", seen);
			Assert.Equal(0, future.Value);
		}

		[Fact]
		public void CompressedFileReadsBackAndExpiredFilesAreRemoved()
		{
			var storage = FileStorage.Default;
			var packed = System.Text.Encoding.UTF8.GetBytes("hello hello hello");
			// LoadText with true gives back the saved text, while a plain LoadText gives different
			// content.
			storage.SaveFile("rules/packed.txt", packed, 0, packed.Length, null, true, false);
			Assert.Equal("hello hello hello", storage.LoadText("rules/packed.txt", true));
			Assert.NotEqual("hello hello hello", storage.LoadText("rules/packed.txt"));

			// The ttl values are -1, 0.001 and 3600. After a 20 ms sleep only short.png has
			// expired, and the expected listing shows that a negative ttl is kept.
			storage.SaveFile("rules/old.png", "x", new Dictionary<string, object> { { "ttl", -1.0 } }, false, true);
			storage.SaveFile("rules/short.png", "x", new Dictionary<string, object> { { "ttl", 0.001 } }, false, true);
			storage.SaveFile("rules/long.png", "x", new Dictionary<string, object> { { "ttl", 3600.0 } }, false, true);
			Thread.Sleep(20);
			storage.RemoveOldFiles();
			Assert.Equal(new[] { "long.png", "old.png", "packed.txt" }, storage.GetFilesForDirectory("rules"));
		}

		[Fact]
		public void CustomApiRequestsComeFromTheGamesFactoryMethod()
		{
			var factory = new WebRequestFactory { CurrentApi = WebRequestApi.Custom };
			// This is a real request from a default factory, used only as the object the custom
			// method returns.
			IWebRequest made = new WebRequestFactory().Create(WebRequestMethod.GET, "http://127.0.0.1:1/");
			string askedFor = null;
			factory.CustomWebRequestFactoryMethod = (method, uri, form, dynamic) => { askedFor = method + " " + uri; return made; };

			Assert.Same(made, factory.Create(WebRequestMethod.POST, "http://127.0.0.1:1/x"));
			// The method appears as "Post" in the text the custom method receives. An empty URL
			// throws ArgumentException before any request is made.
			Assert.Equal("Post http://127.0.0.1:1/x", askedFor);
			Assert.Throws<ArgumentException>(() => factory.Create(WebRequestMethod.GET, ""));
		}
	}
}
