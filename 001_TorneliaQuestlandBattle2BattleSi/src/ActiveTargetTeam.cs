/*
 * Side an active effect targets: enemies, the acting fighter itself, or friends.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum ActiveTargetTeam
    {
        Enemy = 0,
        Self = 1,
        Friend = 2
    }
}
