/*
 * An achievement implementation that keeps the base no-op hooks, so events pass the gating and
 * report nothing.
 */
namespace Questland
{
    public class QLAchievementsMock : AchievementsBase
    { }
}
