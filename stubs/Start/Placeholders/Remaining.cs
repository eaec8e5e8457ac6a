// Part of the start program: the screens and popups that no area wires, registered bare at the end.
using System;
using System.Collections.Generic;
using Questland;
using UnityEngine;
using static Questland.SceneSwitcher;

namespace GameStart
{
    public static partial class Placeholders
    {
        /// <summary>The script each screen's panel prefab holds (the screens the game has a panel class for).</summary>
        public static readonly Dictionary<GameplayScreen, Type> ScreenPanels = new Dictionary<GameplayScreen, Type>
        {
            { GameplayScreen.World, typeof(QLWorldPanelBehaviour) },
            { GameplayScreen.GuildChoice, typeof(QLGuildChoicePanelBehaviour) },
            { GameplayScreen.Guild, typeof(QLGuildPanel) },
            { GameplayScreen.Journey, typeof(QLJourneyPanelBehaviour) },
            { GameplayScreen.ItemShop, typeof(QLItemShopPanelBehaviour) },
            { GameplayScreen.Forge, typeof(QLForgeMainPanelBehaviour) },
            { GameplayScreen.Mailbox, typeof(QLMailboxPanelBehaviour) },
            { GameplayScreen.Battle, typeof(QLBattleBehaviour) },
            { GameplayScreen.Loading, typeof(QLLoadingPanelBehaviour) },
            { GameplayScreen.City, typeof(QLCityPanelBehaviour) },
            { GameplayScreen.Empty, typeof(QLEmptyPanelBehaviour) },
            { GameplayScreen.ChestShop, typeof(QLChestShopPanelBehaviour) },
            { GameplayScreen.ForgeCraft, typeof(CraftChallengesMainPanelBehaviour) },
            { GameplayScreen.BattleMap, typeof(QLBattleMapBehaviour) },
            { GameplayScreen.Spin, typeof(QLSpinPanelBehaviour) },
            { GameplayScreen.Quests, typeof(QLQuestPanelBehaviour) },
            { GameplayScreen.Marketplace, typeof(QLMarketplacePanelBehaviour) },
            { GameplayScreen.PremiumItemsShop, typeof(GemShopPanel) },
            { GameplayScreen.MyGuild, typeof(QLMyGuildPanelBehviour) },
            { GameplayScreen.ForgeSmelt, typeof(QLSmeltPanelBehaviour) },
            { GameplayScreen.Collections, typeof(QLCollectionsPanelBehaviour) },
            { GameplayScreen.Bank, typeof(QLBankPanelBehaviour) },
            { GameplayScreen.DailyDungeon, typeof(QLDailyDungeonPanelBehaviour) },
            { GameplayScreen.BarberShop, typeof(QLBarberShopPanelBehaviour) },
            { GameplayScreen.Tavern, typeof(QLTavernPanelBehaviour) },
            { GameplayScreen.MainHero, typeof(QLMainHeroPanelBehaviour) },
            { GameplayScreen.Extract, typeof(QLExtractPanelBehaviour) },
            { GameplayScreen.ForgeDivide, typeof(QLDividePanelBehaviour) },
            { GameplayScreen.GuildHouse, typeof(QLGuildHousePanel) },
            { GameplayScreen.Maintenance, typeof(QLMaintenancePanelBehaviour) },
            { GameplayScreen.ClientUpdate, typeof(QLClientUpdatePanelBehaviour) },
            { GameplayScreen.HeroProfile, typeof(QLHeroProfilePanelBehaviour) },
            { GameplayScreen.HallOfFame, typeof(QLHallOfFamePanelBehaviour) },
            { GameplayScreen.MyGuildManagement, typeof(QLMyGuildManagementPanel) },
            { GameplayScreen.League, typeof(QLLeaguePanelBehaviour) },
            { GameplayScreen.SecretCode, typeof(QLSecretCodePanelBehaviour) },
            { GameplayScreen.BarterShop, typeof(QLBarterShopMainPanelBehaviour) },
            { GameplayScreen.Battle3On3, typeof(QLBattleThreeOnThreePanel) },
            { GameplayScreen.PvpVictoryScreen, typeof(QLPvpBattleResultPanelBehaviour) },
            { GameplayScreen.PvpDefeatScreen, typeof(QLPvpBattleResultPanelBehaviour) },
            { GameplayScreen.ItemsIndex, typeof(QLItemsIndexPanelBehaviour) },
            { GameplayScreen.LeaguePreview, typeof(QLLeaguePreviewPanelBehaviour) },
            { GameplayScreen.PvpWinstreakScreen, typeof(QLPvpWinstreakPanelBehaviour) },
            { GameplayScreen.ChestOpening, typeof(QLChestOpeningPanel) },
            { GameplayScreen.PremiumShops, typeof(QLPremiumShopsBehaviour) },
            { GameplayScreen.Reforge, typeof(QLReforgePanelBehaviour) },
            { GameplayScreen.UnrankedChallenge, typeof(QLUnrankedChallengePanelBehaviour) },
            { GameplayScreen.ArenaBattle, typeof(QLArenaBattleBehaviour) },
            { GameplayScreen.SpecialOffer, typeof(QLSpecialOfferPanelBehaviour) },
            { GameplayScreen.CraftChallengeDetails, typeof(ChallengeCraftDetailsPanelBehaviour) },
            { GameplayScreen.SubCraftChallengeDetails, typeof(SubChallengeCraftPanelBehaviour) },
            { GameplayScreen.BossChallenge, typeof(QLBossChallengePanelBehaviour) },
            { GameplayScreen.BossChallengeBattle, typeof(QLBossChallengeBattleBehaviour) },
            { GameplayScreen.Intro, typeof(QLIntroPanelBehaviour) },
            { GameplayScreen.EventsPanelNew, typeof(QLNewEventsPanelBehaviour) },
            { GameplayScreen.FakeWorld, typeof(QLFakeWorldPanelBehaviour) },
            { GameplayScreen.BattleEvent, typeof(BattleEventPanelBehaviour) },
            { GameplayScreen.TiersRanking, typeof(QLTierRankingPanelBehaviour) },
            { GameplayScreen.GuildsRanking, typeof(GuildRankingPanelBehaviour) },
            { GameplayScreen.GuildsRankingV2, typeof(GuildRankingPanelBehaviour) },
            { GameplayScreen.GuildTent, typeof(QLGuildTentPanel) },
            { GameplayScreen.EventBossBattle, typeof(QLEventBossBattleBehaviour) },
            { GameplayScreen.BankNew, typeof(QLBankPanelNew) },
            { GameplayScreen.GuildShop, typeof(QLGuildShopPanel) },
            { GameplayScreen.QuestEventDetails, typeof(QLQuestEventDetailsPanel) },
            { GameplayScreen.QuestEventRanking, typeof(QLQuestEventRankingPanelBehaviour) },
            { GameplayScreen.SpecialOfferRotator, typeof(QLSpecialOfferRotatorPanelBehaviour) },
            { GameplayScreen.QuestsGroupDetailsPanel, typeof(QLQuestsGroupDetailsPanelRoot) },
        };

        /// <summary>
        /// The script each popup's prefab in the popup manager's map holds (the alert popup's is
        /// the boot scene's).
        /// </summary>
        public static readonly Dictionary<PopupType, Type> PopupScripts = new Dictionary<PopupType, Type>
        {
            { PopupType.Info, typeof(QLInfoPopup) },
            { PopupType.DownloadAlert, typeof(QLDownloadAlertPopup) },
            { PopupType.HeroChoice, typeof(QLHeroChoicePopup) },
            { PopupType.PrivacyPolicyAccept, typeof(QLPrivacyPolicyAcceptPopupBehaviour) },
            { PopupType.BattleDefeat, typeof(QLBattleDefeatPopupBehaviour) },
            { PopupType.BattleVictory, typeof(QLVictoryPopup) },
            { PopupType.BattleVictoryAuto, typeof(QLAutoBattleVictoryPopup) },
            { PopupType.HeroInventory, typeof(QLHeroInventoryPopupBehaviour) },
            { PopupType.ItemComaprison, typeof(QLItemDetailsPopupBehaviour) },
            { PopupType.MaxInventory, typeof(QLMaxInventoryPopupBehaviour) },
            { PopupType.QuestDetails, typeof(QLQuestDetailsPopup) },
            { PopupType.DailyBonus, typeof(QLDailyBonusPopupBehaviour) },
            { PopupType.ItemUpgrade, typeof(QLItemUpgradePopupBehaviour) },
            { PopupType.BattleStages, typeof(QLStageListPopup) },
            { PopupType.BattleStageInfo, typeof(QLStageListInfoPopup) },
            { PopupType.ConfirmationPopup, typeof(QLConfirmSellPopupBehaviour) },
            { PopupType.ShopSellFromInventoryPopup, typeof(QLShopSellInventoryPopupBehaviour) },
            { PopupType.ItemDetailsSmall, typeof(QLItemDetailsSmallPopupBehaviour) },
            { PopupType.Glyph, typeof(QLOrbDetailsBehaviour) },
            { PopupType.GlyphsViewer, typeof(QLOrbEnhancePopupBehaviour) },
            { PopupType.ShardMerge, typeof(QLShardMergePopup) },
            { PopupType.PauseBattle, typeof(QLBattlePausePopup) },
            { PopupType.ItemCombinedEffects, typeof(QLItemCombinedEffectsPopupBehaviour) },
            { PopupType.GlyphSwap, typeof(QLOrbSwapPopupBehaviour) },
            { PopupType.MailMessage, typeof(QLMailPopupBehaviour) },
            { PopupType.GlyphUpgrade, typeof(QLGlyphUpgradePopupBehaviour) },
            { PopupType.ExtractRecipes, typeof(QLExtractRecipesPopupBehaviour) },
            { PopupType.LevelUp, typeof(QLLevelUpPopupBehaviour) },
            { PopupType.ItemBoost, typeof(QLItemBoostPopupBehaviour) },
            { PopupType.BuyUsableItem, typeof(QLUsableItemBuyPopup) },
            { PopupType.BuyPackage, typeof(QLPackageItemBuyPopup) },
            { PopupType.BuyMoreItems, typeof(QLBuyMoreItemsPopup) },
            { PopupType.OrbDetails, typeof(QLOrbDetailsPopupBehaviour) },
            { PopupType.OrbDock, typeof(QLOrbDockPopupBehaviour) },
            { PopupType.NameingRules, typeof(QLNameingRulesPopupBehaviour) },
            { PopupType.MonthlyCardBought, typeof(QLMonthlyCardBoughtPopupBehaviour) },
            { PopupType.QmarkDescription, typeof(QLQmarkPopupBehaviour) },
            { PopupType.StarterPack, typeof(QLStarterPackPopup) },
            { PopupType.SetttingsPopup, typeof(QLSettingsPopupBehaviour) },
            { PopupType.ItemUsableDetails, typeof(QLItemUsableDetailsPopupBehaviour) },
            { PopupType.GearsPreviewPopup, typeof(QLGearsPreviewPopup) },
            { PopupType.Community, typeof(QLCommunityPopupBehaviour) },
            { PopupType.FeatureUnlock, typeof(QLFeatureUnlockPopup) },
            { PopupType.InfoNews, typeof(QLInfoNewsPopup) },
            { PopupType.LocationDialoguePopup, typeof(QLLocationDialoguePopup) },
            { PopupType.BattleLogNew, typeof(QLBattleLogNewPopupBehaviour) },
            { PopupType.BattleLog, typeof(QLBattleLogPopupBehaviour) },
            { PopupType.WatchAds, typeof(QLWatchAdsPopupBehaviour) },
            { PopupType.PvpBattleHistory, typeof(QLPvpBattleHistoryPopup) },
            { PopupType.PvpLeagueRewards, typeof(QLLeagueRewardPopupBehaviour) },
            { PopupType.Languages, typeof(QLLanguagesPopupBehaviour) },
            { PopupType.CollectionSlotUpgrade, typeof(QLCollectionSlotUpgradePopupBehaviour) },
            { PopupType.NotEnoughGems, typeof(QLNotEnoughPopupBehaviour) },
            { PopupType.HeroInventoryWithFilter, typeof(QLFilteredInventoryPopupBehaviour) },
            { PopupType.ItemFilterSelectionPopup, typeof(QLItemFilterSelectionPopup) },
            { PopupType.EnergyPopup, typeof(QLEnergyPopupBehaviour) },
            { PopupType.ClaimRewards, typeof(QLClaimRewardsPopup) },
            { PopupType.PvpLeaguePromotionInfoPopup, typeof(Questland.LeaguePopups.QLLeaguePromotionPopupBehaviour) },
            { PopupType.AccountManagement, typeof(QLAccountManagementPopup) },
            { PopupType.ExpandStorage, typeof(QLExpandStoragePopup) },
            { PopupType.CollectionChooseGear, typeof(QLCollectionChooseItemPopupBehaviour) },
            { PopupType.JungleSpin, typeof(QLJungleSpinPopup) },
            { PopupType.News, typeof(QLNewsPopup) },
            { PopupType.CompareItems, typeof(QLItemComparePopupBehaviour) },
            { PopupType.EventRankingNew, typeof(QLNewEventRankingPopupBehaviour) },
            { PopupType.PassiveToolTip, typeof(QLPassiveToolTipPopupBehaviour) },
            { PopupType.RewardsListPopup, typeof(QLPossibleRewardsPopupBehaviour) },
            { PopupType.AppReview, typeof(QLAppReviewPopup) },
            { PopupType.NotEnoughFightPoints, typeof(NotEnoughArenaFightsLeftPopupBehaviour) },
            { PopupType.DeviceLinking, typeof(ConnectDevicePopupBehaviour) },
            { PopupType.BossChallengeDamage, typeof(QLBossChallengeDamagePopupBehaviour) },
            { PopupType.BossChallengeRank, typeof(QLBossChallengeRankPopupBehaviour) },
            { PopupType.GuildCreate, typeof(QLGuildCreatePopupBehaviour) },
            { PopupType.GuildPreview, typeof(QLGuildPreviewPopupBehaviour) },
            { PopupType.HeroProfile, typeof(QLHeroProfilePopupBehaviour) },
            { PopupType.GuildJoinRequests, typeof(QLGuildJoinRequestsPopupBehaviour) },
            { PopupType.GuildRemoveMembers, typeof(QLGuildRemoveMembersPopupBehaviour) },
            { PopupType.GuildPromoteMembers, typeof(QLGuildPromoteMembersPopupBehaviour) },
            { PopupType.GuildChangeRank, typeof(UUIGuildChangeRankPopup) },
            { PopupType.GuildFlagSelect, typeof(QLGuildFlagPopup) },
            { PopupType.BannerEditor, typeof(QLBannerEditorPopup) },
            { PopupType.Chat, typeof(QLChatPopupBehaviour) },
            { PopupType.ChatPrivate, typeof(GameMaster).Assembly.GetType("Questland.QLPrivateChatPopupBehaviour") },
            { PopupType.GuildInfoChat, typeof(GameMaster).Assembly.GetType("Questland.QLGuildInfoChatPopupBehaviour") },
            { PopupType.EventLocationPopup, typeof(QLEventLocationPopup) },
            { PopupType.TierRewardsInfo, typeof(TierRewardsPopup) },
            { PopupType.ChooseGiftPopup, typeof(ChooseGiftPopupBehaviour) },
            { PopupType.SendGiftPopup, typeof(SendGiftPopupBehaviour) },
            { PopupType.Perks, typeof(PerksPopupBehaviour) },
            { PopupType.GuildStatPopup, typeof(QLGuildStatPopup) },
            { PopupType.NotEnoughResourcesPopup, typeof(QLNotEnoughResourcesPopupBehaviour) },
            { PopupType.GameCenterConnectRemindPopup, typeof(GameCenterConnectRemindPopupBehaviour) },
            { PopupType.FeaturedItemsPopup, typeof(QLFeaturedItemsPopupBehaviour) },
            { PopupType.EventBossPopup, typeof(QLEventBossPopup) },
            { PopupType.EventBossListPopup, typeof(QLEventBossesListPopup) },
            { PopupType.EventBossDefeat, typeof(QLEventBossDefeatPopup) },
            { PopupType.EventBossVictory, typeof(QLEventBossVictoryPopup) },
            { PopupType.EventGuildBossBattleResultPopup, typeof(QLEventBossGuildFinishedBattlePopupBehaviour) },
            { PopupType.GuildRankingReward, typeof(TierRewardsPopup) },
            { PopupType.RewardsListPopupSmall, typeof(QLPossibleRewardsPopupBehaviour) },
            { PopupType.MultiplierLinks, typeof(MultiplierLinksPopupBehaviour) },
            { PopupType.ConfirmUpgradePopup, typeof(QLConfirmUpgradePopupBehaviour) },
            { PopupType.PetSkillsHoldPopup, typeof(QLPetSkillsPopupBehaviour) },
            { PopupType.BattleEventMilestonesPopup, typeof(QLBattleEventMilestonesClaimPopup) },
            { PopupType.AppReviewV2, typeof(Questland.AppReviewPopup.QLAppReviewPopupV2) },
            { PopupType.GuildShopLogPopup, typeof(QLGuildShopLogPopup) },
            { PopupType.LocationLockedPopup, typeof(QLLocationLockedPopup) },
            { PopupType.Pet, typeof(QLPetPopupBehaviour) },
            { PopupType.GuildSendNotification, typeof(QLGuildSendNotificationPopup) },
            { PopupType.EventBattleDefeat, typeof(QLEventBattleDefeatPopupBehaviour) },
            { PopupType.EarnGems, typeof(QLEarnGemsPopup) },
            { PopupType.MiniEventMilestones, typeof(QLMiniEventMilestonesPopup) },
            { PopupType.PetConfigSelection, typeof(SelectPetConfigPopupBehaviour) },
            { PopupType.PetSkillUpgrade, typeof(UUIUpgradePetSkillPopupBehaviour) },
            { PopupType.PetEvolve, typeof(UUIEvolvePetPopupBehaviour) },
            { PopupType.BattleEnemyDescription, typeof(Questland.Abilities.BattleEnemyHoldPopupBehaviour) },
            { PopupType.GlyphTransmutation, typeof(QLGlyphUpgradePopupBehaviour) },
            { PopupType.TalentSkillsHoldPopup, typeof(QLPetSkillsPopupBehaviour) },
            { PopupType.FindThemAll, typeof(FindThemAllPopupBehaviour) },
            { PopupType.IntensityInfo, typeof(QLIntensityTooltipPopupBehaviour) },
            { PopupType.QuestCriterium, typeof(QLQuestCriteriumInfoPopupBehaviour) },
            { PopupType.ChampionshipsRewards, typeof(QLChampionshipsRankingRewardsPopupBehaviour) },
        };

        static partial void Remaining()
        {
            foreach (var panel in ScreenPanels)
            {
                string panelName, assetName;
                ResourceLoader.GetGamePanelPrefabName(panel.Key, out panelName, out assetName);
                if (Resources.Load<GameObject>(PanelsFolder + panelName) == null)
                    Bare(nameof(Panel), panel.Value, panel.Key, null, true);
            }
            foreach (var popup in PopupScripts)
                if (Resources.Load<GameObject>(PopupPath(popup.Key)) == null)
                    Bare(nameof(Popup), popup.Value, popup.Key, null);
        }

        /// <summary>A bare placeholder, with only what its script reads at once from its layout (and its looping list's layout).</summary>
        private static void Bare(string helper, Type script, params object[] args)
        {
            var prefab = (GameObject)typeof(Placeholders).GetMethod(helper).MakeGenericMethod(script).Invoke(null, args);
            switch (prefab.GetComponent(script))
            {
                // The battle screens load their download overlay as they wake.
                case QLBattleBehaviour battle:
                    Set(battle, "DownloadScreenTemplate", Template<BattleDownloadBehaviour>().gameObject);
                    break;
                // The bank's pages and tabs: passive income, monthly card, gem invest.
                case QLBankPanelBehaviour bank:
                    Set(bank, "_screens", ObjectsOf(bank, 3));
                    Set(bank, "_tabs", ChildrenOf<UnityEngine.UI.Button>(bank, 3));
                    break;
                // The comparison of two items.
                case QLItemComparePopupBehaviour compare:
                    Comparison((QLCompareItemDetailsPopupBehaviour)Get(compare, "_compareItemsBehaviour"));
                    break;
                case QLOrbDetailsPopupBehaviour orb:
                    Set(orb, "_itemPrefab", Template<QLItemIcon>().gameObject);
                    break;
                // The looping lists, their rows in a scroll view: one of their own for the banner
                // editor's parts, the guild's statistics and its join requests; the one their script
                // names for the arena's battle history and a mini event's milestones.
                case QLBannerEditorPopup banner:
                    LoopList(ChildOf<UnityEngine.UI.ScrollRect>(banner), (QLLoopGrid)Get(banner, "_loopGrid"));
                    break;
                case QLGuildStatPopup statistics:
                    LoopList(ChildOf<UnityEngine.UI.ScrollRect>(statistics), (QLLoopGrid)Get(statistics, "_grid"));
                    break;
                case QLGuildJoinRequestsPopupBehaviour requests:
                    LoopList(ChildOf<UnityEngine.UI.ScrollRect>(requests), (QLLoopGrid)Get(requests, "_grid"));
                    break;
                case QLPvpBattleHistoryPopup history:
                    LoopList((Component)Get(history, "_scrollView"), (QLLoopGrid)Get(history, "_grid"));
                    break;
                case QLMiniEventMilestonesPopup milestones:
                    LoopList((Component)Get(milestones, "_tiersScroll"), (QLLoopGrid)Get(milestones, "_tiersLoopGrid"));
                    break;
                // The private chat's header holds the contact's avatar.
                case Component chat when script == PopupScripts[PopupType.ChatPrivate]:
                    Set(chat, "_avatar", new QLHeroInfoAvatarBehaviour.AvatarConfig { Parent = chat.transform });
                    break;
            }
        }
    }
}
