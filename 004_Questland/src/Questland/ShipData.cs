using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Ship, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ShipData
	{
		public int ExpBonus;
		public int GoldBonus;
		public int GraphicsID;
		public int Id;
		public bool IsDefault;
		public string Label;
		public string Name;
		public int PriceBasic;
		public int PricePremium;
		public int RentTime;
		public int SpeedBonus;
		public int Type;
	}
}
