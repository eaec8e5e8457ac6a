/*
 * Parses one ranking reward tier: the first and last rewarded positions, plus the reward for
 * places in that range, read through the reward parser from the nested rewards dictionary.
 */
using System.Collections.Generic;

namespace Questland
{
  public class RankingRewardParser : Tornelia.Stone.Network.Parser<RankingReward, RankingRewardData>
  {
    private const string TAG_MIN_POS = "pos_min";
    private const string TAG_MAX_POS = "pos_max";
    private const string TAG_REWARDS = "rewards";
    private readonly RewardParser _rewardsParser = new RewardParser();

    public RankingRewardParser() { }

    public override void NotifyFinished() { }

    protected override void ParseData(Dictionary<string, object> data, RankingRewardData storage)
    {
      TryParseType(TAG_MIN_POS, data, ref storage.FirstRewardedPosition);
      TryParseType(TAG_MAX_POS, data, ref storage.LastRewardedPosition);

      Dictionary<string, object> rewardData = ConvertToDict(TAG_REWARDS, data);
      // Without a rewards dictionary the position range is still stored, and Reward keeps whatever
      // it held before.
      if (rewardData == null)
        return;

      Reward parsedReward = _rewardsParser.ParseToObject(rewardData) as Reward;
      if (parsedReward != null)
        storage.Reward = parsedReward.Data;
    }
  }
}
