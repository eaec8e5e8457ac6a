using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of FeaturesUnlock, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class FeaturesUnlockData
	{
		public Dictionary<FeatureType, int> UnlockLevels = new Dictionary<FeatureType, int>();
	}
}
