/*
 * Holds one battle location as plain serializable fields: its map position and its stages, plus
 * star requirements, star rewards and a claimed count kept per difficulty. Every list and
 * dictionary is created at construction. Code can therefore read them without a null check, even
 * when a reply carried nothing for them.
 */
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
		public bool IsEnabled;
		public float MapLocationX;
		public float MapLocationY;
		public string Name;
		public int OrderBy;
		public List<BattleStageData> Stages = new List<BattleStageData>();
		public Dictionary<BattleDifficulty, List<int>> StarRequirments = new Dictionary<BattleDifficulty, List<int>>();
		public Dictionary<BattleDifficulty, List<StarRewardData>> StarRewards = new Dictionary<BattleDifficulty, List<StarRewardData>>();
		public Dictionary<BattleDifficulty, int> StarRewardsClaimed = new Dictionary<BattleDifficulty, int>();
		public Tornelia.Questland.Battle.BattleLocationType Type;
	}
}
