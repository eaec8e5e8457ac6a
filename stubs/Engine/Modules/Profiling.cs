// Stands in for the engine's UnityEngine.Profiling.Profiler: samples do nothing; the memory the
// engine itself holds outside the managed heap is none here.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong()
        {
            return 0L;
        }
    }
}
