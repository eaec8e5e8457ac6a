/*
 * Parses a reward dictionary into RewardData: gold, premium currency, experience and their
 * bonuses, energy, stamina, VIP and top-up points, the taken flag, and a list of item rewards. One
 * Reward object is kept in TempObj and handed out until NotifyFinished clears it.
 */
using System.Collections.Generic;

namespace Questland
{
  public class RewardParser : Tornelia.Stone.Network.Parser<Reward, RewardData>
  {
    private const string TAG_ITEMS = "items";
    private const string TAG_PREMIUM = "premium";
    private const string TAG_EXPERIENCE = "exp";
    private const string TAG_EXPERIENCE_BONUS = "expbon";
    private const string TAG_ENERGY = "energy";
    private const string TAG_IS_REWARD_TAKEN = "taken";
    private const string TAG_GOLD = "gold";
    private const string TAG_GOLD_BONUS = "goldbon";
    private const string TAG_STAMINA = "stamina";

    private const string TAG_VIP_LEVEL = "vip2x";
    private const string TAG_VIP_POINTS = "vippts";
    private const string TAG_TOP_UP_POINTS = "toppts";

    private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

    public RewardParser() { }

    public override Reward GetTargetObject() { return TempObj ?? (TempObj = new Reward()); }

    public override void NotifyFinished() { TempObj = null; }

    protected override void ParseData(Dictionary<string, object> data, RewardData storage)
    {
      TryParseType(TAG_GOLD, data, ref storage.Gold);
      TryParseType(TAG_GOLD_BONUS, data, ref storage.GoldBonus);
      TryParseType(TAG_PREMIUM, data, ref storage.Premium);
      TryParseType(TAG_ENERGY, data, ref storage.Energy);
      TryParseType(TAG_EXPERIENCE, data, ref storage.Experience);
      TryParseType(TAG_EXPERIENCE_BONUS, data, ref storage.ExperienceBonus);
      TryParseBoolFromInt(TAG_IS_REWARD_TAKEN, data, ref storage.IsTaken);
      TryParseType(TAG_STAMINA, data, ref storage.BonusStamina);

      TryParseType(TAG_VIP_LEVEL, data, ref storage.VipLevelForRewardMultiplyTimes2);
      TryParseType(TAG_VIP_POINTS, data, ref storage.VipPoints);
      TryParseType(TAG_TOP_UP_POINTS, data, ref storage.TopUpPoints);

      // Items are cleared before the checks, so a missing or empty items list leaves the reward
      // with no items.
      storage.Items.Clear();

      List<object> itemData = ConvertToList(TAG_ITEMS, data);
      if (itemData == null || itemData.Count <= 0)
        return;

      // The first element selects the format: a list of lists means several items, so
      // [[...],[...]] gives two, while a flat list describes one item.
      if (itemData[0] is List<object>)
      {
        storage.Items.AddRange(_templateRewardParser.ParseMultipleItems(itemData, true));
      }
      else
      {
        var singleItem = _templateRewardParser.ParseToObject(itemData) as GearItem;

        // A single item is added only when it parsed to a GearItem that has data.
        if (singleItem != null
         && singleItem.Data != null)
        {
          storage.Items.Add(singleItem.Data);
        }
      }
    }
  }
}
