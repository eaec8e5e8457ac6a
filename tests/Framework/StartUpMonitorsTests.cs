using System.Diagnostics;
using System.Threading;
using Network.Tests;
using Questland;
using Tornelia.Stone.PerformanceMonitoring;
using Tornelia.Stone.Resources;
using UnityEngine;
using Xunit;

namespace GameTests.Framework
{
	/// <summary>
	/// The monitors as the game's own start-up creates them (the boot scene's game master), not
	/// as a test starts them.
	/// </summary>
	public class StartUpMonitorsTests
	{
		[Fact]
		public void TheStartUpsDetectorSavesAStallWithTheGamesRecentLogAndReportsItOnTheNextFrame()
		{
			using (new GameSession("GameFramework/data"))
			{
				Assert.NotNull(MonitorsBehaviour.Instance);
				EngineLoop.RunFrame();
				// Stalls saved before this test (earlier tests, earlier runs) are not its business.
				foreach (var earlier in FileStorage.Default.GetFilesForDirectory("anr"))
					FileStorage.Default.RemoveFile("anr/" + earlier);
				ErrorLogger.LogStat("last line before the stall", false);

				// No frame runs: after five seconds the detector saves what it knows.
				var waited = Stopwatch.StartNew();
				string[] saved;
				while ((saved = FileStorage.Default.GetFilesForDirectory("anr")).Length == 0 && waited.Elapsed.TotalSeconds < 12)
					Thread.Sleep(100);
				Assert.InRange(waited.Elapsed.TotalSeconds, 4.5, 12);
				Assert.Contains("[Stat] last line before the stall", FileStorage.Default.LoadText("anr/" + Assert.Single(saved)));

				// The main thread runs again: the report is logged and its file removed.
				EngineLoop.RunFrame();
				Assert.Empty(FileStorage.Default.GetFilesForDirectory("anr"));
			}
		}
	}
}
