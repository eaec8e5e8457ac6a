/*
 * Drives the guild location screen. Awake subscribes to events and creates the big banner, the
 * badges and the announcements badge once. Each OnEnable asks the network for the hero's guild,
 * stores the guild ID, marks the shop as coming soon when the flag is off and refreshes the
 * banner. When the guild reply arrives, board data is fetched if it has changed since the last
 * stored timestamp. Dragging switches parallax on and off through events, and releasing the drag
 * hands the pointer position to every draggable city button.
 */
using System;
using System.Collections.Generic;
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class QLGuildPanel : GenericPanel, IBeginDragHandler, IEndDragHandler
{
    [SerializeField] List<QLCityButton> _dragabbleButtons;
    [SerializeField] QLLocationPanelButton _buttonGuild, _buttonAnnouncements, _buttonHouse, _buttonTent, _buttonShop;
    [SerializeField] private Transform _bannerBigParent;
    private GuildBannerBehaviour _bannerBig;
    
    [Space(10)]
    [Header("Badges")]
    [SerializeField] private Transform _bannerBadge;
    [SerializeField] private Transform _tentBadge;
    [SerializeField] private Transform _guildHouseBagde;
    [SerializeField] private Transform _guildShopBagde;
    
    protected override void Awake()
    {
        ListenToEvents(GameEventType.HeroStatsChanged, GameEventType.LocalizationChanged);

        // The banner is created only once, here. SetBanner on each enable just fills it.
        _bannerBig = ResourceLoader.CreateBanner(_bannerBigParent);
        
        CreateBadges();
        CreateButtons();

        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // SetBanner is outside this callback, so it does not wait for the reply. It uses whatever
        // guild data the Guilds service already has when it runs.
        GameMaster.Network.SendRequest(new GuildGetGuildRequest(GameMaster.Hero.Stats.GuildID), (GuildGetGuildRequest request) =>
        {
            CheckBoardVersion();
        });
        GameplaySettings.LastGuildID.Set(GameMaster.Hero.Stats.GuildID);

        // Override onlydisable shop button
        if (!GameMaster.Flags.GuildShop && _buttonShop != null)
        {
            _buttonShop.OverrideComingSoon(true);
        }


        SetBanner();
        SetButtons();
    }

    private void CreateBadges()
    {
        // Each badge gets a fresh Config, so the counter or exclamation delegate set for one badge
        // never carries over to the next.
        var config = new QLBadge.Config();

        config.Parent = _bannerBadge;
        config.Events = BadgeActions.GuildEvents();
        config.CounterDelegate = BadgeActions.GuildJoinRequestsCount;
        QLBadge.CreateBadge(config);


        config = new QLBadge.Config();

        config.Parent = _tentBadge;
        config.Events = BadgeActions.GuildEvents();
        config.ExclemationDelegate = BadgeActions.GuildTentExclamationMarkDelegate;
        QLBadge.CreateBadge(config);


        config = new QLBadge.Config();

        config.Parent = _guildHouseBagde;
        config.Events = BadgeActions.GuildEvents();
        config.ExclemationDelegate = BadgeActions.GuildHouseExclamationMarkDelegate;
        QLBadge.CreateBadge(config);
        

        // The shop badge is made only when this flag is set at Awake. A later change to the flag
        // does not add it.
        if (GameMaster.Flags.ShowGuildShopBadge)
        {
            config = new QLBadge.Config();
            
            config.Parent = _guildShopBagde;
            config.Events = BadgeActions.GuildShopEvents();
            config.ExclemationDelegate = BadgeActions.GuildShopExclamationMarkDelegate;
            QLBadge.CreateBadge(config);
        }
    }

    private void SetBanner()
    {
        var service = Di.Resolve<Guilds>();
        var guild = service.GetGuild(GameMaster.Hero.Stats.GuildID, true);

        // With no guild, or a guild with no banner templates, the banner keeps whatever it showed
        // before.
        if (guild == null || guild.BannerTemplateIDs.Count == 0)
        {
            return;
        }

        _bannerBig.Set(guild);
    }
    
    private void CheckBoardVersion()
    {
        if (!GameMaster.Flags.GuildBoard)
        {
            return;
        }

        // A GuildID of 0 is taken to mean the hero has no guild.
        if (GameMaster.Hero.Stats.GuildID == 0)
        {
            GLog.Info($"Hero is not part of a guild, wont download board data");
            return;
        }

        var service = Di.Resolve<Guilds>();
        var myGuild = service.GetMyGuild();

        // The board is fetched only if its last edit is newer than the stored time. For example,
        // an edit at 1500 against a stored 1200 downloads the board and stores 1500, and the next
        // enable with 1500 skips the fetch.
        if (myGuild != null && myGuild.BoardLastEditTimestamp > GameplaySettings.LastGuildBoardUpdateTimestamp.Get())
        {
            GameMaster.Network.SendRequest(new GuildGetBoardRequest(), (request) =>
            {
                // The stored time moves forward only when the request's callback runs. It takes
                // the timestamp read before the request was sent.
                GameplaySettings.LastGuildBoardUpdateTimestamp.Set(myGuild.BoardLastEditTimestamp);
            });
        }
    }

    private void CreateButtons()
    {
        // Only the announcements button gets a badge here. It counts guild info chat entries and
        // has no done or exclamation delegate.
        CreateMapButton(_buttonAnnouncements, null, BadgeActions.GuildInfoChatCount, BadgeActions.GuildEvents());
    }

    void CreateMapButton(QLLocationPanelButton button, QLBadgeDone doneDelegate, QLBadgeCounter counterDelegate,
        HashSet<GameEventType> events, QLBadgeExclemationMark exclamationDelegate = null)
    {
        // A null event set is swapped for an empty one, so CreateBadge always gets a set.
        button.CreateBadge(events ?? new HashSet<GameEventType>(), counterDelegate, doneDelegate, exclamationDelegate);
    }

    void SetButtons()
    {

    }

    void AddBadge(QLLocationPanelButton button, QLBadgeDone doneDelegate, QLBadgeCounter counterDelegate,
        HashSet<GameEventType> events, QLBadgeExclemationMark exclamationDelegate = null)
    {
        button.CreateBadge(events ?? new HashSet<GameEventType>(), counterDelegate, doneDelegate, exclamationDelegate);
    }

    public void GoToGuildChoice()
    {
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildChoice);
    }

    public void GoToGuildHouse()
    {
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildHouse);
    }

    public void GoToGuildTent()
    {
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildTent);
    }

    public void GoToGuildShop()
    {
        // The flag is checked again here as well as when OnEnable marks the shop button as coming
        // soon.
        if (!GameMaster.Flags.GuildShop)
        {
            return;
        }
        
        // The shop always opens on its first tab.
        QLGuildShopPanel.SetTab(0);
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildShop);
    }

    public void ShowGuildInfoChat()
    {
        PopupManager.Instance.ShowPopup(PopupType.GuildInfoChat);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        GameMaster.Events.Rise(GameEventType.ParallaxEnabled, true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GameMaster.Events.Rise(GameEventType.ParallaxEnabled, false);
        // Every draggable button gets the release position and decides for itself whether to act
        // on it.
        for (int i = 0; i < _dragabbleButtons.Count; i++)
        {
            _dragabbleButtons[i].Execute(eventData.position);
        }
    }
}
