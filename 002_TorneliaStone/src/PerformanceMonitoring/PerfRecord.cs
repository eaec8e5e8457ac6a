using System.Collections.Generic;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// One line of the stats files: a trace or a network figure, with the frame it ended on and
	/// the managed memory in use at that moment.
	/// </summary>
	public class PerfRecord
	{
		public string Kind;
		public string Name;
		public double StartMs;
		public double DurationMs;
		public int StartFrame;
		public int Frames;
		public long MemoryBytes;
		public long Count;
		public long Bytes;
		public long Errors;
		public Dictionary<string, string> Attributes;
	}
}
