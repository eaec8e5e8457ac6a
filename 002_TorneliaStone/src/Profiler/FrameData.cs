/*
 * Per-frame timing record in seconds, filled through FrameProfiler's frame buffer.
 */
namespace Tornelia.Stone.Profiler
{
	public class FrameData
	{
		public double FrameTime;
		public double OtherTime;
		public double RenderTime;
		public double UpdateTime;
		public double TotalTime;
	}
}
