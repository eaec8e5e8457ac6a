/*
 * Chooses and runs the spin panel's behaviour for each spin type. A factory maps each spin type to
 * a tavern, event or jungle strategy, and callers then ask that strategy how to set up buttons and
 * labels and what to do at each spin stage. The base class supplies defaults that hide most
 * buttons and show the free-spin button only while free spins remain. On every path that sends a
 * spin purchase request, local counters or currency are updated first, then the constructor
 * callback runs, then the request goes out.
 */
using System;
using Questland;
using TMPro;
using UnityEngine;

public abstract class SpinStrategyBase
{
    /// <summary>
    /// Callback run just before each spin request is sent; it may be null, in which case it is
    /// skipped.
    /// </summary>
    private readonly Action _beforeSpinRequest;

    public SpinStrategyBase(Action beforeSpinRequest)
    {
        _beforeSpinRequest = beforeSpinRequest;
    }

    protected void BeforeRequest()
    {
        if (_beforeSpinRequest != null)
            _beforeSpinRequest();
    }

    /// <summary>
    /// Normal, Unknown and any unlisted type fall back to the tavern strategy; plain Event uses the
    /// constructor that sets no subevent.
    /// </summary>
    public static SpinStrategyBase ObtainStrategyForSpinType(SpinType spinType, Action beforeRequest)
    {
        switch (spinType)
        {
            case SpinType.Event:
                return new EventSpinStrategy(beforeRequest);
            case SpinType.Event1:
                return new EventSpinStrategy(SubeventType.Spin1, beforeRequest);
            case SpinType.Event2:
                return new EventSpinStrategy(SubeventType.Spin2, beforeRequest);
            case SpinType.Event3:
                return new EventSpinStrategy(SubeventType.Spin3, beforeRequest);
            case SpinType.Event4:
                return new EventSpinStrategy(SubeventType.Spin4, beforeRequest);
            case SpinType.Event5:
                return new EventSpinStrategy(SubeventType.Spin5, beforeRequest);
            case SpinType.Jungle:
                return new JungleSpinStrategy(beforeRequest);
            case SpinType.Normal:
            case SpinType.Unknown:
            default:
                return new TavernSpinStrategy(beforeRequest);
        }
    }

    /// <summary>
    /// The event and jungle strategies override this to false.
    /// </summary>
    public virtual bool CanPerformUpdate
    {
        get { return true; }
    }

    public virtual int GetFreeSpins
    {
        get { return 0; }
    }

    public virtual bool IsForTokens { get { return false; } }

    public virtual bool IsAbleToSpinForGems { get { return false; } }

    /// <summary>
    /// Stops the looping spin sound and releases the event block and the input blocker.
    /// </summary>
    public virtual void OnSpinPanelDisable()
    {
        Audio.StopSound("spin_loop");
        GameMaster.Events.Unblock();
        UUIBlocker.Enable(UUIBlockerType.Input, false);
    }

    public virtual void BeforeStartSpinning()
    {
    }

    public virtual bool SetupTokensAmount(TextMeshProUGUI targetLabel)
    {
        return false;
    }

    /// <summary>
    /// Always enables the button but shows it only while free spins remain; the return value
    /// reports that same condition.
    /// </summary>
    public virtual bool SetupForFreeSpinButton(QLButtonLoader button)
    {
        button.IsEnabled = true;
        button.gameObject.SetActive(GetFreeSpins > 0);

        button.UpdateContent(Lexicon.Get(LexiconTags.B_SPIN_PANEL_FREE_SPIN));

        return GetFreeSpins > 0;
    }

    public virtual bool SetupForGemsSpinButton(QLButtonLoader button)
    {
        return false;
    }

    public virtual bool SetupForTokensButton(QLButtonLoader button)
    {
        return false;
    }

    public virtual bool SetupX10Button(QLButtonLoader button)
    {
        return false;
    }

    public virtual bool SetupForWatchAdsButton(QLButtonLoader button)
    {
        return false;
    }

    public virtual bool SetupLimitReachedLabel(TextMeshProUGUI label)
    {
        return false;
    }

    public virtual void AfterStartSpinning()
    {
    }

    public virtual void BeforeAnimationEnd()
    {
    }

    public virtual bool SpinForMoney(Currency spinPrice)
    {
        return false;
    }

    public virtual bool HandleClickForTokenButton()
    {
        return false;
    }

    public virtual void UpdateStrategy()
    {
    }

    class TavernSpinStrategy : SpinStrategyBase
    {
        public TavernSpinStrategy(Action beforeSpinRequest)
            : base(beforeSpinRequest)
        {
        }

        public override int GetFreeSpins
        {
            get { return GameMaster.Hero.Stats.FreeNormalSpins; }
        }

        public override bool IsAbleToSpinForGems
        {
            get { return GameMaster.Hero.Stats.PremiumNormalSpins > 0; }
        }

        /// <summary>
        /// Number of usable spin-token items in the hero's gear.
        /// </summary>
        int SpinTokensCount
        {
            get { return GameMaster.Hero.Gear.GetUsableItemCount(GearItem.ItemEffect.SpinToken); }
        }

        public override bool IsForTokens
        {
            get { return SpinTokensCount > 0; }
        }

        public override bool SetupTokensAmount(TextMeshProUGUI targetLabel)
        {
            // A null label leaves nothing to fill, so false is returned.
            if (targetLabel == null)
                return false;

            targetLabel.text = Lexicon.Get(LexiconTags.I_SPIN_PANEL_SPIN_TOKENS) + " <size=26>" +
                               QLTextIconGetter.GetIconString(QLTextIconType.SpinToken) + " " + SpinTokensCount + "</size>";

            return true;
        }

        public override bool SetupForTokensButton(QLButtonLoader button)
        {
            button.UpdateContent(Lexicon.GetByTextTag("B_SPIN_PANEL_SPIN"), 1, QLTextIconType.SpinToken);
            button.IsEnabled = IsForTokens;

            // Tokens are offered only when no free spin is left, so free spins are used up first.
            return GetFreeSpins <= 0 && IsForTokens;
        }

        public override bool SetupX10Button(QLButtonLoader button)
        {
            // Clamps the shown count to 2–10: 1 token shows 2 with the button disabled, 7 shows 7,
            // and 25 shows 10.
            var value = Mathf.Max(2, Mathf.Min(10, SpinTokensCount));

            button.UpdateContent(Lexicon.Get(LexiconTags.B_SPIN_PANEL_SPINx10, value), value, QLTextIconType.SpinToken);
            button.IsEnabled = SpinTokensCount > 1;

            return true;
        }

        public override void AfterStartSpinning()
        {
            // The free-spin counter is lowered locally before the request is sent.
            --GameMaster.Hero.Data.FreeNormalSpins;
            BeforeRequest();
            GameMaster.Network.SendRequest(new SpinBuyRequest(false));
        }

        public override void BeforeStartSpinning()
        {
        }

        public override bool HandleClickForTokenButton()
        {
            // When the inventory check fails, false is returned and no token is spent; otherwise
            // one token is used before the request.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
                return false;

            GameMaster.Hero.Gear.SpendUsableItemFromInventory(1, 0, GearItem.ItemEffect.SpinToken);
            BeforeRequest();
            GameMaster.Network.SendRequest(new SpinBuyRequest(false));

            return true;
        }

        public override bool SpinForMoney(Currency spinPrice)
        {
            // With a zero price a warning is logged, nothing is spent or sent, and true is still
            // returned; false comes only from a failed money check.
            if (spinPrice.Premium == 0 && spinPrice.Basic == 0)
            {
                Log.Message(MessageType.Warning, "Spin price premium/gold equal zero - wrong set from server");
            }
            else
            {
                if (!HeroActivity.HasEnoughMoney(spinPrice, null, null, "buy_tavern_spin"))
                    return false;

                // Money is spent and the paid-spin counter is lowered locally before the request
                // goes out.
                GameMaster.World.Hero.Stats.SpendMoney(spinPrice);

                --GameMaster.Hero.Data.PremiumNormalSpins;

                BeforeRequest();
                GameMaster.Network.SendRequest(new SpinBuyRequest(false));
            }

            return true;
        }
    }

    class EventSpinStrategy : SpinStrategyBase
    {
        /// <summary>
        /// Left unset by the callback-only constructor. When it equals SubeventType.None, the
        /// event-wide counter and request are used; otherwise the per-subevent ones are used.
        /// </summary>
        readonly SubeventType _subeventType;

        public EventSpinStrategy(SubeventType spin, Action beforeRequest)
            : base(beforeRequest)
        {
            _subeventType = spin;
        }

        public EventSpinStrategy(Action beforeRequest)
            : base(beforeRequest)
        {
        }

        public override int GetFreeSpins
        {
            get
            {
                if (_subeventType == SubeventType.None)
                    return GameMaster.Hero.Stats.FreeEventSpins;

                return GameMaster.Hero.Stats.GetFreeEventSpinsForSubEventType(_subeventType);
            }
        }

        public override bool CanPerformUpdate
        {
            get { return false; }
        }

        public override bool IsAbleToSpinForGems
        {
            get { return true; }
        }

        /// <summary>
        /// Also releases the scrolling block raised in BeforeStartSpinning, so closing the panel
        /// mid-spin does not leave scrolling blocked.
        /// </summary>
        public override void OnSpinPanelDisable()
        {
            base.OnSpinPanelDisable();

            GameMaster.Events.Rise(GameEventType.BlockEventsScrolling, false);
        }

        public override void AfterStartSpinning()
        {
            if (_subeventType == SubeventType.None)
            {
                --GameMaster.Hero.Data.FreeEventSpins;
                BeforeRequest();
                GameMaster.Network.SendRequest(new SpinEventBuyRequest());
            }
            else
            {
                // Reads the per-subevent count, lowers it and writes it back into the hero's data
                // dictionary, so 3 free spins become 2.
                var value = GameMaster.Hero.Stats.GetFreeEventSpinsForSubEventType(_subeventType);
                --value;

                GameMaster.Hero.Data.FreeEventSpinsAmount[_subeventType] = value;
                BeforeRequest();
                GameMaster.Network.SendRequest(new SpinEventBuyRequestNew(_subeventType));
            }
        }

        public override void BeforeStartSpinning()
        {
            GameMaster.Events.Rise(GameEventType.BlockEventsScrolling, true);
        }
        
        public override void BeforeAnimationEnd()
        {
            // Releases the scrolling block before the animation ends.
            GameMaster.Events.Rise(GameEventType.BlockEventsScrolling, false);
        }

        public override bool SpinForMoney(Currency spinPrice)
        {
            // Unlike the tavern path, a zero price returns false. Paid event spins change no
            // free-spin counter.
            if (spinPrice.Premium == 0 && spinPrice.Basic == 0)
            {
                Log.Message(MessageType.Warning, "Spin price premium/gold equal zero - wrong set from server");
                return false;
            }

            if (!HeroActivity.HasEnoughMoney(spinPrice, null, null, "buy_event_spin"))
                return false;
                
            GameMaster.World.Hero.Stats.SpendMoney(spinPrice);

            if (_subeventType == SubeventType.None)
            {
                BeforeRequest();
                GameMaster.Network.SendRequest(new SpinEventBuyRequest());
            }
            else
            {
                BeforeRequest();
                GameMaster.Network.SendRequest(new SpinEventBuyRequestNew(_subeventType));
            }

            return true;
        }
    }

    class JungleSpinStrategy : SpinStrategyBase
    {
        const string L_DAILY_LIMIT_REACHED = "L_JUNGLESPIN_DAILY_LIMIT";
        const string L_JUNGLE_SPIN_DAILY_LIMIT = "L_JUNGLESPIN_NEXT_SPIN_AVAILABLE";
        /// <summary>
        /// Rich-text sprite markup placed in front of the countdown.
        /// </summary>
        const string TEXT_TIME_ICON = "<sprite=\"text_icons\" index=\"8\" color=#FFD452FF>";

        /// <summary>
        /// Stored by SetupLimitReachedLabel so that UpdateStrategy can rewrite it; it stays null
        /// until that call.
        /// </summary>
        TextMeshProUGUI bottomLabel;

        public JungleSpinStrategy(Action beforeSpinRequest) : base(beforeSpinRequest)
        {
        }

        public override bool CanPerformUpdate
        {
            get { return false; }
        }

        public override void UpdateStrategy()
        {
            // Once ads watched reach the configured limit, for example 3 of 3, the label shows the
            // time left until the daily features reset.
            if (bottomLabel != null && GameMaster.World.Config.WatchAdsSpinLimit <= GameMaster.Hero.Stats.SpinWatchAdsTaken)
            {
                var secLeft = Timer.GetSecondsLeft(TimerType.DailyFeaturesReset);
                bottomLabel.text = Lexicon.GetByTextTag(L_JUNGLE_SPIN_DAILY_LIMIT, TEXT_TIME_ICON + StringFormatter.TimeWithSymbols(secLeft));
            }
        }

        public override bool SetupForWatchAdsButton(QLButtonLoader button)
        {
            // The button stays visible but is disabled once ads watched reach the limit.
            var buttonStatus = GameMaster.World.Config.WatchAdsSpinLimit > GameMaster.Hero.Stats.SpinWatchAdsTaken;
            button.IsEnabled = buttonStatus;

            button.UpdateContent(Lexicon.GetByTextTag("B_SPIN_PANEL_SPIN"), null, QLTextIconType.Play);

            return true;
        }

        public override bool SetupLimitReachedLabel(TextMeshProUGUI label)
        {
            bottomLabel = label;

            // Below the limit, the label shows the limit value; at or above it, the text is left
            // for UpdateStrategy to fill.
            if (GameMaster.World.Config.WatchAdsSpinLimit > GameMaster.Hero.Stats.SpinWatchAdsTaken)
            {
                label.text = Lexicon.GetByTextTag(L_DAILY_LIMIT_REACHED, GameMaster.World.Config.WatchAdsSpinLimit);
            }

            return true;
        }

        public override bool SetupForFreeSpinButton(QLButtonLoader button)
        {
            // Jungle spins never show the free-spin button.
            return false;
        }
    }
}
