/*
 * Three statuses relative to a cooldown: before it or none, in progress, and after it.
 */
namespace Questland
{
    public enum GuildAcademyStatusType
    {
        BeforeCooldownOrNone,
        CooldownInProgress,
        AfterCooldown
    }
}
