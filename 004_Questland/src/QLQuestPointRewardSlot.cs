/*
 * Shows one daily-points reward and lets the player claim it. The reward appears as premium and
 * gold amounts or, when it has neither, as an item icon, together with its claim and done states.
 * QLQuestPointBehaviour calls SetReward for each reward, and it rewires the click handlers each
 * time so they capture the current reward. Every click path leads to CollectReward, which checks
 * eligibility, marks the reward taken, raises NewDailyPoints so the owning panel redraws, and
 * sends the collect request. The item icon is created the first time it is needed and reused
 * afterwards.
 */
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLQuestPointRewardSlot : ExtendedMonoBehaviour
{
    [SerializeField] private GameObject _premiumContainer;
    [SerializeField] private TextMeshProUGUI _premiumAmount;
    [SerializeField] private GameObject _goldContainer;
    [SerializeField] private TextMeshProUGUI _goldAmount;
    [SerializeField] private Button _premiumButton;
    [SerializeField] private Button _goldButton;
    [SerializeField] private GameObject _doneIcon;

    [SerializeField] private Image _iconWidget;
    [SerializeField] private Image _premiumIcon;
    [SerializeField] private Image _goldIcon;
    [SerializeField] private GameObject _amountContainer;
    [SerializeField] private TextMeshProUGUI _claimLabel;
    [SerializeField] private GameObject _claimBg;

    [SerializeField] private GameObject _hoverObj;

    private RectTransform _widget;

    /// <summary>
    /// SetItem creates this on the first item reward and keeps it for later rewards. It is null
    /// until then, and SetReward and SetClaimedWidgets check for that.
    /// </summary>
    private QLItemIcon _itemIcon;
    private Button _iconButton;
    private bool _isFirstTime = true;
    
    protected override void Awake()
    {
        ListenToEvents(GameEventType.LocalizationChanged);
        _widget = GetComponent<RectTransform>();
        base.Awake();
    }

    protected override void UpdateLocalization()
    {
        _claimLabel.text = Lexicon.Get(LexiconTags.B_CLAIM);
    }

    public void SetReward(DailyPointsReward reward)
    {
        if (reward == null)
        {
            Log.Message(MessageType.Warning, "null daily points reward");
            return;
        }

        // A container is shown only for a positive amount, and the label inside it repeats the
        // same test.
        _premiumContainer.SetActive(reward.Premium > 0);
        _goldContainer.SetActive(reward.Gold > 0);

        if (_premiumContainer.activeSelf)
        {
            _premiumAmount.text = "x" + StringFormatter.BigNumberSymbolicated(reward.Premium);
            _premiumAmount.gameObject.SetActive(reward.Premium > 0);
        }

        if (_goldContainer.activeSelf)
        {
            _goldAmount.text = "x" + StringFormatter.BigNumberSymbolicated(reward.Gold);
            _goldAmount.gameObject.SetActive(reward.Gold > 0);
        }

        // The buttons follow the visibility of their containers, so a reward with no premium or
        // gold cannot be clicked through those buttons.
        _premiumButton.interactable = _premiumContainer.activeSelf;
        _goldButton.interactable = _goldContainer.activeSelf;

        if (_premiumButton.interactable)
        {
            // Listeners are cleared first so each button keeps a single handler when SetReward
            // runs again for this slot; the lambda captures this reward instance.
            _premiumButton.onClick.RemoveAllListeners();
            _premiumButton.onClick.AddListener(() => { CollectReward(reward); });
        }

        if (_goldButton.enabled)
        {
            _goldButton.onClick.RemoveAllListeners();
            _goldButton.onClick.AddListener(() => { CollectReward(reward); });
        }

        if (_itemIcon != null)
        {
            // The item icon is shown whenever the reward has no premium amount and has an item
            // reward, even when gold is also present.
            _itemIcon.gameObject.SetActive(reward.Premium <= 0 && reward.HasItemReward);
        }

        // SetItem runs only when the reward has an item and neither premium nor gold.
        if (reward.Premium <= 0 && reward.HasItemReward && reward.Gold <= 0)
        {
            if (!_isFirstTime)
            {
                SetItem(reward);
            }
            else
            {
                SetItem(reward);
                _isFirstTime = false;
            }
        }

        // A reward is claimable when the hero has enough points and it is not taken yet. For
        // example, 25 points against a 30-point reward shows neither the claim label nor its
        // background.
        var isAvailable = GameMaster.Hero.Stats.DailyTaskPoints >= reward.RequiredPoints && !reward.IsTaken; 
        _hoverObj.SetActive(reward.IsTaken);
        _doneIcon.SetActive(reward.IsTaken);
        _claimLabel.gameObject.SetActive(isAvailable);
        _claimBg.SetActive(isAvailable);

        SetClaimedWidgets(reward);
    }
    
    /// <summary>
    /// For a taken reward, the item icon button is disabled and the slot's scale is reset to 1.
    /// </summary>
    private void SetClaimedWidgets(DailyPointsReward reward)
    {
        if (_iconButton != null)
        {
            _iconButton.interactable = !reward.IsTaken;
        }

        if (reward.IsTaken)
        {
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Returns early when there is no item or when the RectTransform fetched in Awake is missing.
    /// </summary>
    private void SetItem(DailyPointsReward reward)
    {
        var item = reward.GetItem();

        if (item == null)
        {
            return;
        }

        if (_widget == null)
        {
            return;
        }

        if (_itemIcon == null)
        {
            // The icon is parented under _iconWidget, and the Button fetched here is the one
            // SetClaimedWidgets toggles.
            var itemIcon = ResourceLoader.CreateIcon(_iconWidget.transform);
            _itemIcon = itemIcon.GetComponent<QLItemIcon>();
            _iconButton = itemIcon.GetComponent<Button>();
        }

        // Selecting the icon claims the reward just like the buttons do; the item id passed to the
        // callback is ignored.
        _itemIcon.Set(new QLItemIcon.Config
        {
            Item = item,
            IconSize = 84,
            OnItemSelected = itemId => CollectReward(reward),
            IconType = IconType.Preview,
            ShowLevel = false,
            ForceAmount = -1
        });

        // The item amount goes into the premium amount label, and the amount container is shown
        // only for more than one item.
        _premiumAmount.text = "x" + StringFormatter.BigNumberSymbolicated(item.Amount);
        _amountContainer.SetActive(item.Amount > 1);
    }

    /// <summary>
    /// The guards run in this order: null, non-positive Number, already taken, too few points, and
    /// an item that cannot be collected. Only the too-few-points case alerts the player.
    /// </summary>
    private void CollectReward(DailyPointsReward reward)
    {
        if (reward == null)
        {
            Log.Message(MessageType.Error, "null reward selected");
            return;
        }

        if (reward.Number <= 0)
        {
            return;
        }

        if (reward.IsTaken)
        {
            return;
        }

        var currentTaskPoints = GameMaster.Hero.Stats.DailyTaskPoints;
        if (currentTaskPoints < reward.RequiredPoints)
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_DAILY_POINTS_ALERT_NOT_ENOUGH_POINTS);
            return;
        }

        var item = reward.GetItem();
        if (item != null && !item.CanBeCollected())
        {
            return;
        }

        // CurrentReward may be null. In that case nothing is claimed or shown locally, but the
        // reward is still marked taken and the request is still sent.
        var currentReward = reward.CurrentReward();
        if (currentReward != null)
        {
            currentReward.Claim();
            currentReward.Show();
        }

        // The reward is marked taken locally and NewDailyPoints is raised before the network
        // request is sent, so QLQuestPointBehaviour redraws right away.
        reward.IsTaken = true;
        GameMaster.Events.Rise(GameEventType.NewDailyPoints);
        GameMaster.Network.SendRequest(new QuestsCollectDailyTasksRewardRequest(reward.Number));
    }
}
