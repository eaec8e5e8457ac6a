/*
 * Shows a popup offering three ways to gain energy: using an energy stew from the inventory,
 * buying energy with premium currency, or watching a rewarded video. Show builds a stew item
 * template, stops any leftover reward animation and copies usage counters from the hero's stats,
 * data and VIP perks. It then draws the icon and texts through SetComponents. The stew and buy
 * actions change the local counters and hero values at once, play a floating "+N" label above the
 * pressed button, refresh the UI and only then send a request to the server. Video results arrive
 * later as game events, which either play the same label animation or show an alert.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLEnergyPopupBehaviour : GenericPopupBehaviour
{
	#region Fields

	/// <summary>
	/// Lexicon tag for the word that follows the amount in every floating "+N" reward label.
	/// </summary>
	private const string TAG_I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY = "I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY";
	private const string TAG_T_AMOUNT_VALUE = "T_AMOUNT_VALUE";
	private const string TAG_T_OR_GET_X_ENERGY_POINTS_NOW = "T_OR_GET_X_ENERGY_POINTS_NOW";
	private const string TAG_B_BUY = "B_BUY";
	private const string TAG_T_WATCH = "T_WATCH";
	
	[Header("Texts")]
	[SerializeField] private TextMeshProUGUI _txtItemName;
	[SerializeField] private TextMeshProUGUI _txtItemDesc;
	[SerializeField] private TextMeshProUGUI _txtItemAmount;
	[SerializeField] private TextMeshProUGUI _txtOrGetMore;
	[SerializeField] private TextMeshProUGUI _txtVideosLeft;
	[SerializeField] private TextMeshProUGUI _txtEnergyLeft;
	
	/// <summary>
	/// One tag with a single numeric argument, shared by both the videos-left and purchases-left
	/// texts.
	/// </summary>
	[SerializeField] private readonly string _tagTStillLeft = "L_JUNGLESPIN_DAILY_LIMIT";

	[Header("Buttons")]
	[SerializeField] private QLButtonLoader _btnUse;
	[SerializeField] private QLButtonLoader _btnBuy;
	[SerializeField] private QLButtonLoader _btnWatch;
	
	[Header("Misc")]
	[SerializeField] private RectTransform _iconParent;
	[SerializeField] private TextMeshProUGUI _energyRewardLabel;
	
	/// <summary>
	/// Stew template created in Show; its TemplateID is used both to count the hero's stews and to
	/// find a real stew to consume.
	/// </summary>
	private GearItem _item;
	/// <summary>
	/// Created once under _iconParent and reused on later Shows.
	/// </summary>
	private QLItemIcon _icon;

	/// <summary>
	/// Tweens started by PlayEnergyAnimation, kept so they can be stopped before a new animation,
	/// on Show and in OnDisable.
	/// </summary>
	private readonly List<TweenBase> _animationTweens = new List<TweenBase>();
	
	/// <summary>
	/// Read live from the hero and config on every access, unlike the buy and stew counters below,
	/// which are copied once per Show.
	/// </summary>
	private int _localAdsViewed => GameMaster.Hero.Stats.EnergyAdsViewed;
	private int _localAdsMax => GameMaster.World.Config.WatchAdsEnergyMaxUses;

	/// <summary>
	/// Stew uses so far and the VIP cap for them; copied in SetupEnergyRefillValues and then
	/// incremented locally in UseStew.
	/// </summary>
	private int _localEnergyRefills;
	private int _possibleEnergyRefillsOnThatVip;
	
	/// <summary>
	/// Energy purchases so far and the VIP cap; incremented locally in BuyEnergy.
	/// </summary>
	private int _localEnergyBuy;
	private int _possibleEnergyBuys;

	/// <summary>
	/// Stews in the inventory as counted at Show, decremented locally on each use.
	/// </summary>
	private int _localStewAmount;
	#endregion
	#region LifeCycle

	#region Funcs

	/// <summary>
	/// Subscribes to both rewarded-video result events before the base setup runs.
	/// </summary>
	protected override void Awake()
	{
		ListenToEvents(GameEventType.AdsRewardedVideoSuccess, GameEventType.AdsRewardedVideoFail);
		
		base.Awake();
	}

	/// <summary>
	/// Handles only the two video results; every event is still passed on to the base class.
	/// </summary>
	protected override void OnGameEvent(GameEvent gameEvent)
	{
		switch (gameEvent.Type)
		{
			case GameEventType.AdsRewardedVideoSuccess:
				ShowAnimationAfterVideoSuccesfullyPlayed();
				break;
			case GameEventType.AdsRewardedVideoFail:
				OnVideoFailed();
				break;
		}
		
		base.OnGameEvent(gameEvent);
	}

	/// <summary>
	/// The event can arrive after the popup object is gone, so the Destroyed check prevents
	/// touching dead UI. The amount shown comes from config and is not added here.
	/// </summary>
	private void ShowAnimationAfterVideoSuccesfullyPlayed()
	{
		if (this.Destroyed())
		{
			return;
		}
		
		PlayEnergyAnimation(string.Format("+{0} {1}",GameMaster.World.Config.WatchAdsEnergyAmount, Lexicon.GetByTextTag(TAG_I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY)), _btnWatch.gameObject);
		SetComponents();
	}

	private void OnVideoFailed()
	{
		if (this.Destroyed())
		{
			return;
		}
		
		AlertManager.Instance.ShowAlert(LexiconTags.I_ADS_NOT_AVAILABLE);
		SetComponents();
	}

	#endregion
	#region Inspector

	#endregion
	#endregion
	#region Public methods

	/// <summary>
	/// The parameter is ignored. _item must be set first, because SetupEnergyRefillValues and Init
	/// both read it.
	/// </summary>
	public override TweenBase Show(object parameter)
	{
		_item = GearItem.CreateEnergyStewItem(1);

		StopAndDeleteAllExistingAnimations();
		
		SetupEnergyRefillValues();
		
		Init();
		return ShowAnimation();
	}

	/// <summary>
	/// On a failed pre-check the buttons are only refreshed. On success the result comes back later
	/// through OnGameEvent.
	/// </summary>
	public void WatchAd()
	{
		if (!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.Energy))
		{
			SetComponents();
			return;
		}

		SetComponents();
		
		GameMaster.Ads.ShowRewardedVideo(WatchAdType.Energy);
	}

	/// <summary>
	/// Checks run in this order: enough money, then the VIP purchase cap. Example: cap 3 with 3
	/// purchases shows the higher-VIP alert and changes nothing. Local state is applied before the
	/// request so the UI updates at once.
	/// </summary>
	public void BuyEnergy()
	{
		int priceInt = GameMaster.World.Config.GetEnergyBuyPrice(null);
		
		if (!HeroActivity.HasEnoughMoney(new Currency(0, priceInt), null, null, "energy_popup"))
		{
			SetComponents();
			return;
		}

		if (_localEnergyBuy >= _possibleEnergyBuys)
		{
			AlertManager.Instance.ShowAlert(LexiconTags.I_HIGHER_VIP_LEVEL_TO_BUY_ENERGY);
			return;
		}

		PlayEnergyAnimation(string.Format("+{0} {1}",GameMaster.World.Config.EnergyBuyAmount, Lexicon.GetByTextTag(TAG_I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY)), _btnBuy.gameObject);
		
		_localEnergyBuy++;
		
		GameMaster.Hero.Stats.SpendPremium(GameMaster.World.Config.GetEnergyBuyPrice());
		GameMaster.Hero.Stats.AddEnergy(GameMaster.World.Config.EnergyBuyAmount);
		GameMaster.Hero.Data.EnergyBuyUsed++;
		
		SetComponents();
		GameMaster.Network.SendRequest<BuyEnergyRequest>(new BuyEnergyRequest());
	}

	/// <summary>
	/// Returns silently when no stews were counted, and only refreshes if the hero no longer holds
	/// one. Example: VIP cap 5 with 5 uses shows the stew-limit alert.
	/// </summary>
	public void UseStew()
	{
		if (_localStewAmount <= 0)
		{
			return;
		}
		
		GearItem stew = GameMaster.World.Hero.Gear.GetItemByTemplateId(_item.TemplateID);

		if (null == stew)
		{
			SetComponents();
			return;
		}

		if (_localEnergyRefills >= _possibleEnergyRefillsOnThatVip)
		{
			AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_ENERGY_STEW_LIMIT);
			return;
		}
		
		PlayEnergyAnimation(string.Format("+{0} {1}",stew.EffectValue, Lexicon.GetByTextTag(TAG_I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY)), _btnUse.gameObject);

		_localEnergyRefills++;
		_localStewAmount--;
		GameMaster.Hero.Data.EnergyRenewUsed++;
		GameMaster.Hero.Stats.AddEnergy(stew.EffectValue);
		
		SetComponents();
		GameMaster.Network.SendRequest<ItemUseUseableRequest>(new ItemUseUseableRequest(stew.ID));
	}

	#endregion
	#region Private methods

	/// <summary>
	/// With no VIP perks both caps are 0, so the buy button stays disabled (0 &lt; 0 is false). The
	/// stew count is still read from the inventory.
	/// </summary>
	private void SetupEnergyRefillValues()
	{
		if (null != _item)
		{
			_localStewAmount = GameMaster.World.Items.ItemAmount(_item.TemplateID);
		}
		else
		{
			_localStewAmount = 0;
		}
		
		Perks vipStatus = GameMaster.Hero.Activity.VipStatus();

		if (null == vipStatus)
		{
			_possibleEnergyBuys = 0;
			_possibleEnergyRefillsOnThatVip = 0;
			
			_localEnergyBuy = 0;
			_localEnergyRefills = 0;
			return;
		}

		_possibleEnergyRefillsOnThatVip = vipStatus.GetCurrentValueAsInt("energy_stew_uses");
		_localEnergyRefills = GameMaster.Hero.Stats.EnergyRenewUsed;

		_possibleEnergyBuys = vipStatus.GetCurrentValueAsInt("energy_buy_uses");
		_localEnergyBuy = GameMaster.Hero.Data.EnergyBuyUsed;
	}
	
	/// <summary>
	/// A null stew template closes the popup right away instead of drawing it.
	/// </summary>
	private void Init()
	{
		if (null == _item)
		{
			CloseSelf();
			Log.Message(MessageType.Warning, "Can't get energy stew item");
			return;
		}
		
		SetIcon();
		SetComponents();
	}

	/// <summary>
	/// Icon size follows the parent's width. Amount and level are hidden because the amount has its
	/// own text.
	/// </summary>
	private void SetIcon()
	{
		if (null == _icon)
		{
			_icon = ResourceLoader.CreateIcon(_iconParent);
		}

		var config = new QLItemIcon.Config
		{
			Item = _item,
			IconSize = (int)_iconParent.sizeDelta.x,
			ElementsToRemove = QLItemIcon.RemovableElement.Amount |
			                   QLItemIcon.RemovableElement.Level
		};

		_icon.Set(config);
	}

	/// <summary>
	/// Rebuilds every text and button from the local counters; each action calls it after changing
	/// state.
	/// </summary>
	private void SetComponents()
	{
		// The price depends on how many purchases were already made.
		int price = GameMaster.World.Config.GetEnergyBuyPrice(_localEnergyBuy);
		bool canBeUsed = _localStewAmount > 0;

		// Example: 5 allowed and 5 viewed gives 0, so the watch button is disabled and the text
		// reads 0 left. Max(0, …) below keeps that text from going negative.
		bool adsNotExeededLimit = _localAdsMax - _localAdsViewed > 0;
		
		bool canWatchAd = adsNotExeededLimit && GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.Energy, false, false, _localAdsMax, _localAdsViewed);
		
		_txtItemName.text = _item.Name.ToUpper();
		_txtItemDesc.text = _item.Description.ToUpper();
		_txtItemAmount.text = Lexicon.GetByTextTag(TAG_T_AMOUNT_VALUE, _localStewAmount);
		_txtOrGetMore.text = Lexicon.GetByTextTag(TAG_T_OR_GET_X_ENERGY_POINTS_NOW, GameMaster.World.Config.WatchAdsEnergyAmount);
		_txtVideosLeft.text = Lexicon.GetByTextTag(_tagTStillLeft, Mathf.Max(0, _localAdsMax - _localAdsViewed));
		_txtEnergyLeft.text = Lexicon.GetByTextTag(_tagTStillLeft, Mathf.Max(0, _possibleEnergyBuys - _localEnergyBuy));
		
		_btnBuy.UpdateContent(Lexicon.GetByTextTag(TAG_B_BUY), price, QLTextIconType.Gems);

		// When the ad can be skipped with a subscription, the button shows the subscription icon
		// and a collect label instead of watch.
		var subscriptionAvailable = GameMaster.Ads.CanBeSkippedWithSubscription(WatchAdType.Energy);
		
		_btnWatch.SetContentType(QLButtonContentType.TextIcon);
		_btnWatch.SetSubscriptionIcon(subscriptionAvailable);
		_btnWatch.UpdateContent(Lexicon.GetByTextTag(subscriptionAvailable ? "B_COLLECT_ADD_ENERGY" :TAG_T_WATCH), null, QLTextIconType.Play);
		
		// Buy is disabled once the cap is reached. Use only needs stews; its VIP cap is checked on
		// click and answered with an alert.
		_btnBuy.IsEnabled = _localEnergyBuy < _possibleEnergyBuys;
		_btnUse.IsEnabled = canBeUsed;
		_btnWatch.IsEnabled = canWatchAd;

		// Leaves the reward label transparent at rest.
		Color color = _energyRewardLabel.color;
		color.a = 0;
		_energyRewardLabel.color = color;
	}
	
	/// <summary>
	/// Runs two parallel one-second tweens on the shared label: one moves it, one fades it from 1
	/// to 0. The previous pair is stopped first so only one label animates.
	/// </summary>
	private void PlayEnergyAnimation(string content, GameObject button)
	{
		if (null == _energyRewardLabel)
		{
			return;
		}
		
		StopAndDeleteAllExistingAnimations();

		Color color = _energyRewardLabel.color;
		color.a = 255;

		_energyRewardLabel.text = content;
		_energyRewardLabel.color = color;

		// Example: a button at local y 0 moves the label from y 50 to y 150.
		Vector3 startPos = button.transform.localPosition;
		startPos.y += 50;

		Vector3 endPos = startPos;
		endPos.y += 100;
		
		TweenBase energyTween = new TweenPosition(_energyRewardLabel.transform, startPos, endPos)
		{
			Creator = this,
			Time = 1.0f,
			OnFinish = () =>
			{
				// Once the move finishes, the label is hidden and put back at its start point,
				// unless the popup is gone.
				if (this.Destroyed())
				{
					return;
				}
				
				_energyRewardLabel.alpha = 0;
				_energyRewardLabel.transform.localPosition = startPos;
				color.a = 0;
				_energyRewardLabel.color = color;
			},
			Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 3)
		};
		
		_animationTweens.Add(energyTween);
		energyTween.Play();
		
		energyTween = new TweenTMProAlpha(_energyRewardLabel, 1, 0)
		{
			Creator = this,
			Time = 1.0f,
			Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 3)
		};
		
		_animationTweens.Add(energyTween);
		energyTween.Play();
	}

	/// <summary>
	/// Stops every tracked tween and unregisters it from TweensManager, then hides the label.
	/// </summary>
	private void StopAndDeleteAllExistingAnimations()
	{
		//we need to destroy all tweens that are running 
		for (int i = _animationTweens.Count - 1; i >= 0; i--)
		{
			// The loop walks backwards so RemoveAt does not shift entries not yet visited; null
			// entries are dropped too.
			TweenBase tween = _animationTweens[i];

			if (null != tween)
			{
				tween.Stop();
				TweensManager.RemoveAnimation(tween);
			}
			
			_animationTweens.RemoveAt(i);
		}

		if (null != _energyRewardLabel)
		{
			_energyRewardLabel.alpha = 0;
			Color color = _energyRewardLabel.color;
			color.a = 0;
			_energyRewardLabel.color = color;
		}
		
		_animationTweens.Clear();
	}

	/// <summary>
	/// Stops the animations when the popup is disabled so no tween keeps driving the label.
	/// </summary>
	protected override void OnDisable()
	{
		StopAndDeleteAllExistingAnimations();
		
		base.OnDisable();
	}

	#endregion
	#region Event handlers
	#endregion
	#region Classes, enums, structs
	#endregion
}
