/*
 * Shows the bank tab: storage capacity, hourly income, gold waiting to be collected, and two
 * buttons, one to collect and one to watch a rewarded ad for a percentage bonus. Bank, hero and ad
 * events feed OnGameEvent, which refreshes the capacity and income labels; a successful rewarded
 * video also claims the current reward with the bonus added. Update polls the bank every frame,
 * but only while tab 0 of the tab menu is selected, and refreshes the stored-gold text and the
 * daily reset countdown. Collect and OnAdWatched both claim Bank.CurrentReward, reset the bank's
 * collection and zero the displayed amount; only Collect also sends a BankGetGoldRequest.
 */
namespace Questland
{
    using UnityEngine;
    using Tornelia.Stone;
    using TMPro;

    public class BankTabBehaviour : ExtendedMonoBehaviour
    {
        private const string         B_COLLECT_BONUS         = "B_COLLECT_BONUS";
        private const string         L_AVAILABLE_IN          = "L_AVAILABLE_IN";
        /// <summary>
        /// Update does nothing unless the tab menu's current tab id equals this value.
        /// </summary>
        private const int            TAB_MENU_SCREEN_ID      = 0;

        [SerializeField]
        private TextMeshProUGUI         _capacityLabel;
        [SerializeField]
        private TextMeshProUGUI         _incomeLabel;
        [SerializeField]
        private TextMeshProUGUI         _nextAdTimerLabel;
        [SerializeField]
        private TextMeshProUGUI         _storedValue;
        [SerializeField]
        private QLButtonLoader          _collectButton;
        [SerializeField]
        private QLButtonLoader          _adWatchButton;
        [SerializeField]
        private TabMenuBehaviour        _tabMenu;

        /// <summary>
        /// These four are written only by Update, Collect and OnAdWatched, so they stay zero until
        /// the tab has been polled at least once.
        /// </summary>
        private int                     _goldToCollect;
        private int                     _cachedTimer;
        private int                     _capacity;
        private int                     _income;

        protected override void UpdateLocalization()
        {
            // Uses the cached fields, not the live bank, so these labels reflect the last Update.
            this._capacityLabel.text   = Lexicon.GetByTextTag("I_BANK_CAPACITY") + " " + this._capacity;
            this._incomeLabel.text     = Lexicon.GetByTextTag("I_BANK_INCOME") + " " + this._income;
            this._collectButton.UpdateContent(Lexicon.GetByTextTag("B_BANK_COLLECT_GOLD"));

            base.UpdateLocalization();
        }

        private int MaxWatchAds { get { return GameMaster.World.Config.WatchAdsBankBonusLimit;} }
        private int AlreadyWatchedAds { get { return GameMaster.World.Hero.Stats.BankWatchAdsTaken; } }
        /// <summary>
        /// Setter only: the label is rebuilt just when the second count changes, so there is at
        /// most one string format per distinct value, and a negative value is shown as 0.
        /// </summary>
        private int CachedWatchAdSeconds
        {
            set
            {
                if (value == _cachedTimer)
                    return;

                _cachedTimer = value;
                this._nextAdTimerLabel.text = string.Format(Lexicon.GetByTextTag(L_AVAILABLE_IN, 
                    StringFormatter.TimeWithSymbols(Mathf.Max(0, value))));
            }
        }

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[]
            {
                GameEventType.BankUpgraded,
                GameEventType.NewBankInfo,
                GameEventType.HeroInventoryChanged,
                GameEventType.HeroStatsChanged,
                GameEventType.AdsRewardedVideoSuccess
            });
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroInventoryChanged:
                case GameEventType.NewBankInfo:
                case GameEventType.BankUpgraded:
                    SetPassiveIncome();
                    break;
                case GameEventType.AdsRewardedVideoSuccess:
                    OnAdWatched();
                    SetPassiveIncome();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        protected void Update()
        {
            if (GameMaster.Hero == null)
                return;

            if (this._tabMenu.CurrentTabId != TAB_MENU_SCREEN_ID)
                return;

            // Uses the capacity and income cached on the previous frame, because the refresh comes
            // below; on the first frame both are 0.
            this._collectButton.IsEnabled = Equations.GoldToCollect(this._capacity, this._income) > 0;

            this._capacity = GameMaster.World.Bank.Capacity;
            this._income = GameMaster.World.Bank.Income;
            this._goldToCollect = GetGoldToCollect();
            this._storedValue.text = StringFormatter.BigNumberSymbolicated(_goldToCollect);

            // The countdown keeps updating while the watched count has not passed the limit and a
            // daily reset timer exists; otherwise the label is hidden. Showing it again is left to
            // SetupAdWatchButton.
            if (MaxWatchAds >= AlreadyWatchedAds && Timer.HasTimer(TimerType.DailyFeaturesReset))
                CachedWatchAdSeconds = Timer.GetSecondsLeft(TimerType.DailyFeaturesReset);
            else
                this._nextAdTimerLabel.enabled = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs each time the tab becomes enabled, so labels and ad button state are rebuilt
            // before the first Update.
            SetPassiveIncome();
            SetupAdWatchButton();
        }

        private void SetPassiveIncome()
        {
            Bank bank = GameMaster.World.Bank;

            // With no bank, an error is logged and the labels keep their previous text.
            if (bank == null)
            {
                Log.Message(MessageType.Error, "Can't set passive, bank is empty");
                return;
            }

            this._capacityLabel.text   = Lexicon.GetByTextTag("I_BANK_CAPACITY") + " " + bank.Capacity;
            this._incomeLabel.text     = Lexicon.GetByTextTag("I_BANK_INCOME") + " " + bank.Income + "/H";
        }

        private void SetupAdWatchButton()
        {
            // A subscription that skips this ad type switches the button to Normal content;
            // otherwise it uses TextIcon with the play icon.
            bool hasSubToSkipSetDown = GameMaster.Ads.CanBeSkippedWithSubscription(WatchAdType.BankExtraGold);
            this._adWatchButton.SetContentType(hasSubToSkipSetDown
                ? QLButtonContentType.Normal
                : QLButtonContentType.TextIcon);
            this._adWatchButton.SetSubscriptionIcon(hasSubToSkipSetDown);
            this._adWatchButton.UpdateContent(Lexicon.GetByTextTag(B_COLLECT_BONUS, GameMaster.World.Config.WatchAdsBankGoldBonusPer), 
                default(int?), QLTextIconType.Play, default(int?));
            // Example: limit 3, watched 2 gives an enabled button and a hidden timer; watched 3
            // disables the button and shows the timer.
            this._adWatchButton.IsEnabled = MaxWatchAds > AlreadyWatchedAds;

            this._nextAdTimerLabel.enabled = MaxWatchAds <= AlreadyWatchedAds;
        }

        public void Collect()
        {
            Reward reward = GameMaster.World.Bank.CurrentReward();

            // No reward means nothing is claimed, no sound plays and no request is sent.
            if (reward == null)
                return;

            GameMaster.World.Bank.ResetCollection();

            reward.Claim();
            reward.Show();

            Audio.PlaySound("bank_collect_gold");

            this._goldToCollect = 0;
            this._storedValue.text = "0";

            // The server is told only after the reward has been claimed and shown on the client.
            GameMaster.Network.SendRequest(new BankGetGoldRequest());
        }

        public void WatchAdThenCollect()
        {
            // When the pre-check fails, no video is shown, the labels are refreshed and the button
            // stays enabled.
            if(!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.BankExtraGold))
            {
                SetPassiveIncome();
                return;
            }

            // Disabled so the video cannot be requested twice; OnAdWatched re-enables it through
            // SetupAdWatchButton.
            this._adWatchButton.IsEnabled = false;
            GameMaster.Ads.ShowRewardedVideo(WatchAdType.BankExtraGold);
        }

        private void OnAdWatched()
        {
            Reward reward = GameMaster.World.Bank.CurrentReward();

            if (reward == null)
                return;

            // The bonus is a percentage of GoldReward: a reward of 1000 with a bonus of 20 adds
            // round(1000 × 0.2) = 200 gold to the claimed data.
            reward.Data.Gold += GMath.Round(reward.GoldReward * (GameMaster.World.Config.WatchAdsBankGoldBonusPer / 100f));
            GameMaster.World.Bank.ResetCollection();

            reward.Claim();
            reward.Show();

            Audio.PlaySound("bank_collect_gold");

            this._goldToCollect = 0;
            this._storedValue.text = "0";

            // Rebuilds the button and timer state because the watched-ads count feeds both.
            SetupAdWatchButton();
        }

        /// <summary>
        /// Reads the live bank values, not the cached fields.
        /// </summary>
        private int GetGoldToCollect()
        {
            return Equations.GoldToCollect(GameMaster.World.Bank.Capacity, GameMaster.World.Bank.Income);
        }
    }
}
