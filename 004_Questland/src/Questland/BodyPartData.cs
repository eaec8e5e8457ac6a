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
		public List<object> BodyPartGraphicInfoDatas = new List<object>();
		public int GraphicsID;
		public long ID;
		public int IsStarting;
		public int Name;
		public int OrderBy;
		public int PriceGold;
		public int PricePremium;
		public int RequiredLevel;
	}
}
