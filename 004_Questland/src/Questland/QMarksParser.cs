/*
 * Parses one map mark from a dictionary into an entry of the world's mark container. It stores the
 * place name and description and maps the place name to a mark type.
 */
using System.Collections.Generic;

namespace Questland
{
  public class QmarksParser : Tornelia.Stone.Network.Parser<Qmark, QmarkData>
  {
    private const string TAG_DESCRIPTION = "desc";
    private const string TAG_PLACE = "place";

    public QmarksParser() { }

    public override void NotifyFinished() { }

    protected override Tornelia.Stone.Network.MultiDataContainer<Qmark, QmarkData> GetMultipleContainer() { return GameMaster.World.Qmarks;  }

    protected override void ParseData(Dictionary<string, object> data, QmarkData storage)
    {
      string placeName = string.Empty;
      TryParseType(TAG_PLACE, data, ref placeName);

      // Missing-data warnings are turned off only for this lookup and restored right after, so an
      // unmatched place name does not warn while other ServerDictionary lookups still do.
      ServerDictionary.WarnAboutMissingData = false;
      QmarkType placeType = ServerDictionary.GetQmarkType(placeName);
      ServerDictionary.WarnAboutMissingData = true;

      storage.Type = placeType;
      storage.Name = placeName;
      TryParseType(TAG_DESCRIPTION, data, ref storage.Description);
    }
  }
}
