/*
 * Gem shop panel that shows the hero's VIP level, progress toward the next VIP level and a row of
 * product tiles. On enable, and whenever products download or hero stats change, it refreshes the
 * VIP display and asks every tile to rebuild itself from store data. Localization changes relabel
 * the VIP title and benefits button. ShowVipStatuses opens the perks popup for VIP status.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class GemShopPanel : GenericPanel
	{
		[SerializeField] private TextMeshProUGUI _labelVip;
		[SerializeField] private QLButtonLoader _buttonVipBenefits;
		[SerializeField] private TextMeshProUGUI _vipNumber;
		[SerializeField] private QLProgressBar _vipProgress;
		[SerializeField] private TextMeshProUGUI _nextVipInfo;
		[SerializeField] private QLGemShopProduct[] _products;

		private QLItemIcon _icon;

		protected override void Awake()
		{
			// These are the events that OnGameEvent and UpdateLocalization react to.
			ListenToEvents(GameEventType.LocalizationChanged, GameEventType.RealProductsDownloaded,
				GameEventType.HeroStatsChanged);
			
			base.Awake();
		}

		protected override void UpdateLocalization()
		{
			_labelVip.text = Lexicon.Get(LexiconTags.T_VIP);
			_buttonVipBenefits.UpdateContent(Lexicon.Get(LexiconTags.B_VIP_BENEFITS));
			base.UpdateLocalization();
		}

		protected override void OnEnable()
		{
			SetupHeroStats();
			CheckProducts();

			base.OnEnable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
		    switch (gameEvent.Type)
		    {
		        case GameEventType.RealProductsDownloaded:
		            CheckProducts();
                    break;
                case GameEventType.HeroStatsChanged:
                    CheckProducts();
		            SetupHeroStats();
		            break;
            }

		    base.OnGameEvent(gameEvent);
		}

		private void CheckProducts()
		{
			// The store list is only checked here so an empty store gets logged; each tile looks
			// up its own product in Setup.
			var products = GameMaster.Store.GetAllProducts();
			if (products == null || products.Count == 0)
				GLog.Info("there are no products in the Store");
			
			var premiumProducts = GameMaster.World.PremiumStore.GetAllProducts();

			for (int i = 0; i < _products.Length; i++)
			{
				// Empty slots in the serialized tile array are skipped.
				if (_products[i] != null)
					_products[i].Setup();
			}
		}
		
		public void ShowVipStatuses()
		{
	        var config = new PerksPopupBehaviour.Config
	                  {
	                      Type = "vip_status"
	                  };

	        PopupManager.Instance.ShowPopup(PopupType.Perks, config);
		}

		private void SetupHeroStats()
		{
			// Vip
			var vipLevel = GameMaster.Hero.Stats.VipStatus;
			_vipNumber.text = vipLevel.ToString();

			var perks = GameMaster.Hero.Activity.VipStatus();
			int c;
			int max;

			// Progress returns the bar fraction and gives the current amount and the threshold
			// through the out values.
			float value = perks.Progress(out c, out max);
			_vipProgress.SetValue(value, false);

			// Example: c = 300, max = 500 at VIP 2 gives "200 gems needed" for VIP 3.
			_nextVipInfo.text = Lexicon.Get(LexiconTags.I_X_GEMS_NEEDED_TO_NEXT_VIP_UUI, max - c, vipLevel + 1);
		}
	}
}
