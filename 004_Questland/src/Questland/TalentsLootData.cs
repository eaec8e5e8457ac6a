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
			public int Price;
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

		public int GetThresholdsCount()
		{
			return Thresholds.Count;
		}

		/// <summary>The tier at the index, or null outside the list.</summary>
		public Threshold GetThreshold(int index)
		{
			return index >= 0 && index < Thresholds.Count ? Thresholds[index] : null;
		}

		public Threshold GetLastThreshold()
		{
			return Thresholds.Count > 0 ? Thresholds[Thresholds.Count - 1] : null;
		}

		/// <summary>
		/// The tier the event's purchase count is in: the last tier whose required buy count has
		/// been reached (the first tier before any purchase).
		/// </summary>
		public Threshold GetCurrentThreshold()
		{
			if (Thresholds.Count == 0)
			{
				return null;
			}
			var bought = GameMaster.World.EventNew.Progress.Data.TalentsLootCount;
			var current = Thresholds[0];
			for (var i = 1; i < Thresholds.Count; i++)
			{
				if (bought >= Thresholds[i].RequiredBuyCount)
				{
					current = Thresholds[i];
				}
			}
			return current;
		}
		public int Title;

		/// <summary>
		/// The gem price of the next draw, from the current threshold; nothing when there is no
		/// threshold.
		/// </summary>
		public Currency GetCurrentPrice()
		{
			var threshold = GetCurrentThreshold();
			return new Currency(0, threshold != null ? threshold.Price : 0);
		}
	}
}
