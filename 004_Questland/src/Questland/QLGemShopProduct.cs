/*
 * One gem shop tile bound to a serialized product type. Setup looks up two records for that type:
 * the store product, which gives the price, and the premium store product, which gives the gem
 * amount and rewards. Until both exist, the tile shows only a downloading indicator. Otherwise it
 * shows the gems, a VIP bonus line when the hero's perk grants one, and any top-up points reward.
 * Purchase uses the records found by the last Setup and sends the premium sub ID to the store.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLGemShopProduct : MonoBehaviour
	{
		[SerializeField] private Store.ProductType _productType;
		[SerializeField] private TextMeshProUGUI _gems;
		[SerializeField] private TextMeshProUGUI _additionalGems;
		[SerializeField] private TextMeshProUGUI _price;
		[SerializeField] private GameObject _downloading;

		[SerializeField] private TextMeshProUGUI _topupInfo;

		private StoreProduct _storeProduct;
		private PremiumStoreProduct _premiumStoreProduct;

		public void Setup()
		{
			_storeProduct = GameMaster.Store.GetProduct(_productType);
			_premiumStoreProduct = GameMaster.World.PremiumStore.GetProduct(_productType);

			// The texts are cleared first, so the early downloading return doesn't leave values
			// from an earlier Setup.
			_gems.text = string.Empty;
			_additionalGems.text = string.Empty;
			_price.text = string.Empty;

			if (_topupInfo != null)
				_topupInfo.gameObject.Deactivate();

			if (_storeProduct == null || _premiumStoreProduct == null)
			{
				_downloading.SetActive(true);
				return;
			}

			_downloading.SetActive(false);
			_gems.text =
				$"{_premiumStoreProduct.PremiumAmount} {QLTextIconGetter.GetIconString(QLTextIconType.Gems)}";

			// Check Vip status for additional premium gems
			var perks = GameMaster.Hero.Activity.VipStatus();
			if (perks != null)
			{
				// The perk value is a percentage; zero or below shows no bonus line.
				int amount = perks.GetCurrentValueAsInt("purchase_premium_per");
				if (amount > 0)
				{
					// Example: 500 gems at 20 gives 100; 55 gems at 15 gives 8.25, which the int
					// cast truncates to 8.
					int additionalGemsAmount = (int) (_premiumStoreProduct.PremiumAmount * amount / 100f);
					_additionalGems.text =
						$"+{additionalGemsAmount} {Lexicon.Get(LexiconTags.T_GEMS)} \n<size=90%><color=#E3CDAFFF>{Lexicon.Get(LexiconTags.T_FOR_VIP)}</color></size>";
				}
			}

			// Show rewards
			_price.text = _storeProduct.FormattedPrice;

			// NOTE: Following code path take care Topup Points of SpecialOffer.
			// This may be changed in the future.
			var rewards = _premiumStoreProduct.GetRewards();
			GearItem topUpGearItem = null;
			if (rewards != null)
			{
				for (int i = 0; i < rewards.Count; i++)
				{
					var item = rewards[i];
					if (item == null)
						continue;

					if (item.IsTopUpPoints())
					{
						// Only the first top-up points reward is shown.
						topUpGearItem = item;
						break;
					}
				}
			}

			if (_topupInfo != null)
			{
				// The top-up label is shown only when a top-up reward was found; its number comes
				// from that reward's Amount.
				_topupInfo.gameObject.ChangeActive(topUpGearItem != null);
				if (topUpGearItem != null)
				{
					_topupInfo.text = StringFormatter.StatNumber(topUpGearItem.Amount);
				}
			}
		}

		public void Purchase()
		{
			// This guard checks the references kept from the last Setup, so a tile that is still
			// downloading does nothing.
			if (_storeProduct == null || _premiumStoreProduct == null)
			{
				return;
			}
			
			GameMaster.Store.BuyProduct(_productType, _premiumStoreProduct.SubID);
		}
	}
}
