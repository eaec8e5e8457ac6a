using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of ItemTemplate, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ItemTemplateData
	{
		[Serializable]
		public class BannerInfo
		{
			public List<object> AvatarIDs = new List<object>();
			public int Color;
			public int IsAvailable;
			public int Order;
			public GearItem.BannerPart Part;
		}

		[Serializable]
		public class CombinedEffectData
		{
			public GearItem.StatType EffectType;
			public List<GearItem> RequiredItems = new List<GearItem>();
			public GearItem.StatType Type;
			public int Value;
			public int ValuePct;
		}

		[Serializable]
		public class TalentInfo
		{
			public int BackgroundGraphicID;
			public int ExtractAmount;
			public int ExtractTemplate;
			public int PreviewGraphicID;
			public int RequiredStars;
		}

		[Serializable]
		public class PassiveSkillData
		{
			public int ChancePct;
			public int Description;
			public int Duration;
			public PassiveEffectType EffectType;
			public int Name;
			public PassiveTriggerType TriggerType;
			public int Value;
		}

		[Serializable]
		public class StatIncementsData
		{
			public int Attack;
			public int Defense;
			public int Health;
			public int Magic;
			public int StatsSum;
		}

		[Serializable]
		public class StatsData
		{
			public int Attack;
			public int Defense;
			public int Health;
			public int Magic;
			public int OrbType;
			public int StatsSum;
		}

		public BannerInfo Banner = new BannerInfo();
		public List<object> BonusItems = new List<object>();
		public int BuyPriceBasic;
		public int BuyPricePremium;
		public int CombinedEffects;
		public string Description;
		public int DictContainer;
		public DropRatesData DropRates;
		public GearItem.ItemEffect Effect;
		public int EffectRequiredAmount;
		public PassiveEffectType EffectType;
		public int EffectValue;
		public int EventID;
		public string Format;
		public int GraphicsBodyID;
		public int GraphicsID;
		public bool GuaranteedRewards;
		public uint ID;
		public bool Id;
		public int IndexPoints;
		public bool IsGift;
		public bool IsHiddenInOrbList;
		public bool IsUniversalKey;
		public bool IsValuable;
		public int MaxSkillUpgradeLevel;
		public string Name;
		public int Origin;
		public bool Owner;
		public ItemData PartsCombinedItem;
		public int PartsRequiredCount;
		public PassiveSkillData PassiveSkill = new PassiveSkillData();
		public List<int> PetAnimatedGraphicsPerEvolve = new List<int>();
		public List<int> PetBackgroundGraphicsPerEvolve = new List<int>();
		public List<object> PetEvolveDatas = new List<object>();
		public List<int> PetEvolveIconGraphics = new List<int>();
		public List<object> PetSkills = new List<object>();
		public int PreviewGold;
		public bool PreviewItems;
		public int PreviewPremium;
		public GearItem.ItemQuality Quality;
		public int RequiredLevel;
		public GearItem.EquipSlot Slot;
		public int SortingOrder;
		public StatIncementsData StatIncements = new StatIncementsData();
		public StatsData Stats = new StatsData();
		public int TemplateID;
		public PassiveTriggerType TriggerType;
		public int UniversalKeyRollerID;
		public UsableItemTargetPlace UsableItemTargetPlace;
		public bool Valid;
		public int VisibleInIndex;
		public uint WearableSetID;
	}
}
