/*
 * Events or states that can trigger a passive, from HP and shield levels, spirit use, hits and
 * heals to kills, intensity and battle start; None is 0.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum PassiveTrigger
    {
        None = 0,
        HpBelow = 1,
        HpAbove = 2,
        ShieldBelow = 3,
        ShieldAbove = 4,
        UseBalls = 5,
        Hit = 6,
        HitMelee = 7,
        HitMagic = 8,
        Heal = 9,
        Killed = 10,
        IntensityEqual = 11,
        OnBattleBegin = 12
    }
}
