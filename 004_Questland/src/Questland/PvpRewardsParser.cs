/*
 * Fills the shared PVP rewards object with three reward tables read from one server dictionary:
 * per-league rewards grouped by league number, a flat list of winstreak rewards, and one
 * advancement reward per league. Each entry goes through its own sub-parser, and only the parsed
 * Data is stored. All three collections are cleared before reading, so a section missing from the
 * payload ends up empty rather than keeping old values. Entries that are not dictionaries, or that
 * the sub-parser cannot turn into an object, are skipped.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Questland
{
  public class PvpRewardsParser : Tornelia.Stone.Network.Parser<PvpRewards, PvpRewardsData>
  {
    /// <summary>
    /// The top-level "league" key holds the list of league rewards. TAG_LEAGUE below uses the same
    /// text but is read inside each league_advance entry, where it holds a number.
    /// </summary>
    private const string TAG_LEAGUE_REWARDS = "league";
    private const string TAG_WINSTREAK_REWARDS = "winstreak";
    private const string TAG_LEAGUE_ADVANCE = "league_advance";

    private const string TAG_LEAGUE = "league";
    private const string TAG_REWARDS = "rewards";
    private readonly PvpRewardParser _pvpRewardParser = new PvpRewardParser();
    private readonly WinstreakRewardParser _winstreakRewardParser = new WinstreakRewardParser();
    private readonly RewardParser _rewardsParser = new RewardParser();

    public PvpRewardsParser() { }

    public override void NotifyFinished() { }

    public override PvpRewards GetTargetObject() { return GameMaster.World.PvpRewards; }

    protected override void ParseData(Dictionary<string, object> data, PvpRewardsData storage)
    {
      storage.LeagueRewards.Clear();
      storage.WinstreakRewards.Clear();
      storage.LeagueAdvanceRewards.Clear();

      List<object> listOfLeagueRewards = ConvertToList(TAG_LEAGUE_REWARDS, data);
      if (listOfLeagueRewards != null)
      {
        foreach (object rewardObjectData in listOfLeagueRewards.Each())
        {
          Dictionary<string, object> rewardData = rewardObjectData as Dictionary<string, object>;
          if (rewardData == null)
            continue;

          PvpReward reward = _pvpRewardParser.ParseToObject(rewardData) as PvpReward;
          if (reward == null)
            continue;

          // Rewards are grouped by LeagueNumber, and a league's list is created the first time
          // that league appears; for example, three entries for league 2 and one for league 5 give
          // two keys holding three rewards and one.
          List<PvpRewardData> rewardsForLeague;
          if (!storage.LeagueRewards.TryGetValue(reward.LeagueNumber, out rewardsForLeague))
          {
            rewardsForLeague = new List<PvpRewardData>();
            storage.LeagueRewards[reward.LeagueNumber] = rewardsForLeague;
          }

          rewardsForLeague.Add(reward.Data);
        }
      }

      List<object> listOfWinstreakRewards = ConvertToList(TAG_WINSTREAK_REWARDS, data);
      if (listOfWinstreakRewards != null)
      {
        foreach (object rewardObjectData in listOfWinstreakRewards.Each())
        {
          Dictionary<string, object> rewardData = rewardObjectData as Dictionary<string, object>;
          if (rewardData == null)
            continue;

          WinstreakReward reward = _winstreakRewardParser.ParseToObject(rewardData) as WinstreakReward;
          if (reward == null)
            continue;

          storage.WinstreakRewards.Add(reward.Data);
        }
      }

      List<object> listOfLeagueAdvanceRewards = ConvertToList(TAG_LEAGUE_ADVANCE, data);
      if (listOfLeagueAdvanceRewards != null)
      {
        for (int i = 0; i < listOfLeagueAdvanceRewards.Count; ++i)
        {
          Dictionary<string, object> leagueAdvanceData = listOfLeagueAdvanceRewards[i] as Dictionary<string, object>;
          if(leagueAdvanceData == null)
            continue;

          // A missing or unparsable league key leaves the entry under league 0.
          int league = 0;
          TryParseType(TAG_LEAGUE, leagueAdvanceData, ref league);

          object leagueRewardCandidate;
          if (leagueAdvanceData.TryGetValue(TAG_REWARDS, out leagueRewardCandidate))
          {
            Dictionary<string, object> rewardData = leagueRewardCandidate as Dictionary<string, object>;
            if (rewardData != null)
            {
              Reward leagueReward = _rewardsParser.ParseToObject(rewardData) as Reward;
              if (leagueReward != null)
              {
                // The indexer assignment means a later entry for the same league replaces an
                // earlier one instead of throwing.
                storage.LeagueAdvanceRewards[league] = leagueReward.Data;
              }
            }
          }
        }
      }
    }
  }
}
