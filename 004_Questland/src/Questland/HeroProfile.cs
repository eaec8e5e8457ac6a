/*
 * Wraps a hero's downloaded HeroData as read-only values and helpers: stats, body elements,
 * equipped gear, rankings, look, palette colours and event multipliers. Gear and multipliers are
 * looked up in world containers by the profile's ID. For the local hero, Gender and multipliers
 * come from live state instead of the data. Hair and skin palette lookups are resolved once into
 * static fields shared by all profiles, then reused to clamp colour indices.
 */
using Tornelia.Stone.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Questland
{
    public class HeroProfile : DataObject<HeroData>
    {
        private static bool _hairDataReceived;
        private static int _hairCustomPaletteIndex;
        private static int _hairMaxColors;

        private static bool _skinDataReceived;
        private static int _skinCustomPaletteIndex;
        private static int _skinMaxColors;

        public HeroProfile() { }

        /// <summary>
        /// Age in seconds after which ShouldRedownload reports the data as stale, ten minutes here.
        /// </summary>
        private const double REDOWNLOAD_DATA_AFTER_SEC = 600.0;

        public long ID => Data.Id;

        public string Name => Data.Name;

        public int GuildID => Data.GuildID;

        public bool IsPartialProfile => Data.IsPartialData;

        /// <summary>
        /// This can save us from some empty gender problems.
        /// Our hero's stats update before displaying gender.
        /// </summary>
        public HeroCharacteristics.Gender Gender => ID == GameMaster.Hero.ID ? GameMaster.Hero.Stats.Gender : Data.Gender;

        public int Level => Data.Level;

        public int HeroPower => Data.HeroPower;

        public int GlobalRankPosition => Data.GlobalRankPosition;

        public int LeagueNumber => Data.HeroLeague;

        public int LeagueIndex => Data.HeroLeagueIndex;

        public int FameLevel => Data.FameLevel;

        public float AttackStat => Data.AttackStat;

        public float DefenceStat => Data.DefenceStat;

        public float HealthStat => Data.HealthStat;

        public float MagicStat => Data.MagicStat;

        public bool ShouldRedownload()
        {
            // Data updated at timestamp 1000 counts as stale from 1601 on, since the difference
            // must exceed 600 rather than equal it.
            return Timer.Timestamp() - Data.UpdateTimestamp > REDOWNLOAD_DATA_AFTER_SEC;
        }

        public int GetElementIndex(HeroBody.Element type)
        {
            var boddyElements = Data.BodyElements;

            // A missing element falls back to index 0 instead of throwing.
            return !boddyElements.ContainsKey((int) type) ? 0 : boddyElements[(int) type];
        }

        public Dictionary<HeroBody.Element, int> GetBodyElements()
        {
            Dictionary<HeroBody.Element, int> result = new Dictionary<HeroBody.Element, int>();

            foreach (var element in Data.BodyElements)
            {
                // Int keys from the data are cast back to the enum, so the result mirrors
                // Data.BodyElements entry for entry.
                result[(HeroBody.Element) element.Key] = element.Value;
            }

            return result;
        }

        public GearItem GetEquippedItemAtSlot(GearItem.EquipSlot slot)
        {
            // HeroProfileItems answers from the local hero's own gear when ID is the local hero,
            // and from cached profile items otherwise; the method returns null when nothing sits
            // in the slot.
            var items = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(ID);

            foreach (GearItem item in items.Values)
            {
                if (item.Slot == slot) return item;
            }

            return null;
        }

        public static RankingPosition GetAnyRanking(long heroID)
        {
            // The league position is used only when the ranking lookup returns null.
            return GameMaster.World.Rankings.GetAnyPositionForHero(heroID) ?? GameMaster.World.Leagues.GetPositionForHero(heroID);
        }

        public void SetLook(BodyBehaviour body, Action onFinished)
        {
            // ProfileID is set first to tie the body to this hero, then characteristics, look,
            // colours and animation are applied; onFinished waits for the body's update to
            // complete.
            body.ProfileID = ID;

            body.SetHeroCharacteristics(Data.Race, Data.FightingClass, Data.Gender);
            body.ForceUpdateLook();
            body.SetSkinColor(HeroBody.GetBodyColor(Data.BodyColor));
            body.SetHairColor(HeroBody.GetHairColor(Data.HairColor));
            body.ResetHeroAnimation();

            body.ExecuteOnUpdateFinished(onFinished);
        }
        
        
        public int GetStat(GearItem.StatType stat)
        {
            switch (stat)
            {
                case GearItem.StatType.Attack:
                    // The cast truncates the float toward zero, so 12.9 gives 12; unhandled stat
                    // types fall through to 0.
                    return (int) AttackStat;
                case GearItem.StatType.Defence:
                    return (int) DefenceStat;
                case GearItem.StatType.Health:
                    return (int) HealthStat;
                case GearItem.StatType.Magic:
                    return (int) MagicStat;
            }

            return 0;
        }

        public int GetBestStat()
        {
            // Takes the largest of the four stats and then truncates it, so 10.5, 20.7, 15 and 3
            // give 20.
            return (int) Math.Max(Math.Max(AttackStat, DefenceStat), Math.Max(HealthStat, MagicStat));
        }

        private static void GetHairData()
        {
            // After the first call the palette index and colour count sit in static fields, so
            // later calls skip the name lookup.
            if (_hairDataReceived) return;

            _hairCustomPaletteIndex = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.getPaletteIndexFromName("Hero_Hair");

            _hairMaxColors = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[_hairCustomPaletteIndex].colorInfoList.Count;

            _hairDataReceived = true;
        }

        public UnityEngine.Color GetHairColor()
        {
            GetHairData();

            int colorVal = Data.HairColor;

            // Out-of-range indices fall back to the first palette colour: with 8 colours, an index
            // of 8 or -1 becomes 0.
            if (colorVal < 0 || colorVal >= _hairMaxColors) colorVal = 0;

            var color = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[_hairCustomPaletteIndex]
                .colorInfoList[colorVal].color;

            return color;
        }

        private static void GetSkinData()
        {
            if (_skinDataReceived) return;

            _skinCustomPaletteIndex = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.getPaletteIndexFromName(PaletteColors.Hero_Skin.ToString());

            _skinMaxColors = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[_skinCustomPaletteIndex].colorInfoList.Count;

            _skinDataReceived = true;
        }

        public UnityEngine.Color GetBodyColor()
        {
            GetSkinData();

            int colorVal = Data.BodyColor;

            if (colorVal < 0 || colorVal >= _skinMaxColors) colorVal = 0;

            var color = PygmyMonkey.ColorPalette.ColorPaletteData.Singleton.colorPaletteList[_skinCustomPaletteIndex]
                .colorInfoList[colorVal].color;

            return color;
        }

        public HeroEventMultipliersProfile MultipliersProfile
        {
            get
            {
                // For the local hero the multipliers are rebuilt from the battle event's slots on
                // each access; other heroes get the cached per-hero profile, which can be null.
                if (ID == GameMaster.World.Hero.ID)
                {
                    var slots = GameMaster.World.BattleEvent.EventMultipliers.GetSlotsEntity();
                    return new HeroEventMultipliersProfile(slots, ID);
                }

                return GameMaster.World.HeroProfileMulitpliers.GetEventMultipliersForHero(ID);
            }
        }

        public IItemModel GetInsertedMultiplierItem(int slotRow, int slotID)
        {
            HeroEventMultipliersProfile profile = MultipliersProfile;

            // Returns null when no battle event is available or when no multiplier profile exists
            // for this hero.
            if (!GameMaster.World.BattleEvent.IsEventAvailable() || profile == null) return null;

            var itemBase = profile.GetItemEquippedInSlot(slotRow, slotID);

            return itemBase;
        }
    }
}
