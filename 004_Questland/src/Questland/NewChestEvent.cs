/*
 * Drives an event chest panel: it shows the chest's main reward and item previews, keeps the
 * single-draw, ten-draw and free-draw buttons in step with the hero's stats, and sends the
 * purchase requests. Setup, called with the sub event, fills the buttons, preview icons and texts;
 * Start asks the server for a chest preview and builds the main reward icon from the cached chest
 * contents in its callback. Update refreshes the free-draw countdown every frame. A non-animated
 * purchase sets _isBuyingItems, disables the buttons and blocks input until the network reply, and
 * the buttons are rebuilt two frames after it.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class NewChestEvent : QLNewSubEventBehaviour
    {
        [SerializeField] private QLButtonLoader _buttonBuy;
        [SerializeField] private QLButtonLoader _buttonBuyTen;
        [SerializeField] private QLButtonLoader _freeCallButton;
        /// <summary>
        /// Parent of the single main reward icon; its rect width also sets that icon's size.
        /// </summary>
        [SerializeField] private RectTransform _iconParent;
        [SerializeField] private GameObject _freeChestTimerParent;
        [SerializeField] private TextMeshProUGUI _chestTimerLabel;
        [SerializeField] private TextMeshProUGUI _forFreeLabel;
        [SerializeField] private TextMeshProUGUI _text1;
        [SerializeField] private TextMeshProUGUI _text2;

        /// <summary>
        /// Receive the chest's item preview icons: the first half of the items goes left, the rest
        /// right.
        /// </summary>
        [SerializeField] private Transform _iconsLeftContainer;
        [SerializeField] private Transform _iconsRightContainer;

        /// <summary>
        /// Preview icons reused by index across Setup calls; a new one is created only when the
        /// chest has more items than this list holds.
        /// </summary>
        private List<QLItemIcon>              _icons = new List<QLItemIcon>();
        /// <summary>
        /// Main reward icon, created once by GetIcon and then reused.
        /// </summary>
        private                 QLItemIcon _itemIconBehaviour;
        /// <summary>
        /// True from the start of a non-animated purchase until two frames after the server reply;
        /// while set, stat and inventory events do not rebuild the buttons, so they stay disabled
        /// mid-purchase.
        /// </summary>
        private bool           _isBuyingItems;

        #region Properties

        private bool                 IsFreeEventChestAvailable => GameMaster.Hero.Stats.IsFreeEventChestAvailableForSubEventType(SubEventType);
        private bool                 IsForFree                 => GameMaster.Hero.Stats.IsEventChestForFree(SubEventType);
        /// <summary>
        /// Zero whenever the free chest is not available, so UpdateTimer only reads it after
        /// checking availability.
        /// </summary>
        private int                  GetTimerSecondsRemaining  => IsFreeEventChestAvailable == false ? 0 : GameMaster.Hero.Stats.GetFreeEventChestTime(SubEventType);
        /// <summary>
        /// Null until a sub event with a chest is set; most methods below return early on null.
        /// </summary>
        private Chest                ChestToBuy                => SubEvent != null ? SubEvent.Chest: null;

        #endregion

        protected override void Update()
        {
            base.Update();
            UpdateTimer();
        }

        /// <summary>
        /// Three states each frame: free chest unavailable hides both the timer and the for-free
        /// label; a countdown at or below zero shows the label and rebuilds the buttons, which
        /// repeats every frame while the draw stays free; otherwise the label is hidden and the
        /// timer shows the time left.
        /// </summary>
        private void UpdateTimer()
        {
            if (IsFreeEventChestAvailable == false)
            {
                _freeChestTimerParent.gameObject.Deactivate();
                _forFreeLabel.gameObject.Deactivate();
                return;
            }
            var time = GetTimerSecondsRemaining;
            if (time <= 0)
            {
                _freeChestTimerParent.gameObject.SetActive(false);
                _forFreeLabel        .gameObject.SetActive(true);
                SetupButtons();
                return;
            }
            _forFreeLabel        .gameObject.SetActive(false);
            _freeChestTimerParent.gameObject.SetActive(true);
            // Text is the localized prefix, a timer icon at size 16, then the remaining seconds
            // formatted with time symbols.
            _chestTimerLabel.text = Lexicon.GetByTextTag("T_EVENT_CHEST_GET_FREE_DRAW_IN") + " <size=16>" + QLTextIconGetter.GetIconString(QLTextIconType.Timer) + "</size> " + StringFormatter.TimeWithSymbols(time, false, false, false, false);
        }

        /// <summary>
        /// Same order as the other rebuild sites: ten-draw, single draw, then free draw.
        /// </summary>
        private void SetupButtons()
        {
            SetupBuy10Button();
            SetupBuyButton();
            SetupFreeButton();
        }

        protected override void Awake()
        {
            // Subscriptions are registered before the base Awake runs; only the stat and inventory
            // events are handled in OnGameEvent, NewChests is left to the base handler.
            ListenToEvents(
                GameEventType.HeroStatsChanged,
                GameEventType.HeroInventoryChanged,
                GameEventType.NewChests);
            
            base.Awake();
        }

        protected void Start()
        {
            // If SubEvent is not set by this point, ChestToBuy is null and SetupMainReward only
            // logs a warning.
            SetupMainReward();
        }

        /// <summary>
        /// Copies the chest's two custom texts, with null turned into empty; it also needs both
        /// icon containers assigned, otherwise the texts are left untouched.
        /// </summary>
        private void SetCustomTexts()
        {
            if (_iconsLeftContainer  == null || _iconsRightContainer == null || _text1 == null || _text2 == null || ChestToBuy == null)
            {
                return;
            }
            _text1.text = string.IsNullOrEmpty(ChestToBuy.Text1) ? string.Empty : ChestToBuy.Text1;
            _text2.text = string.IsNullOrEmpty(ChestToBuy.Text2) ? string.Empty : ChestToBuy.Text2;
        }

        private void SetChestIcons()
        {
            if (_iconsLeftContainer == null || _iconsRightContainer == null || ChestToBuy == null || ChestToBuy.Items == null || ChestToBuy.Items.Count == 0)
            {
                return;
            }
            List<GearItem> items = ChestToBuy.Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (_icons.Count <= i)
                {
                    // The split uses integer division: with 5 items, indexes 0 and 1 go left and 2
                    // to 4 go right.
                    _icons.Add(ResourceLoader.CreateIcon(i < items.Count/2 ? _iconsLeftContainer : _iconsRightContainer));
                }
                QLItemIcon.Config config = new QLItemIcon.Config();
                config.Item = items[i];
                config.IconSize = 77;
                // Clicking any preview icon opens the full possible rewards popup.
                config.OnItemSelected = (_) => ShowPossibleRewardsPopup();
                config.IconType = items[i].IsOrb ? IconType.Orb : IconType.Gear;
                // Hides the enhance, price, amount and level parts so only the item itself shows.
                config.ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level;
                _icons[i].Set(config);
            }
        }

        private void SetupMainReward()
        {
            Chest chest = ChestToBuy;
            if (chest == null)
            {
                Log.Message(MessageType.Warning, "Chest to buy is null cannot setup main reward");
                return;
            }
            // The preview request fills the cached chest contents that SetupMainRewardIcon reads,
            // so the icon is built only in its callback.
            GameMaster.Network.SendRequest(new ChestShopPreviewChestRequest(chest.ID), (req) =>
            {
                // The reply can arrive after this panel is destroyed; the callback then does
                // nothing.
                if (this == null || this.Destroyed())
                {
                    return;
                }
                SetupMainRewardIcon();
            }, false, false);
        }
        private void SetupMainRewardIcon()
        {
            Chest chest = ChestToBuy;
            if (chest == null)
            {
                return;
            }
            // Reads the contents cached by the preview request; only the first item becomes the
            // main reward.
            ChestContent content = GameMaster.World.ChestsContents.GetContentById(chest.ID);
            if (content == null)
            {
                Log.Message(MessageType.Warning, "Event Chest content is null.");
                return;
            }

            if (content.Items.Count == 0) 
                return;
            GearItem gear = content.Items[0];
            if (gear == null) 
                return;
            if (_iconParent == null)
                return;
            QLItemIcon icon = GetIcon();
            if (icon == null)
            {
                Log.Message(MessageType.Warning, "Cannot retrieve icon");
                return;
            }
            // Icon is sized to the parent's width and keeps its collider, with boost, enhance and
            // level hidden.
            icon.Set(new QLItemIcon.Config()
            {
                Item = gear,
                IconSize = (int) _iconParent.rect.width,
                ColliderEnabled = true,
                ShowBoost = false,
                ShowEnhance = false,
                ShowLevel = false
            });
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroInventoryChanged:
                    // Skipped during a purchase so that stat changes from spending do not
                    // re-enable the buttons before the reply arrives.
                    if (!_isBuyingItems)
                    {
                        SetupBuy10Button();
                        SetupBuyButton();
                        SetupFreeButton();
                    }
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        public override void Setup(SubEvent subEvent)
        {
            // base.Setup runs first because ChestToBuy reads the SubEvent it stores.
            base.Setup(subEvent);
            SetupBuy10Button();
            SetupBuyButton();
            SetupFreeButton();
            SetChestIcons();
            SetCustomTexts();
        }

        private void SetupFreeButton()
        {
            // The free button is shown only when a chest exists and the current draw is free; an
            // unassigned button is skipped.
            if (_freeCallButton == null)
                return;
            if (ChestToBuy == null || !IsForFree)
            {
                _freeCallButton.gameObject.SetActive(false);
                return;
            }
            _freeCallButton.gameObject.SetActive(true);
            _freeCallButton.IsEnabled = true;
            _freeCallButton.UpdateContent(Lexicon.GetByTextTag("T_EVENT_CHEST_DRAW_FREE"));
        }

        private void SetupBuyButton()
        {
            if (_buttonBuy == null)
                return;
            if (ChestToBuy == null)
            {
                _buttonBuy.IsEnabled = false;
                return;
            }
            // When the draw is free the paid single-draw button is hidden and SetupFreeButton
            // shows the free one in its place.
            if (IsForFree)
            {
                _buttonBuy.gameObject.SetActive(false);
                return;
            }
            _buttonBuy.IsEnabled = true;
            _buttonBuy.gameObject.SetActive(true);
            int amount = ChestToBuy.Price.Premium;
            _buttonBuy.UpdateContent(Lexicon.GetByTextTag("T_EVENT_CHEST_DRAW"), amount, QLTextIconType.Gems);
        }

        private void SetupBuy10Button()
        {
            if(_buttonBuyTen == null)
                return;
            if (ChestToBuy == null)
            {
                _buttonBuyTen.IsEnabled = false;
            }
            _buttonBuyTen.IsEnabled = true;
            // Ten-draw price is the chest's x10 premium price, or 0 without a chest.
            int amount = ChestToBuy != null ? ChestToBuy.Pricex10.Premium : 0;
            _buttonBuyTen.UpdateContent(Lexicon.GetByTextTag("T_EVENT_CHEST_DRAW_X10"), amount, QLTextIconType.Gems);
        }

        /// <summary>
        /// Ten draws: checks event activity, chest, inventory space and premium funds, spends the
        /// premium locally, raises ChestPurchased and sends the buy request; input stays blocked
        /// until the reply, and the buttons return through SetupButtonsAfterRequest.
        /// </summary>
        public void OnClickBuy10()
        {
            // With the EventChestCheck flag set, clicks on an inactive sub event are ignored; the
            // other buy handlers use the same gate.
            if (GameMaster.Flags.EventChestCheck && !SubEvent.IsActive())
            {
                return;
            }
            if (ChestToBuy == null)
            {
                return;
            }
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }
            int price = ChestToBuy.Pricex10.Premium;
            // Funds are checked as a currency built from zero and the x10 premium price; on
            // failure nothing is spent.
            if (!HeroActivity.HasEnoughMoney(new Currency(0, price), null, null, "event_chestx10"))
            {
                return;
            }
            // The flag and disabled buttons come before the local spend, so any stats event it
            // triggers leaves the buttons disabled.
            _isBuyingItems = true;
            if (_buttonBuyTen != null) _buttonBuyTen.IsEnabled = false;
            _buttonBuy.IsEnabled = false;
            _freeCallButton.IsEnabled = false;
            GameMaster.Hero.Stats.SpendPremium(price);
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Events.Rise(GameEventType.ChestPurchased);
            GameMaster.Network.SendRequest(new ChestShopBuy10Request(ChestToBuy.ID), (ChestShopBuy10Request request) =>
            {
                SetupButtonsAfterRequest();
                InputBlocker.EndBlocking(BlockGroup.Loading);
            });
            
        }

        /// <summary>
        /// Free draw: unlike the paid paths it spends nothing locally, and it sends the buy request
        /// with its free argument set to true.
        /// </summary>
        public void OnClickBuyForFree()
        {
            if (GameMaster.Flags.EventChestCheck && !SubEvent.IsActive())
            {
                return;
            }
            if (!IsForFree)
            {
                return;
            }
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }
            // Chests that can be animated go through the chest opening screen instead, which sends
            // its own request.
            if (ChestToBuy.IsAbleToBeAnimated())
            {
                AnimateChestAndBuy(true);
                return;
            }
            _isBuyingItems = true;
            _freeCallButton.IsEnabled = false;
            _buttonBuy.IsEnabled = false;
            if (_buttonBuyTen != null) _buttonBuyTen.IsEnabled = false;
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Events.Rise(GameEventType.ChestPurchased);
            GameMaster.Network.SendRequest(new ChestShopBuyRequest(ChestToBuy.ID, true, false), (request) =>
            {
                SetupButtonsAfterRequest();
                InputBlocker.EndBlocking(BlockGroup.Loading);
            });
        }

        /// <summary>
        /// Waits two frames before clearing _isBuyingItems and rebuilding the buttons, and skips
        /// both if the panel was destroyed meanwhile.
        /// </summary>
        private void SetupButtonsAfterRequest()
        {
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _isBuyingItems = false;
                SetupBuy10Button();
                SetupBuyButton();
                SetupFreeButton();
            }, this));
        }

        /// <summary>
        /// Disables the buttons and shows the chest opening screen; its first callback sends the
        /// buy request for the captured chest ID, the second returns to the event panel. This path
        /// neither sets _isBuyingItems nor blocks input.
        /// </summary>
        private void AnimateChestAndBuy(bool forFree)
        {
            _freeCallButton.IsEnabled = false;
            _buttonBuy.IsEnabled = false;
            if (_buttonBuyTen != null) _buttonBuyTen.IsEnabled = false;
            // ID is captured now so the later callback does not read ChestToBuy at that time.
            uint chestId = ChestToBuy.ID;
            GameMaster.Switcher.ShowChestOpening(ChestToBuy, () =>
            {
                GameMaster.Network.SendRequest(new ChestShopBuyRequest(chestId, forFree, false));
            }, () =>
            {
                GameMaster.Switcher.ShowEventPanel();
            });
        }

        public void OnClickBuy()
        {
            if (GameMaster.Flags.EventChestCheck && !SubEvent.IsActive())
            {
                return;
            }
            if (!CheckBeforOpeningChest())
            {
                return;
            }

            // On the animated path the price is spent right after the opening screen starts; on
            // the other path it is spent before the request is sent.
            if (ChestToBuy.IsAbleToBeAnimated())
            {
                AnimateChestAndBuy(false);
                GameMaster.Hero.Stats.SpendMoney(ChestToBuy.Price);
                return;
            }
            _isBuyingItems = true;
            _freeCallButton.IsEnabled = false;
            _buttonBuy.IsEnabled = false;
            if (_buttonBuyTen != null) _buttonBuyTen.IsEnabled = false;
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Hero.Stats.SpendMoney(ChestToBuy.Price);
            GameMaster.Events.Rise(GameEventType.ChestPurchased);
            GameMaster.Network.SendRequest(new ChestShopBuyRequest(ChestToBuy.ID), (request) =>
            {
                SetupButtonsAfterRequest();
                InputBlocker.EndBlocking(BlockGroup.Loading);
            });
        }

        /// <summary>
        /// Paid single draw needs a chest, inventory space and enough money for its price; any
        /// failing check returns false before anything is spent.
        /// </summary>
        private bool CheckBeforOpeningChest()
        {
            if (ChestToBuy == null)
            {
                return false;
            }
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return false;
            }
            if (!HeroActivity.HasEnoughMoney(ChestToBuy.Price, null, null, "event_chest"))
            {
                return false;
            }
            return true;
        }

        #region Icon

        /// <summary>
        /// Creates the main reward icon under _iconParent on the first call and caches it; when
        /// creation fails it logs an error and returns null, and nothing is cached, so a later call
        /// tries again.
        /// </summary>
        private QLItemIcon GetIcon()
        {
            if (_itemIconBehaviour != null)
            {
                return _itemIconBehaviour;
            }
            
            QLItemIcon icon = ResourceLoader.CreateIcon(_iconParent);
            if (icon == null)
            {
                Log.Message(MessageType.Error, "Spawned slot doesn't contain behaviour");
                return null;
            }
            _itemIconBehaviour = icon;
            return icon;
        }

        #endregion

        #region Possible rewards

        public void OnClickShowPossibleRewardsPopup()
        {
            ShowPossibleRewardsPopup();
        }

        /// <summary>
        /// Opens the rewards list popup with the chest's items and drop rates. Contents not yet
        /// cached are fetched with a preview request while input is blocked and the popup opens
        /// from its callback; empty contents open nothing.
        /// </summary>
        public void ShowPossibleRewardsPopup()
        {
            Chest chest = ChestToBuy;
            if (chest == null)
            {
                return;
            }
            ChestContent content = GameMaster.World.ChestsContents.GetContentById(chest.ID);
            if (content == null)
            {
                // we will try to fetch it
                InputBlocker.StartBlocking(BlockGroup.Loading);

                GameMaster.Network.SendRequest(new ChestShopPreviewChestRequest(chest.ID), (req) =>
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);

                    // Read again because the request has just filled the cache.
                    content = GameMaster.World.ChestsContents.GetContentById(chest.ID);
                    if (content == null || content.Items == null || content.Items.Count == 0)
                    {
                        Log.Message(MessageType.Warning, $"content of event chest is empty or null");
                        return;
                    }
                    PopupManager.Instance.ShowPopup(PopupType.RewardsListPopup, new QLPossibleRewardsPopupBehaviour.Config()
                    {
                        ItemsToDisplay = content.Items,
                        dropRates = chest.DropRates
                    });
                }, false, true);
                return;
            }
            if (content.Items == null || content.Items.Count == 0)
            {
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.RewardsListPopup, new QLPossibleRewardsPopupBehaviour.Config()
            {
                ItemsToDisplay = content.Items,
                dropRates = chest.DropRates
            });
            
        }

        #endregion
    }
}
