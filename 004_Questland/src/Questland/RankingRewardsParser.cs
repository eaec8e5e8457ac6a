/*
 * Rebuilds the ranking rewards table from a dictionary whose keys are ranking type codes and whose
 * values are lists of reward tiers, each parsed by RankingRewardParser.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Questland
{
  public class RankingRewardsParser : Tornelia.Stone.Network.Parser<RankingRewards, RankingRewardsData>
  {
    private readonly RankingRewardParser _rankingRewardParser = new RankingRewardParser();

    public RankingRewardsParser() { }

    public override RankingRewards GetTargetObject() { return GameMaster.World.Rankings.Rewards; }

    public override void NotifyFinished() { }

    protected override void ParseData(Dictionary<string, object> data, RankingRewardsData storage)
    {
      storage.RankingRewards.Clear();

      foreach (var rankingRewardsGenericData in data.Each())
      {
        // Keys whose value is not a list are skipped; for example, a payload with one list-valued
        // key and one number-valued key yields a single ranking type.
        List<object> rewards = ConvertToList(rankingRewardsGenericData.Key, data);
        if (rewards == null)
          continue;

        RankingType type = ServerDictionary.GetRankingType(rankingRewardsGenericData.Key);

        // Each key starts a fresh list, so if two keys map to the same RankingType, only the tiers
        // of the one iterated last remain.
        storage.RankingRewards[type] = new List<RankingRewardData>();

        for(int i = 0,n = rewards.Count; i < n; i++)
        {
          var rewardData = rewards[i] as Dictionary<string, object>;
          if(rewardData == null)
            continue;

          var ranking = _rankingRewardParser.ParseToObject(rewardData) as RankingReward;
          if(ranking != null)
            storage.RankingRewards[type].Add(ranking.Data);
        }
      }
    }
  }
}
