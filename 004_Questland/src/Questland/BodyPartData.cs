using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of its parser, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BodyPartData
	{
		public HeroBody.Element BodyElement;
		public List<BodyPartGraphicInfoData> BodyPartGraphicInfoDatas = new List<BodyPartGraphicInfoData>();
		public int GraphicsID;
		public int ID;
		public bool IsStarting;
		public string Name;
		public int OrderBy;
		public int PriceGold;
		public int PricePremium;
		public bool Purchased;
		public int RequiredLevel;
	}
}
