using System;
using System.Collections.Generic;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// The clock traces are measured with: game time in ms (summed frame times), wall-clock ms,
	/// and the frame number.
	/// </summary>
	public interface IPerfTimer
	{
		double GetCurrentTime();
		double GetStopwatchTime();
		int GetFrameCount();
	}

	/// <summary>
	/// One timed interval; Stop hands the finished record to the trace logger.
	/// </summary>
	public interface IPerfTrace
	{
		string Name { get; }
		void Start();
		void Stop();
		void PutAttribute(string name, string value);
	}

	/// <summary>
	/// Figures of one network endpoint (host and path): request count, time, bytes and failures.
	/// </summary>
	public interface IPerfNetwork
	{
		string Host { get; }
		string Source { get; }
		void RequestStarted();
		void RequestFinished(long responseCode, long bytes);
	}

	/// <summary>
	/// Collects finished records and writes them as files under the output path; the stats
	/// sender reads those files.
	/// </summary>
	public interface ITraceLogger : IDisposable
	{
		void Log(PerfRecord record);

		/// <summary>
		/// Writes what is collected now instead of waiting for the writer thread.
		/// </summary>
		void ForceSave();

		/// <summary>
		/// Names (relative to the storage root) of the files written so far and not yet removed.
		/// </summary>
		IList<string> GetSavedFiles();
	}

	/// <summary>
	/// Sends the saved stats files to the stats server, called once per frame.
	/// </summary>
	public interface IPerfStatsSender
	{
		void Tick();
		void SetCurrentSession(long sessionId);
	}
}
