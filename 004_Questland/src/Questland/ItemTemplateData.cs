using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The server data of an item template (static data "item_templates"), as ItemTemplateParser
	/// fills it; ItemTemplate shows it to the game through IItemTemplate.
	/// </summary>
	[Serializable]
	public class ItemTemplateData
	{
		/// <summary>A bonus the item gives while the other required items are worn with it.</summary>
		[Serializable]
		public class CombinedEffectData
		{
			public string Name;
			public GearItem.StatType EffectType;
			public int ValuePct;
			public List<uint> RequiredItemTemplates = new List<uint>();
		}

		/// <summary>How a guild banner part looks: colour, order and the avatar bundles by id.</summary>
		[Serializable]
		public class BannerInfo
		{
			public bool IsAvailable;
			public GearItem.BannerPart Part;
			public Color Color = Color.white;
			public int Order;
			public Dictionary<int, string> AvatarIDs = new Dictionary<int, string>();
		}

		/// <summary>The talent part of a talent template: extraction cost, graphics, stars and skills.</summary>
		[Serializable]
		public class TalentInfo
		{
			public int BackgroundGraphicID;
			public int ExtractAmount;
			public uint ExtractTemplate;
			public int PreviewGraphicID;
			public int RequiredStars;
			public List<int> Skills = new List<int>();
		}

		/// <summary>False only for the placeholder given for an unknown template id.</summary>
		public bool Valid = true;
		public uint ID;
		public string Name;
		public string Description;
		public GearItem.EquipSlot Slot;
		public GearItem.ItemQuality Quality;
		public uint WearableSetID;
		public int GraphicsID;
		public int GraphicsBodyID;
		public bool IsValuable;
		public int BuyPriceBasic;
		public int BuyPricePremium;
		public bool IsGift;
		public bool IsHiddenInOrbList;
		public int SortingOrder;
		public bool IsUniversalKey;
		public int UniversalKeyRollerID;
		public int IndexPoints;
		public bool VisibleInIndex;
		public int EventID;
		public int RequiredLevel;
		public int PartsRequiredCount;
		public ItemData PartsCombinedItem;

		public ItemStatsData Stats = new ItemStatsData();
		public ItemStatsData StatIncements = new ItemStatsData();
		public List<CombinedEffectData> CombinedEffects = new List<CombinedEffectData>();

		public GearItem.ItemEffect Effect;
		public int EffectValue;
		public int EffectRequiredAmount;
		public UsableItemTargetPlace UsableItemTargetPlace;

		public List<List<uint>> PreviewItems = new List<List<uint>>();
		public int PreviewGold;
		public int PreviewPremium;
		public bool GuaranteedRewards;
		public List<uint> BonusItems = new List<uint>();

		public BannerInfo Banner = new BannerInfo();
		public TalentInfo Talent = new TalentInfo();
		public DropRatesData DropRates;
		public PassiveSkillData PassiveSkill = new PassiveSkillData();

		public List<int> PetSkills = new List<int>();
		public List<PetEvolveData> PetEvolveDatas = new List<PetEvolveData>();
		public List<int> PetAnimatedGraphicsPerEvolve = new List<int>();
		public List<int> PetBackgroundGraphicsPerEvolve = new List<int>();
		public List<int> PetEvolveIconGraphics = new List<int>();
	}
}
