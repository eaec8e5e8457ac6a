namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public partial class PassiveSkill
    {
        /// <summary>
        /// Attribute a timed buff raises, as put by ActiveEffectAttribute through
        /// Fighter.PutBuff(PassiveEffect, value, duration).
        /// </summary>
        public enum PassiveEffect
        {
            AttributeAttack,
            AttributeDefence,
            AttributeMagic,
            AttributeHp,
            AttributeCrit,
            AttributeDodge
        }
    }

    /// <summary>
    /// Percent modifiers a fighter carries, read by ActiveEffectHit through
    /// Fighter.getPassiveModifier: red_* lower the damage taken, hit_* raise the damage dealt,
    /// melee_crit_chance_per adds to the crit chance and active_skills_value_per to magic hits.
    /// </summary>
    public enum PassiveSkillEffect
    {
        red_all_per,
        red_melee_per,
        red_magic_per,
        red_melee_crit_hit_per,
        hit_all_per,
        hit_melee_per,
        hit_magic_per,
        melee_crit_chance_per,
        active_skills_value_per
    }
}
