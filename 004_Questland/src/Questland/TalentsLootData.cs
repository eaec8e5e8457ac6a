using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of its parser, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class TalentsLootData
	{
		[Serializable]
		public class Threshold
		{
			public int MaxNormalDrawCount;
			public int MaxPropDrawCount;
			public int MegaDrawChance;
			public int MinNormalDrawCount;
			public int MinPropDrawCount;
			public int Number;
			public int RequiredBuyCount;
		}


		public int DrawsMax;
		public int DrawsMin;
		public bool IsEvent;
		public bool IsLimited;
		public int MegaDrawMultiplier;
		public int PreviewPriority;
		public int PromoTemplateId;
		public int SmallGraphicID;
		public List<Threshold> Thresholds = new List<Threshold>();
		public int Title;
	}
}
