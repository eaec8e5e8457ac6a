// Part of the start program: the placeholders of the guild, social and PvP screens and pieces (the
// hero avatar, the guild banner, the guild, mailbox, league and hall of fame screens, the strips the
// world screen holds), with the references their layouts give the game's scripts.
using System.Collections.Generic;
using System.Linq;
using PygmyMonkey.ColorPalette;
using Questland;
using UnityEngine;
using Screen = Questland.SceneSwitcher.GameplayScreen;

namespace GameStart
{
    public static partial class Placeholders
    {
        /// <summary>The leagues the league screen holds a cup for (the unranked cup follows them).</summary>
        private const int LeagueCups = 10;

        /// <summary>The guild coin, the guild shop's currency (the server's tpl_item_guild_currency).</summary>
        private const uint GuildCoin = 4001;

        static partial void Guild()
        {
            // A hero's avatar: its script with a blank default picture.
            Piece<QLHeroInfoAvatarBehaviour>("UUI/HeroAvatar", avatar => Set(avatar, "_defaultAvatar", new Texture2D(2, 2)));
            // The guild banner: its script with a blank stick picture and a blank part template.
            Piece<GuildBannerBehaviour>("UUI/Guild/GuildBanner",
                banner => Set(banner, "_stick", Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero)));
            // A guild's preview (on the guild choice's member page, from a ranking, in the promote
            // members popup): its member row shows the member's avatar.
            var guildPreview = Template<QLGuildPreviewBehaviour>(p => Avatar((Component)Get(p, "_memberTemplate"))).gameObject;
            Panel<QLGuildChoicePanelBehaviour>(Screen.GuildChoice, choice =>
            {
                // The guild slot's requirements fade through their canvas group, its flag draws on its raw image;
                // the member's page holds the guild preview. The found guilds' slots lie in the search's scroll view.
                var search = Get(choice, "_guildSearchBehaviour");
                LoopList((Component)Get(search, "_slots"), (QLLoopGrid)Get(search, "_grid"));
                var slot = Get(search, "_slotTemplate");
                var requirements = (GuildRequirementWidget)Get(slot, "_guildReqWidget");
                Set(requirements, "_canvasGroup", requirements.gameObject.AddComponent<CanvasGroup>());
                Flag((QLFlagComponent)Get(slot, "_flagComponent"));
                Set(choice, "_guildPreviewPrefab", guildPreview);
                // The manage-guild part, which its button slides in and out: its buttons (join requests, edit
                // the guild, manage members, statistics, send a notification, leave, change the master and
                // that one's info) and the change-master info, fading in through its canvas group.
                Click(ChildOf<UnityEngine.UI.Button>(choice), choice.ToggleGuildManagement);
                var manage = (QLManageGuild)Get(choice, "_manageGuild");
                Click(ChildOf<UnityEngine.UI.Button>(manage), manage.ManageJoinRequests);
                Click(ChildOf<UnityEngine.UI.Button>(manage), manage.EditGuild);
                Click(ChildOf<UnityEngine.UI.Button>(manage), manage.PromoteMembers);
                Click(ChildOf<UnityEngine.UI.Button>(manage), manage.OnClickStatistics);
                Click(((GameObject)Get(manage, "_buttonSendNotificationButton")).AddComponent<UnityEngine.UI.Button>(), manage.OnClickSendNotification);
                Click(((GameObject)Get(manage, "_buttonLeave")).AddComponent<UnityEngine.UI.Button>(), manage.RemoveFromGuild);
                var changeMaster = ((GameObject)Get(manage, "_buttonChangeGuildMaster")).AddComponent<UnityEngine.UI.Button>();
                Click(changeMaster, manage.OnClickChangeGuildMaster);
                Click(ChildOf<UnityEngine.UI.Button>(changeMaster), manage.OnClickChangeGuildMasterInfo);
                Set(manage, "_guildDismissWidgetPrefab", Template<GuildChangeMasterWidget>(widget =>
                {
                    var fade = widget.gameObject.AddComponent<CanvasGroup>();
                    fade.alpha = 0f;
                    Set(widget, "_canvasGroup", fade);
                }).gameObject);
            });
            // The flag picker: a page per region, its flags' slot and its scroll list (its content the slots' parent, its viewport).
            Popup<QLGuildFlagPopup>(PopupType.GuildFlagSelect, picker =>
            {
                var regions = new List<QLFlagRegionSlot>();
                foreach (FlagRegion region in System.Enum.GetValues(typeof(FlagRegion)))
                {
                    var slot = ChildOf<QLFlagRegionSlot>(picker);
                    Set(slot, "_region", region);
                    Set(slot, "_slotPrefab", Template<QLFlagRegionSubSlot>(flag => Flag((QLFlagComponent)Get(flag, "_flagComponent"))).gameObject);
                    var scroll = (ScrollRectEx)Get(slot, "_scrollRect");
                    scroll.content = (RectTransform)Get(slot, "_slotsParent");
                    scroll.viewport = (RectTransform)Get(slot, "_viewport");
                    regions.Add(slot);
                }
                Set(picker, "_slots", regions.ToArray());
            });
            Popup<QLGuildPreviewPopupBehaviour>(PopupType.GuildPreview, preview => Set(preview, "_guildPreviewPrefab", guildPreview));
            Popup<QLGuildPromoteMembersPopupBehaviour>(PopupType.GuildPromoteMembers, promote => Set(promote, "_guildPreviewTemplate", guildPreview));
            // The guild shop's log: a row per purchase, in its scroll view.
            Popup<QLGuildShopLogPopup>(PopupType.GuildShopLogPopup, log =>
            {
                LoopList((Component)Get(log, "_scrollView"), (QLLoopGrid)Get(log, "_logLoopGrid"));
                Set(log, "_logSlotPrefab", Template<QLGuildShopLogSlot>().gameObject);
            });
            // The gift popups, their rows in a scroll view: the gift choice's item slot; the send popup's sort label and a sort button per order.
            Popup<ChooseGiftPopupBehaviour>(PopupType.ChooseGiftPopup, choose =>
            {
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(choose), (QLLoopGrid)Get(choose, "_grid"));
                Set(choose, "_prefab", Template<ChooseGiftPopupSlotBehaviour>());
            });
            Popup<SendGiftPopupBehaviour>(PopupType.SendGiftPopup, send =>
            {
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(send), (QLLoopGrid)Get(send, "_grid"));
                Set(send, "_sortByTexts", ChildrenOf<TMPro.TextMeshProUGUI>(send, 1).ToArray());
                var sorts = new List<SortingMembersButton>();
                foreach (HeroInfo.SortingType order in System.Enum.GetValues(typeof(HeroInfo.SortingType)))
                {
                    var button = ChildOf<SortingMembersButton>(send);
                    button.Type = order;
                    sorts.Add(button);
                }
                Set(send, "_sortButtons", sorts.ToArray());
            });
            // The guild house's pages: the donations, then the academy with its tribute slots (their
            // buttons show the title, the currency's icon and the price) and the slots of the next
            // level's tribute amounts.
            Panel<QLGuildHousePanel>(Screen.GuildHouse, house =>
            {
                ChildOf<QLGuildDonate>(house);
                var academy = ChildOf<QLGuildAcademy>(house);
                var tributes = ChildrenOf<QLGuildTributeSlot>(academy, 3);
                foreach (var tribute in tributes)
                {
                    var button = Get(tribute, "_button");
                    Set(button, "_contentType", QLButtonContentType.TitleTemplateIconPrice);
                    Set(button, "_defaultTemplateIconSize", 40);
                }
                Set(academy, "_tributeSlots", tributes.ToArray());
                Set(academy, "_amountSlots", ChildrenOf<QLGuildTributeAmountSlot>(academy, 3).ToArray());
            });
            // The guild shop: the scroll, snapping to its pages, holds in its view a page per shop
            // (limited, unlimited), side by side in one row from the view's left end, each as large as
            // the view, with the offer slot, its offers' rows in its scroll view; a tab button per shop, whose click selects its
            // page; the guild coin.
            Panel<QLGuildShopPanel>(Screen.GuildShop, shop =>
            {
                var scroll = ((Component)Get(shop, "_scrollRectSnap")).GetComponent<UnityEngine.UI.ScrollRect>();
                scroll.viewport = ChildOf<RectTransform>(scroll);
                scroll.content = ChildOf<RectTransform>(scroll.viewport);
                scroll.vertical = false;
                var size = scroll.viewport.rect.size;
                var pages = ChildrenOf<QLGuildShopPageBehaviour>(scroll.content, 2);
                scroll.content.anchorMin = scroll.content.anchorMax = scroll.content.pivot = new Vector2(0f, 0.5f);
                scroll.content.sizeDelta = new Vector2(size.x * pages.Count, size.y);
                foreach (var page in pages)
                {
                    var place = (RectTransform)page.transform;
                    place.anchorMin = place.anchorMax = place.pivot = new Vector2(0f, 0.5f);
                    place.sizeDelta = size;
                    place.anchoredPosition = new Vector2(size.x * pages.IndexOf(page), 0f);
                    LoopList((Component)Get(page, "_view"), (QLLoopGrid)Get(page, "_grid"));
                    Set(page, "_offerPrefab", Template<QLGuildShopOfferSlot>().gameObject);
                }
                Set(shop, "_guildShops", pages);
                var tabs = ChildrenOf<QLGuildShopBottomButtonBehaviour>(shop, 2);
                foreach (var tab in tabs)
                    Click((Component)Get(tab, "_button"), tab.OnClickButton);
                Set(shop, "_guildBottomButtons", tabs);
                Set(shop, "_currencyTplId", GuildCoin);
            });
            // The mailbox's message row.
            Panel<QLMailboxPanelBehaviour>(Screen.Mailbox,
                mailbox => Set(mailbox, "_prefabToSpawn", Template<QLMailMessageBehaviour>().GetComponent<RectTransform>()));
            // The hall of fame: the power, hero power and boss pages (their rows with the heroes'
            // avatars), then the guilds' page, each page's rows in its scroll view.
            Panel<QLHallOfFamePanelBehaviour>(Screen.HallOfFame, hall =>
            {
                var pages = new List<QLRankingPageBase>();
                foreach (var type in new[] { RankingType.Power, RankingType.HeroPower, RankingType.GlobalBossChallenge })
                {
                    var page = ChildOf<QLHeroRankingPage>(hall);
                    Set(page, "_rankingType", type);
                    Avatar((Component)Get(page, "_slotPrefab"));
                    LoopList((Component)Get(page, "_scroll"), (QLLoopGrid)Get(page, "_grid"));
                    pages.Add(page);
                }
                var guilds = ChildOf<QLGuildsRankingPage>(hall);
                LoopList(ChildOf<UnityEngine.UI.ScrollRect>(guilds), (QLLoopGrid)Get(guilds, "_grid"));
                pages.Add(guilds);
                Set(hall, "_panels", pages);
                Set(hall, "_guildsRankingPanel", guilds);
            });
            // The guilds' ranking (both its screens; its guilds' and members' rows in their scroll views): the guild battle event's leagues (named as is), each
            // with its tiers (named as is), a tier slot per tier and the guilds' ranking of the league (its
            // template among the rankings, saved hidden: each league's copy is shown once its league is
            // set; its rows and the own guild's slot, held in the own guild's bar (saved hidden: shown in
            // the own guild's league), hold their texts under their normal part); a button
            // per league, whose click selects its league, which the ranking shows; the hero's tier slot
            // and the members' rows show their avatars.
            var tiers = ScriptableObject.CreateInstance<TiersSettings>();
            tiers.TiersSetup = new List<TiersSettings.TierSetup>();
            foreach (var tier in new[] { "Bronze Guilds", "Silver Guilds", "Gold Guilds" })
                tiers.TiersSetup.Add(new TiersSettings.TierSetup { Index = tiers.TiersSetup.Count, TierNameTag = tier, TranslateName = false });
            tiers.TiersRankingsSetup = new List<TiersSettings.TierRankingsSetup> { new TiersSettings.TierRankingsSetup { RankingType = "battle_event" } };
            var leagues = ScriptableObject.CreateInstance<GuildLeaguesSettings>();
            leagues.Leagues = new[] { "Bronze League", "Silver League", "Gold League" }
                .Select((name, id) => new GuildLeaguesSettings.LeagueSetup { ID = id, Name = name, Tiers = tiers }).ToArray();
            var scores = ScriptableObject.CreateInstance<GuildsRankingsSetting>();
            Set(scores, "_rankingsSetups", new List<GuildsRankingsSetting.RankingSetup> { new GuildsRankingsSetting.RankingSetup { RankingType = "battle_event_guild" } });
            foreach (var screen in new[] { Screen.GuildsRanking, Screen.GuildsRankingV2 })
                Panel<GuildRankingPanelBehaviour>(screen, ranking =>
                {
                    LoopList((Component)Get(ranking, "_guildsScroll"), (QLLoopGrid)Get(ranking, "_gridForGuildsRanking"));
                    LoopList((Component)Get(ranking, "_membersScroll"), (QLLoopGrid)Get(ranking, "_gridForMembers"));
                    Set(ranking, "_setting", scores);
                    Set(ranking, "_guildRankingLeaguesSettings", leagues);
                    var rewards = Get(ranking, "_leagueRewards");
                    Set(rewards, "_guildRankingLeagueTemplate", Template<GuildRankingLeague>(league =>
                    {
                        Set(league, "_tiersSettings", tiers);
                        Avatar((Component)Get(league, "_tierRankingSlot"));
                    }));
                    Set(rewards, "_guildRankingLeaguesSettings", leagues);
                    var guilds = Get(ranking, "_guildsRanking");
                    var template = ChildOf<GuildRankingRanking>((Component)Get(guilds, "_rankingsParent"));
                    Set(template, "_setting", scores);
                    LoopList((Component)Get(template, "_guildsScroll"), (QLLoopGrid)Get(template, "_grid"));
                    PositionRow((GuildRankingPositionSlot)Get(template, "_prefab"));
                    var bar = (GameObject)Get(template, "_currentGuildBar");
                    var myGuild = (GuildRankingPositionSlot)Get(template, "_myGuildPositionSlot");
                    PositionRow(myGuild);
                    myGuild.transform.SetParent(bar.transform, false);
                    bar.SetActive(false);
                    template.gameObject.SetActive(false);
                    Set(guilds, "_rankingsTemplate", template);
                    Set(guilds, "_guildRankingLeaguesSettings", leagues);
                    Avatar((Component)Get(ranking, "_playerPositionPrefab"));
                    var selection = (GuildRankingLeagueSelectionButtons)Get(ranking, "_buttons");
                    var buttons = ChildrenOf<GuildRankingLeagueSelectionButton>(selection, leagues.Leagues.Length);
                    for (var i = 0; i < buttons.Count; i++)
                        UnityEditor.Events.UnityEventTools.AddIntPersistentListener(buttons[i].Button.onClick, selection.SelectLeague, i);
                    Set(selection, "_buttons", buttons.ToArray());
                    UnityEditor.Events.UnityEventTools.AddPersistentListener((GuildRankingLeagueSelectionButtons.LeagueSelected)Get(selection, "_onLeagueSelected"), ranking.ShowLeague);
                });
            // The league rewards: a cup per league and the reward row.
            Popup<QLLeagueRewardPopupBehaviour>(PopupType.PvpLeagueRewards, rewards =>
            {
                Set(rewards, "_cupIcons", ObjectsOf(rewards, LeagueCups));
                Set(rewards, "_slotPrefab", RewardRow());
            });
            // The leagues' preview: a cup per league and the unranked one, the bottom button (with an icon
            // for each of the first three leagues) and the league's ranking tab with its rows in its scroll view (without the
            // details part, as the league screen's) and their avatars.
            Panel<QLLeaguePreviewPanelBehaviour>(Screen.LeaguePreview, preview =>
            {
                Set(preview, "_cupIcons", ObjectsOf(preview, LeagueCups + 1));
                Set(preview, "_bottomButtonPrefab", Template<QLLeaguePreviewBottomMenuButton>(
                    button => Set(button, "_iconsToSet", ChildrenOf<UnityEngine.UI.Image>(button, 3))).gameObject);
                Set(preview, "_leagueTabPrefab", Template<QLLeagueRankingBehaviour>(tab =>
                {
                    LoopList((Component)Get(tab, "_leagueView"), (QLLoopGrid)Get(tab, "_leagueGrid"));
                    Set(tab, "_leagueSlotPrefab", LeagueRow().gameObject);
                }).gameObject);
            });
            // The unranked challenge: a cup per league and the unranked one, and its three enemies' slots,
            // each with its avatar, an icon place for each of the nine gear slots and its details part's
            // health, attack, defence and magic labels and bars.
            Panel<QLUnrankedChallengePanelBehaviour>(Screen.UnrankedChallenge, unranked =>
            {
                Set(unranked, "_cupIcons", ObjectsOf(unranked, LeagueCups + 1));
                var slots = ChildrenOf<QLLeagueUnrankedSlotBehaviour>(unranked, 3);
                foreach (var slot in slots)
                {
                    Avatar(slot);
                    Set(slot, "_itemIconParents", ChildrenOf<RectTransform>(slot, 9));
                    var details = slot.GetComponentInChildren<LeagueSlotDetailsBehaviour>(true);
                    Set(details, "_stats", ChildrenOf<TMPro.TextMeshProUGUI>(details, 4).ToArray());
                    Set(details, "_statBars", ChildrenOf<UnityEngine.UI.Image>(details, 4).ToArray());
                }
                Set(unranked, "_unrankedSlots", slots);
            });
            // The win streak: its enemy's slot with his avatar.
            Panel<QLPvpWinstreakPanelBehaviour>(Screen.PvpWinstreakScreen, streak => Avatar((Component)Get(streak, "_enemyTemplate")));
            // The tier ranking, its rows in their scroll view: the guilds' tiers (as the guilds' ranking) and a tab per page (tiers, top
            // players), each with its button and its active mark; the hero's tier slot and the players' rows show their avatars.
            Panel<QLTierRankingPanelBehaviour>(Screen.TiersRanking, ranking =>
            {
                Set(ranking, "_settings", tiers);
                LoopList((Component)Get(ranking, "_rankingScroll"), (QLLoopGrid)Get(ranking, "_grid"));
                Avatar((Component)Get(ranking, "_tierRankingSlot"));
                Avatar((Component)Get(ranking, "_rankPositionPrefab"));
                foreach (QLTierRankingPanelBehaviour.Tab page in System.Enum.GetValues(typeof(QLTierRankingPanelBehaviour.Tab)))
                    PageTab(ranking, page, (int)page);
            });
            // The hero profile screen: its stats' four rows, and a tab button and its blink per page
            // (the hero, the first and the second collection).
            Panel<QLHeroProfilePanelBehaviour>(Screen.HeroProfile, profile =>
            {
                StatRows((QLHeroProfileStatsPanel)Get(profile, "_statsObject"), 4);
                Set(profile, "_menuButtons", ChildrenOf<UnityEngine.UI.Button>(profile, 3));
                Set(profile, "_blinkAndBumpObjects", ChildrenOf<QLBlinkAndBump>(profile, 3));
            });
            // The world screen holds the chat strip (a slot of the global chat with its avatar's place)
            // and the social bar, whose strips fade through their canvas groups and move by their rects.
            var world = Resources.Load<GameObject>("UUI/Panels/UUIWorldPanel").transform;
            var chat = ChildOf<QLChatMinimizedBehaviour>(world);
            ((List<string>)Get(chat, "_showOnScreens")).Add(Screen.World.ToString());
            var chatSlot = ChildOf<QLChatSlotBehaviour>(chat);
            Avatar(chatSlot);
            Set(chat, "_globalChat", new[] { chatSlot });
            var social = ChildOf<QLSocialBarBehaviour>(world);
            social.gameObject.AddComponent<CanvasGroup>();
            var strip = (QLSocialBarStripBehaviour)Get(social, "_socialStripPrefab");
            Set(strip, "_cachedRectTransform", strip.GetComponent<RectTransform>());
            Set(strip, "_cachedCanvasGroup", strip.gameObject.AddComponent<CanvasGroup>());
            Set(social, "_showOnScreens", new[] { Screen.World });
            // The palettes of the items' rarities, one colour per quality: the one whose colours name
            // a looter's item or an offer's reward, and the one that colours the drop rates' lines.
            foreach (var name in new[] { "Item_Quality#2", "Item_Quality" })
                if (ColorPaletteData.Singleton.fromName(name) == null)
                {
                    var quality = new ColorPalette { name = name };
                    for (int i = 0; i < 10; i++)
                        quality.colorInfoList.Add(new ColorInfo { name = "q" + i, color = Color.white });
                    ColorPaletteData.Singleton.colorPaletteList.Add(quality);
                }
        }

        /// <summary>A row's avatar config: the hero's avatar is made on the row itself.</summary>
        private static void Avatar(Component row)
        {
            Set(row, "_avatarConfig", new QLHeroInfoAvatarBehaviour.AvatarConfig { Parent = row.transform });
        }

        /// <summary>
        /// A guild's row of a league's ranking: its name, level, score, rank, score icon, arrows and
        /// banner under its normal part, beside its promotion and demotion marks.
        /// </summary>
        private static void PositionRow(GuildRankingPositionSlot row)
        {
            var normal = ((GameObject)Get(row, "_normalSlot")).transform;
            foreach (var part in new[] { "_name", "_level", "_score", "_rank", "_iconOfScores", "_upArrow", "_downArrow", "_bannerParent" })
            {
                var held = Get(row, part);
                (held as GameObject ?? ((Component)held).gameObject).transform.SetParent(normal, false);
            }
        }

        /// <summary>A league ranking's row with its avatar, without the details part.</summary>
        private static QLLeagueRankingSlotBehaviour LeagueRow()
        {
            return Template<QLLeagueRankingSlotBehaviour>(row =>
            {
                Set(row, "_leagueSlotDetails", null);
                Avatar(row);
            });
        }

        /// <summary>
        /// A league reward's row, with its rank's colours (the normal one, the player's) and a place for
        /// each of its rewards' icons (gold, gems, an item).
        /// </summary>
        private static GameObject RewardRow()
        {
            return Template<QLLeagueRankingRewardSlot>(row =>
            {
                Set(row, "_rankColors", new[] { Color.white, Color.cyan });
                Set(row, "_itemIconParents", ChildrenOf<RectTransform>(row, 3));
            }).gameObject;
        }

        /// <summary>A country flag of a layout: the raw image it draws on, on its own object.</summary>
        private static void Flag(QLFlagComponent flag)
        {
            Set(flag, "_rawImage", flag.gameObject.AddComponent<UnityEngine.UI.RawImage>());
        }
    }
}
