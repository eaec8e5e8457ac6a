/*
 * Decides whether game features are open to the hero by comparing per-feature unlock levels in the
 * loaded FeaturesUnlockData with GameMaster.Hero.Stats.Level. Screens, popups, barter shops,
 * battle difficulties and currency template IDs are each mapped to a feature through a lookup
 * table, and anything missing from its table is treated as open. IsFeatureUnlocked and UnlockLevel
 * are the core queries, and a composite feature such as Forge takes the lowest unlock level among
 * its parts. Static tables give the localized title, description tag and building-or-feature label
 * used when a feature is shown as locked or newly opened.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;

namespace Questland
{
    /// <summary>
    /// Data.UnlockLevels holds the hero level at which each feature opens; a feature absent from it
    /// is never unlocked by IsFeatureUnlocked.
    /// </summary>
    public class FeaturesUnlock : DataObject<FeaturesUnlockData>
    {
        /// <summary>
        /// Built on the first template-ID query rather than at construction; its keys are currency
        /// template IDs read from GameMaster.World.Config.
        /// </summary>
        private Dictionary<uint, FeatureType> _templateIDToFeature;

        /// <summary>
        /// Several screens share one feature, such as the four guild screens or the two craft
        /// challenge screens under Merge. Screens not listed are always shown and report unlock
        /// level 0.
        /// </summary>
        private readonly Dictionary<SceneSwitcher.GameplayScreen, FeatureType> _screenToFeature =
            new Dictionary<SceneSwitcher.GameplayScreen, FeatureType>
            {
                {SceneSwitcher.GameplayScreen.Tower, FeatureType.Tower},
                {SceneSwitcher.GameplayScreen.Journey, FeatureType.Docks},
                {SceneSwitcher.GameplayScreen.Marketplace, FeatureType.GearShop},
                {SceneSwitcher.GameplayScreen.ItemShop, FeatureType.GearShop},
                {SceneSwitcher.GameplayScreen.Bank, FeatureType.Bank},
                {SceneSwitcher.GameplayScreen.BankNew, FeatureType.Bank},
                {SceneSwitcher.GameplayScreen.Tavern, FeatureType.Tavern},
                {SceneSwitcher.GameplayScreen.Spin, FeatureType.Tavern},
                {SceneSwitcher.GameplayScreen.ForgeCraft, FeatureType.Merge},
                {SceneSwitcher.GameplayScreen.ForgeSmelt, FeatureType.Smelt},
                {SceneSwitcher.GameplayScreen.ForgeDivide, FeatureType.Divide},
                {SceneSwitcher.GameplayScreen.Reforge, FeatureType.ForgeReforge},
                {SceneSwitcher.GameplayScreen.Extract, FeatureType.Extract},
                {SceneSwitcher.GameplayScreen.DailyDemon, FeatureType.DailyDemon},
                {SceneSwitcher.GameplayScreen.DailyDungeon, FeatureType.DailyDungeon},
                {SceneSwitcher.GameplayScreen.PowerTrial, FeatureType.PowerTrial},
                {SceneSwitcher.GameplayScreen.Survival, FeatureType.Survival},
                {SceneSwitcher.GameplayScreen.League, FeatureType.Arena},
                {SceneSwitcher.GameplayScreen.GuildChoice, FeatureType.Guild},
                {SceneSwitcher.GameplayScreen.Guild, FeatureType.Guild},
                {SceneSwitcher.GameplayScreen.GuildHouse, FeatureType.Guild},
                {SceneSwitcher.GameplayScreen.GuildTent, FeatureType.Guild},
                {SceneSwitcher.GameplayScreen.BarterShop, FeatureType.TradeShop},
                {SceneSwitcher.GameplayScreen.Forge, FeatureType.Forge},
                {SceneSwitcher.GameplayScreen.BossChallenge, FeatureType.BossChallenge},
                {SceneSwitcher.GameplayScreen.CraftChallengeDetails, FeatureType.Merge},
                {SceneSwitcher.GameplayScreen.SubCraftChallengeDetails, FeatureType.Merge}
            };

            /// <summary>
            /// Forge unlocks as soon as any of its four sub-features does; its own UnlockLevels
            /// entry, if any, is never read by IsFeatureUnlocked or UnlockLevel.
            /// </summary>
            private readonly Dictionary<FeatureType, FeatureType[]> _complexFeature =
                new Dictionary<FeatureType, FeatureType[]>
                {
                    {FeatureType.Forge, new[] {FeatureType.Merge, FeatureType.Smelt, FeatureType.Divide, FeatureType.ForgeReforge}}
                };

            /// <summary>
            /// Features with a dedicated tutorial; any other feature gets the enum's default value
            /// from GetFeatureTutorial.
            /// </summary>
            private readonly Dictionary<FeatureType, TutorialType> _featureToTutorial =
             new Dictionary<FeatureType, TutorialType>
                {
                    {FeatureType.GearShop, TutorialType.Market},
                    {FeatureType.Tavern, TutorialType.Tavern},
                    {FeatureType.Orbs, TutorialType.Orb},
                    {FeatureType.Merge, TutorialType.ChallengeCraft}
                                    };

        /// <summary>
        /// The three glyph popups share Orbs; popups not listed always show.
        /// </summary>
        private readonly Dictionary<PopupType, FeatureType> _popupToFeature =
            new Dictionary<PopupType, FeatureType>
            {
                {PopupType.GlyphSwap, FeatureType.Orbs},
                {PopupType.GlyphsViewer, FeatureType.Orbs},
                {PopupType.GlyphUpgrade, FeatureType.Orbs},
                {PopupType.ItemBoost, FeatureType.ItemBoost}
            };

        /// <summary>
        /// The PvP shop follows Arena; shops not listed always show.
        /// </summary>
        private readonly Dictionary<BarterShopType, FeatureType> _barterShopToFeature =
            new Dictionary<BarterShopType, FeatureType>
            {
                {BarterShopType.PVP, FeatureType.Arena},
                {BarterShopType.DailyTask, FeatureType.CityStampShop},
                {BarterShopType.Journey, FeatureType.CityBarrelShop}
            };

        /// <summary>
        /// Only Hard and Hell are gated; other difficulties are always allowed.
        /// </summary>
        private readonly Dictionary<BattleDifficulty, FeatureType> _difficultyToFeature =
            new Dictionary<BattleDifficulty, FeatureType>
            {
                {BattleDifficulty.Hard, FeatureType.BattleHard},
                {BattleDifficulty.Hell, FeatureType.BattleHell}
            };

        /// <summary>
        /// Pvp and Arena share the arena title. A feature missing here makes GetTitle log a warning
        /// and return an empty string.
        /// </summary>
        private static readonly Dictionary<FeatureType, LexiconTags> Titles = new Dictionary<FeatureType, LexiconTags>
        {
            {FeatureType.Tower, LexiconTags.T_PLACE_TOWER},
            {FeatureType.Docks, LexiconTags.T_DOCKS_NAME},
            {FeatureType.GearShop, LexiconTags.T_PLACE_SHOP},
            {FeatureType.Tavern, LexiconTags.T_PLACE_TAVERN},
            {FeatureType.Extract, LexiconTags.T_PLACE_FORGE_EXTRACT},
            {FeatureType.Divide, LexiconTags.T_PLACE_FORGE_DIVIDE},
            {FeatureType.ItemBoost, LexiconTags.T_ITEM_BOOST},
            {FeatureType.Merge, LexiconTags.T_PLACE_FORGE_CRAFT},
            {FeatureType.Collection1, LexiconTags.B_COLLECTION_I},
            {FeatureType.Collection2, LexiconTags.B_COLLECTION_II},
            {FeatureType.SecretCode, LexiconTags.T_PLACE_SECRET_CODE},
            {FeatureType.Orbs, LexiconTags.T_ORBS},
            {FeatureType.DailyDemon, LexiconTags.T_PLACE_TOWER_HYDRA_HORROR},
            {FeatureType.TowerBoss, LexiconTags.T_PLACE_TOWER_BOSS},
            {FeatureType.Survival, LexiconTags.T_PLACE_TOWER_SURVIVAL},
            {FeatureType.SummoningLair, LexiconTags.T_PLACE_TOWER_SUMMONING_LAIR},
            {FeatureType.Pvp, LexiconTags.T_PLACE_ARENA},
            {FeatureType.PvpLeague, LexiconTags.T_LEAGUES},
            {FeatureType.Smelt, LexiconTags.T_PLACE_FORGE_SMELT},
            {FeatureType.Arena, LexiconTags.T_PLACE_ARENA},
            {FeatureType.CityBarrelShop, LexiconTags.T_PLACE_BARREL_SHOP},
            {FeatureType.CityStampShop, LexiconTags.T_PLACE_STAMP_SHOP},
            {FeatureType.BattleHard, LexiconTags.T_PLACE_DIFFICULTY_HARD},
            {FeatureType.BattleHell, LexiconTags.T_PLACE_DIFFICULTY_HELL},
            {FeatureType.ForgeReforge, LexiconTags.T_PLACE_REFORGE},
            {FeatureType.Guild, LexiconTags.T_PLACE_GUILD},
            {FeatureType.TradeShop, LexiconTags.T_PLACE_TRADE_SHOP},
            {FeatureType.Forge, LexiconTags.T_PLACE_FORGE},
            {FeatureType.BossChallenge, LexiconTags.T_PLACE_BOSSCHALLENGE},
            {FeatureType.QuestEvents, LexiconTags.T_PLACE_QUEST_EVENTS},
        };

        /// <summary>
        /// Values are text tags resolved through Lexicon.GetByTextTag; Arena and Pvp share one tag.
        /// </summary>
        private static readonly Dictionary<FeatureType, String> Descriptions = new Dictionary<FeatureType, string>
        {
            {FeatureType.Arena, "I_FEATURE_UNLOCK_DESC_PVP"},
            {FeatureType.Tower, "I_FEATURE_UNLOCK_DESC_TOWER"},
            {FeatureType.Docks, "I_FEATURE_UNLOCK_DESC_DOCKS"},
            {FeatureType.GearShop, "I_FEATURE_UNLOCK_DESC_GEARSHOP"},
            {FeatureType.Tavern, "I_FEATURE_UNLOCK_DESC_TAVERN"},
            {FeatureType.Extract, "I_FEATURE_UNLOCK_DESC_EXTRACT"},
            {FeatureType.Divide, "I_FEATURE_UNLOCK_DESC_DIVIDE"},
            {FeatureType.ItemBoost, "I_FEATURE_UNLOCK_DESC_ITEMBOOST"},
            {FeatureType.Merge, "I_FEATURE_UNLOCK_DESC_MERGE"},
            {FeatureType.Collection1, "I_FEATURE_UNLOCK_DESC_COLLECTION_I"},
            {FeatureType.Collection2, "I_FEATURE_UNLOCK_DESC_COLLECTION_II"},
            {FeatureType.SecretCode, "I_FEATURE_UNLOCK_DESC_SECRET_CODE"},
            {FeatureType.Orbs, "I_FEATURE_UNLOCK_DESC_ORBS"},
            {FeatureType.DailyDemon, "I_FEATURE_UNLOCK_DESC_DAILY_DEMON"},
            {FeatureType.TowerBoss, "I_FEATURE_UNLOCK_DESC_TOWER_BOSS"},
            {FeatureType.Survival, "I_FEATURE_UNLOCK_DESC_SURVIVAL"},
            {FeatureType.SummoningLair, "I_FEATURE_UNLOCK_DESC_SUMMONING_LAIR"},
            {FeatureType.Pvp, "I_FEATURE_UNLOCK_DESC_PVP"},
            {FeatureType.PvpLeague, "I_FEATURE_UNLOCK_DESC_PVP_LEAGUE"},
            {FeatureType.Smelt, "I_FEATURE_UNLOCK_DESC_SMELT"},
            {FeatureType.ForgeReforge, "I_FEATURE_UNLOCK_DESC_REFORGE"},
            {FeatureType.BattleHard, "I_FEATURE_UNLOCK_DESC_BATTLE_HARD"},
            {FeatureType.BattleHell, "I_FEATURE_UNLOCK_DESC_BATTLE_HELL"},
            {FeatureType.TradeShop, "I_FEATURE_UNLOCK_DESC_TRADE_SHOP"},
            {FeatureType.BossChallenge, "I_FEATURE_UNLOCK_DESC_BOSS_CHALLENGE"},
            {FeatureType.Guild, "I_FEATURE_UNLOCK_DESC_GUILD"},
            {FeatureType.QuestEvents, "I_FEATURE_UNLOCK_DESC_QUEST_EVENTS"},
        };

        /// <summary>
        /// Features that GetUnlockType labels as a new building. Event and BarberShop appear here
        /// but not in Titles or Descriptions.
        /// </summary>
        private static readonly List<FeatureType> Buildings = new List<FeatureType>
        {
            FeatureType.Docks,
            FeatureType.GearShop,
            FeatureType.Tavern,
            FeatureType.SecretCode,
            FeatureType.DailyDemon,
            FeatureType.TowerBoss,
            FeatureType.Survival,
            FeatureType.SummoningLair,
            FeatureType.Pvp,
            FeatureType.PvpLeague,
            FeatureType.Event,
            FeatureType.BarberShop,
            FeatureType.BossChallenge,
        };


        /// <summary>
        /// Maps each listed currency's template ID to its feature, so IsTemplateIDFeatureUnlocked
        /// can gate that currency on the feature. If two config IDs coincide, the later assignment
        /// wins.
        /// </summary>
        private void InitTemplateIdToFeature()
        {
            _templateIDToFeature = new Dictionary<uint, FeatureType>();
            _templateIDToFeature[GameMaster.World.Config.ItemDailyTaskCurrencyTplId] = FeatureType.CityStampShop;
            _templateIDToFeature[GameMaster.World.Config.ItemReforgeCurrencyTplId] = FeatureType.ForgeReforge;
            _templateIDToFeature[GameMaster.World.Config.ExtractCurrencyTplId] = FeatureType.Extract;
            _templateIDToFeature[GameMaster.World.Config.ItemJourneyCurrencyTplId] = FeatureType.Docks;
            _templateIDToFeature[GameMaster.World.Config.ItemHonorCurrencyTplId] = FeatureType.Arena;
            _templateIDToFeature[GameMaster.World.Config.GetCollectionCurrencyTemplateID(CollectionsType.Collection1)] = FeatureType.Collection1;
            _templateIDToFeature[GameMaster.World.Config.GetCollectionCurrencyTemplateID(CollectionsType.Collection2)] = FeatureType.Collection2;
        }

        /// <summary>
        /// Unknown template IDs are not gated and report unlocked; only the mapped currencies
        /// depend on hero level.
        /// </summary>
        public bool IsTemplateIDFeatureUnlocked(uint templateID)
        {
            if(_templateIDToFeature == null)
            {
                InitTemplateIdToFeature();
            }
            if (_templateIDToFeature.ContainsKey(templateID))
            {
                return IsFeatureUnlocked(_templateIDToFeature[templateID]);
            }
            return true;
        }

        public FeatureType TemplateIDToFeatureType(uint templateID)
        {
            if (_templateIDToFeature == null)
            {
                InitTemplateIdToFeature();
            }
            return (_templateIDToFeature.ContainsKey(templateID) ? _templateIDToFeature[templateID] : FeatureType.Unknown);
        }

        /// <summary>
        /// A feature is open when its level is at or below the hero's. Example: Merge at 8 and
        /// Smelt at 12 with a hero at 10 open Forge. A feature absent from the data stays locked,
        /// unlike an unmapped screen or popup.
        /// </summary>
        public bool IsFeatureUnlocked(FeatureType feature)
        {
            bool unlocked = false;
            if (_complexFeature.ContainsKey(feature))
            {
                int level = GetMinUnlockLevel(_complexFeature[feature]);
                unlocked = level <= GameMaster.Hero.Stats.Level;
            }
            else if (Data.UnlockLevels.ContainsKey(feature))
            {
                unlocked = Data.UnlockLevels[feature] <= GameMaster.Hero.Stats.Level;
            }
            return unlocked;
        }

        public List<FeatureType> GetFeaturesOnLevel(int level)
        {
            // During the Initial tutorial the list is always empty.
            if(QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
                return new List<FeatureType>();

            List<FeatureType> fts = new List<FeatureType>();
            // Only exact matches are listed: features that open earlier are left out, and Forge
            // appears only if the data has its own entry.
            foreach (var u in Data.UnlockLevels.Each())
                if (u.Value == level)
                    fts.Add(u.Key);


            return fts;
        }

        public int UnlockLevel(FeatureType feature)
        {
            // 999 is returned for features with no data and for a composite whose parts have none;
            // ScreenUnlockLevel and ShowLockedInfo pass it on as is.
            int level = 999;
            if (_complexFeature.ContainsKey(feature))
            {
                level = GetMinUnlockLevel(_complexFeature[feature]);
            }
            else if (Data.UnlockLevels.ContainsKey(feature))
            {
                level = Data.UnlockLevels[feature];
            }
            return level;
        }
        public TutorialType GetFeatureTutorial(FeatureType type)
        {
            // TryGetValue leaves the default TutorialType when the feature has no tutorial, so
            // callers get that default rather than an error.
            TutorialType tutorialType;
            _featureToTutorial.TryGetValue(type, out tutorialType);
            return tutorialType;
        }


        private int GetMinUnlockLevel(FeatureType[] features)
        {
            // Starts at the same 999 as UnlockLevel, so a null array or one with no known parts
            // yields 999.
            int minLevel = 999;
            if (features != null)
            {
                for (int i = 0; i < features.Length; i++)
                {
                    FeatureType feature = features[i];
                    if (Data.UnlockLevels.ContainsKey(feature))
                    {
                        int value = Data.UnlockLevels[feature];
                        if (value < minLevel)
                        {
                            minLevel = value;
                        }
                    }
                }
            }
            return minLevel;
        }

        public bool ShouldShowScreen(SceneSwitcher.GameplayScreen screen)
        {
            // The checks below share one pattern: unmapped keys pass, mapped keys defer to
            // IsFeatureUnlocked.
            return !_screenToFeature.ContainsKey(screen) || IsFeatureUnlocked(_screenToFeature[screen]);
        }

        public bool ShouldShowPopup(PopupType type)
        {
            return !_popupToFeature.ContainsKey(type) || IsFeatureUnlocked(_popupToFeature[type]);
        }

        public bool IsDifficultyUnlocked(BattleDifficulty difficulty)
        {
            return !_difficultyToFeature.ContainsKey(difficulty) || IsFeatureUnlocked(_difficultyToFeature[difficulty]);
        }

        public bool ShouldShowShop(BarterShopType type)
        {
            return !_barterShopToFeature.ContainsKey(type) || IsFeatureUnlocked(_barterShopToFeature[type]);
        }

        public FeatureType TypeFromBarterShopType(BarterShopType type)
        {
            return _barterShopToFeature.ContainsKey(type) ? _barterShopToFeature[type] : FeatureType.Unknown;
        }

        public string FeatureName(SceneSwitcher.GameplayScreen screen)
        {
            // Unmapped screens give an empty string; mapped ones use the FeatureType name run
            // through SplitCamelCase, so Marketplace and ItemShop both show GearShop's name.
            return !_screenToFeature.ContainsKey(screen) ? string.Empty : _screenToFeature[screen].ToString().SplitCamelCase();
        }

        public int ScreenUnlockLevel(SceneSwitcher.GameplayScreen screen)
        {
            // Unmapped screens return 0, meaning no level requirement.
            return !_screenToFeature.ContainsKey(screen) ? 0 : UnlockLevel(_screenToFeature[screen]);
        }

        public void ShowLockedInfo(SceneSwitcher.GameplayScreen screen)
        {
            // Screens and popups with no feature show no alert.
            if (!_screenToFeature.ContainsKey(screen)) return;

            ShowLockedInfo(_screenToFeature[screen]);
        }

        public void ShowLockedInfo(PopupType type)
        {
            if (!_popupToFeature.ContainsKey(type)) return;

            ShowLockedInfo(_popupToFeature[type]);
        }

        public void ShowLockedInfo(FeatureType feature)
        {
            // The alert fills I_FEATURE_LOCKED with the localized title and required level; a
            // feature without data shows 999, and one without a title shows an empty name.
            AlertManager.Instance.ShowAlert(LexiconTags.I_FEATURE_LOCKED, GetTitle(feature), UnlockLevel(feature));
        }

        public static string GetUnlockType(FeatureType type)
        {
            // Only membership in Buildings decides the label; every other type, including Unknown,
            // reads as a new feature.
            return Buildings.Contains(type) ? Lexicon.Get(LexiconTags.T_NEW_BUILDING) : Lexicon.Get(LexiconTags.T_NEW_FEATURE);
        }

        public static string GetDescription(FeatureType type)
        {
            string resultTag;
            // Descriptions are stored as text tags, so they go through GetByTextTag instead of
            // Lexicon.Get.
            if (Descriptions.TryGetValue(type, out resultTag)) return Lexicon.GetByTextTag(resultTag);

            Log.Message(MessageType.Warning, "Can't get feature description: ", type);
            return string.Empty;
        }

        public static string GetTitle(FeatureType type)
        {
            LexiconTags resultTag;
            if (Titles.TryGetValue(type, out resultTag)) return Lexicon.Get(resultTag);

            Log.Message(MessageType.Warning, "Can't get feature title: ", type);
            return string.Empty;
        }

        public static FeatureType TypeFromCollection(CollectionsType type)
        {
            // Only the two known collections map; any other collection type gives Unknown.
            switch (type)
            {
                case CollectionsType.Collection1:
                    return FeatureType.Collection1;
                case CollectionsType.Collection2:
                    return FeatureType.Collection2;
                default:
                    return FeatureType.Unknown;
            }
        }
    }
}
