// Part of the start program: the placeholders of the guild, chat, PvP, pet, glyph, quest and ranking
// popups, where the popup manager loads them, and the keyboard overlay of the chats' input.
using Questland;
using Questland.LeaguePopups;

namespace GameStart
{
    public static partial class Placeholders
    {
        static partial void Popups()
        {
            Popup<QLChatPopupBehaviour>(PopupType.Chat);
            // The private chat's class is internal to the game: its prefab names it by type.
            typeof(Placeholders).GetMethod("Popup").MakeGenericMethod(typeof(GameMaster).Assembly.GetType("Questland.QLPrivateChatPopupBehaviour", true))
                .Invoke(null, new object[] { PopupType.ChatPrivate, null });
            // The input's keyboard overlay.
            Piece<KeyboardHelper>("Prefabs/GUI/General/KeyboardHelper");
            Popup<QLGuildJoinRequestsPopupBehaviour>(PopupType.GuildJoinRequests);
            Popup<QLGuildSendNotificationPopup>(PopupType.GuildSendNotification);
            Popup<UUIGuildChangeRankPopup>(PopupType.GuildChangeRank);
            Popup<QLGuildCreatePopupBehaviour>(PopupType.GuildCreate);
            Popup<QLBannerEditorPopup>(PopupType.BannerEditor);
            Popup<TierRewardsPopup>(PopupType.GuildRankingReward);
            Popup<QLLeaguePromotionPopupBehaviour>(PopupType.PvpLeaguePromotionInfoPopup);
            Popup<QLPvpBattleHistoryPopup>(PopupType.PvpBattleHistory);
            Popup<QLPetPopupBehaviour>(PopupType.Pet);
            Popup<UUIUpgradePetSkillPopupBehaviour>(PopupType.PetSkillUpgrade);
            Popup<QLPetSkillsPopupBehaviour>(PopupType.TalentSkillsHoldPopup);
            Popup<QLGlyphUpgradePopupBehaviour>(PopupType.GlyphTransmutation);
            Popup<FindThemAllPopupBehaviour>(PopupType.FindThemAll);
            Popup<QLQuestCriteriumInfoPopupBehaviour>(PopupType.QuestCriterium);
            Popup<QLChampionshipsRankingRewardsPopupBehaviour>(PopupType.ChampionshipsRewards);
            Popup<Questlamd.QLIntensityTooltipPopupBehaviour>(PopupType.IntensityInfo);
        }
    }
}
