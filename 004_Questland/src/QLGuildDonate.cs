/*
 * Runs the guild donation screen, which shows one reward slot per guild treasure, the hero's gold
 * and gem counters and a countdown text, and routes the exit button. Awake subscribes to hero-stat
 * and guild updates and resolves the treasures source. Enabling the component, and each of those
 * events, rebuilds the slots and refreshes the currency counters. Slots are made from a prefab on
 * first need and kept in a list, so later refreshes reuse them. Update runs every frame and fills
 * the timer text only while the daily reset is still counting down and the donate timer has run
 * out.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using StringFormatter = Questland.StringFormatter;

public class QLGuildDonate : Questland.ExtendedMonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI _textTimer;
  [SerializeField]
  private Questland.QLCurrencyCounter _goldCounter;
  [SerializeField]
  private Questland.QLCurrencyCounter _gemsCounter;
  [SerializeField]
  private Questland.ShowPerksBehaviour _perkBehaviour;
  [SerializeField]
  private Transform _slotsParent;
  [SerializeField]
  private QLGuildDonateRewardSlot _slotPrefab;

  private Questland.GuildTreasures _treasures;
  /// <summary>
  /// Pooled slot instances where index i shows treasure i; this code only adds to the list.
  /// </summary>
  private List<QLGuildDonateRewardSlot> _slots = new List<QLGuildDonateRewardSlot>();

  protected override void Awake()
  {
    ListenToEvents(
      Questland.GameEventType.HeroStatsChanged,
      Questland.GameEventType.GuildsUpdated
    );
    Questland.Di.TryResolve(ref _treasures);
    base.Awake();
  }

  protected override void OnGameEvent(Questland.GameEvent gameEvent)
  {
    if (gameEvent.Type == Questland.GameEventType.HeroStatsChanged
      || gameEvent.Type == Questland.GameEventType.GuildsUpdated)
    {
      SetRewardSlots();
      // Passes false as the instant flag, while OnEnable passes true.
      SetCurrency(false);
      _perkBehaviour.Refresh();
    }
    
    base.OnGameEvent(gameEvent);
  }

  protected override void OnEnable()
  {
    SetRewardSlots();
    SetCurrency(true);
    base.OnEnable();
  }

  private void Update()
  {
    // Example: daily 3600 and donateTimer 0 shows the localized text with 3600 seconds formatted;
    // donateTimer 120, or daily 0, clears the text.
    int daily = Questland.Timer.GetSecondsLeft(Questland.TimerType.DailyFeaturesReset);
    int donateTimer = Questland.Timer.GetSecondsLeft(Questland.TimerType.GuildTimeToDonateIn);
    if (daily > 0
      && donateTimer <= 0)
    {
      _textTimer.text = Questland.Lexicon.GetByTextTag(
        "T_GUILD_DONATE_TIMER",
        StringFormatter.TimeWithSymbols(daily)
      );
      return;
    }
    _textTimer.text = string.Empty;
  }

  private void SetCurrency(bool instant)
  {
    int gold = Questland.GameMaster.Hero.Stats.Money.Basic;
    int gems = Questland.GameMaster.Hero.Stats.Money.Premium;
    _goldCounter.CurrencyUpdate(gold, instant);
    _gemsCounter.CurrencyUpdate(gems, instant);
  }

  private void SetRewardSlots()
  {
    List<Questland.GuildTreasure> treasures = _treasures.GetAll();
    // Slots past treasures.Count are not touched here, so if the list shrinks they stay active
    // with their old data.
    for (int i = 0; i < treasures.Count; i++)
    {
      QLGuildDonateRewardSlot slot = GetSlot(i);
      slot.Set(treasures[i]);
      slot.gameObject.ChangeActive(true);
    }
  }

  private QLGuildDonateRewardSlot GetSlot(int index)
  {
    // Indices arrive in ascending order from 0, so Count <= index means Count == index and one Add
    // makes the index valid; for example, Count 2 and index 2 adds slots[2].
    if (_slots.Count <= index)
    {
      _slots.Add(CreateSlot(_slotsParent));
    }
    return _slots[index];
  }

  private QLGuildDonateRewardSlot CreateSlot(Transform parent)
  {
    // The false argument keeps the prefab's local layout relative to the new parent instead of its
    // world position.
    return Instantiate(_slotPrefab, parent, false);
  }

  public void OnClickExit()
  {
    // A GuildID above 0 counts as having a guild; 0 or below goes to the city screen.
    bool hasGuild = Questland.GameMaster.Hero.Stats.GuildID > 0;
    if (hasGuild)
    {
      Questland.GameMaster.Switcher.ShowScreen(Questland.SceneSwitcher.GameplayScreen.Guild, null);
    }
    else
    {
      Questland.GameMaster.Switcher.ShowScreen(Questland.SceneSwitcher.GameplayScreen.City, null);
    }
  }
}
