using System;

namespace Questland
{
	/// <summary>
	/// One stored record of a request seen by the network diagnostics, kept in the settings between
	/// runs.
	/// </summary>
	[Serializable]
	public class NetworkRequestSnapshot
	{
	}
}
