/*
 * Holds the player hero's data and the pieces built on it, plus a weak handle that does not keep a
 * hero alive. Stats, gear, activity and body objects are each given the hero when it is built, and
 * pet setups are built lazily on first use. Pending money and task values are merged through
 * UpdatePartialData, which raises a single event. Gender changes and random looks rewrite face
 * elements and color indices in the data before the visual body is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Network;
using Facebook.Unity;
using Tornelia.Stone.Resources;
using DataEntity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
	/// <summary>
	/// Get returns null once the hero has been garbage collected.
	/// </summary>
	public class HeroWeakReference
	{
		private readonly WeakReference _weakReference;

		public HeroWeakReference(Hero hero)
		{
			_weakReference = new WeakReference(hero);
		}

		public Hero Get()
		{
			return _weakReference.Target as Hero;
		}
	}

	public class Hero : DataObject<HeroData>
	{
		private readonly InterEntity _petConfigsEntity;
		private PetConfigs _petConfigs;

		public uint ID { get { return Data.Id; } }
		public HeroStats Stats { get; private set; }

		public HeroGear Gear { get; private set; }

		public HeroActivity Activity { get; private set; }
		public HeroBody Body { get; private set; }

		public double UpdateTimestamp { get { return Data.UpdateTimestamp; } }
		public int BattleID { get { return -1; } }

		public Hero()
		{
			// The hero's pet setups: the server's "hero_pet_groups", setup number to the pets' item ids.
			_petConfigsEntity = new InterEntity(false, "data", "hero_pet_groups");
			Stats = new HeroStats(this);
			Gear = new HeroGear(this);
			Activity = new HeroActivity(this);
			Body = new HeroBody(this);
		}

		public HeroProfile Profile
		{
			get
			{
				// Create is called on every read; no profile is cached here.
				return Create <HeroProfile>(Data);
			}
		}

		private const string TAG_HAIR_COLOR_LIST_NAME = "Hero_Hair";
		private const string TAG_BODY_COLOR_LIST_NAME = "Hero_Skin";

		private int? _configNo;

		public PetConfigs PetConfigs
		{
			get
			{
				// Built on first read from the entity made in the constructor, then reused.
				if (_petConfigs == null)
				{
					_petConfigs = new PetConfigs(_petConfigsEntity);
				}
				return _petConfigs;
			}
		}

		public int CurrentPetConfig
		{
			// The first read fetches from GameplaySettings and caches the result; later reads skip
			// the settings. A value read this way is not clamped, only a value that is set.
			get { return _configNo ?? (_configNo = GameplaySettings.CurrentPetConfig.Get()).Value; }
			set
			{
				_configNo = Math.Max(1, Math.Min(4, value)); // Keep the assignment within bounds [1..4].
				// The clamped value is what gets saved: setting 7 stores 4, setting 0 stores 1.
				GameplaySettings.CurrentPetConfig.Set(_configNo.Value);
			}
		}

		private void RefreshPetGroups() 
		{
			GameMaster.Events.Rise(GameEventType.RefreshPets);
		}

		public void UpdatePartialData()
		{
			// Each call sits left of ||, so every field is applied even after an earlier one has
			// reported a change.
			bool updated = DataUpdated(ref Data.MoneyBasic, ref Data.TempMoneyBasic);
			updated = DataUpdated(ref Data.MoneyPremium, ref Data.TempMoneyPremium) || updated;
            updated = DataUpdated(ref Data.DailyTasksTaken, ref Data.TempDailyTasksTaken) || updated;
            // One HeroStatsChanged event covers any number of changed fields; there is none when
            // every pending value was null or equal.
            if (updated)
            {
                GameMaster.Events.Rise(GameEventType.HeroStatsChanged);
            }
        }

		/// <summary>
		/// Applies a pending value once and clears it. With current 100 and value 150, current
		/// becomes 150, value becomes null, and the result is true. With value 100 the result is
		/// false, and the value is still cleared.
		/// </summary>
		private bool DataUpdated(ref int current, ref int? value)
		{
			if (!value.HasValue)
			{
				return false;
			}

			bool result = current != value.Value;

			current = value.Value;
			value = null;
			return result;
		}

		public void GetAvatar(System.Action <Texture2D> action)
		{
			HeroAvatarGetter.GetAvatar(this.ID, action, this);
		}

		public void ChangeGender(Dictionary<HeroBody.Element, int> elementsOfOtherGender, int bodyColorIndex, int hairColorIndex, Action onBodyCreated)
		{
			// A Female hero becomes Male; any other value becomes Female.
			Data.Gender = Data.Gender == HeroCharacteristics.Gender.Female ? HeroCharacteristics.Gender.Male : HeroCharacteristics.Gender.Female;

			// Get same body parts for both genders, or randomize new appearance.
			if (elementsOfOtherGender == null)
				RandomizeLook();
			else
				SetCharacterBodyPartsAndColors(elementsOfOtherGender, bodyColorIndex, hairColorIndex);

			// The visual body is rebuilt only after the data has been changed.
			HeroBodiesManager.MainHeroBody.ChangeGender(Stats.Gender, onBodyCreated);
		}

		private void SetCharacterBodyPartsAndColors(Dictionary<HeroBody.Element, int> elementsOfOtherGender, int bodyColorIndex, int hairColorIndex)
		{
			// Each of the six face elements uses the supplied id, or a random one when it is
			// missing. Colors are taken as given.
			Data.BodyElements[(int)HeroBody.Element.Hair] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.Hair);
			Data.BodyElements[(int)HeroBody.Element.FacialHair] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.FacialHair);
			Data.BodyElements[(int)HeroBody.Element.FaceSpecial] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.FaceSpecial);
			Data.BodyElements[(int)HeroBody.Element.Nose] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.Nose);
			Data.BodyElements[(int)HeroBody.Element.Eyebrows] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.Eyebrows);
			Data.BodyElements[(int)HeroBody.Element.Eyes] = GetFromDictOrRandomElement(elementsOfOtherGender, HeroBody.Element.Eyes);

			Data.BodyColor = bodyColorIndex;
			Data.HairColor = hairColorIndex;
		}

		private int GetFromDictOrRandomElement(Dictionary<HeroBody.Element, int> elementsOfOtherGender, HeroBody.Element element)
		{
			int id = 0;
			// On failure TryGetValue leaves id at 0, and the random pick then replaces it.
			if (elementsOfOtherGender == null || elementsOfOtherGender.TryGetValue(element, out id) == false)
			{
				id = GetRandomPartIdForElement(element, Stats.Gender);
			}
			return id;
		}

		/// <summary>
		/// Rerolls both color indices and the six face elements; other BodyElements entries are
		/// left unchanged.
		/// </summary>
		public void RandomizeLook()
		{
			Data.BodyColor = GetRandomBodyColorIndex();
			Data.HairColor = GetRandomHairColorIndex();

			Data.BodyElements[(int)HeroBody.Element.Hair] = GetRandomPartIdForElement(HeroBody.Element.Hair, Stats.Gender);
			Data.BodyElements[(int)HeroBody.Element.FacialHair] = GetRandomPartIdForElement(HeroBody.Element.FacialHair, Stats.Gender);
			Data.BodyElements[(int)HeroBody.Element.FaceSpecial] = GetRandomPartIdForElement(HeroBody.Element.FaceSpecial, Stats.Gender);
			Data.BodyElements[(int)HeroBody.Element.Nose] = GetRandomPartIdForElement(HeroBody.Element.Nose, Stats.Gender);
			Data.BodyElements[(int)HeroBody.Element.Eyebrows] = GetRandomPartIdForElement(HeroBody.Element.Eyebrows, Stats.Gender);
			Data.BodyElements[(int)HeroBody.Element.Eyes] = GetRandomPartIdForElement(HeroBody.Element.Eyes, Stats.Gender);
		}

		private int GetRandomPartIdForElement(HeroBody.Element element, HeroCharacteristics.Gender gender)
		{
			// Female heroes get 0 for facial hair instead of a random pick.
			if (element == HeroBody.Element.FacialHair && gender == HeroCharacteristics.Gender.Female)
			{
				return 0;
			}

			return gender == HeroCharacteristics.Gender.Female ?
				GameMaster.World.FemaleBarberShop.GetRandomPartIdForElement(element)
				: GameMaster.World.BarberShop.GetRandomPartIdForElement(element);
		}

		private int GetRandomBodyColorIndex()
		{
			List<PygmyMonkey.ColorPalette.ColorInfo> lstBodyColors = GetColors(TAG_BODY_COLOR_LIST_NAME);

			if (lstBodyColors != null)
			{
				// The upper bound is exclusive, so a 5-color palette gives 0 to 4, and an empty
				// one gives 0.
				int bodyColorIndex = UnityEngine.Random.Range(0, lstBodyColors.Count);
				return bodyColorIndex;
			}
			else
				return 0;
		}

		private int GetRandomHairColorIndex()
		{
			List<PygmyMonkey.ColorPalette.ColorInfo> lstHairColors = GetColors(TAG_HAIR_COLOR_LIST_NAME);

			if (lstHairColors != null)
			{
				int hairColorIndex = UnityEngine.Random.Range(0, lstHairColors.Count);
				return hairColorIndex;
			}
			else
				return 0;
		}

		private static List<PygmyMonkey.ColorPalette.ColorInfo> GetColors(string paletteName)
		{
			// Looks the palette up by name; the callers fall back to index 0 when its color list
			// is null.
			int paletteIndex = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.getPaletteIndexFromName(paletteName);

			return PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[paletteIndex].colorInfoList;
		}

		public bool IsInGuild()
		{
			// A guild id of 0 or below means no guild.
			return Stats.GuildID > 0;
		}
	}
}
