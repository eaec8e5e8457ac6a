/*
 * Parses one leaderboard entry. Ranking-specific values (hero id, power trial result, guild
 * shortcut, position, score and equipped items) go into the RankingPositionData. Hero values
 * (level, name, power, appearance and stats) are written straight into the HeroData held by the
 * world's hero profiles. If no profile exists for the hero id, a partial one is created and
 * registered first, so there is always a HeroData to write into. The body list is mapped by
 * position to appearance elements and colours.
 */
using System.Collections.Generic;

namespace Questland
{
  public class RankingPositionParser : Tornelia.Stone.Network.Parser<RankingPosition, RankingPositionData>
  {
    private const string TAG_HERO_ID = "hero_id";
    private const string TAG_HERO_LEVEL = "level";
    private const string TAG_PTRIAL = "ptrial";
    private const string TAG_POWER = "power";
    private const string TAG_SCORE = "score";
    private const string TAG_HERO_NAME = "name";
    private const string TAG_HERO_BODY = "body";
    private const string TAG_HERO_ITEMS = "onbody_items";
    private const string TAG_ATT = "attr";
    private const string TAG_DMG = "dmg";
    private const string TAG_HP = "hp";
    private const string TAG_DEF = "def";
    private const string TAG_MAG = "mag";
    private const string TAG_GUILD_SHORTCUT = "guild_sname";

    /// <summary>
    /// Body list positions 0 to 7 map to these elements, 8 and 9 are the skin and hair colours, and
    /// any later position is ignored.
    /// </summary>
    private static readonly Dictionary<int, HeroBody.Element> IndexToBodyElement = new Dictionary<int, HeroBody.Element>()
    {
      { 0, HeroBody.Element.Hair },
      { 1, HeroBody.Element.Eyes },
      { 2, HeroBody.Element.Eyebrows },
      { 3, HeroBody.Element.Mouth },
      { 4, HeroBody.Element.FaceSpecial },
      { 5, HeroBody.Element.FacialHair },
      { 6, HeroBody.Element.Ears },
      { 7, HeroBody.Element.Nose },
    };

    private const int SKIN_COLOR_INDEX = 8;
    private const int HAIR_COLOR_INDEX = 9;

    private readonly UserItemParser _itemParser = new UserItemParser();

    public RankingPositionParser() { }

    public override void NotifyFinished() { }

    protected override void ParseData(Dictionary<string, object> data, RankingPositionData storage)
    {
      TryParseType(TAG_HERO_ID, data, ref storage.HeroId);
      TryParseType(TAG_PTRIAL, data, ref storage.PowerTrialResult);
      TryParseType(TAG_GUILD_SHORTCUT, data, ref storage.GuildShortcut);

      // HeroId must be parsed before this call because the profile is looked up by it.
      HeroData heroData = GetPotentialHeroData(storage.HeroId);

      // The score arrives either as a list of [position, score] or as a single value holding only
      // the score; in the single-value case PositionFromServer is not touched.
      List<object> scoreArray = ConvertToList(TAG_SCORE, data);
      if (scoreArray != null)
      {
        TryParseFromList(0, scoreArray, ref storage.PositionFromServer);
        TryParseFromList(1, scoreArray, ref storage.HeroScore);
      }
      else
      {
        TryParseType(TAG_SCORE, data, ref storage.HeroScore);
      }

      TryParseType(TAG_HERO_LEVEL, data, ref heroData.Level);
      TryParseType(TAG_HERO_NAME, data, ref heroData.Name);
      TryParseType(TAG_POWER, data, ref heroData.HeroPower);

      // Colours and body elements are reset before reading, so a shorter or missing body list
      // cannot leave values from an earlier parse of the same hero.
      heroData.BodyColor = 0;
      heroData.HairColor = 0;
      heroData.BodyElements.Clear();

      List<object> heroBodyParts = ConvertToList(TAG_HERO_BODY, data);
      if (heroBodyParts != null)
      {
        for (int i = 0; i < heroBodyParts.Count; i++)
        {
          int colorIndex = 0;
          // Entries that do not convert to an int are skipped, leaving that slot at its reset
          // state.
          if (!Tornelia.Stone.Utils.Converter.TryConvert(heroBodyParts[i], ref colorIndex)) continue;

          switch (i)
          {
            case SKIN_COLOR_INDEX:
              heroData.BodyColor = colorIndex;
              break;
            case HAIR_COLOR_INDEX:
              heroData.HairColor = colorIndex;
              break;
            default:
              HeroBody.Element elementIndex;
              if(IndexToBodyElement.TryGetValue(i, out elementIndex))
              {
                // For example, a body list starting [4, 7] stores 4 for Hair and 7 for Eyes, keyed
                // by each element's int value.
                heroData.BodyElements[(int)elementIndex] = colorIndex;
              }
              break;
          }
        }
      }

      Dictionary<string, object> rankingCandidateAtributes = ConvertToDict(TAG_ATT, data);
      if (rankingCandidateAtributes != null)
      {
        TryParseType(TAG_HP, rankingCandidateAtributes, ref heroData.HealthStat);
        TryParseType(TAG_DMG, rankingCandidateAtributes, ref heroData.AttackStat);
        TryParseType(TAG_DEF, rankingCandidateAtributes, ref heroData.DefenceStat);
        TryParseType(TAG_MAG, rankingCandidateAtributes, ref heroData.MagicStat);
      }

      // Equipped items are replaced rather than merged, and NewItems flags the change.
      storage.HeroItems.Clear();
      storage.HeroItems.AddRange(_itemParser.ParseMultipleItems(ConvertToList(TAG_HERO_ITEMS, data), true));
      storage.NewItems = true;
    }

    private HeroData GetPotentialHeroData(int storageHeroId)
    {
      var heroProfile = GameMaster.World.HeroProfiles.GetProfile(storageHeroId);

      HeroData heroData = heroProfile != null ? heroProfile.Data : null;

      if (heroData == null)
      {
        heroData = new HeroData
        {
          Id = (uint)storageHeroId,
          IsPartialData = true,
        };

        GameMaster.World.HeroProfiles.AddObject(HeroProfile.Create<HeroProfile>(heroData));
      }

      return heroData;
    }
  }
}
