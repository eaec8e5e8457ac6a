using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Bank, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BankData
	{
		public int Capacity;
		public int GoldTime;
		public int Income;
		public int Level;
		public int NextCapacity;
		public int NextIncome;
		public int NextLevel;
		public int NextRequiredUserLevel;
		public int NextUpgradeCost;
		public int RequiredUserLevel;
		public double TimeStamp;
		public int UpgradeCost;
	}
}
