/*
 * Shows a single flash offer panel built from the offer found by the static OfferID. On enable it
 * splits the offer's items into main, bold and additional rewards, shows the loading state, and
 * starts loading the ribbon asset bundle in SetImage. The load callback places a prefab or a
 * texture, fills the titles, then fills the button, additional rewards and main rewards. If the
 * loaded prefab carries a QLSpecialOfferBundleRewardsController, that controller takes over the
 * timer and the normal price display, and it also lays out the rewards when its new rewards system
 * is on. Purchase failures and downloaded real products re-run SetButton so the price and label
 * stay current.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLSimpleFlashOfferBehaviour : ExtendedMonoBehaviour, ISpecialOfferSlot {
	[SerializeField] private TextMeshProUGUI _timerText;
	[SerializeField] private TextMeshProUGUI _bigTitleText;
	[SerializeField] private TextMeshProUGUI _smallTitleText;
	[SerializeField] private QLButtonLoader _buyButton;
	[SerializeField] private GameObject _prefabPanel;
	[SerializeField] private RawImage _imageParent;
	[SerializeField] private GameObject _additionalRewardPrefab;

	[SerializeField] private GameObject _oneMainRewardParent;
	[SerializeField] private GameObject _manyMainRewardsParent;
	[SerializeField] private RectTransform _additionalRewardsParent;
	[SerializeField] private GameObject _loading;
	[SerializeField] private GameObject _mainContainer;

	[Header("One reward")]
	[SerializeField] private TextMeshProUGUI _bigText;
	[SerializeField] private TextMeshProUGUI _smallText;
	[SerializeField] private RectTransform _IconParent;

	[Header("Many rewards")]
	[SerializeField] private GameObject _manyRewardPrefab;
	[SerializeField] private RectTransform _manyRewardsSpawn;

	[Header("New Price")]
	[SerializeField] private TextMeshProUGUI _priceAboveButtonText;

	private PremiumStoreProduct _premiumStoreProduct;
	private PremiumStoreProduct _premiumStoreOldProduct;
	private StoreProduct _storeProduct;
	private List<GearItem> _additionalRewards = new List<GearItem>();
	private readonly List<GearItem> _mainRewards = new List<GearItem>();
	private List<GearItem> _boldRewards = new List<GearItem>();
	private Tornelia.Stone.Resources.AssetBundleInfo _resourceInfo;
	private short _mainRewardsCount;
	private QLItemIcon _mainRewardIcon;
	private readonly List<SpecialOfferRewardSlot> _spawnedSlot = new List<SpecialOfferRewardSlot>();
	private readonly List<SpecialOfferRewardSlot> _mainRewardsSpawnedSlots = new List<SpecialOfferRewardSlot>();
	private GameObject _topImage;
	private QLNewOfferTitlesForPrefab _offerTitles;

	private QLSpecialOfferBundleRewardsController _bundleRewardsController;

	/// <summary>
	/// Read only in CustomOnEnable, so it must hold the wanted offer id before the panel is
	/// enabled; -1 is its starting value.
	/// </summary>
	public static int OfferID = -1;

	private bool _displayPriceAboveButton;

	protected override void CustomAwake()
	{
		// Both events are handled in OnGameEvent, and each one re-runs SetButton.
		ListenToEvents(GameEventType.PurchaseFailed, GameEventType.RealProductsDownloaded);
		base.CustomAwake();
	}

	protected override void CustomOnEnable()
	{
		base.CustomOnEnable();
		// ManageRewards runs before Set so the reward lists are ready by the time the asynchronous
		// image callback spawns them.
		var PremiumStoreProduct = GameMaster.World.PremiumStore.GetSimpleFlashOfferById(OfferID);
		_premiumStoreOldProduct = GameMaster.World.PremiumStore.GetProductWithID(PremiumStoreProduct.OldProductId);
		// A copy is needed because ManageRewards removes main and bold items from this list and
		// keeps the rest as additional rewards, which leaves the product's own Items list
		// unchanged.
		List<GearItem> products = new List<GearItem>(PremiumStoreProduct.Items);
		_storeProduct = GameMaster.Store.GetProduct(PremiumStoreProduct.Type);
		ManageRewards(products, PremiumStoreProduct);
		// The loading view stays on and the main container stays hidden until the SetImage
		// callback swaps them.
		_loading.Activate();
		_mainContainer.Deactivate();
		Set(PremiumStoreProduct, null);
	}

    protected override void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
			case GameEventType.PurchaseFailed:
				SetButton();
				break;
			case GameEventType.RealProductsDownloaded:
				SetButton();
				break;
		}

		base.OnGameEvent(gameEvent);
    }

	void Update()
	{
		// Without a bundle controller the panel's own timer text is refreshed every frame; with
		// one, only the controller's custom timer is updated.
		if (_bundleRewardsController == null)
		{
			SetTimer();
			return;
		}
		_bundleRewardsController.SetupCustomTimer(_premiumStoreProduct);
	}

	public void Set(PremiumStoreProduct product, Action onOfferEnd)
	{
		_premiumStoreProduct = product;

		if (_premiumStoreProduct == null) {
			GLog.Warning("Premium product is null in SimpleFlashOffer");
			return;
		}

		// ProductID is the ISpecialOfferSlot identity of this slot; it is not set when the product
		// is null.
		ProductID = product.ID;
		SetImage();
	}

	private void SetTitles()
	{
		_bigTitleText.gameObject.Activate();
		_smallTitleText.gameObject.Activate();
		_bigTitleText.text = _premiumStoreProduct.Name1;
		_smallTitleText.text = _premiumStoreProduct.Name2;
	}

	private void SetTimer()
	{
		if (_premiumStoreProduct != null)
			_timerText.text = string.Format(Lexicon.GetByTextTag("T_SPECIAL_OFFER_ENDS_IN",
			                                                     StringFormatter.TimeWithSymbols(
				                                                     _premiumStoreProduct.GetSecondsLeft())));
	}

	private void SetImage()
	{
		_resourceInfo = GameMaster.Resources.GetAssetBundleInfo((int)_premiumStoreProduct.RibbonGraphicId);
		// Destroying the previous top image keeps repeated enables from stacking one ribbon
		// instance on top of another.
		if(_topImage != null)
		{
			Destroy(_topImage);
			_topImage = null;
		}

		_imageParent.gameObject.SetActive(false);
		ResourceLoader.LoadGameObjectOrTexture(_resourceInfo,(obj, texture) => {
			// The load can finish after this component has been destroyed; the callback then
			// returns early and the panel stays in its loading state.
			if(this == null || this.Destroyed()) return;
			// A prefab takes priority over a texture, and only a prefab can supply the titles
			// component and the bundle rewards controller.
			if(obj != null)
			{
			 	_topImage = Instantiate(obj, _prefabPanel.transform);
			 	_offerTitles = _topImage.GetComponent<QLNewOfferTitlesForPrefab>();
				_bundleRewardsController = _topImage.GetComponent<QLSpecialOfferBundleRewardsController>();
			 	if(_offerTitles == null)
			 	{
				 	SetTitles();
			 	}
				else
				{
					 _offerTitles.SetTitles(_premiumStoreProduct.Name1, _premiumStoreProduct.Name2);
				}
			 	
			}
			else if( texture != null)
			{
			 	_imageParent.gameObject.SetActive(true);
			 	_imageParent.texture = texture;
			}
			// This runs whether a prefab, a texture or neither was loaded. SetButton and
			// SetMainRewards come after the controller lookup above because both of them check it.
			_loading.Deactivate();
			_mainContainer.Activate();
		    SetButton();
		    SetAdditionalRewards();
		    SetMainRewards();
		});
	}

	void SetButton()
	{
		// There are three cases. With PriceAboveButton and no controller price field, the price
		// goes above the button. With a controller price field, the controller shows the price.
		// Otherwise the price is shown on the button itself.
		_displayPriceAboveButton = _premiumStoreProduct.PriceAboveButton;
		if (_displayPriceAboveButton)
		{
			if (_bundleRewardsController == null || _bundleRewardsController.NormalPrice == null)
			{
				_priceAboveButtonText.text = _storeProduct == null ? string.Empty : _storeProduct.FormattedPrice;
				_buyButton.UpdateContent(
					string.IsNullOrEmpty(_premiumStoreProduct.CustomButtonText) ? Lexicon.GetByTextTag("B_BUY") : _premiumStoreProduct.CustomButtonText
				);
				_priceAboveButtonText.gameObject.Activate();
				return;
			}
			_bundleRewardsController.SetupNormalPrice(_storeProduct == null ? string.Empty : _storeProduct.FormattedPrice);
			// A controller with a custom button graphic parent keeps its own button look, so the
			// label is only set when that parent is missing.
			if (_bundleRewardsController.ButtonGraphicParent == null)
			{
				_buyButton.UpdateContent(
					string.IsNullOrEmpty(_premiumStoreProduct.CustomButtonText) ? Lexicon.GetByTextTag("B_BUY") : _premiumStoreProduct.CustomButtonText
				);
			}
			_priceAboveButtonText.gameObject.Deactivate();
			return;
		}
		_buyButton.UpdateContent(_storeProduct == null ? string.Empty : _storeProduct.FormattedPrice);
		// The enabled state is only changed on this path: the button is enabled only when both the
		// store product and the offer exist.
		_buyButton.IsEnabled = _storeProduct != null && _premiumStoreProduct != null;
		// _displayPriceAboveButton is always false here, so this line hides the price text.
		_priceAboveButtonText.gameObject.SetActive(_displayPriceAboveButton);
	}

	private void SetMainRewards()
	{
		// The condition reduces to "no controller, or a controller with the new system off", and
		// in that case the panel's own reward widgets are used.
		if (_bundleRewardsController == null || _bundleRewardsController != null && !_bundleRewardsController.UseNewRewardsSystem)
		{
			if (_mainRewards != null)
			{
				// More than one main reward uses the list layout and exactly one uses the large
				// single layout. With zero main rewards both parents are left as they are.
				if (_mainRewards.Count > 1)
				{
					_manyMainRewardsParent.SetActive(true);
					SpawnManyRewards(_mainRewards);
				}
				else if (_mainRewards.Count == 1)
				{
					_oneMainRewardParent.SetActive(true);
					SpawnOneMainReward(_mainRewards[ 0]);
				}
			}
		}
		else
		{
			SetupBundleComponents();
		}
	}

	private void SetupBundleComponents()
	{
		// All spawning comes before DeactivateParentsWithoutChildren, because that call hides
		// every parent that is still empty and would otherwise hide slots that are about to be
		// filled.
		_bundleRewardsController.SpawnMainRewards(_mainRewards);
		_bundleRewardsController.SpawnBoldRewards(_boldRewards);
		_bundleRewardsController.SetDiscountText(_premiumStoreProduct.Discount);
		_bundleRewardsController.SpawnExtraItems();
		_bundleRewardsController.SetOldFakePrice(_premiumStoreOldProduct);
		_bundleRewardsController.DeactivateParentsWithoutChildren();
		_bundleRewardsController.SetCustomBadge(_premiumStoreProduct.DiscountBadgeGraphicID);
		_bundleRewardsController.SetupCustomButton(BuyOffer, _premiumStoreProduct.CustomButtonGraphicID);
	}

	private void SpawnOneMainReward(GearItem item)
	{
		if (item == null) {
			return;
		}
		
		_bigText.text = item.Name;
		_smallText.text = item.Description;

		// The icon is created once and reused on later calls. Its kind is chosen from the first
		// item shown: an optimized icon with no extra elements for wearables, a standard icon
		// otherwise.
		if(_mainRewardIcon == null)
		{
			if (item.IsWearable())
			{
				_mainRewardIcon = ResourceLoader.CreateIconOptimized(_IconParent, QLItemIconElements.None);
			}
			else
			{
				_mainRewardIcon = ResourceLoader.CreateIcon(_IconParent);
			}
		}
		_mainRewardIcon.Set(new QLItemIcon.Config { Item = item, OnItemSelected = (id) => item.ShowPopup() });
	}
	
	private void SpawnManyRewards(List<GearItem> items) {
		if(_mainRewardsSpawnedSlots == null) {
			return;
		}

		// Slots from an earlier enable are destroyed first so that re-enabling doesn't duplicate
		// them.
		for(int i = 0; i < _mainRewardsSpawnedSlots.Count; i++)
		{
			if (_mainRewardsSpawnedSlots[i] != null)
				Destroy(_mainRewardsSpawnedSlots[i].gameObject);
		}
		_mainRewardsSpawnedSlots.Clear();
		
		for (int i = 0; i < items.Count; i++)
		{
			var newItem = Instantiate(_manyRewardPrefab, _manyRewardsSpawn)
			                      .GetComponent<SpecialOfferRewardSlot>();

			// An instance without a SpecialOfferRewardSlot stays in the hierarchy but is not
			// tracked, so the cleanup above never destroys it.
			if (newItem != null)
			{
				_mainRewardsSpawnedSlots.Add(newItem);
				newItem.Set(items[i]);
			}
		}
	}

	void SetAdditionalRewards()
	{
		// Clears the additional slots from an earlier enable for the same reason as in
		// SpawnManyRewards.
		foreach (var VARIABLE in _spawnedSlot)
		{
			if (VARIABLE != null)
				Destroy(VARIABLE.gameObject);
		}
		_spawnedSlot.Clear();
		
		for(int i =0; i < _additionalRewards.Count; i++)
		{
			var newItem = Instantiate(_additionalRewardPrefab, _additionalRewardsParent);
			if(newItem == null)
				continue;
			
			var slot = newItem.GetComponent<SpecialOfferRewardSlot>();
			_spawnedSlot.Add(slot);

			// Unlike the main rewards, additional rewards open no popup when clicked.
			slot.Set(_additionalRewards[i], showPopupOnClick: false);

			newItem.Activate();
		}
	}

	private void ManageRewards(List<GearItem> items, PremiumStoreProduct storeProduct)
	{
		// The main reward indexes are 1-based positions in items. For example, indexes [1, 3] over
		// four items pick items[0] and items[2], and an index greater than the item count is
		// skipped.
		var mainRewardsIndexes = storeProduct.MainRewardsIndexes;

		_boldRewards = storeProduct.GetBoldRewards();
		_mainRewards.Clear();

		for (int i = 0; i < mainRewardsIndexes.Count; i++)
		{
			int index = (int)mainRewardsIndexes[i] - 1;
			if (index < items.Count)
			{
				_mainRewards.Add(items[index]);
			}
		}

		// Whatever is left after main and bold rewards are removed becomes the additional rewards.
		// Matching uses Contains, so equality is decided by GearItem.
		items.RemoveAll(item => _mainRewards.Contains(item) || _boldRewards.Contains(item));
		_additionalRewards = items;
	}

	public void Deactivate() {
		// The guard lets external callers use the slot after it has been destroyed without
		// touching a missing gameObject.
		if(this == null || this.Destroyed())
			return;
		gameObject.Deactivate();
	}

	public void Activate() {
		if(this == null || this.Destroyed())
			return;
		gameObject.Activate();
	}

	public int ProductID { get; private set; }
	public GameObject GetGameObject() => gameObject;

	public void BuyOffer()
	{
		// A purchase is only started when both products were resolved; the offer's SubID goes
		// along with the store product type.
		if (_storeProduct != null && _premiumStoreProduct != null)
		{
			GameMaster.Store.BuyProduct(_storeProduct.ProductType, _premiumStoreProduct.SubID);
		}
	}
}
