/*
 * Whether a guild member statistic is individual or guild-wide, with Unknown as the default.
 */
namespace Questland
{
    public enum GuildMemberStatType
    {
        Unknown,
        Individual,
        Guild
    }
}
