/*
 * Kinds of buff an attribute can apply: percentage or flat changes to attack, magic, HP, shield,
 * dodge, crit and resistances, plus stun and stun prevention.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public enum BuffEffect
    {
        ActiveBoostPct = 0,
        AttackPct = 1,
        CritPct = 2,
        DodgePct = 3,
        HpByAttackPct = 4,
        HpByMagicPct = 5,
        HpPct = 6,
        HpVal = 7,
        MagicPct = 8,
        ShieldPct = 9,
        ShieldVal = 10,
        Stun = 11,
        MeleeResistancePct = 12,
        MagicResistancePct = 13,
        PreventStun = 14
    }
}
