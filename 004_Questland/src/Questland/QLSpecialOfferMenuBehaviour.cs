/*
 * Fills a row of special-offer buttons from the premium store's flash sales and can add a
 * subscription button. It also drives a two-button rotator that slides to the next rotator sale on
 * a fixed interval. UpdateOffers runs on enable and on SpecialOffersChanged or SpinResult events.
 * The rotator index, active button and next-change time are static, so they are shared by every
 * menu instance and survive its recreation.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLSpecialOfferMenuBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField] private QLSpecialOfferButtonBehaviour[] _offerButtons;
		[SerializeField] private QLWatchAdSpinButtonBehaviour _spinButton;
		[SerializeField] private QLSpecialOfferButtonBehaviour[] _rotatorOfferButtons;
		[SerializeField] private Transform _rotatorOfferParent;
		[SerializeField] private QLSpecialOfferRotatorSwipe _swipe;

		[SerializeField] private float _rotatorOfferAnimationOffset = 200;
		[SerializeField] private float _rotatorChangeEvery = 10f;

		private List<PremiumStoreProduct> _rotatorOffers;
		private static int _currentRotatorOffer = 0;
		private static int _activeRotatorOfferButton = 0;
		private static double _rotatorUpdateTimestamp = 0;
		private TweenPosition _rotatorTweenOne;
		private TweenPosition _rotatorTweenTwo;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.SpecialOffersChanged, GameEventType.SpinResult);
			// Each Awake pushes the shared change time forward, so a new menu shows its first
			// rotator offer for a full interval.
			_rotatorUpdateTimestamp = GetRotatorChangeTimestamp();
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.SpecialOffersChanged || gameEvent.Type == GameEventType.SpinResult)
			{
				UpdateOffers();
			}
			base.OnGameEvent(gameEvent);
		}

		protected override void OnDisable()
		{
			// The GameMaster check avoids touching the job system when no GameMaster instance
			// exists.
			if (enabled && GameMaster.IsInstanceCreated())
			{
				GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			}

			base.OnDisable();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (_swipe != null)
			{
				_swipe.isEnabled = GameMaster.Flags.FlashRotatorWorldSwipe;
			}

			if (GameMaster.Flags.FlashRotator)
			{
				UpdateRotator();
			}
			else if (_rotatorOfferParent != null)
			{
				_rotatorOfferParent.gameObject.ChangeActive(false);
			}

			UpdateOffers();
		}

		private void Update()
		{
			if (GameMaster.Flags.FlashRotator && _rotatorUpdateTimestamp < Timer.Timestamp())
			{
				ShowNextRotatorOffer();
			}
		}

		private void UpdateOffers()
		{
			List<PremiumStoreProduct> flashSales = GameMaster.World.PremiumStore.GetFlashSales();
			Dictionary<int, List<PremiumStoreProduct>> inGameOffers = GroupProducts(flashSales);
			int currentButton = 0;

			// When rotator offers are loaded and at least two rotator buttons exist, slot 0 of
			// _offerButtons is skipped and filling starts at slot 1.
			if (_rotatorOffers != null && _rotatorOfferButtons != null && _rotatorOfferButtons.Length > 1)
			{
				currentButton = _rotatorOffers.Count > 0 ? 1 : 0;
			}

			// Each group fills one button, in the order of its first product in flashSales.
			// Removing the group makes later members skip. For example, A(g1), B(g1), C(g2) give
			// button0 [A,B] and button1 [C]. Products beyond the button count are dropped.
			for (int i = 0; i < flashSales.Count; ++i)
			{
				if (currentButton < _offerButtons.Length)
				{
					var product = flashSales[i];
					if (inGameOffers.ContainsKey(product.Group))
					{
						_offerButtons[currentButton].SetProductsGroup(inGameOffers[product.Group]);
						_offerButtons[currentButton].gameObject.Activate();
						++currentButton;
						inGameOffers.Remove(product.Group);
					}
				}
			}

			if (GameMaster.Flags.SubscriptionGraphicID > 0 && !GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic))
			{
				if (currentButton < _offerButtons.Length)
				{
					// The nested initializer sets fields on the Data object the constructor
					// provides. This synthetic product carries only a type, an ID and an icon, and
					// it has no duration, so its countdown never runs.
					var product = new PremiumStoreProduct
					{
						Data =
						{
							Type = Store.ProductType.AutoRenewableSubscription_1,
							ProductID = Store.ProductType.AutoRenewableSubscription_1.ToString(),
							SaleData = new PremiumStoreProductData.FlashSaleData
							{
								IconID = GameMaster.Flags.SubscriptionGraphicID
							}
						}
					};

					_offerButtons[currentButton].SetProduct(product);
					_offerButtons[currentButton].gameObject.Activate();
					++currentButton;
				}
			}

			// Buttons left over from an earlier, longer list are hidden.
			if (currentButton < _offerButtons.Length)
			{
				for (int j = currentButton; j < _offerButtons.Length; ++j)
				{
					_offerButtons[j].gameObject.Deactivate();
				}
			}
		}

		private void UpdateRotator()
		{
			_rotatorOffers = GameMaster.World.PremiumStore.GetRotatorSales();
			if (_rotatorOffers == null || _rotatorOffers.Count < 1)
				return;
			if (_rotatorOfferButtons == null || _rotatorOfferButtons.Length < 2)
				return;

			// The static index may point past a shorter new list, so it wraps to 0.
			if (_currentRotatorOffer >= _rotatorOffers.Count)
				_currentRotatorOffer = 0;

			SetupRotatorOfferButton(_rotatorOfferButtons[0], _rotatorOffers[_currentRotatorOffer]);
		}

		private void SetupRotatorOfferButton(QLSpecialOfferButtonBehaviour button, PremiumStoreProduct product)
		{
			if (button == null)
				return;

			button.SetProduct(product);
			button.gameObject.Activate();
		}

		public void ShowNextRotatorOffer()
		{
			if (_rotatorOffers == null || _rotatorOffers.Count < 1)
				return;
			if (_rotatorOfferButtons == null || _rotatorOfferButtons.Length < 2)
				return;

			// The index wraps; with 3 offers, index 2 moves to 0.
			_currentRotatorOffer++;
			if (_currentRotatorOffer >= _rotatorOffers.Count)
				_currentRotatorOffer = 0;

			var product = _rotatorOffers[_currentRotatorOffer];

			// The two rotator buttons alternate: the hidden one receives the next product and
			// slides in while the active one slides out.
			var newRotatorOfferButton = _activeRotatorOfferButton == 1 ? 0 : 1;
			SetupRotatorOfferButton(_rotatorOfferButtons[newRotatorOfferButton], product);
			// The timer is reset before animating, so Update triggers the next change only after
			// another _rotatorChangeEvery seconds.
			_rotatorUpdateTimestamp = GetRotatorChangeTimestamp();
			AnimateRotator(_rotatorOfferButtons[_activeRotatorOfferButton], _rotatorOfferButtons[newRotatorOfferButton]);
			_activeRotatorOfferButton = newRotatorOfferButton;
		}

		private void AnimateRotator(QLSpecialOfferButtonBehaviour slideOut, QLSpecialOfferButtonBehaviour slideIn)
		{
			if (slideOut == null)
				return;

			// Any running tweens are stopped and unregistered so a rapid change does not leave two
			// tweens moving the same transform.
			if (_rotatorTweenOne != null)
			{
				_rotatorTweenOne.Stop();
				TweensManager.RemoveAnimation(_rotatorTweenOne);
				_rotatorTweenOne = null;
			}

			if (_rotatorTweenTwo != null)
			{
				_rotatorTweenTwo.Stop();
				TweensManager.RemoveAnimation(_rotatorTweenTwo);
				_rotatorTweenTwo = null;
			}

			// The incoming button is raised above the outgoing one in draw order.
			if (slideOut.transform.GetSiblingIndex() > slideIn.transform.GetSiblingIndex())
			{
				slideIn.transform.SetAsLastSibling();
			}

			// The outgoing button eases left by the offset in 0.5 s. The incoming button starts at
			// that same left offset and springs back to zero over 1.25 s.
			_rotatorTweenOne = new TweenPosition(slideOut.transform, Vector3.zero, new Vector3(-_rotatorOfferAnimationOffset, 0))
			{
				Time = 0.5f,
				Easing = TweenEasing.CreateSimple(EasingType.EaseIn)
			};

			_rotatorTweenTwo = new TweenPosition(slideIn.transform, new Vector3(-_rotatorOfferAnimationOffset, 0), Vector3.zero)
			{
				Time = 1.25f,
				Easing = TweenEasing.CreateSimple(EasingType.ElasticOut)
			};

			_rotatorTweenOne.Play();
			_rotatorTweenTwo.Play();
		}

		private double GetRotatorChangeTimestamp()
		{
			return Timer.Timestamp() + _rotatorChangeEvery;
		}

		/// <summary>
		/// Null products are skipped. Lists keep the input order within each group.
		/// </summary>
		private Dictionary<int, List<PremiumStoreProduct>> GroupProducts(List<PremiumStoreProduct> products)
		{
			var dict = new Dictionary<int, List<PremiumStoreProduct>>();
			for (int i = 0; i < products.Count; ++i)
			{
				var product = products[i];
				if (product == null)
					continue;
				if (dict.ContainsKey(product.Group))
				{
					dict[product.Group].Add(product);
				}
				else
				{
					dict.Add(product.Group, new List<PremiumStoreProduct> { product });
				}
			}

			return dict;
		}
	}
}
