namespace Tornelia.Stone.FlowProfiler
{
	/// <summary>
	/// The flows the game times by name.
	/// </summary>
	public static partial class Flows
	{
		public static IFlowProfiler GetStartupProfiler()
		{
			return GetProfiler("startup");
		}

		public static IFlowProfiler GetHeroOpeningProfiler()
		{
			return GetProfiler("hero_panel");
		}

		public static IFlowProfiler GetPoolInitializerProfiler()
		{
			return GetProfiler("pool_initializer");
		}
	}
}
