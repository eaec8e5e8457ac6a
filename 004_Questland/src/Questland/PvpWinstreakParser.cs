/*
 * Reads the current winstreak count and the list of winstreak opponents into the shared winstreak
 * object, parsing each opponent as a ranking position. Once parsing ends, NotifyFinished raises a
 * game event announcing new opponents.
 */
using System.Collections.Generic;

namespace Questland
{
  public class PvpWinstreakParser : Tornelia.Stone.Network.Parser<PvpWinstreak, PvpWinstreakData>
  {
    private const string TAG_WINSTREAK = "winstreak";
    private const string TAG_WINSTREAK_ENEMIES = "winstreak_enemies";

    private readonly RankingPositionParser _rankingPositionParser = new RankingPositionParser();

    public PvpWinstreakParser() { }

    public override PvpWinstreak GetTargetObject() { return GameMaster.World.Winstreak; }

    public override void NotifyFinished() { GameMaster.Events.Rise(GameEventType.NewWinstreakEnemies); }

    protected override void ParseData(Dictionary<string, object> data, PvpWinstreakData storage)
    {
      TryParseType(TAG_WINSTREAK, data, ref storage.Winstreak);
      List<object> listOfEnemies = ConvertToList(TAG_WINSTREAK_ENEMIES, data);
      if (listOfEnemies != null)
      {
        // The enemy list is cleared only inside ParseWinstreakEnemies, so a payload without
        // winstreak_enemies keeps the previous opponents.
        ParseWinstreakEnemies(listOfEnemies, storage);
      }
    }

    private void ParseWinstreakEnemies(List<object> listOfEnemies, PvpWinstreakData storage)
    {
      if (listOfEnemies == null || storage == null)
        return;

      storage.WinstreakEnemies.Clear();

      for (int i = 0; i < listOfEnemies.Count; i++)
      {
        Dictionary<string, object> enemyData = listOfEnemies[i] as Dictionary<string, object>;
        if (enemyData == null)
          continue;

        RankingPosition enemyRP = _rankingPositionParser.ParseToObject(enemyData) as RankingPosition;
        if (enemyRP == null)
          continue;

        // Positions come from the raw list index, so skipped entries leave gaps: if entry 1 is not
        // a dictionary, the kept enemies are numbered 1 and 3.
        enemyRP.Data.PositionFromServer = i + 1;

        storage.WinstreakEnemies.Add(enemyRP.Data);
      }
    }
  }
}
