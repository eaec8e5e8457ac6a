/*
 * Drives the secret-code panel, which has a page showing the player's own code and the rewards
 * earned as others redeem it, and a page for typing in a friend's code to earn rewards.
 * SetupContent reads hero counts and reward tables from GameMaster and fills both sides: progress
 * bars, price-list slots, the current reward icon and the referral hint. It runs on every enable
 * and again on hero-stat or new-reward events. A horizontal scroll snap moves between four pages,
 * tracked by _currentPage and mirrored in _menuButtons. Update blinks a fake caret in the code
 * field, and a static timestamp enforces a cooldown between friend-code submissions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Questland;
using TMPro;
using System.Text.RegularExpressions;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;

#region QLSecretCodePanelBehaviour

public class QLSecretCodePanelBehaviour : GenericPanel
{
    /// <summary>
    /// Cooldown after a friend-code submission before the confirm button enables again, in the
    /// units returned by Timer.Timestamp.
    /// </summary>
    private const double SECONDS_BETWEEN_NEXT_REQUEST = 6.0;


    [Header("My code")]
    [SerializeField] private TextMeshProUGUI _textMyCode;
    [SerializeField] private TextMeshProUGUI _textMyCodeCount;
    [SerializeField] private TextMeshProUGUI _textMyCodeCountSecond;
    [SerializeField] private TextMeshProUGUI _textMyCodeRefer;
    [SerializeField] private TextMeshProUGUI _myCodeRewardAmount;
    [SerializeField] private TextMeshProUGUI _textMyCodeTitlePricelist;
    [SerializeField] private TextMeshProUGUI _textMyCodeAlert;
    [SerializeField] private QLButtonLoader _btnCopy;
    [SerializeField] private QLButtonLoader _btnMyCodeList;
    [SerializeField] private QLProgressBar _myCodeHorizontalProgress;
    [SerializeField] private QLProgressBar _myCodeVerticalProgress;
    [SerializeField] private GameObject _myCodeOpenObj;
    [SerializeField] private GameObject _myCodeLockedObj;
    [SerializeField] private GameObject _myCodeIconContainer;
    [SerializeField] private List<GameObject> _myCodeIndicators;
    [SerializeField] private List<QLSecretCodeRewardSlot> _myCodeSlots;
    [SerializeField] private RectTransform _npcParent;

    //'Friend code ~ Trade codes for rewards'
    [Header("Friend code")]
    [SerializeField] private TextMeshProUGUI _textFriendCodeCount;
    [SerializeField] private TextMeshProUGUI _textFriendCodeCountSecond;
    [SerializeField] private TextMeshProUGUI _textFriendCodeRefer;
    [SerializeField] private TextMeshProUGUI _textFriendCodeRewardAmount;
    [SerializeField] private TextMeshProUGUI _textFriendTitlePricelist;
    [SerializeField] private TextMeshProUGUI _textFriendCodeAlert;
    [SerializeField] private List<QLSecretCodeRewardSlot> _friendCodeSlots;
    [SerializeField] private GameObject _friendItemIconContainer;
    [SerializeField] private GameObject _friendCodeLockObj;
    [SerializeField] private QLButtonLoader _btnFriendCodeList;
    [SerializeField] private QLButtonLoader _btnFriendCodeConfirm;
    [SerializeField] private QLProgressBar _otherCodeHorizontalProgress;
    [SerializeField] private QLProgressBar _otherCodeVerticalProgress;
	[SerializeField] private TMP_InputField _friendCodeInput;
	[SerializeField] private List<GameObject> _friendCodeIndicators;
	[SerializeField] private TextMeshProUGUI _outputText;

    //'Others'
    [Header("Others")]
    [SerializeField] private Transform _badgeMyCode;
    [SerializeField] private Transform _badgeFriendCode;
    [SerializeField] private ScrollRectSnap _centerOn;
    [SerializeField] private List<GameObject> _menuButtons;
    [SerializeField] private List<Transform> _pageList;
    [SerializeField] private CanvasGroup _npcCanvasGroup;

    /// <summary>
    /// Kept after the first successful spawn and never cleared here, so LoadNPC spawns the
    /// character at most once per panel lifetime.
    /// </summary>
    private NpcCharacter _spawnedNPC;
	/// <summary>
	/// Null means no page chosen yet; OnDisable clears it so the next enable starts again on
	/// MySecretCode.
	/// </summary>
	private Pages? _currentPage;
    /// <summary>
    /// Last accepted input, at most SecretCodeLength characters; longer input never replaces it.
    /// </summary>
    private string _friendCode;
	/// <summary>
	/// Set while the request for the player's own code is in flight, so refreshes during that time
	/// don't send a second request.
	/// </summary>
	private bool _requestSent;
    /// <summary>
    /// -1 can never equal a real countdown value, which is at least 0, so the first check after
    /// enabling always refreshes the confirm button.
    /// </summary>
    private int _lastTimerSeconds = -1;
    /// <summary>
    /// Static, so the cooldown is shared by every instance of the panel and survives the panel
    /// being disabled. 0 means no submission yet.
    /// </summary>
    private static double TimestampOfLastCodeRequest = 0;

    private TweenBase _npcAnimation;
    private QLItemIcon _myCodeItemIcon;
    private QLItemIcon _otherCodeItemIcon;

    /// <summary>
    /// Set from outside; the next Update clears it and writes the tap-to-enter prompt into both the
    /// input field and the displayed text.
    /// </summary>
    public static bool ResetCode = false;

    /// <summary>
    /// Whole seconds left before another code may be sent, truncated toward zero. Example: sent at
    /// 100, now 102.5, gives 6 + 100 - 102.5 = 3.5, shown as 3. Once less than one second remains
    /// it returns 0, which enables the button.
    /// </summary>
    private int GetSecondsToNextRequest()
    {
        if( TimestampOfLastCodeRequest <= 0 )  return 0;
        double dueIn = SECONDS_BETWEEN_NEXT_REQUEST + TimestampOfLastCodeRequest - Timer.Timestamp();
        return (int)Math.Max( 0, dueIn );
    }

    /// <summary>
    /// Tracks whether the visible caret is currently written, so Update rewrites the text only when
    /// the blink phase changes.
    /// </summary>
    private bool _carretSet
    {
        get;
        set;
    }

    protected override void Awake()
    {
        // Only the first two events are handled in OnGameEvent; any event, LocalizationChanged
        // included, is also passed on to the base class.
        ListenToEvents(GameEventType.HeroStatsChanged, 
                       GameEventType.NewSecretCodeRewards,
                       GameEventType.LocalizationChanged);
        SetupBadges();
        base.Awake();
    }

    protected override void UpdateLocalization()
    {
        _btnCopy.UpdateContent(Lexicon.Get(LexiconTags.B_COPY_CODE));
        _btnMyCodeList.UpdateContent(Lexicon.Get(LexiconTags.T_PRICELIST));
        _btnFriendCodeList.UpdateContent(Lexicon.Get(LexiconTags.T_PRICELIST));
        // Both lock messages show the level at which the SecretCode feature unlocks.
        _textMyCodeAlert.text = Lexicon.GetByTextTag("I_SECRET_CODE_RECEIVE_CODE_ON_LEVEL", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.SecretCode));
        _textFriendCodeAlert.text = Lexicon.GetByTextTag("I_SECRET_CODE_ENTER_CODE_AT_LEVEL", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.SecretCode));
        base.UpdateLocalization();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case GameEventType.HeroStatsChanged:
            case GameEventType.NewSecretCodeRewards:
                SetupContent();
                break;
            default:
                break;
        }
        base.OnGameEvent(gameEvent);
    }

	/// <summary>
	/// The listeners are added once in Start, not in OnEnable, so they stay attached while the
	/// panel is disabled.
	/// </summary>
	protected void Start()
	{
		_friendCodeInput.onValueChanged.AddListener(OnInputChanged);
        _centerOn.OnSnapEndEvent += OnPageChange;
	}

    protected override void OnEnable()
    {
        // Forces CountDownTimeUntillNextCodePastedIn to refresh the confirm button on the first
        // Update after re-enabling.
        _lastTimerSeconds = -1;
		SetupContent();
        base.OnEnable();
    }

    protected override void OnDisable()
    {
		_currentPage = null;
		base.OnDisable();
    }

    protected void Update()
    {
        CountDownTimeUntillNextCodePastedIn();
		if (ResetCode)
		{
			ResetCode = false;
			_outputText.text = _friendCodeInput.text = Lexicon.Get(LexiconTags.I_SECRET_CODE_TAP_TO_ENTER_CODE);
		}
		// True when the input has text. The blink below therefore runs only while the input is
		// null or empty.
		bool empty = !string.IsNullOrEmpty(_friendCodeInput.text);
		if (!empty || _friendCodeInput.text == string.Empty  && TouchScreenKeyboard.visible)
		{
			// When the on-screen keyboard is up the prompt is dropped, so only the caret shows.
			string placeholder = TouchScreenKeyboard.visible ? string.Empty 
									: Lexicon.Get(LexiconTags.I_SECRET_CODE_TAP_TO_ENTER_CODE);
			// Time.time * 3 rounded changes parity about every third of a second, and that gives
			// the blink rate. The hidden caret is a fully transparent "|", so the text width stays
			// the same in both phases.
			if (Mathf.RoundToInt(Time.time * 3) % 2 == 1)
			{
				if (_carretSet)
				{
					_outputText.text = placeholder + "<#00000000>|</color>";
					_carretSet = false;
				}	
			}
			else if (!_carretSet)
			{
				_outputText.text = placeholder + "|";
				_carretSet = true;
			}
		}

    }

    /// <summary>
    /// Limits button refreshes to once per whole second of countdown, not once per frame.
    /// </summary>
    private void CountDownTimeUntillNextCodePastedIn()
    {
        int seconds = GetSecondsToNextRequest();

        if( seconds == _lastTimerSeconds )
            return;

        _lastTimerSeconds = seconds;
        SetupFriendCodeConfirmButton();
    }

    /// <summary>
    /// Called when the scroll snap settles. It finds the centred transform in _pageList by
    /// reference and uses its index as the page, so the order of _pageList must match the Pages
    /// enum. If nothing is centred or matched, the page stays as it was.
    /// </summary>
    private void OnPageChange()
    {
        Transform center = _centerOn.GetCenteredObject();

        if (center == null)
        {
            return;
        }

        for (int i = 0; i < _pageList.Count; ++i)
        {
            if (center.transform == _pageList[i])
            {
                _currentPage = (Pages)i;
                SetMenuButtons();
            }
        }
    }

    /// <summary>
    /// Used from SetupContent after each enable. It only acts when no page is set, so a page chosen
    /// since enabling is kept across refreshes.
    /// </summary>
    private void SetDefaultPage()
    {
        if (_currentPage != null)
        {
            return;
        }

        _currentPage = Pages.MySecretCode;
        SetMenuButtons();
    }

    /// <summary>
    /// With no argument it re-snaps to the current page, or to the default page when none is set.
    /// The enum value is used directly as the snap index.
    /// </summary>
    private void ScrollToPage(Pages? page = null)
    {
        if (_currentPage == null)
        {
            SetDefaultPage();
        }

        if (page != null)
        {
            _currentPage = page.Value;  
        }

        _centerOn.Snap((int)_currentPage.Value);
        SetMenuButtons();
    }

    /// <summary>
    /// Shows only the menu button whose index equals the current page, so _menuButtons must follow
    /// the Pages order. It needs _currentPage to be set first.
    /// </summary>
    private void SetMenuButtons()
    {
        for (int i = 0; i < _menuButtons.Count; ++i)
        {
            _menuButtons[i].SetActive(i == (int)_currentPage.Value);
        }
    }

    public void OpenMySecretCode()
    {
        ScrollToPage(Pages.MySecretCode);
    }

    public void OpenMyPriceList()
    {
        ScrollToPage(Pages.MyPriceList);
    }

    public void OpenFriendsSecretCode()
    {
        ScrollToPage(Pages.FriendsSecretCode);
    }

    public void OpenFriendsPriceList()
    {
        ScrollToPage(Pages.FriendsPriceList);
    }

    /// <summary>
    /// Each failure path ends the Loading input block before returning, so no failure leaves input
    /// blocked. On success the transform is reset so the NPC sits at the parent's origin with unit
    /// scale.
    /// </summary>
    private void LoadNPC(GameObject prefab, NPCType type)
    {
        if (_spawnedNPC != null)
        {
            return;
        }
        if (prefab == null)
        {
            Log.Message(MessageType.Warning, "npc prefab is null");
            InputBlocker.EndBlocking(BlockGroup.Loading);
            return;
        }

        GameObject npc = Instantiate(prefab, _npcParent);
        if (npc == null)
        {
            Log.Message(MessageType.Warning, "cant instantiate npc");
            InputBlocker.EndBlocking(BlockGroup.Loading);
            return;
        }

        npc.transform.localEulerAngles = Vector3.zero;
        npc.transform.localPosition = Vector3.zero;
        npc.transform.localScale = Vector3.one;

        _spawnedNPC = npc.GetComponent<NpcCharacter>();
        if (_spawnedNPC == null)
        {
            Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
            InputBlocker.EndBlocking(BlockGroup.Loading);
            return;
        }

        // OnNPCLoaded is passed as the completion callback. The expression, colour, position and
        // scale calls follow right after LoadNpc in this method.
        _spawnedNPC.LoadNpc(type, OnNPCLoaded);
        _spawnedNPC.SetExpression("[neutral]");
        _spawnedNPC.SetNPCColor(true);
        _spawnedNPC.SetQuestPosition();
        _spawnedNPC.SetScale(1f, 1f);
        _spawnedNPC.SetQuestScale();
    }

    /// <summary>
    /// Waits two frames after loading before starting the fade-in.
    /// </summary>
    private void OnNPCLoaded()
    {
        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => { AnimateNPC(); }, this));
    }

    /// <summary>
    /// Stops a fade that is still running before starting a new one. Alpha goes from 0.2 to 1 over
    /// 0.75 s after a 0.1 s delay, on unscaled time so it plays even if Time.timeScale is 0.
    /// </summary>
    private void AnimateNPC()
    {
        if (_npcAnimation != null && _npcAnimation.IsPlaying())
        {
            _npcAnimation.Stop();
        }

        _npcAnimation = new TweenCanvasGroupAlpha(_npcCanvasGroup, 0.2f, 1.0f)
        {
            Creator = this,
            Time = 0.75f,
            Delay = 0.1f,
            UnscaledTime = true,
            Easing =
            {
                Method = EasingType.EaseInOut,
                TimeRate = 4.0f
            }
        };

        _npcAnimation.Play();
    }

    private void SetupContent()
    {
		// The page is set first because the later steps and SetMenuButtons expect _currentPage to
		// be non-null.
		SetDefaultPage();
        SetMyCodeProgressBars();
        SetOthersCodeProgressBars();
        SetMyCodeBox();
        SetupMyRewards();
        SetFriendCodeBox();
        SetupFriendRewards();
        LoadNPC(ResourceLoader.LoadNPCPrefab(), NPCType.Tara);
    }

    private void SetupBadges()
    {
        // Both badges listen to the same secret-code events and differ only in their done
        // delegate, one for each reward side.
        QLBadge.Config myCode = new QLBadge.Config()
        {
            Parent = _badgeMyCode,
            Events = BadgeActions.SecretCodeEvents(),
            DoneDelegate = BadgeActions.MySecretRewardReady
        };
        QLBadge.CreateBadge(myCode, null);

        QLBadge.Config otherCode = new QLBadge.Config()
        {
            Parent = _badgeFriendCode,
            Events = BadgeActions.SecretCodeEvents(),
            DoneDelegate = BadgeActions.OtherSecretRewardReady
        };
        QLBadge.CreateBadge(otherCode, null);
    }

    private void SetMyCodeBox()
    {
        // Also runs from the network callback below, which can come back after the panel is gone;
        // this guard makes that call do nothing.
        if ( this == null || this.Destroyed() )  return;

        bool isUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.SecretCode);
        string code = GameMaster.Hero.Stats.SecretCode;
        SecretCodeReward currentRewardIndex = GetCurrentRewardForMyCodes();
        // Points still needed for the next reward. Example: next threshold 10 and 7 redemptions
        // gives 3, and the refer hint asks for 3 more friends. A value of 0 or less hides the
        // hint.
        int requiredPoints = GetRequiredPointsForMyCodes() - GameMaster.Hero.Data.SecretCodesByOthers;

        _myCodeOpenObj.SetActive(isUnlocked);
        _myCodeLockedObj.SetActive(!isUnlocked);
        // Puts a space after every full group of three characters and upper-cases the result.
        // Example: "abcdefgh" becomes "ABC DEF GH".
        _textMyCode.text = (!string.IsNullOrEmpty(code)) ? Regex.Replace(code, ".{3}", "$0 ").ToUpper() : string.Empty;
        _textMyCodeCount.text = GameMaster.Hero.Data.SecretCodesByOthers.ToString();
        _textMyCodeCountSecond.text = GameMaster.Hero.Data.SecretCodesByOthers.ToString();
        _textMyCodeRefer.text = requiredPoints > 0 ? Lexicon.Get(LexiconTags.I_REFER_X_MORE_FRIENDS, requiredPoints)
															  : string.Empty;
        _textMyCodeTitlePricelist.text = Lexicon.GetByTextTag("I_SECRET_CODE_MY_CODES_INFO", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.SecretCode));

        // With no code yet, it asks the server for one and blocks input. The callback calls this
        // method again to show the code, and it does so before clearing _requestSent, so that call
        // can't send a second request even if the code is still empty. The reward section is
        // filled only in the else branch, so on that path it waits for the callback.
        if (string.IsNullOrEmpty(code) && isUnlocked && !_requestSent)
        {
            _requestSent = true;
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new SecretCodeSetupCodeRequest(), request =>
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                SetMyCodeBox();
                _requestSent = false;
            });
        }
        else
        {
            if (currentRewardIndex == null || currentRewardIndex.Reward == null)
            {
                _myCodeIconContainer.SetActive(false);
                _myCodeRewardAmount.gameObject.SetActive(false);
                return;
            }

            GearItem firstGear = currentRewardIndex.Reward.GetFirstItem;
            Reward.RewardType type = currentRewardIndex.Reward.Type;
            // Gold and premium rewards show the sum of both amounts, for example 500 gold and 0
            // premium gives "500". Item rewards show the first item's amount, or nothing if there
            // is no first item.
            string amount = (type == Reward.RewardType.Premium || type == Reward.RewardType.Gold) ? (currentRewardIndex.Reward.PremiumReward + currentRewardIndex.Reward.GoldReward).ToString()		
							: firstGear != null ? firstGear.Amount.ToString() : string.Empty;
            _myCodeRewardAmount.gameObject.SetActive(true);
            _myCodeRewardAmount.text = currentRewardIndex.Reward.Type + ": x" + amount;
            _myCodeIconContainer.SetActive(true);
            SetMyCodeItemIcon(currentRewardIndex);
        }
    }

    /// <summary>
    /// The icon is created once and reused. For Gold and Premium rewards the amount label written
    /// by SetMyCodeItemIcon's caller is replaced by the currency name, so the "Type: xN" text stays
    /// only for other reward types.
    /// </summary>
    private void SetMyCodeItemIcon(SecretCodeReward reward)
    {
        if (_myCodeItemIcon == null)
        {
            CreateIcon(ref _myCodeItemIcon, _myCodeIconContainer.transform);
        }
        if (reward.Reward.Type == Reward.RewardType.Gold)
        {
            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = GearItem.CreateGoldItem(reward.Reward.GoldReward),
                IconSize = 110
            };
            _myCodeItemIcon.Set(config);
            _myCodeRewardAmount.text = Lexicon.Get(LexiconTags.T_GOLD);
            return;
        }
        if (reward.Reward.Type == Reward.RewardType.Premium)
        {
            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = GearItem.CreateGemsItem(reward.Reward.PremiumReward),
                IconSize = 110
            };
            _myCodeItemIcon.Set(config);
            _myCodeRewardAmount.text = Lexicon.Get(LexiconTags.T_GEMS);
            return;
        }
        // If the reward has no items, a new empty GearItem is shown. The null check below only
        // catches a null first entry.
        List<GearItem> gearItems = reward.Reward.AllItems();
        GearItem item = new GearItem();
        if (gearItems != null && gearItems.Count > 0)
        {
            item = gearItems[0];
        }
        if (item == null)
        {
            return;
        }
        QLItemIcon.Config itemConfig = new QLItemIcon.Config()
        {
            Item = item,
            IconSize = 110
        };
        _myCodeItemIcon.Set(itemConfig);
    }

    /// <summary>
    /// Uses ref so the caller's field, not a local copy of it, receives the created icon.
    /// </summary>
    private void CreateIcon(ref QLItemIcon icon, Transform parent)
    {
        icon = ResourceLoader.CreateIcon(parent);
    }

	/// <summary>
	/// Input longer than SecretCodeLength is ignored, and _friendCode keeps its last accepted
	/// value.
	/// </summary>
	private void OnInputChanged(string s)
	{
		if (s.Length > GameMaster.Hero.Stats.SecretCodeLength)
		{
			return;
		}
		_friendCode = s;
		SetupFriendCodeConfirmButton();
        // The displayed text is reformatted one frame later from the field's text at that moment,
        // using the same three-character spacing as the player's own code.
        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => {
			if (s.Length <= GameMaster.Hero.Stats.SecretCodeLength)
            {
                _outputText.text = Regex.Replace(_friendCodeInput.text, ".{3}", "$0 ").ToUpper();
            }
        }, this));
	}

	private void SetupFriendCodeConfirmButton()
	{
        int timerSeconds = GetSecondsToNextRequest();

        if( timerSeconds <= 0 )
            _btnFriendCodeConfirm.UpdateContent( Lexicon.GetByTextTag("B_BARBER_SHOP_CONFIRM") );
        else
            _btnFriendCodeConfirm.UpdateContent( StringFormatter.Stopper(timerSeconds) );

        // Enabled only when the entered code has exactly SecretCodeLength characters and no
        // cooldown is running. While the cooldown runs, the label shows the remaining seconds.
        _btnFriendCodeConfirm.IsEnabled = (!string.IsNullOrEmpty(_friendCode) 
										  && _friendCode.Length == GameMaster.Hero.Stats.SecretCodeLength
                                          && timerSeconds <= 0);
	}

    private void SetFriendCodeBox()
    {
        bool isUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.SecretCode);
        string code = GameMaster.Hero.Stats.SecretCode;
        SecretCodeReward currentRewardIndex = GameMaster.World.SecretCodes.OtherReward();
        // Same subtraction as in SetMyCodeBox, here using the player's own redemptions of friends'
        // codes and the other threshold search.
        int requiredPoints = GetRequiredPointsForOtherCodes() - GameMaster.Hero.Data.SecretCodesByMe;

        _friendCodeLockObj.SetActive(!isUnlocked);
        _btnFriendCodeConfirm.gameObject.SetActive(isUnlocked == true);
        _textFriendCodeCount.text = GameMaster.Hero.Data.SecretCodesByMe.ToString();
        _textFriendCodeCountSecond.text = GameMaster.Hero.Data.SecretCodesByMe.ToString();
        _textFriendCodeRefer.text = requiredPoints > 0 ? Lexicon.GetByTextTag("I_GET_X_MORE_CODES_TO_EARN", requiredPoints) 
													  : string.Empty;
        _textFriendTitlePricelist.text = Lexicon.GetByTextTag("I_SECRET_CODE_FRIENDS_CODES_INFO", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.SecretCode));

		// With no current reward for this side, the icon, refer hint and amount text are all
		// hidden or cleared, and the confirm button label isn't refreshed here.
		if (currentRewardIndex == null)
		{
            _friendItemIconContainer.gameObject.SetActive(false);
            _textFriendCodeRefer.text = string.Empty;
            _textFriendCodeRewardAmount.text = string.Empty;
			return;
		}
        
		// Turns a null _friendCode into an empty string before the confirm button checks it.
		if (code != null)
		{
			if (string.IsNullOrEmpty(_friendCode))
			{
				_friendCode = string.Empty;
			}
            SetupFriendCodeConfirmButton();
		}

        GearItem firstGear = currentRewardIndex.Reward.GetFirstItem;
        Reward.RewardType type = currentRewardIndex.Reward.Type;
        string amount = (type == Reward.RewardType.Premium || type == Reward.RewardType.Gold) ? (currentRewardIndex.Reward.PremiumReward + currentRewardIndex.Reward.GoldReward).ToString()
                        : firstGear != null ? firstGear.Amount.ToString() : string.Empty;

        _friendItemIconContainer.gameObject.SetActive(true);
        // Upper-cased type name plus amount. SetOtherCodeItemIcon then replaces this text with
        // "GOLD", "GEMS" or the item's upper-cased name.
        _textFriendCodeRewardAmount.text = currentRewardIndex.Reward.Type.ToString().ToUpper() + ": x" + amount;
        SetOtherCodeItemIcon(currentRewardIndex);
    }

    private void SetOtherCodeItemIcon(SecretCodeReward reward)
    {
        if (_otherCodeItemIcon == null)
        {
            CreateIcon(ref _otherCodeItemIcon, _friendItemIconContainer.transform);
        }
        if (reward.Reward.Type == Reward.RewardType.Gold)
        {
            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = GearItem.CreateGoldItem(reward.Reward.GoldReward),
                IconSize = 110
            };
            _otherCodeItemIcon.Set(config);
            _textFriendCodeRewardAmount.text = "GOLD";
            return;
        }
        if (reward.Reward.Type == Reward.RewardType.Premium)
        {
            QLItemIcon.Config config = new QLItemIcon.Config()
            {
                Item = GearItem.CreateGemsItem(reward.Reward.PremiumReward),
                IconSize = 110
            };
            _otherCodeItemIcon.Set(config);
            _textFriendCodeRewardAmount.text = "GEMS";
            return;
        }
        // Any reward type other than Gold, Premium or Items leaves the icon and the label as they
        // were.
        if (reward.Reward.Type != Reward.RewardType.Items)
        {
            return;
        }
        List<GearItem> gearItems = reward.Reward.AllItems();
        GearItem item = new GearItem();
        if (gearItems != null && gearItems.Count > 0)
        {
            item = gearItems[0];
        }
        if (item == null)
        {
            return;
        }
        if (_otherCodeItemIcon == null)
        {
            CreateIcon(ref _otherCodeItemIcon, _friendItemIconContainer.transform);
        }
        QLItemIcon.Config itemConfig = new QLItemIcon.Config()
        {
            Item = item,
            IconSize = 110
        };
        _otherCodeItemIcon.Set(itemConfig);
        _textFriendCodeRewardAmount.text = item.Name.ToUpper();
    }

    private SecretCodeReward GetCurrentRewardForMyCodes()
    {
		return GameMaster.World.SecretCodes.MyCurrentReward();
	}

    /// <summary>
    /// Same search as GetRequiredPointsForMyCodes, over SecretCodesByMe and the my-rewards list.
    /// </summary>
    private int GetRequiredPointsForOtherCodes()
    {
		int currentPoints = GameMaster.Hero.Data.SecretCodesByMe;
		List<SecretCodeReward> list = GameMaster.World.SecretCodes.GetAllMyRewards();
		for (int i = 0; i < list.Count; i++)
		{
			if (currentPoints < list[i].RequiredPoints)
			{
				return list[i].RequiredPoints;
			}
		}
		return 1;
    }

    /// <summary>
    /// Returns the first threshold strictly greater than the current count, which assumes the list
    /// is sorted ascending. Example: thresholds 5, 10, 20 and a count of 10 gives 20. When every
    /// threshold is reached it returns 1.
    /// </summary>
    private int GetRequiredPointsForMyCodes()
    {
		int currentPoints = GameMaster.Hero.Data.SecretCodesByOthers;
		List<SecretCodeReward> list = GameMaster.World.SecretCodes.GetAllOtherRewards();
		for (int i = 0; i < list.Count; i++)
		{
			if (currentPoints < list[i].RequiredPoints)
			{
				return list[i].RequiredPoints;
			}
		}
		return 1;
    }

    /// <summary>
    /// Reverse puts the highest reward in slot 0, and each slot gets its position counted from the
    /// bottom. Example: with 4 slots, slot 0 is labelled 4. The list needs at least as many entries
    /// as there are slots.
    /// </summary>
    private void SetupMyRewards()
    {
		List<SecretCodeReward> otherRewardsNonRiased = GameMaster.World.SecretCodes.GetAllOtherRewards();
        if (otherRewardsNonRiased == null || otherRewardsNonRiased.Count == 0)
        {
            return;
        }
        otherRewardsNonRiased.Reverse();
		for (int i = 0; i < _myCodeSlots.Count; i ++)
		{
			_myCodeSlots[i].Setup(otherRewardsNonRiased[i], _myCodeSlots.Count - i, SecretCodeType.OtherCode);
		}
    }

    /// <summary>
    /// Same reverse-and-fill as SetupMyRewards, using the other rewards list and the MyCode slot
    /// type.
    /// </summary>
    private void SetupFriendRewards()
    {
        List<SecretCodeReward> allMyRewards = GameMaster.World.SecretCodes.GetAllMyRewards();
        if (allMyRewards == null || allMyRewards.Count == 0)
        {
            return;
        }
        allMyRewards.Reverse();
        for (int i = 0; i < _friendCodeSlots.Count; ++i)
        {
            _friendCodeSlots[i].Setup(allMyRewards[i], _friendCodeSlots.Count - i, SecretCodeType.MyCode);
        }
    }

    /// <summary>
    /// Lights the indicators below the current reward index. Example: index 2 turns on the first
    /// two. A negative index turns them all on.
    /// </summary>
    private void SetMyPriceListIndicators()
    {
		int index = GameMaster.World.SecretCodes.GetCurrentRewardIndexMyCodes();

        if (index < 0)
        {
            index = _myCodeIndicators.Count;
        }

        for (int i = 0; i < _myCodeIndicators.Count; ++i)
        {
            _myCodeIndicators[i].SetActive(i < index);
        }
    }

    /// <summary>
    /// Same rule as SetMyPriceListIndicators, for the friend-code indicators.
    /// </summary>
    private void SetOtherPriceListIndicators()
    {
		int index = GameMaster.World.SecretCodes.GetCurrentRewardIndexOtherCodes();

        if (index < 0)
        {
            index = _friendCodeIndicators.Count;
        }

        for (int i = 0; i < _friendCodeIndicators.Count; ++i)
        {
            _friendCodeIndicators[i].SetActive(i < index);
        }
    }

    /**
     * Update both the value of my code progress bars and the indicator sprites attached.
     **/
    public void SetMyCodeProgressBars()
    {
        int currentStep = GameMaster.Hero.Data.SecretCodesByOthers;
        // The horizontal bar is the count divided by the next threshold. Example: thresholds 5,
        // 10, 20 and a count of 7 gives 7 / 10 = 0.7.
        float horizontalFill = (float)currentStep / GetRequiredPointsForMyCodes();
        List<SecretCodeReward> allRewards = GameMaster.World.SecretCodes.GetAllOtherRewards();
        float horizontalOffset = 0.095f;

        SetMyPriceListIndicators();
        // No reward found. Please verify reward table.
        if (allRewards == null)
        {
            horizontalFill = 0.0f;
            _myCodeVerticalProgress.Value = 0.0f;
            _myCodeHorizontalProgress.Value = 0.0f;
            return;
        }

        if (currentStep == 0)
        {
            horizontalFill = 0.0f;
        }
        _myCodeHorizontalProgress.Value = horizontalFill;
        // The vertical bar gives each reward an equal share of the bar and interpolates inside the
        // first section whose threshold is not yet passed. The offset loses 0.02 on each pass.
        // Example: 5, 10, 20 with count 7 stops at i = 1 with offset 0.055, giving (1/3) * (1 +
        // 2/5) - 0.055 = 0.41. Past every threshold the bar ends as the count divided by the last
        // threshold.
        for (int i = 0; i < allRewards.Count; i++)
        {
            horizontalOffset -= 0.02f;
            if (currentStep <= allRewards[i].RequiredPoints)
            {
                // The comparison here is <=, while the threshold search uses <. A count exactly at
                // a threshold therefore stays in that section. Example: a count of 5 gives 1/3 -
                // 0.075 = 0.26.
                int lastPriceListRequired = i == 0 ? 0 : allRewards[i - 1].RequiredPoints;
                int nextPriceListRequired = allRewards[i].RequiredPoints;
                float fillPerPriceList = 1.0f / allRewards.Count;
                float fillInThisSection = (float)(currentStep - lastPriceListRequired) / (nextPriceListRequired - lastPriceListRequired);
                horizontalFill = fillPerPriceList * (i + fillInThisSection) - horizontalOffset;
                break;
            }
            horizontalFill = (float)currentStep / allRewards[i].RequiredPoints;
        }
        _myCodeVerticalProgress.Value = horizontalFill;
    }

    /**
     * Update both the value of other code progress bars and the indicator sprites attached.
     **/
    public void SetOthersCodeProgressBars()
    {
        int currentStep = GameMaster.Hero.Data.SecretCodesByMe;
        // Same calculation as SetMyCodeProgressBars, using SecretCodesByMe and GetAllMyRewards.
        float horizontalFill = (float)currentStep / GetRequiredPointsForOtherCodes();
        List<SecretCodeReward> allRewards = GameMaster.World.SecretCodes.GetAllMyRewards();
        float horizontalOffset = 0.095f;

        SetOtherPriceListIndicators();
        // No reward found. Please verify reward table.
        if (allRewards == null)
        {
            horizontalFill = 0.0f;
            _otherCodeVerticalProgress.Value = 0.0f;
            _otherCodeHorizontalProgress.Value = 0.0f;
            return;
        }

        if (currentStep == 0)
        {
            horizontalFill = 0.0f;
        }
        _otherCodeHorizontalProgress.Value = horizontalFill;
        for (int i = 0; i < allRewards.Count; i++)
        {
            horizontalOffset -= 0.02f;
            if (currentStep <= allRewards[i].RequiredPoints)
            {
                int lastPriceListRequired = i == 0 ? 0 : allRewards[i - 1].RequiredPoints;
                int nextPriceListRequired = allRewards[i].RequiredPoints;
                float fillPerPriceList = 1.0f / allRewards.Count;
                float fillInThisSection = (float)(currentStep - lastPriceListRequired) / (nextPriceListRequired - lastPriceListRequired);
                horizontalFill = fillPerPriceList * (i + fillInThisSection) - horizontalOffset;
                break;
            }
            horizontalFill = (float)currentStep / allRewards[i].RequiredPoints;
        }
        _otherCodeVerticalProgress.Value = horizontalFill;
    }

    /**
     * Copy my secret code to clipboard.
     **/
    public void CopyMySecretCode()
    {
        // Copies the raw code, without the display spacing.
        ClipBoardManager.ExportString(GameMaster.Hero.Stats.SecretCode);
        AlertManager.Instance.ShowAlert(LexiconTags.I_SECRET_CODE_COPIED);
    }

    /**
     * Request use code with the friend's code as a string parameter.
     **/
    public void UseFriendCode()
    {
        if( string.IsNullOrEmpty(_friendCode) )
            return;

        // The cooldown starts when the request is sent, not when it succeeds, so the confirm
        // button waits the full interval whatever the result.
        TimestampOfLastCodeRequest = Timer.Timestamp();
        InputBlocker.StartBlocking( BlockGroup.Loading );

        GameMaster.Network.SendRequest( new SecretCodeUseCodeRequest(_friendCode), request =>
        {
            // Raising NewSecretCodeRewards makes OnGameEvent run SetupContent, so the panel
            // refreshes with the server's result on the next frame.
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
            InputBlocker.EndBlocking( BlockGroup.Loading );
        });
    }

    /// <summary>
    /// The values double as indices into _pageList and _menuButtons and as snap positions, so their
    /// order must match those lists.
    /// </summary>
    private enum Pages
    {
        MySecretCode = 0,
        MyPriceList,
        FriendsSecretCode,
        FriendsPriceList,
        COUNT
    }
}
#endregion
