/*
 * Marketplace panel with two entry buttons. On its first enable it attaches one badge to each
 * button, wired to BadgeActions refresh events and counter and exclamation delegates for the item
 * shop and the barter shop. GoToItemShop raises a tutorial event and switches to the item shop
 * screen. GoToPremiumShop opens the barter shop screen only when at least one barter shop is
 * active.
 */
namespace Questland {
    using UnityEngine;

    public class QLMarketplacePanelBehaviour : GenericPanel {
        [SerializeField] private QLLocationPanelButton _itemButton;

        [SerializeField] private QLLocationPanelButton _barterShopButton;

        /// <summary>
        /// Set on the first SetupBadges call and never cleared here, so later enables don't add
        /// duplicate badges.
        /// </summary>
        private bool _badgesCreated;

        protected override void Awake() {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void OnEnable() {
            base.OnEnable();
            SetupBadges();
        }

        private void SetupBadges() {
            if(_badgesCreated)
                return;
            _badgesCreated = true;

            QLBadge.CreateBadge(new QLBadge.Config {
                Parent = _itemButton.BadgeDoneParent,
                Events = BadgeActions.ShopEvents(),
                CounterDelegate = BadgeActions.ShopCounter,
                ExclemationDelegate = BadgeActions.ShopExclamationMark
            });

            QLBadge.CreateBadge(new QLBadge.Config {
                Parent = _barterShopButton.BadgeDoneParent,
                Events = BadgeActions.GetBarterShopBadgeRefreshEvents(),
                CounterDelegate = BadgeActions.GetBarterShopCounter,
                ExclemationDelegate = BadgeActions.ShouldShowBarterShopExclamationMark
            });
        }

        public void GoToItemShop() {
            GameMaster.Events.Rise(GameEventType.TutorialMarketCustomEvent);
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ItemShop);
        }

        public void GoToPremiumShop() {
            var barterShops = GameMaster.World.BarterShops.GetAllActiveShops();

            // A null list and an empty one both mean there is no active shop: an alert is shown
            // and the current screen stays.
            if(barterShops == null || barterShops.Count == 0) {
                AlertManager.Instance.ShowAlert("I_NO_ACTIVE_BARTERSHOPS_ALERT");
                return;
            }

            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
        }
    }
}
