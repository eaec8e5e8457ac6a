/*
 * Controls the city map panel. In Awake it attaches badge data (done check, counter, event set,
 * optional exclamation mark) to the location buttons, and its public GoTo methods switch to each
 * location's screen. Each time it is enabled it makes the menu semi-transparent and applies
 * tutorial state. If no hero exists yet, it hides the listed objects and, one frame later, hides
 * the menus and builds a randomized default hero. Dragging the panel turns parallax on; releasing
 * turns it off and passes the release point to each draggable city button.
 */
using System.Collections.Generic;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Questland;
using UnityEngine.EventSystems;

namespace Questland
{
    public class QLCityPanelBehaviour : GenericPanel, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] private QLLocationPanelButton _buttonBank;
        [SerializeField] private QLLocationPanelButton _buttonMarketplace;
        [SerializeField] private QLLocationPanelButton _buttonForge;
        [SerializeField] private QLLocationPanelButton _buttonTavern;
        [SerializeField] private QLLocationPanelButton _buttonBarberShop;
        [SerializeField] private QLLocationPanelButton _buttonHallOfFame;
        [SerializeField] private QLLocationPanelButton _buttonGuild;
        [SerializeField] private QLLocationPanelButton _buttonShrine;

        [SerializeField] private List<Transform> _objectsToDisableOnTutorial;
        [SerializeField] private List<QLCityButton> _dragabbleButtons;

        protected override void OnEnable()
        {
            base.OnEnable();

            // The value 0.3 is sent with the event as its parameter.
            GameMaster.Events.Rise(GameEventType.ModifyMenuTransparency, 0.3f);
            SetTutorialWidgets();
        }

        protected override void OnDisable()
        {
            // Parallax is also turned off on disable, so it does not stay on if the panel closes
            // in the middle of a drag.
            GameMaster.Events.Rise(GameEventType.ParallaxEnabled, false);
            base.OnDisable();
        }

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.HeroStatsChanged,
                GameEventType.LocalizationChanged
            );
            
            // Badges are created before base.Awake runs, once per panel instance.
            CreateButtons();

            base.Awake();
        }

        private void CreateButtons()
        {
            CreateMapButton(_buttonBank, 
                BadgeActions.BankIsFull,
                BadgeActions.BankCounter,
                BadgeActions.BankEvents());
            
            CreateMapButton(_buttonMarketplace, 
                BadgeActions.IsMarketplaceDone, 
                BadgeActions.GetMarketplaceCounter,
                BadgeActions.GetMarketplaceEvents(), 
                BadgeActions.ShouldShowMarketplaceExclamationMark);
            
            CreateMapButton(_buttonForge,
                BadgeActions.ForgeDone,
                BadgeActions.ForgeCounter,
                BadgeActions.ForgeEvents(), BadgeActions.ForgeExclamation);
            
            CreateMapButton(_buttonTavern,
                BadgeActions.TavernDone,
                BadgeActions.TavernCounter,
                BadgeActions.TavernEvents());
            
            // Hall of Fame passes no done or counter delegate and relies only on the event set
            // from SecretCodeEventHash.
            CreateMapButton(_buttonHallOfFame,
                null,
                null,
                BadgeActions.SecretCodeEventHash());
            
            // The coming-soon override is applied before the guild badge is created.
            _buttonGuild.OverrideComingSoon(false);
            CreateMapButton(_buttonGuild, 
                BadgeActions.GuildDone, 
                BadgeActions.GuildCount, 
                BadgeActions.GuildEvents(),
                BadgeActions.ShouldShowGuildExclamationMark);
        }

        private void CreateMapButton(QLLocationPanelButton button,
            QLBadgeDone doneDelegate,
            QLBadgeCounter counterDelegate,
            HashSet<GameEventType> events,
            QLBadgeExclemationMark exclamationDelegate = null)
        {
            // A null event set is replaced with an empty one, so CreateBadge always receives a
            // set.
            button.CreateBadge(events ?? new HashSet<GameEventType>(), counterDelegate, doneDelegate, exclamationDelegate);
        }


        public void GoToBank()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BankNew);
        }

        public void GoToHallOfFame()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.HallOfFame);
        }

        public void GoToForge()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Forge);
        }

        public void GoToMarketplace()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Marketplace);
        }

        public void GoToTavern()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Tavern);
        }
        
        public void GoToBarberShop()
        {
            // The tutorial event is raised before the screen switch.
            GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarberShop);
        }
        
        public void GoToGuild()
        {
            // Any GuildID above 0 counts as membership. A zero or negative ID opens the guild
            // choice screen.
            var inGuild = GameMaster.Hero.Stats.GuildID > 0;
            if (inGuild)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Guild);
            }
            else
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.GuildChoice);
            }
        }

        private void SetTutorialWidgets()
        {
            var heroCreated = GameplaySettings.HeroCreated.Get();
            // Every listed object is reactivated first, so objects hidden during the tutorial come
            // back once the hero exists.
            foreach (var i in _objectsToDisableOnTutorial.Each())
            {
                i.gameObject.Activate();
            }
            
            if (heroCreated)
            {
                return;
            }

            foreach (var i in _objectsToDisableOnTutorial.Each())
            {
                i.gameObject.Deactivate();
            }

            // The menu hiding and default body setup run as a job one frame later, owned by this
            // panel. The male default body is recreated, and the hero body is enabled only from
            // that call's completion callback.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
            {
                GameMaster.Switcher.HideBottomMenu();
                GameMaster.Switcher.HideTopMenu();

                GameMaster.Hero.RandomizeLook();
                HeroBodiesManager.MainHeroBody.RecreateDefaultBody(HeroCharacteristics.Gender.Male, () => HeroBodiesManager.Instance.EnableHeroBody(true));
            }, this));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            GameMaster.Events.Rise(GameEventType.ParallaxEnabled, true);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            GameMaster.Events.Rise(GameEventType.ParallaxEnabled, false);

            // Each draggable button gets the pointer position where the drag ended, in screen
            // coordinates as given by PointerEventData.
            for (var i = 0; i < _dragabbleButtons.Count; i++)
            {
                _dragabbleButtons[i].Execute(eventData.position);
            }
        }
    }
}
