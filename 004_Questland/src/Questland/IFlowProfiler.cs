/*
 * Profiler contract with start and end calls, named milestones and custom millisecond milestones,
 * and a string result.
 */
namespace Questland
{
    public interface IFlowProfiler
    {
        void Start();

        void End();

        void SetMilestone( string name );

        string GetResult();

        void AddCustomMilestone( string name, long ms );
    }
}
