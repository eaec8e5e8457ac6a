/*
 * Builds quests from positional server lists, where index 0 is the quest id and each later index
 * fills one field of QuestData or its completion criterium. String codes are turned into enums
 * through ServerDictionary. The quest object is fetched from GameMaster.Quests by id before its
 * data is filled, and after parsing an event for new achievement quests is raised on the next
 * frame. Index 18 is not read.
 */
using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
  public class QuestParser : Parser<Quest, QuestData>
  {
    private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

    public QuestParser() { }

    public override void NotifyFinished() { GameMaster.Events.RiseNextFrame(GameEventType.NewAchievementQuests); }

    /// <summary>
    /// Returns null when index 0 cannot be parsed as an id, so a list without a readable id yields
    /// no quest.
    /// </summary>
    protected override Quest GetTargetObject(List<object> data)
    {
      uint id = 0;

      return TryParseFromList(0, data, ref id)
        ? GameMaster.Quests.GetQuest(id, true)
        : null;
    }

    protected override void ParseData(List<object> data, QuestData storage)
    {
      TryParseFromList(0, data, ref storage.Id);
      TryParseFromList(1, data, ref storage.Name);
      TryParseEnumFromList(2, data, ref storage.QuestType, ServerDictionary.GetQuestType);
      TryParseFromList(3, data, ref storage.Description);
      TryParseFromList(4, data, ref storage.ChainIndex);
      TryParseFromList(5, data, ref storage.Criterium.Description);
      TryParseFromList(6, data, ref storage.RequiredItemTplId);
      TryParseFromList(7, data, ref storage.Criterium.RequiredValue);
      TryParseEnumFromList(8, data, ref storage.Criterium.Place, ServerDictionary.GetPlace);
      TryParseFromList(9, data, ref storage.Criterium.BattleLocationId);
      TryParseFromList(10, data, ref storage.Criterium.StageNumber);
      TryParseEnumFromList(11, data, ref storage.Criterium.Difficulty, ServerDictionary.GetBattleDifficultyFromString);
      TryParseFromList(12, data, ref storage.RewardExperience);
      // Index 13 is itself a nested list describing the loot, handed whole to the template reward
      // parser.
      storage.RewardLoot = _templateRewardParser.ParseItem(ConvertToList(13, data));
      TryParseFromList(14, data, ref storage.RewardMoneyBasic);
      TryParseFromList(15, data, ref storage.RewardMoneyPremium);
      TryParseFromList(16, data, ref storage.RewardDailyPoints);
      TryParseEnumFromList(17, data, ref storage.Criterium.BattleLocation, ServerDictionary.BattleLocation);
      TryParseEnumFromList(19, data, ref storage.NPCKind, ServerDictionary.GetNPCType);
      TryParseEnumFromList(20, data, ref storage.NPCBackground, ServerDictionary.GetNPCBackground);
      TryParseFromList(21, data, ref storage.RewardItemUpgradeCurrency);

      // Index 22 is read twice: first as a string to decide HasEventTimer, then into EventTimer.
      // The flag is true only for a non-empty value that is not the text null in any letter case,
      // so "NULL" or an empty value gives false. If the first read fails, HasEventTimer keeps its
      // previous value.
      string eventTimerCandidate = null;
      if (TryParseFromList(22, data, ref eventTimerCandidate))
      { storage.HasEventTimer = string.IsNullOrEmpty(eventTimerCandidate) == false && eventTimerCandidate.ToLower() != "null"; }
      TryParseFromList(22, data, ref storage.EventTimer);
      TryParseFromList(23, data, ref storage.QuestLimit);
      TryParseEnumFromList(24, data, ref storage.Criterium.Slot, ServerDictionary.GearSlot);
      TryParseEnumFromList(25, data, ref storage.Criterium.Quality, ServerDictionary.GearItemQuality);
      TryParseEnumFromList(26, data, ref storage.Criterium.Group, ServerDictionary.ItemGroup);

      TryParseFromList(27, data, ref storage.Criterium.EmblemId);
    }

    protected override void ParseData(Dictionary<string, object> data, QuestData storage)
    {
    }

    protected override MultiDataContainer<Quest, QuestData> GetMultipleContainer() { return GameMaster.Quests; }
  }
}
