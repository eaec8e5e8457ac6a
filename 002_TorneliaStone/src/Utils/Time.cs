using System.Diagnostics;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Seconds since start-up from a stopwatch, readable from any thread (the engine's clock is
	/// main-thread only). <see cref="Initialize"/> restarts the count.
	/// </summary>
	public static class Time
	{
		private static readonly Stopwatch Clock = Stopwatch.StartNew();

		public static void Initialize()
		{
			Clock.Restart();
		}

		public static double SecondsSinceStartup
		{
			get { return Clock.Elapsed.TotalSeconds; }
		}
	}
}
