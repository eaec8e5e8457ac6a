/*
 * Drives one chest card in the chest shop UI for the ChestKind set in the inspector. Setup finds
 * the matching Chest in the standard chest list, then refreshes the buttons, legendary-draw labels
 * and progress, owned-key icon and count, and drop rates. It runs on enable and after NewChests,
 * ChestPurchased or HeroInventoryChanged events, each time after clearing the cached chest. Update
 * polls the free-chest timer every frame and swaps between the countdown and the "for free" label.
 * A single open passes the chest to the chest-opening screen. The x10 open spends currency
 * locally, raises ChestPurchased and sends a network request, then calls Setup again on reply.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tornelia.Stone.Extensions;

namespace Questland {
    public class QLChestBehaviour : ExtendedMonoBehaviour {

        [SerializeField]
        QLButtonLoader _openButton;
        [SerializeField]
        QLButtonLoader _openForFreeButton;
        [SerializeField]
        QLButtonLoader _open10Button;
        [SerializeField]
        QLProgressBar _drawProgress;
        [SerializeField]
        GameObject _timerParent;
        [SerializeField]
        TextMeshProUGUI _timerLabel;
        [SerializeField]
        TextMeshProUGUI _forFreeLabel;
        [SerializeField]
        TextMeshProUGUI _legendaryDrawLabel;
        [SerializeField]
        TextMeshProUGUI _guaranteedLabel;
        [SerializeField]
        TextMeshProUGUI _chestTitleLabel;
        [SerializeField]
        TextMeshProUGUI _chestDescriptionLabel;
        [SerializeField]
        Image _chestTopImage;
        [SerializeField]
        Image _chestBottomImage;
        /// <summary>
        /// Selects which chest this card shows. GetChest matches it against Chest.Kind, and titles,
        /// timer type and key lookups also switch on it.
        /// </summary>
        public ChestKind ChestKind;
        [Header("Owned Keys Information")]
        [SerializeField]
        RectTransform _keyIconParent;
        [SerializeField]
        TextMeshProUGUI _ownedKeysAmount;
        [Header("Drop rates information")]
        [SerializeField]
        UUIDropRateInfo _dropRateInfo;

        /// <summary>
        /// Result of the last GetChest call, or null when no chest of this kind exists. Every setup
        /// step and click handler checks it for null.
        /// </summary>
        Chest _chest;
        /// <summary>
        /// Last countdown value written to the timer label, so the label text is rebuilt only when
        /// the whole-second count changes. It is reset to 0 once the timer runs out.
        /// </summary>
        int _lastTimerSeconds;
        /// <summary>
        /// Key icon created on first use by GetKeyIcon and reused by later Setup calls.
        /// </summary>
        QLItemIcon _keyItemIcon;

        int OwnedPremium {
            get {
                return GameMaster.World.Hero.Stats.Money.Premium;
            }
        }

        protected override void Awake() {
            ListenToEvents(GameEventType.LocalizationChanged, GameEventType.NewChests, GameEventType.ChestPurchased, GameEventType.HeroInventoryChanged);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent) {
            if (gameEvent.Type == GameEventType.NewChests || gameEvent.Type == GameEventType.ChestPurchased || gameEvent.Type == GameEventType.HeroInventoryChanged) {
                // Cleared first so that, if Setup returns early because this object is destroyed,
                // the click handlers find no stale chest.
                _chest = null;
                Setup();
            }
            base.OnGameEvent(gameEvent);
        }

        protected void Update() {
            UpdateTimer();
        }

        protected override void UpdateLocalization() {
            _openButton.UpdateContent(Lexicon.Get(LexiconTags.B_BUTTON_OPEN).ToUpper());
            if (_open10Button != null) {
                _open10Button.UpdateContent(Lexicon.Get(LexiconTags.I_CHEST_ROOM_OPEN_X_10));
            }

            _forFreeLabel.text = Lexicon.Get(LexiconTags.I_CHEST_ROOM_GET_CHEST_FOR_FREE).ToUpper();
            // Uses a TextMeshPro rich-text color tag so only the word for legendary is tinted.
            _guaranteedLabel.text = Lexicon.Get(LexiconTags.I_CHEST_ROOM_GUARANTEED).ToUpper() + "<color=#EBAC2A>" + Lexicon.Get(LexiconTags.T_LEGENDARY) + "</color>";
            _chestTitleLabel.text = GetTitle();
            _chestDescriptionLabel.text = GetDescription();

            base.UpdateLocalization();
        }

        protected override void OnEnable() {
            base.OnEnable();
            _chest = null;
            Setup();
        }

        string GetTitle() {
            // Golden shows the eternal title, Bronze shows the silver title, and every other kind,
            // including Silver and Event, falls to the golden title. GetDescription uses the same
            // mapping.
            switch (ChestKind) {
                case ChestKind.ChestGolden: return Lexicon.Get(LexiconTags.T_CHEST_ETERNAL_TITLE).ToUpper();
                case ChestKind.ChestBronze: return Lexicon.Get(LexiconTags.T_CHEST_SILVER_TITLE).ToUpper();
                default: return Lexicon.Get(LexiconTags.T_CHEST_GOLDEN_TITLE).ToUpper();
            }
        }

        string GetDescription() {
            switch (ChestKind) {
                case ChestKind.ChestGolden: return Lexicon.Get(LexiconTags.T_CHEST_ETERNAL_DESC).ToUpper();
                case ChestKind.ChestBronze: return Lexicon.Get(LexiconTags.T_CHEST_SILVER_DESC).ToUpper();
                default: return Lexicon.Get(LexiconTags.T_CHEST_GOLDEN_DESC).ToUpper();
            }
        }

        void Setup() {
            // Unity's overloaded equality makes this == null true for a destroyed component, so
            // network callbacks and events arriving late do nothing.
            if (this == null || this.Destroyed()) {
                return;
            }
            // The chest is resolved first because every step after it reads _chest.
            _chest = GetChest();
            LoadChestBundles();
            SetupBuyButton();
            SetupBuy10Button();
            SetupOpenForFreeButton();
            SetupLegendaryDraw();
            SetupTimer();
            SetupOwnedKeysInformation();
            SetupOwnedKeysLabel();
            SetupDropRateInfo();
        }

        void LoadChestBundles() {
            // Once the bottom sprite is set, later Setup calls skip loading, so the bundle sprites
            // are requested once per card.
            if (_chest == null || _chestBottomImage.sprite != null) {
                return;
            }
            ResourceLoader.LoadChestBundleSprites(_chest.JumpingChestBundleInfo, _chestBottomImage, _chestTopImage);
        }

        void UpdateTimer() {
            int secondsLeft = GetTimerSecondsRemaining();
            // A kind without a timer, or a missing chest, reports 0 and so shows the "for free"
            // label permanently.
            if (secondsLeft <= 0) {
                _lastTimerSeconds = 0;
                if (!_forFreeLabel.gameObject.activeSelf) {
                    _forFreeLabel.gameObject.SetActive(true);
                }
                if (_timerParent.gameObject.activeSelf) {
                    _timerParent.gameObject.SetActive(false);
                }
                return;
            }

            // For example, 125 seconds left on consecutive frames rebuilds the text once, and
            // again only when the count drops to 124.
            if (secondsLeft != _lastTimerSeconds) {
                _lastTimerSeconds = secondsLeft;
                if (_forFreeLabel.gameObject.activeSelf) {
                    _forFreeLabel.gameObject.SetActive(false);
                }
                if (!_timerParent.gameObject.activeSelf) {
                    _timerParent.gameObject.SetActive(true);
                }
                _timerLabel.text = Lexicon.Get(LexiconTags.I_CHEST_ROOM_GET_FREE_CHEST_IN).ToUpper() + QLTextIconGetter.GetIconString(QLTextIconType.Timer) + StringFormatter.TimeWithSymbols(secondsLeft, false, false, false, false);
            }
        }

        void SetupTimer() {
            if (_drawProgress == null) {
                return;
            }
            // Fills the progress bar as opened legendary-counted chests over frequency minus one.
            // With a frequency of 10 and 4 opened, the value is 4/9 ≈ 0.44, and at 9 opened it
            // reaches 1.
            _drawProgress.Value = (float)GameMaster.Hero.Data.OpenedGoldChestsLegendary / (GameMaster.World.Config.ChestLegendaryDrawfrequency - 1);
        }

        void SetupLegendaryDraw() {
            if (_legendaryDrawLabel == null) {
                return;
            }
            // With a frequency of 10 and 4 opened, 10 − 4 − 1 = 5, so the label reads "after 5
            // more". At 9 opened it is 0 and the legendary-draw text shows instead.
            int roundsLeft = GameMaster.World.Config.ChestLegendaryDrawfrequency - GameMaster.Hero.Data.OpenedGoldChestsLegendary - 1;
            _legendaryDrawLabel.text = roundsLeft == 0 ? Lexicon.GetByTextTag("T_LEGENDARY_DRAW") : Lexicon.Get(LexiconTags.T_CHEST_LEGENDARY_DRAW_AFTER_X_MORE, roundsLeft);
        }

        void SetupBuyButton() {
            if (_chest == null) {
                _openButton.IsEnabled = false;
                return;
            }

            // A free chest hides the paid button, because the free button takes its place. Event
            // chests keep the paid button, since SetupOpenForFreeButton never shows a free button
            // for them.
            if (_chest.IsForFree() && ChestKind != ChestKind.ChestEvent) {
                _openButton.gameObject.SetActive(false);
                return;
            } else {
                _openButton.gameObject.SetActive(true);
            }

            int price = _chest.Price.Premium;
            _openButton.UpdateContent(Lexicon.Get(LexiconTags.B_BUTTON_OPEN).ToUpper(), price, QLTextIconType.Gems);
            _openButton.IsEnabled = true;
        }

        void SetupBuy10Button() {
            if (_open10Button == null) {
                return;
            }

            if (_chest == null || ChestKind == ChestKind.ChestBronze || ChestKind == ChestKind.ChestSilver) {
                _open10Button.IsEnabled = false;
            }

            // Price falls back to 0 when no chest was found, so the label still receives a number.
            int price = (_chest != null ? _chest.Pricex10.Premium : 0);
            _open10Button.UpdateContent(Lexicon.Get(LexiconTags.I_CHEST_ROOM_OPEN_X_10), price, QLTextIconType.Gems);
            _open10Button.IsEnabled = true;
        }

        void SetupOpenForFreeButton() {
            if (_chest == null || ChestKind == ChestKind.ChestEvent) {
                _openForFreeButton.IsEnabled = false;
                _openForFreeButton.gameObject.SetActive(false);
                return;
            }

            // The same button serves both key-opened and free chests, and it is visible only while
            // IsForFree is true.
            string buttonText = _chest.IsForKey() ? Lexicon.GetByTextTag("B_CHEST_USE_KEY") : Lexicon.GetByTextTag("B_OPEN_FREE");
            _openForFreeButton.IsEnabled = true;
            _openForFreeButton.UpdateContent(buttonText);
            _openForFreeButton.gameObject.SetActive(_chest.IsForFree());
        }

        public void OnClickBuy10() {
            if (_chest == null) {
                return;
            }

            // Checks inventory room before any money check, so a full inventory stops the purchase
            // without the currency alert.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true)) {
                return;
            }

            if (!HeroActivity.HasEnoughMoney(_chest.Pricex10, null, null, "buy_chest")) {
                AlertManager.Instance.ShowAlert(LexiconTags.I_NOT_ENOUGH_CURRENCY);
                return;
            }

            // All buttons are disabled before currency is spent and the request goes out.
            if (_open10Button != null) {
                _open10Button.IsEnabled = false;
            }
            _openButton.IsEnabled = false;
            _openForFreeButton.IsEnabled = false;
            // Currency is deducted on the client before the server answers. The ChestPurchased
            // event that follows makes every listening chest card rebuild itself.
            _chest.SpendCurrencyForX10();
            GameMaster.Events.Rise(GameEventType.ChestPurchased);

            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new ChestShopBuy10Request(_chest.ID), delegate (ChestShopBuy10Request request) {
                // Blocking ends before the destroyed check, so input is released even when the
                // card is gone by the time the reply arrives.
                InputBlocker.EndBlocking(BlockGroup.Loading);
                if (this == null || this.Destroyed()) {
                    return;
                }
                Setup();
            });
        }

        public void OnClickBuy() {
            if (!CheckBeforOpeningChest()) {
                return;
            }
            // No purchase happens here; the opening screen receives the chest once the checks
            // pass.
            GameMaster.Switcher.ShowChestOpening(_chest);
        }

        bool CheckBeforOpeningChest() {
            if (_chest == null) {
                return false;
            }

            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true)) {
                return false;
            }

            // Free chests skip the price check. A failed check here returns false silently, with
            // no alert unlike the x10 path.
            if (_chest.IsForFree()) {
                return true;
            }

            if (!HeroActivity.HasEnoughMoney(_chest.Price, null, null, "buy_chest")) {
                return false;
            }

            return true;
        }

        Chest GetChest() {
            var chests = GameMaster.World.ChestShop.GetStandardChests();
            if (chests == null) {
                Log.Message(MessageType.Warning, "Standard Chests are empty");
                return null;
            }

            // Returns the first chest whose kind matches, or logs a warning and returns null if
            // none does.
            for (int i = 0, l = chests.Count; i < l; i++) {
                Chest chest = chests[i];
                if (chest.Kind == this.ChestKind) {
                    return chest;
                }
            }

            Log.Message(MessageType.Warning, "Couldnt find chest by kind : " + ChestKind);
            return null;
        }

        int GetTimerSecondsRemaining() {
            if (_chest == null) {
                return 0;
            }

            TimerType timerType;
            // Only Bronze, Silver and Golden map to a timer. Event and any other kind report 0
            // seconds.
            switch (ChestKind) {
                case ChestKind.ChestBronze:
                    timerType = TimerType.ChestBronze;
                    break;
                case ChestKind.ChestSilver:
                    timerType = TimerType.ChestSilver;
                    break;
                case ChestKind.ChestGolden:
                    timerType = TimerType.ChestGold;
                    break;
                default:
                    return 0;
            }
            return Timer.HasTimer(timerType) ? Timer.GetSecondsLeft(timerType) : 0;
        }

        void SetupOwnedKeysInformation() {
            if (_keyIconParent == null) {
                return;
            }
            QLItemIcon icon = GetKeyIcon();
            GearItem key = GameMaster.World.ChestShop.GetKeyForChestType(ChestKind);
            // With no key item for this kind, the icon is hidden rather than left showing an old
            // key.
            if (key == null) {
                Log.Message(MessageType.Warning, "Can't create key gear item for chest kind: ", ChestKind);
                icon.gameObject.Deactivate();
                return;
            }
            icon.gameObject.Activate();
            QLItemIcon.Config config = new QLItemIcon.Config {
                Item = key,
                HoldActionEnabled = true,
                IconSize = (int)_keyIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };
            icon.Set(config);
        }

        void SetupOwnedKeysLabel() {
            if (_ownedKeysAmount == null) {
                return;
            }
            _ownedKeysAmount.text = Lexicon.GetByTextTag("I_OWNED", GameMaster.World.ChestShop.GetOwnedAmountOfKeysForChestType(ChestKind));
        }

        void SetupDropRateInfo() {
            // When the drop-rates flag is off, the panel is hidden regardless of whether a chest
            // exists.
            if (!GameMaster.Flags.DropRates) {
                if (_dropRateInfo != null) {
                    _dropRateInfo.gameObject.ChangeActive(false);
                }
                return;
            }
            if (_dropRateInfo == null || _chest == null) {
                return;
            }
            // Drop rates are read from the chest, so they are set up only when a chest exists.
            _dropRateInfo.Setup(_chest.DropRates);
        }

        /// <summary>
        /// Created lazily under _keyIconParent on the first call and cached afterwards, so repeated
        /// Setup calls never stack extra icons.
        /// </summary>
        QLItemIcon GetKeyIcon() {
            if (_keyItemIcon != null) {
                return _keyItemIcon;
            }
            _keyItemIcon = ResourceLoader.CreateIcon(_keyIconParent);
            return _keyItemIcon;
        }
    }
}
