using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of BattleLocation, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BattleLocationData
	{
		[Serializable]
		public class StarRewardData
		{
			public ItemData Item;
			public int Premium;
		}


		public int EndDialogId;
		public int GraphicsID;
		public int Id;
		public int IsEnabled;
		public int MapLocationX;
		public int MapLocationY;
		public string Name;
		public int OrderBy;
		public List<object> Stages = new List<object>();
		public int StarRequirments;
		public List<StarRewardData> StarRewards = new List<StarRewardData>();
		public int StarRewardsClaimed;
		public Tornelia.Questland.Battle.BattleLocationType Type;
	}
}
