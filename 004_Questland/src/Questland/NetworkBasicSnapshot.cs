using System;

namespace Questland
{
	/// <summary>
	/// One stored record of the network diagnostics, kept in the settings between runs.
	/// </summary>
	[Serializable]
	public class NetworkBasicSnapshot
	{
	}
}
