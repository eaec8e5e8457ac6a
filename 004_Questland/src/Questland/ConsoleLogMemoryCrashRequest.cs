using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// Reports that the previous run of the client ended by running out of memory.
	/// </summary>
	public class ConsoleLogMemoryCrashRequest : HTTPRequest
	{
		public override string URL()
		{
			return "console/logmemorycrash/";
		}
	}
}
