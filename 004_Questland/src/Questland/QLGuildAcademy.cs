/*
 * Drives the guild academy panel. For the selected attribute it shows the current and next bonus
 * percentage, the attribute's guild level, the tribute reward, and the tribute slots for the next
 * level. Selection arrives as an OnSkillCardSelected event that carries the attribute string, and
 * OnEnable raises it for "damage" on the next frame so the panel opens on that attribute.
 * Hero-stat and guild updates re-raise the event for the current attribute and redraw. Bonuses and
 * guilds are resolved from Di through properties, and the hero's guild is cached after the first
 * non-null lookup.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
  public class QLGuildAcademy : ExtendedMonoBehaviour
  {
    [Header("Components")]
    [SerializeField]
    private TextMeshProUGUI _textCurrentStatValue;
    [SerializeField]
    private TextMeshProUGUI _textNextStatValue;
    [SerializeField]
    private TextMeshProUGUI _textStatLevel;
    [SerializeField]
    private TextMeshProUGUI _textStatName;
    [SerializeField]
    private TextMeshProUGUI _textTributeReward;
    [SerializeField]
    private TextMeshProUGUI _textTributeRewardValue;
    [SerializeField]
    private Transform _iconParent;
    [SerializeField]
    private QLGuildTributeAmountSlot[] _amountSlots;
    [SerializeField]
    private QLGuildTributeSlot[] _tributeSlots;
    [SerializeField]
    private ContentSizeFitter _contentSizeFitter;

    private QLItemIcon _rewardIcon;
    private GuildAcademyBonuses _bonuses;
    private Guilds _guilds;
    private Guild _guild;
    /// <summary>
    /// Last shown attribute; it stays null until the first selection event, so a stats or guild
    /// update before then passes null on.
    /// </summary>
    private string _currentAttribute;

    /// <summary>
    /// Calls TryResolve on every get and can still return null, which SetTributeSlots checks.
    /// </summary>
    private GuildAcademyBonuses Bonuses
    {
      get
      {
        Di.TryResolve(ref _bonuses);
        return _bonuses;
      }
    }

    private Guilds Guilds
    {
      get
      {
        Di.TryResolve(ref _guilds);
        return _guilds;
      }
    }

    private Guild Guild
    {
      get
      {
        // Only a non-null result is cached, so a missing guild is looked up again on each access.
        if (_guild == null)
        {
          _guild = Guilds.GetMyGuild();
        }
        return _guild;
      }
    }

    protected override void Awake()
    {
      ListenToEvents(
        GameEventType.OnSkillCardSelected,
        GameEventType.HeroStatsChanged,
        GameEventType.GuildsUpdated
      );
      // Without a guild it logs, leaves for the World screen and returns before base.Awake runs.
      if (Guild == null)
      {
        Log.Message(MessageType.Warning, " Can't get guild for hero with id: " + GameMaster.Hero.ID);
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
        return;
      }

      base.Awake();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
      switch (gameEvent.Type)
      {
      case GameEventType.OnSkillCardSelected:
        UpdateStats((string)gameEvent.Parameter);
        break;
      case GameEventType.HeroStatsChanged:
      case GameEventType.GuildsUpdated:
        // The re-raise lets other listeners, such as the icon slots, resync next frame, and it
        // makes this panel redraw once more then.
        GameMaster.Events.RiseNextFrame(GameEventType.OnSkillCardSelected, _currentAttribute);
        UpdateStats(_currentAttribute);
        break;
      }
     
      base.OnGameEvent(gameEvent);
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      GameMaster.Events.RiseNextFrame(GameEventType.OnSkillCardSelected, "damage");
    }

    private void UpdateStats(string attribute)
    {
      _currentAttribute = attribute;
      int level = Guild.GetAttributeLevel(attribute);
      // At level 3 the current value reads entry 2 and the next value reads entry 3; a null
      // current shows 0% and a null next shows the max text.
      GuildAcademyBonus current = Bonuses.Get(attribute, level - 1);
      GuildAcademyBonus next = Bonuses.Get(attribute, level);
      int reward = GameMaster.World.Config.GuildTributeCurrencyReward();
      _textStatName.text = Lexicon.GetGuildAttribute(attribute).ToUpperInvariant();
      _textStatLevel.text = Lexicon.GetByTextTag("I_HERO_CHOICE_LEVEL", level);
      _textCurrentStatValue.text = current != null ? "+" + current.Value + "%" : "0%";
      _textNextStatValue.text = next == null ? Lexicon.GetByTextTag("I_MAX") : ("+" + next.Value + "%");
      _textTributeReward.text = Lexicon.GetByTextTag("T_GUILD_TRIBUTE_GUILD_EXP_REWARD");
      _textTributeRewardValue.text = reward.ToString();
      SetAmounts();
      SetTributeSlots();
      SetRewardIcon();
    }

    private void SetRewardIcon()
    {
      // Builds a guild currency item with amount 0 purely for its icon, so the amount element is
      // removed.
      GearItem item = GearItem.CreateItem(GameMaster.World.Config.GuildCurrencyTplId, 0);
      if (_rewardIcon == null)
      {
        _rewardIcon = ResourceLoader.CreateIcon(_iconParent);
      }
      QLItemIcon.Config config = new QLItemIcon.Config
      {
        Item = item,
        ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
        IconSize = 30
      };
      _rewardIcon.Set(config);
    }

    private void SetAmounts()
    {
      // Uses the entry at the current level, the same one shown as the next bonus, so the amounts
      // are the requirements for the next upgrade; with no entry, every amount slot is hidden.
      GuildAcademyBonus bonus = Bonuses.Get(_currentAttribute, Guild.GetAttributeLevel(_currentAttribute));
      if (bonus == null)
      {
        for (int i = 0; i < _amountSlots.Length; i++)
        {
          _amountSlots[i].gameObject.ChangeActive(false);
        }
        return;
      }
      List<Tribute.TributeInfo> infoList = bonus.GetTributeInfo();
      for (int i = 0; i < infoList.Count; i++)
      {
        if (i >= _amountSlots.Length)
        {
          Log.Message(MessageType.Warning, "Incorrect amount of slots");
          continue;
        }
        // A requirement of 0 passes a null item; entries beyond the slot array are logged and
        // skipped.
        _amountSlots[i].Set(infoList[i].Required == 0 ? null : infoList[i].Item, true);
        // Slots from index 3 onward have their parent scaled to 0.9, and the first three stay at
        // full size.
        _amountSlots[i].transform.parent.localScale = i >= 3 ? new Vector3(0.9f, 0.9f, 0.9f) : Vector3.one;
      }
    }

    private void ActivateSlots(bool enable)
    {
      for (int i = 0; i < _tributeSlots.Length; i++)
      {
        _tributeSlots[i].gameObject.ChangeActive(enable);
      }
    }

    private void SetTributeSlots()
    {
      if (Bonuses == null || Guild == null) {
        ActivateSlots(false);
        Log.Message(MessageType.Warning, "Can't get required data from Di");
        return;
      }

      GuildAcademyBonus bonus = Bonuses.Get(_currentAttribute, Guild.GetAttributeLevel(_currentAttribute));
      if (bonus == null)
      {
        ActivateSlots(false);
        return;
      }
      List<Tribute.TributeInfo> infoList = bonus.GetTributeInfo();
      for (int i = 0; i < infoList.Count; i++)
      {
        if (i >= _tributeSlots.Length)
        {
          Log.Message(MessageType.Warning, "Incorrect amount of slots");
          continue;
        }
        Tribute.TributeInfo info = infoList[i];
        _tributeSlots[i].Set(info, Bonuses, bonus, Guild);
      }
      // Turning the fitter off and on again marks its layout for rebuild, so the container resizes
      // to the updated slots.
      _contentSizeFitter.enabled = false;
      _contentSizeFitter.enabled = true;
    }

    private void OnSkillCardSelected(string attribute)
    {
      UpdateStats(attribute);
    }
  }
}
