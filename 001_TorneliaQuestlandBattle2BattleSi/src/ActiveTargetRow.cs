/*
 * Row filter for an active effect's targets: any row, front only or back only.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum ActiveTargetRow
    {
        Any = 0,
        Front = 1,
        Back = 2
    }
}
