namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// The names the effect classes of ActiveEffect.cs call, each joined to the member of Fighter
    /// that does that work.
    /// </summary>
    public partial class Fighter
    {
        public long getHp0() => GetHp0();
        public int getCritChance() => GetCritChance();
        public double getCritValue() => GetCritValue();
        public int getDodge() => GetDodge();
        public double getTicketMultiplier() => GetTicketMultiplier();
        public void prolongWait(int by) => ProlongWait(by);
        public void AddHP(long hp) => AlterHp(hp);
        public void takeHP(long hp) => AlterHp(-hp);
        public int DeleteBalls(int color, int count) => DeleteSpirits(color, count);
        public int ReplaceBalls(int color, int count) => ReplaceSpirits(color, count);
        public int getColorEnhancePct(int color) => GetIntensityValuePct(color);

        /// <summary>
        /// Attack with buffs and boss increments; the flag is not used.
        /// </summary>
        public long GetDamage(bool unused) => GetAttack();

        /// <summary>
        /// Magic with buffs and boss increments; the flag is not used.
        /// </summary>
        public long GetMagic(bool unused) => GetMagic();

        /// <summary>
        /// Sum of the fighter's buffs of the matching kind, rounded; kinds that no buff of this
        /// simulator carries give 0.
        /// </summary>
        public int getPassiveModifier(PassiveSkillEffect effect)
        {
            switch (effect)
            {
                case PassiveSkillEffect.red_melee_per: return (int)GMath.Round(GetBuffEffect(BuffEffect.MeleeResistancePct));
                case PassiveSkillEffect.red_magic_per: return (int)GMath.Round(GetBuffEffect(BuffEffect.MagicResistancePct));
                case PassiveSkillEffect.melee_crit_chance_per: return (int)GMath.Round(GetBuffEffect(BuffEffect.CritPct));
                case PassiveSkillEffect.active_skills_value_per: return (int)GMath.Round(GetBuffEffect(BuffEffect.ActiveBoostPct));
                default: return 0;
            }
        }

        /// <summary>
        /// Puts a timed buff raising an attribute by a flat value. Attack and magic become percent
        /// buffs of the base value (base 200 raised by 50 gives 25%), defence a shield buff, hp an
        /// hp buff; crit and dodge are already percent. A buff of the same kind is replaced.
        /// </summary>
        public void PutBuff(PassiveSkill.PassiveEffect effect, long value, int duration)
        {
            BuffEffect buffEffect;
            double buffValue = value;
            switch (effect)
            {
                case PassiveSkill.PassiveEffect.AttributeAttack:
                    buffEffect = BuffEffect.AttackPct;
                    buffValue = _attack == 0 ? 0 : value * 100d / _attack;
                    break;
                case PassiveSkill.PassiveEffect.AttributeMagic:
                    buffEffect = BuffEffect.MagicPct;
                    buffValue = _magic == 0 ? 0 : value * 100d / _magic;
                    break;
                case PassiveSkill.PassiveEffect.AttributeDefence: buffEffect = BuffEffect.ShieldVal; break;
                case PassiveSkill.PassiveEffect.AttributeHp: buffEffect = BuffEffect.HpVal; break;
                case PassiveSkill.PassiveEffect.AttributeCrit: buffEffect = BuffEffect.CritPct; break;
                default: buffEffect = BuffEffect.DodgePct; break;
            }
            var buff = new Buff(0, PassiveTrigger.None, 0, null, buffEffect, "", 0, 0, duration, buffValue);
            int idx = _buffs.FindIndex(b => b.BuffId == 0 && b.Effect == buffEffect);
            if (idx >= 0) _buffs[idx] = buff;
            else _buffs.Add(buff);
        }
    }
}
