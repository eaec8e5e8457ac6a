/*
 * Shows a starter-pack popup with two premium store offers side by side, the cheaper one on the
 * left. Show with a null parameter only plays the show animation. Otherwise it lays out reward
 * slots and texts, then resolves two product ids into offers. The popup rebuilds its layout when
 * real products finish downloading. It closes on a failed or cancelled purchase or a claimed
 * reward. Closing while no gameplay screen is shown switches to the world screen. SetDepth shifts
 * the listed canvases and particle renderers relative to their first-seen sorting orders, so they
 * follow the popup's depth.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using SRF.UI.Layout;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Questland
{
    public class QLStarterPackPopup : GenericPopupBehaviour
    {
        /// <summary>
        /// Flow-layout spacing: 12 for the wide reward slot and 8 for the box slot.
        /// </summary>
        public const int SPACING_FOR_WILD_REWARDS = 12;
        public const int SPACING_FOR_BOX_REWARDS = 8;

        [SerializeField] private TextMeshProUGUI _headerText;
        [SerializeField] private TextMeshProUGUI _orText;
        [SerializeField] private QLSpecialOfferBehaviour _leftSpecialOffer;
        [SerializeField] private QLSpecialOfferBehaviour _rightSpecialOffer;
        [SerializeField] private List<FlowLayoutGroup> _flowLayoutGroups;
        [SerializeField] private GameObject _wideRewardSlot;
        [SerializeField] private GameObject _boxRewardSlot;
        [SerializeField] private RectTransform _container;
        [SerializeField] private RectOffset _tabletContainerSize;

        [SerializeField] private List<Canvas> _canvases;
        [SerializeField] private List<ParticleSystemRenderer> _particles;

        private List<PremiumStoreProduct> _product;
        /// <summary>
        /// Design-time sorting orders, keyed by the canvas or renderer object and captured on the
        /// first SetDepth.
        /// </summary>
        private Dictionary<object, int> _origianlSortingOrders;

        public override float BackgroundAlpha
        {
            // The background is dimmed to 0.7 over gameplay screens. On the empty screen the base
            // alpha is used.
            get { return GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty ? base.BackgroundAlpha : 0.7f; }
        }

        public override TweenBase Show(object parameter)
        {
            if (parameter == null)
            {
                // With no parameter, neither the layout nor the offers are rebuilt, so the
                // previous offers stay.
                return ShowAnimation();
            }
           
            Setup();
            SetProducts(parameter);
            return base.Show(parameter);
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.RealProductsDownloaded, GameEventType.PurchaseCanceled, GameEventType.PurchaseFailed, GameEventType.RewardClaimed);
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RealProductsDownloaded:
                    // Downloaded products reapply the slot layout and texts; the offers themselves
                    // are not reset.
                    Setup();
                    break;
                case GameEventType.PurchaseFailed:
                case GameEventType.PurchaseCanceled:
                case GameEventType.RewardClaimed:
                    CloseSelf();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnDisable()
        {
            // The products are cleared only when the object is deactivated while the component
            // itself is still enabled.
            if (enabled)
            {
                _product = null;
            }
            base.OnDisable();
        }

        private void Setup()
        {
            SetSlot();
            SetTexts();
        }

        private void SetSlot()
        {
            // The hero flag picks the wide slot with spacing 12, or the box slot with spacing 8.
            var hasLongList = GameMaster.Hero.Stats.SpecialOfferSwitchOldNew;
            var slot = hasLongList ? _wideRewardSlot : _boxRewardSlot;

            _leftSpecialOffer.SetRewardSlot(slot);
            _rightSpecialOffer.SetRewardSlot(slot);

            for (var i = 0; i < _flowLayoutGroups.Count; i++)
            {
                _flowLayoutGroups[i].Spacing = hasLongList ? SPACING_FOR_WILD_REWARDS : SPACING_FOR_BOX_REWARDS;
            }
        }

        private void SetTexts()
        {
            _headerText.text = Lexicon.GetByTextTag("L_STARTER_PACK_TITLE");
            _orText.text = Lexicon.GetByTextTag("L_STARTER_PACK_OR");
        }

        private void SetProducts(object parameter)
        {
            // A parameter that is not a List of ints is logged, and the popup closes one frame
            // later through a delayed job.
            var products = parameter as List<int>;
            if (products == null)
            {
                Log.Message(MessageType.Error, "starter pack offer producs is not a list");
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
                return;
            }

            _product = new List<PremiumStoreProduct>();
            // Only the first two ids are used, so the list must hold at least two.
            _product.Add(GameMaster.World.PremiumStore.GetProductWithID(products[0]));
            _product.Add(GameMaster.World.PremiumStore.GetProductWithID(products[1]));

            var productForOfferLeft = _product[0];
            var productForOfferRight = _product[1];

            // The cheaper product goes on the left. For example, prices 9.99 and 4.99 are swapped
            // so 4.99 is on the left; equal prices keep their given order.
            if (productForOfferLeft.GetPrice() > productForOfferRight.GetPrice())
            {
                _leftSpecialOffer.Set(productForOfferRight, HandleOfferEnd);
                _rightSpecialOffer.Set(productForOfferLeft, HandleOfferEnd);
            }
            else
            {
                _leftSpecialOffer.Set(productForOfferLeft, HandleOfferEnd);
                _rightSpecialOffer.Set(productForOfferRight, HandleOfferEnd);
            }
        }

        private void HandleOfferEnd()
        {
            // When an offer ends, the product list is requested again from the server and the
            // popup closes.
            GameMaster.Network.SendRequest(new PaymentsGetProductsRequest());
            CloseSelf();
        }

        public void Close()
        {
            CloseSelf();
        }

        public override void CloseSelf()
        {
            base.CloseSelf();
            // If no gameplay screen is showing after closing, the world screen is shown instead.
            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Empty)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
            }
        }

        
        public override void SetDepth(int depth)
        {
            if (this.Destroyed())
            {
                return;
            }
            base.SetDepth(depth);
            // The dictionary is filled only once, so each depth is added to the original order,
            // not to an earlier result. For example, a canvas at order 2 gets 102 at depth 100 and
            // 202 at depth 200.
            if (_origianlSortingOrders == null) FillOrigianlSortingDictionary();

            for (var i = 0; i < _canvases.Count; i++)
            {
                var canvas = _canvases[i];
                // Canvases that are destroyed or were not recorded at the first call keep their
                // current order.
                if (canvas != null && _origianlSortingOrders.ContainsKey(canvas))
                {
                    canvas.sortingOrder = depth + _origianlSortingOrders[canvas];
                }
            }

            for (var i = 0; i < _particles.Count; i++)
            {
                var particle = _particles[i];
                if (particle != null && _origianlSortingOrders.ContainsKey(particle))
                {
                    particle.sortingOrder = depth + _origianlSortingOrders[particle];
                }
            }
        }

        private void FillOrigianlSortingDictionary()
        {
            _origianlSortingOrders = new Dictionary<object, int>();
            for (var index = 0; index < _particles.Count; index++)
            {
                var particle = _particles[index];
                // Each renderer and canvas must appear only once across both lists, because
                // Dictionary.Add throws on a repeated key.
                _origianlSortingOrders.Add(particle, particle.sortingOrder);
            }

            for (var index = 0; index < _canvases.Count; index++)
            {
                var canvas = _canvases[index];
                _origianlSortingOrders.Add(canvas, canvas.sortingOrder);
            }
        }
    }
}
