namespace Questland
{
	/// <summary>
	/// Whether screens use their optimized layouts, as the client flags switch it.
	/// </summary>
	public static class UIPerformanceSettings
	{
		public static bool Enabled;
	}
}
