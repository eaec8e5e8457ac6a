/*
 * Shows one subscription offer of the inspector-chosen type: texts, perks, reward icons, buy
 * button, status switches and policy text, all rebuilt by Setup on enable and whenever
 * subscription state changes. The State and Subscription properties look the data up again on
 * every access, and each setup step handles either being null by clearing or hiding its part.
 * Reward icons and perk labels are pooled in lists that grow on demand and are reused, with
 * surplus entries deactivated. Buy and management actions first check whether an active
 * subscription belongs to another platform.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class SingleSubscriptionSlotBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private SubscriptionType _type;
		[SerializeField]
		private TextMeshProUGUI _txt2Label;
		[SerializeField]
		private TextMeshProUGUI _txt1Label;
		[SerializeField]
		private TextMeshProUGUI _extraGemsLabel;
		[SerializeField]
		private SinglePerkSlotBehaviour _textLabelTemplate;
		[SerializeField]
		private int _iconsRewardSize = 55;
		[SerializeField]
		private RectTransform _rewardsParent;

		[SerializeField]
		private QLButtonLoader _buttonBuy;

		[SerializeField]
		private SwitchBehaviour _isActive;
		[SerializeField]
		private SwitchBehaviour _wasBought;

		[SerializeField]
		private TMPLayoutHeightFitter _policyHeightFitter;

		/// <summary>
		/// These pools only grow: entries are created once and hidden, never destroyed, when fewer
		/// are needed.
		/// </summary>
		private readonly List<QLItemIcon> _icons = new List<QLItemIcon>();
		private readonly List<SinglePerkSlotBehaviour> _textLabels = new List<SinglePerkSlotBehaviour>();

		/// <summary>
		/// Not cached; each access queries the world's subscriptions again.
		/// </summary>
		private SubscriptionState State
		{
			get { return GameMaster.World.Subscriptions.GetStateByType(_type); }
		}

		private Subscription Subscription
		{
			get { return GameMaster.World.Subscriptions.GetSubByType(_type); }
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.SubscriptionsStateUpdated);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Setup();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.SubscriptionsStateUpdated:
					Setup();
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		private void Setup()
		{
			this.SetupText1();
			this.SetupText2();
			this.SetupFirstBuyInfo();
			this.SetupIsActive();
			this.SetupPerks();
			this.SetupBuyButton();
			this.SetupRewards();
			SetupExtraGemsLabel();
			SetupPolicy();
		}

		private void SetupPolicy()
		{
			// Policy text is set only when a product exists; otherwise the previous text stays.
			var product = this.Subscription?.GetProduct();
			if (product == null)
			{
				return;
			}

			_policyHeightFitter.SetText(
				Lexicon.GetSubscriptionPolicy(this._type, product.FormattedPrice)
				);
		}

		private void SetupExtraGemsLabel()
		{
			_extraGemsLabel.text = this.Subscription == null
				                       ? string.Empty
				                       : Lexicon.GetByTextTag("I_GEMS_EXTRA_FOR_CONTRACT",
				                                              this.Subscription.GetCountOfExtraGemsOnFirstBuy());
		}

		/// <summary>
		/// Hides every pooled icon, then fills one per reward item in order; three items reuse
		/// icons 0 to 2, and any further pooled icons stay hidden.
		/// </summary>
		private void SetupRewards()
		{
			for (int i = 0, n = this._icons.Count; i < n; i++)
			{
				var icon = this._icons[i];
				icon.gameObject.Deactivate();
			}

			if (this.Subscription == null)
			{
				return;
			}
			RewardInfo reward = this.Subscription.GetReward();
			if (reward == null || reward.Items == null || reward.Items.Count <= 0)
			{
				return;
			}

			for (int i = 0; i < reward.Items.Count; i++)
			{
				QLItemIcon qlItemIcon = GetIcon(i);
				if (qlItemIcon == null)
				{
					return;
				}
				GearItem item = reward.Items[i];
				QLItemIcon.Config cfg = new QLItemIcon.Config
				                  {
					                  IconSize = _iconsRewardSize,
					                  Item = item,
					                  OnItemSelected = (ignored) => { item.ShowPopup();},
					                  ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price
						                  | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level
						                  | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats
				                  };
				qlItemIcon.Set(cfg);
			}
		}

		/// <summary>
		/// Enabled only when a product exists, the state is known and the subscription is not
		/// active; without a product the caption is cleared.
		/// </summary>
		private void SetupBuyButton()
		{
			StoreProduct product = this.Subscription?.GetProduct();
			this._buttonBuy.IsEnabled = product != null && this.State != null && !this.State.IsActive();
			if (product == null)
			{
				this._buttonBuy.UpdateContent(string.Empty);
				return;
			}
			this._buttonBuy.SetContentType(QLButtonContentType.Normal);

			string btnCaption = Lexicon.GetByTextTag("B_BUY_SUBSCRIPTION", product.FormattedPrice);
			_buttonBuy.UpdateContent(btnCaption);
		}

		private void SetupText1()
		{
			this._txt1Label.text = this.Subscription != null ? this.Subscription.TopTxt : string.Empty;
		}

		private void SetupText2()
		{
			this._txt2Label.text = this.Subscription != null ? this.Subscription.TopTxt2 : string.Empty;
		}

		/// <summary>
		/// Hides every pooled perk label, then shows one per perk, reusing labels by index and
		/// cloning the template under its own parent when the pool is too short.
		/// </summary>
		private void SetupPerks()
		{
			for (var i = 0; i < _textLabels.Count; i++)
			{
				SinglePerkSlotBehaviour label = _textLabels[i];
				if (label != null)
				{
					label.gameObject.Deactivate();
				}
			}

			if (this.Subscription == null)
			{
				return;
			}
			var perks = this.Subscription.GetPerks();
			if (perks == null || perks.Count <= 0)
			{
				return;
			}

			for (int i = 0, n = perks.Count; i < n; i++)
			{
				SinglePerkSlotBehaviour label;
				if (this._textLabels.Count <= i)
				{
					label = GameObject.Instantiate(this._textLabelTemplate, this._textLabelTemplate.transform.parent);
					this._textLabels.Add(label);
					label.transform.SetSiblingIndex(this._textLabels.Count + 1);
				}
				else
				{
					label = this._textLabels[i];
				}
				label.SetPerk(perks[i]);
				label.gameObject.Activate();
			}
		}

		private void SetupFirstBuyInfo()
		{
			// On only when the state exists and the subscription was never bought before.
			_wasBought.SetValue(this.State != null && !State.WasBoughtBefore(), false);
		}

		private void SetupIsActive()
		{
			_isActive.SetValue(this.State != null && State.IsActive(), false);
		}

		/// <summary>
		/// Returns the pooled icon at index i or creates one under _rewardsParent; because
		/// SetupRewards asks for indexes in order, i never exceeds the pool size.
		/// </summary>
		private QLItemIcon GetIcon(int i)
		{
			if (_icons.Count > i)
			{
				return _icons[i];
			}

			QLItemIcon newIcon = ResourceLoader.CreateIcon(_rewardsParent);
			_icons.Add(newIcon);
			return newIcon;
		}

		/// <summary>
		/// An active subscription from another platform gets an alert instead. Otherwise it opens
		/// the management page for iOS or Android, using the Android test URL outside production,
		/// and on other platforms nothing opens.
		/// </summary>
		public void OpenManagment()
		{
			if (this.State != null && this.State.IsActive() && !this.State.IsSubscribedOnCurrentPlatform())
			{
				AlertManager.Instance.ShowAlert("I_DIFFERENT_PLATFORM_ALERT_SUBSCRIPTION");
				return;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Application.OpenURL(Lexicon.GetByTextTag("IOS_MANAGEMENT_URL"));
			}

			if (Application.platform == RuntimePlatform.Android)
			{
				Application.OpenURL(Lexicon.GetByTextTag(GameplaySettings.IsProd()
															 ? "ANDROID_SUBSCRIPTIONS_URL"
															 : "ANDROID_TEST_SUBSCRIPTIONS_URL"));
			}
		}

		/// <summary>
		/// Alerts when already subscribed on another platform and does nothing without a product;
		/// otherwise it buys the AutoRenewableSubscription_1 product type with sub id 0.
		/// </summary>
		public void OnClickBuy()
		{
			if (this.State != null && this.State.IsActive() && !State.IsSubscribedOnCurrentPlatform())
			{
				AlertManager.Instance.ShowAlert("I_ALERT_ALREADY_SUBSCRIBED_ON_DIFFERENT_PLATFORM");
				return;
			}
			StoreProduct product = this.Subscription?.GetProduct();
			if (product == null)
			{
				return;
			}
			GameMaster.Store.BuyProduct(Store.ProductType.AutoRenewableSubscription_1, 0);
		}
	}
}
