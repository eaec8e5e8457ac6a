using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SpinInfo, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SpinInfoData
	{
		[Serializable]
		public class SlotData
		{
			public int Amount;
			public int GraphicsID;
			public int Number;
			public uint TemplateID;
		}


		public int Amount;
		public int GraphicsID;
		public int Number;
		public List<uint> PricesGold = new List<uint>();
		public List<uint> PricesPremium = new List<uint>();
		public List<SlotData> Slots = new List<SlotData>();
		public SpinType SpinType;
		public int TemplateID;
	}
}
