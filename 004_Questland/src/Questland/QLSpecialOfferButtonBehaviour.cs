/*
 * Drives one special-offer button: it shows a product's label or countdown, loads its sale icon
 * from an asset bundle, and routes taps to the offer screen, a bundle popup or the bank. A product
 * arrives through SetProductsGroup or SetProduct. Each frame, Update refreshes the countdown. When
 * the countdown reaches zero, Update clears the button, raises SpecialOffersChanged once and
 * requests a fresh product list. The spawned icon and its background changer are shared state,
 * released together in Cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLSpecialOfferButtonBehaviour : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _info;
		[SerializeField] private Image _icon;
		[SerializeField] private GameObject _defaultIcon;

		private PremiumStoreProduct _product;
		private List<PremiumStoreProduct> _group;

		private int _prevTimerValue = -1;
		private bool _eventSend;
		private GameObject _spawnedIcon;
		private SpecialOfferTimerBgChanger _bgChanger;

		public void SetProductsGroup(List<PremiumStoreProduct> group)
		{
			// An empty or null group is only logged and leaves the button's current product
			// unchanged.
			if (group == null || group.Count == 0)
			{
				Log.Message(MessageType.Warning, "Premium store product group is null or empty");
				return;
			}

			var first = group[0];
			// An already-expired first product clears the button. The group is still stored, so a
			// later tap on an expired group does nothing because _product is null.
			if (first == null || first.GetSecondsLeft() > 0)
				SetProduct(group[0]);
			else
				SetProduct(null);

			// This assignment must come after SetProduct, which resets _group to null.
			_group = group;
		}

		public void SetProduct(PremiumStoreProduct product)
		{
			// Switching to a different product re-arms the one-shot expiry event; setting null
			// keeps it armed or spent as it was.
			if (product != null && _product != product)
			{
				_eventSend = false;
			}

			_prevTimerValue = -1;
			_group = null;
			// This checks the outgoing _product, not the new one. The default icon is hidden only
			// when a spawned sale icon from the previous product is still on screen; otherwise it
			// shows until LoadGraphics replaces it.
			if (product != null && _product != null && _spawnedIcon != null && _product.Data.SaleData != null && _product.Data.SaleData.IconID != 0)
			{
				_defaultIcon.SetActive(false);
			}
			else
			{
				_defaultIcon.SetActive(true);
				_icon.sprite = null;
				_icon.gameObject.Deactivate();
			}

			_product = product;

			if (_product == null)
			{
				Cleanup();
				_defaultIcon.SetActive(false);
				_icon.gameObject.SetActive(false);
				_info.text = string.Empty;
				return;
			}

			_info.text = Name();
			LoadGraphics();
		}

		private string Name()
		{
			if (_product == null)
				return string.Empty;

			// Both sale pack types share the hot-sale label. The subscription entry shows no text,
			// and any other type falls back to the limited label.
			switch (_product.Type)
			{
				case Store.ProductType.StarterPackSale:
				case Store.ProductType.MidPackSale:
					return Lexicon.GetByTextTag("T_HOT_SALE");

				case Store.ProductType.StarterPack:
					return Lexicon.GetByTextTag("T_STARTER_PACK");

				case Store.ProductType.MidPack:
					return Lexicon.GetByTextTag("T_PRIME_PACK");

				case Store.ProductType.AutoRenewableSubscription_1:
					return string.Empty;

				default:
					return Lexicon.GetByTextTag("T_LIMITED");
			}
		}

		public void SpecialOfferTapped()
		{
			if (_product == null)
				return;

			if (_product.Type == Store.ProductType.AutoRenewableSubscription_1)
			{
				QLBankPanelNew.TabToSet = 1;
				GameMaster.Switcher.GoToPlace(Place.Bank);
				return;
			}

			// With no group or a single-item group, the offer screen opens for this product. With
			// several items, a popup receives every product ID in the group.
			if (_group == null)
			{
				QLSpecialOfferPanelBehaviour.OfferID = _product.ID;
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SpecialOffer);
			}
			else if (_group.Count == 1)
			{
				QLSpecialOfferPanelBehaviour.OfferID = _product.ID;
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SpecialOffer);
			}
			else if (_group.Count > 1)
			{
				PopupManager.Instance.ShowPopup(PopupType.StarterPack, _group.Select(x => x.ID).ToList());
			}
		}

		public void SpecialOfferRotatorTapped()
		{
			if (!GameMaster.Flags.FlashRotator)
				return;

			if (_product == null)
				return;

			QLSpecialOfferRotatorPanelBehaviour.OfferID = _product.ID;
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SpecialOfferRotator);
		}

		protected void Update()
		{
			if (_product != null && _product.Data.SaleData != null && _product.Data.DurationSec > 0)
			{
				var timeleft = _product.GetSecondsLeft();
				// The label is rewritten only when the whole-second value changes. For example, 5
				// then 5 then 4 causes two writes.
				if (_prevTimerValue != timeleft)
				{
					_prevTimerValue = timeleft;
					if (timeleft > 0)
					{
						_info.text = StringFormatter.Stopper(_prevTimerValue);
					}
					else
					{
						_info.text = Name();
					}
				}

				if (_bgChanger != null)
				{
					// The background switches once the remaining seconds fall to the product's
					// special-background threshold or below.
					_bgChanger.ChangeBackground(timeleft <= _product.GetTimeToSpecialBg());
				}

				// _eventSend stays true after SetProduct(null), so the event and the network
				// request fire once per expiry.
				if (timeleft <= 0 && !_eventSend)
				{
					_info.text = Name();
					SetProduct(null);
					_eventSend = true;
					GameMaster.Events.Rise(GameEventType.SpecialOffersChanged);
					GameMaster.Network.SendRequest(new PaymentsGetProductsRequest());
				}
			}
		}

		private void Cleanup()
		{
			if (_spawnedIcon != null)
			{
				_spawnedIcon.SetActive(false);
				Destroy(_spawnedIcon);
				_spawnedIcon = null;
				_bgChanger = null;
			}
		}

		private void LoadGraphics()
		{
			_icon.gameObject.Deactivate();

			if (_product == null || _product.Data == null || _product.Data.SaleData == null || _product.Data.SaleData.IconID == 0)
			{
				Cleanup();
				return;
			}

			var assetBundleInfo = GameMaster.Resources.GetAssetBundleInfo(_product.Data.SaleData.IconID);
			if (assetBundleInfo == null)
			{
				_defaultIcon.SetActive(true);
				_icon.gameObject.ChangeActive(false);
				return;
			}

			var spawnFromPrefab = new System.Action<GameObject>
			(
				go =>
				{
					// The bundle loads asynchronously, so the callback bails out if this component
					// was destroyed meanwhile.
					if (this == null || this.Destroyed())
						return;

					Cleanup();
					var spawned = Instantiate(go);

					_spawnedIcon = spawned;
					// The icon is parented to _icon to take its position, then reparented to this
					// object while keeping that world position.
					spawned.transform.SetParent(_icon.gameObject.transform);
					spawned.transform.localPosition = Vector3.zero;

					spawned.transform.SetParent(this.gameObject.transform, true);
					spawned.SetActive(true);

					spawned.layer = LayerMask.NameToLayer("UI");
					if (spawned.transform is RectTransform)
						((RectTransform)spawned.transform).localScale = Vector3.one;

					_bgChanger = spawned.GetComponentInChildren<SpecialOfferTimerBgChanger>();

					_icon.gameObject.SetActive(false);
					_defaultIcon.SetActive(false);

					// In battery-saving mode, particle systems are removed from the spawned icon.
					if (GameMaster.Optimization.IsBatterySavingEnabled)
					{
						var particles = spawned.GetComponentsInChildren<ParticleSystem>(true);
						foreach (var particleSystem in particles)
						{
							Destroy(particleSystem);
						}
					}
				}
			);

			ResourceLoader.LoadGameObjectFromBundle(assetBundleInfo, go =>
			{
				if (go != null)
				{
					spawnFromPrefab(go);
				}
			});
		}
	}
}
