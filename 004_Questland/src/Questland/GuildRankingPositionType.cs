/*
 * Kind of ranking position: normal, promotion or demotion, with Normal as the default.
 */
namespace Questland
{
    public enum GuildRankingPositionType
    {
        Normal,
        Promotion,
        Demotion
    }
}
