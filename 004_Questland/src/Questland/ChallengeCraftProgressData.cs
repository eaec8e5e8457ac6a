using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ChallengeCraftProgress, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ChallengeCraftProgressData
	{
		public int CraftsDone;
		public int ID;
		public int SubChallengeProgress;
	}
}
