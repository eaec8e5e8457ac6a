/*
 * Models one battle skill: its fixed starting stats, plus a cooldown counter and value that change
 * during the fight. UpdateStats copies the cooldown and value in from later stat records, and
 * Reset puts both back to the starting record. Use raises OnSpellUsed so a listener can play the
 * skill. The listener then calls HandleSpellHit and HandleSpellFinished, which pass the step back
 * to the battle flow carried in the event arguments.
 */
using System;

using Tornelia.Questland.MVC;

using Questland;
using Tornelia.Stone;

namespace Tornelia.Questland.Battle
{
    public class Spell : ISpellModel
    {
        public class InitialStats
        {
            public int ID;
            public string Name = string.Empty;
            public string Description = string.Empty;
            public int CooldownRequired;
            public int CooldownCurrent;
            public int ActionPointsRequired;
            public SpellTargetType Target;
            public SpellEffectType Effect;
            public string EffectAttributes;
            public float Value;
            public float Grow;
            public bool IsUsedOnDead;
            public bool IsActive;
            public int LevelRequired;
            public float Multiplier;
            public int Wait;
        }

        /// <summary>
        /// Kept apart from Stats.CooldownCurrent so that Stats stays the baseline Reset returns to.
        /// </summary>
        private int _cooldownCurrent;
        
        #region ISpellModel properties

        public Spell(InitialStats stats)
        {
            if (stats == null)
            {
                GLog.Error("trying create PassiveEffect without stats");
                stats = new InitialStats();
            }

            Stats = stats;
            _cooldownCurrent = Stats.CooldownCurrent;
            Value = Stats.Value;
        }

        public InitialStats Stats { get; private set; }
        public float Value { get; private set; }
        
        #endregion

        #region ISpellModel methods

        /// <summary>
        /// Only the cooldown counter and Value are taken from the update. Stats itself keeps the
        /// original record.
        /// </summary>
        public void UpdateStats(InitialStats updatedStats)
        {
            if (updatedStats == null)
            {
                return;
            }
            
            _cooldownCurrent = updatedStats.CooldownCurrent;
            Value = updatedStats.Value;
        }

        /// <summary>
        /// Sets the event to null rather than back to an empty delegate. After this, Use finds no
        /// handler and does nothing.
        /// </summary>
        public void Clear()
        {
            OnSpellUsed = null;
        }

        #endregion

        #region ISpellLogicModel

        /// <summary>
        /// Turns left before the spell is ready. For example, CooldownRequired 3 and current 1
        /// gives 2. Warrior.CanUseSpell needs this to be 0 or less.
        /// </summary>
        public int CooldownLeft => Stats.CooldownRequired - _cooldownCurrent;
        /// <summary>
        /// Starts as an empty delegate so the event can be raised with no subscribers, until Clear
        /// nulls it.
        /// </summary>
        public event EventHandler<SpellEventArgs> OnSpellUsed = delegate {  };

        /// <summary>
        /// A listener calls this when the hit moment is reached. It forwards the attacker and
        /// attack from the arguments to the flow.
        /// </summary>
        public void HandleSpellHit(object sender, SpellEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            e.Flow.HandleAttackHit(e.Attacker, e.Attack);
        }

        public void HandleSpellFinished(object sender, SpellEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            e.Flow.HandleAttackFinished(e.Attacker, e.Attack);
        }

        /// <summary>
        /// In TestDots mode this does nothing. Warrior.Attack then sends spell attacks to
        /// flow.HandleSkillUsed instead of calling Use.
        /// </summary>
        public void Use(object sender, SpellEventArgs e)
        {
            if (GameplaySettings.TestDots.Get())
            {
                return;
            }
            
            if (OnSpellUsed != null)
            {
                OnSpellUsed(sender, e);
            }
        }
        
        /// <summary>
        /// Undoes every UpdateStats call by reading the cooldown and value back from the original
        /// Stats.
        /// </summary>
        public void Reset()
        {
            _cooldownCurrent = Stats.CooldownCurrent;
            Value = Stats.Value;
        }
        
        #endregion
    }
}
