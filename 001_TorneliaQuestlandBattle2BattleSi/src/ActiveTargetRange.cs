/*
 * Lists how an active effect picks its targets, including reuse of the previous effect's targets.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum ActiveTargetRange
    {
        Single = 0,
        All = 1,
        RandomOne = 2,
        UseFromPreviousEffect = 3
    }
}
