/*
 * Fills leaderboards in the world's ranking container. A dictionary payload picks its ranking by
 * the type field, and its ladder is parsed entry by entry through RankingPositionParser. The
 * public ParseRanking lets callers supply a bare ladder and a type instead. Both paths clear the
 * previous positions, stamp the update time and number entries by their list order.
 */
using System.Collections.Generic;

namespace Questland
{
  public class RankingsParser : Tornelia.Stone.Network.Parser<Ranking, RankingData>
  {
    private const string TAG_KIND = "type";
    private const string TAG_LADDER = "ladder";

    private readonly RankingPositionParser _rankingPositionParser = new RankingPositionParser();

    public RankingsParser() { }

    protected override Tornelia.Stone.Network.MultiDataContainer<Ranking, RankingData> GetMultipleContainer() { return GameMaster.World.Rankings; }

    protected override Ranking GetTargetObject(Dictionary<string, object> data)
    {
      string parsedType = string.Empty;
      TryParseType(TAG_KIND, data, ref parsedType);

      RankingType type = ServerDictionary.GetRankingType(parsedType);

      return GameMaster.World.Rankings.GetRankingByType(type);
    }

    public override void NotifyFinished() { }

    protected override void ParseData(Dictionary<string, object> data, RankingData storage)
    {
      if (data == null || storage == null) return;
      TryParseEnum(TAG_KIND, data, ref storage.Type, ServerDictionary.GetRankingType);
      storage.RankingPositions.Clear();
      // The timestamp and the cleared list are set even when the ladder is missing, leaving an
      // empty ranking marked as freshly updated.
      storage.UpdateTimeStamp = Timer.Timestamp();

      List<object> rankingPositions = ConvertToList(TAG_LADDER, data);
      if(rankingPositions == null)
        return;

      ParseRanking(rankingPositions, storage);
    }

    public void ParseRanking(List<object> rankingPositions, RankingType type)
    {
      // Reuses the existing ranking of this type or creates one, then registers it with the
      // container after filling.
      Ranking rankingObject = GameMaster.World.Rankings.GetRankingByType(type) 
        ?? Ranking.Create<Ranking>(new RankingData { Type = type });

      rankingObject.Data.RankingPositions.Clear();
      ParseRanking(rankingPositions, rankingObject.Data);
      GameMaster.World.Rankings.AddObject(rankingObject);
    }

    private void ParseRanking(List<object> rankingPositions, RankingData storage)
    {
      storage.UpdateTimeStamp = Timer.Timestamp();

      for (int i = 0, n = rankingPositions.Count; i < n; i++)
      {
        Dictionary<string, object> positionData = rankingPositions[i] as Dictionary<string, object>;
        if (positionData == null)
          continue;

        RankingPosition rankingPosition = _rankingPositionParser.ParseToObject(positionData) as RankingPosition;
        if (rankingPosition == null)
          continue;

        RankingPositionData data = rankingPosition.Data;
        data.RankingType = storage.Type;
        // This overwrites any position RankingPositionParser read from a score list, so ladder
        // order decides the position and skipped entries leave gaps. RankingType is copied from
        // storage, so storage.Type must already be set.
        data.PositionFromServer = i + 1;
        storage.RankingPositions.Add(data);
      }
    }
  }
}
