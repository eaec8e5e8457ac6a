using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of TavernEnergy, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class TavernEnergyData
	{
		public int Energy;
		public int EnergyAvailableInSec;
		public int EnergyNotAvailableInSec;
	}
}
