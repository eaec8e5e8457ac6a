/*
 * Models one battle participant. It keeps a starting Stats record and current values (HP, shield,
 * waits, points, level, active passives, bonuses) that Reset fills from it. The battle flow drives
 * it through Attack, PerformedAttackHit and Defense. Each of these records the attack ID in its
 * own set, so a repeat call for the same attack is ignored. PerformedAttackHit and Defense
 * overwrite the current values from the stats snapshot the attack carries for this warrior. Events
 * then let a view animate the step and call the Handle methods back, which continue the flow.
 * UpdatePassives compares active passives with a snapshot to fill a participant's activated and
 * deactivated lists.
 */
using System;
using System.Collections.Generic;

using Tornelia.Questland.MVC;

using Questland;
using Tornelia.Stone;

namespace Tornelia.Questland.Battle
{
    public class Warrior : IWarriorModel
    {
        public enum Immunity
        {
            None = 0,
            Melee,
            Magic
        }
        
        /// <summary>
        /// Serves both as the warrior's starting values and as the after-attack snapshot in attack
        /// participant info. In a snapshot, UpdateStats reads HPMax as the new current HP and Wait
        /// and Wait2 as the remaining waits.
        /// </summary>
        public class Stats
        {
            public int ID;
            public string Name;
            public long HPMax;
            public long HPInitial;
            public long Shield;
            public long ShieldMax;
            public int Position;
            public int BattleLine;
            public int Wait;
            public int Wait2;
            public int WaitInitial;
            public int ActionPoints;
            public int BonusPoints;
            public int GraphicID;
            public float GraphicScale;
            public long Attack;
            public long Defense;
            public long Magic;
            /// <summary>
            /// Level and Lives default to 1. A default record still has HPInitial 0, so IsAlive is
            /// false for it.
            /// </summary>
            public int Level = 1;
            public float CritPct;
            public float CritMultiplier;
            public float DodgePct;
            public int Lives = 1;
            public WarriorAI AI;
            public HeroCharacteristics.Gender Gender;
            public int AvatarID;
            /// <summary>
            /// Empty by default, so Reset's loop and GetSpell work on a warrior with no spells.
            /// </summary>
            public ISpellModel[] Spells = new ISpellModel[0];
            /// <summary>
            /// UpdateSpells reads only the values. Each value's Stats is applied to the owned spell
            /// with the same ID, and the keys are not read.
            /// </summary>
            public readonly Dictionary<int, ISpellModel> SpellsStatsUpdate = new Dictionary<int, ISpellModel>();
            /// <summary>
            /// Passives holds every known passive by ID for lookups. PassivesActive holds those
            /// currently in effect, and Reset and UpdateStats copy them into the array property.
            /// </summary>
            public readonly Dictionary<int, IPassiveEffectModel> Passives = new Dictionary<int, IPassiveEffectModel>();
            public readonly Dictionary<int, IPassiveEffectModel> PassivesActive = new Dictionary<int, IPassiveEffectModel>();
            public readonly List<IPassiveEffectModel> Bonuses = new List<IPassiveEffectModel>();
            public GearItem.EquipSlot[,] BattleDots;
            public int DotPowerUpColor;
            public int DotPowerUpValue;
            public Immunity Immunity;
        }

        /// <summary>
        /// Duration reported for passives with a Persistent trigger, which have no round limit of
        /// their own.
        /// </summary>
        private const int UNLIMITED_ROUNDS = 1024;

        /// <summary>
        /// One set per step type records attack IDs already handled. This lets the same attack be
        /// delivered more than once without being applied twice. Reset empties all three.
        /// </summary>
        private readonly HashSet<int> _attackIDsPerformed = new HashSet<int>();
        private readonly HashSet<int> _attackHitIDsPerformed = new HashSet<int>();
        private readonly HashSet<int> _attackIDsDefended = new HashSet<int>();

        /// <summary>
        /// A null argument is logged and replaced by a default Stats. Reset then sets every current
        /// value from the stored record.
        /// </summary>
        public Warrior(Stats initialStats)
        {
            if (initialStats == null)
            {
                GLog.Error("trying to create Warrior without stats");
                initialStats = new Stats();
            }

            InitialStats = initialStats;
            Reset();
        }

        #region IWarriorModel properties and methods

        public Stats InitialStats { get; private set; }
        public long HPCurrent { get; private set; }
        public long Shield { get; private set; }
        public long ShieldMax { get; private set; }
        public int WaitTimeLeft { get; private set; }
        public int WaitTimeLeft2 { get; private set; }
        public int ActionPoints { get; private set; }
        public int BonusPoints { get; private set; }
        public int Lives { get; private set; }

        public long Damage { get; private set; }
        public int Level { get; private set; }

        public int AttacksPerformed { get; private set; }
        
        public int DotPowerUpColor { get; private set; }
        public int DotPowerUpValue { get; private set; }

        public IPassiveEffectModel[] PassivesActive { get; private set; }

        public IPassiveEffectModel[] Bonuses { get; private set; }

        #endregion

        #region IModel methods

        /// <summary>
        /// Returns the warrior to its starting values. The passive and bonus arrays are fresh
        /// copies, so later replacements never touch the collections in InitialStats. Lives come
        /// back from InitialStats, and AttacksPerformed starts again at 0.
        /// </summary>
        public void Reset()
        {
            HPCurrent = InitialStats.HPInitial;
            Shield = InitialStats.Shield;
            ShieldMax = InitialStats.ShieldMax;
            Lives = InitialStats.Lives;
            WaitTimeLeft = InitialStats.WaitInitial;
            ActionPoints = InitialStats.ActionPoints;
            BonusPoints = InitialStats.BonusPoints;

            Damage = InitialStats.Attack;
            Level = InitialStats.Level;
            AttacksPerformed = 0;

            PassivesActive = new IPassiveEffectModel[InitialStats.PassivesActive.Count];
            InitialStats.PassivesActive.Values.CopyTo(PassivesActive, 0);

            Bonuses = new IPassiveEffectModel[InitialStats.Bonuses.Count];
            InitialStats.Bonuses.CopyTo(Bonuses, 0);

            UpdateSpells(InitialStats);

            for (int i = 0; i < InitialStats.Spells.Length; ++i)
            {
                InitialStats.Spells[i].Reset();
            }

            DotPowerUpColor = InitialStats.DotPowerUpColor;
            DotPowerUpValue = InitialStats.DotPowerUpValue;

            _attackIDsDefended.Clear();
            _attackHitIDsPerformed.Clear();
            _attackIDsPerformed.Clear();
            
            // In TestDots mode, non-player warriors take their waits from their first two spells.
            // For example, Wait 3 gives WaitTimeLeft 2. With only one spell, WaitTimeLeft2 keeps
            // its earlier value.
            if (GameplaySettings.TestDots.Get() && !IsPlayer)
            {
                ISpellModel[] spells = GetAllSpells();
                ISpellModel spell = (spells != null && spells.Length > 0) ? spells[0] : null;
                ISpellModel spell2 = (spells != null && spells.Length > 1) ? spells[1] : null;

                // subtract one because after starting combat battle simulator will increase time by 1
                
                if (spell != null)
                {
                    WaitTimeLeft = spell.Stats.Wait - 1;
                }
                if (spell2 != null)
                {
                    WaitTimeLeft2 = spell2.Stats.Wait - 1;
                }
            }
        }


        /// <remarks>
        /// Attack hit is limited to the one involved with the attack
        /// </remarks>
        public void HandleAttackHit(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            // This warrior, not a warrior from the arguments, is reported as the attacker to the
            // flow.
            e.Flow.HandleAttackHit(this, e.Attack);
        }

        /// <remarks>
        /// Attack finished is limited to the one involved with the attack
        /// </remarks>
        public void HandleAttackFinished(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            e.Flow.HandleAttackFinished(this, e.Attack);
        }

        /// <summary>
        /// An OnDefense listener calls this when its defense step is done, so that the flow can go
        /// on.
        /// </summary>
        public void HandleDefenseFinished(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            e.Flow.HandleDefenseFinished(this, e.Attack);
        }

        /// <summary>
        /// Forwards e.Warrior rather than this. A handler attached for one warrior therefore
        /// reports whichever warrior the arguments name.
        /// </summary>
        public void HandlePassiveEffectFinished(object sender, PassiveEventArgs e)
        {
            if (e == null || e.Flow == null)
            {
                return;
            }

            e.Flow.HandlePassiveAnimationFinished(e.Warrior, e.Passive);
        }

        /// <summary>
        /// Nulls the events instead of giving them back empty delegates. From then on, Attack and
        /// Defense find no listener and finish their steps with the flow themselves.
        /// </summary>
        public void Clear()
        {
            CustomData = null;

            OnInit = null;
            OnAttacked = null;
            OnPerformedAttackHit = null;
            OnDefense = null;
            OnPassiveActivated = null;
            OnPassiveDeactivated = null;
        }

        #endregion

        #region IWarriorLogicModel

        /// <summary>
        /// Each event starts as an empty delegate and so is not null until Clear. Until then,
        /// Attack and Defense leave the flow's finishing calls to listeners that call the Handle
        /// methods back.
        /// </summary>
        public event EventHandler<WarriorEventArgs> OnInit = delegate { };
        public event EventHandler<WarriorEventArgs> OnAttacked = delegate { };
        public event EventHandler<WarriorEventArgs> OnPerformedAttackHit = delegate { };
        public event EventHandler<WarriorEventArgs> OnDefense = delegate { };
        public event EventHandler<PassiveEventArgs> OnPassiveActivated = delegate { };
        public event EventHandler<PassiveEventArgs> OnPassiveDeactivated = delegate { };

        public void Initialize(IBattleFlowModel flow)
        {
            if (OnInit != null)
            {
                OnInit(this, new WarriorEventArgs(flow, this, null));
            }
        }
        
        /// <summary>
        /// Order: reject a repeated ID, raise OnAttacked, then for spells resolve the defenders. In
        /// TestDots mode the skill goes to the flow; otherwise the spell matching the attacker's
        /// UsedAttackID is looked up and used.
        /// </summary>
        public void Attack(IBattleFlowModel flow, IAttackModel attack)
        {
            if (flow == null || 
                attack == null ||
                !_attackIDsPerformed.Add(attack.ID)) // we already performed this attack
            {
                return;
            }

            if (OnAttacked != null)
            {
                OnAttacked(this, new WarriorEventArgs(flow, this, attack));
            }

            if ((attack.Type == AttackType.Spell))
            {
                var defenders = flow.BattleInfo().GetDefenders(attack);

                if (GameplaySettings.TestDots.Get())
                {
                    var dotsSpell = new SpellEventArgs(flow, this, defenders, attack); 
                    flow.HandleSkillUsed(dotsSpell);
                }
                else
                {
                    var spell = GetSpell(attack.GetAttacker().UsedAttackID);
                    var spellArgs = new SpellEventArgs(flow, this, defenders, attack); 
                    spell.Use(this, spellArgs); 
                }
            }
            
            // Only after Clear: with no listener to animate, the attack completes at once, with
            // the hit first and then the finish.
            if (OnAttacked == null)
            {
                flow.HandleAttackHit(this, attack);
                flow.HandleAttackFinished(this, attack);
            }
        }

        /// <summary>
        /// Applies the attacker's after-attack snapshot before raising the event, so listeners see
        /// the updated values. Only melee and spell attacks raise AttacksPerformed.
        /// </summary>
        public void PerformedAttackHit(IBattleFlowModel flow, IAttackModel attack)
        {
            if (flow == null || 
                attack == null ||
                !_attackHitIDsPerformed.Add(attack.ID)) // we already performed this attack
            {
                return;
            }

            Attack.AttackerInfo attacker = attack.GetAttacker();
            if (attacker != null)
            {
                UpdateStats(attacker.StatsAfterAttack, flow as BattleFlow, attack); // make sure we don't update stats with the same attack
            }

            if (OnPerformedAttackHit != null)
            {
                OnPerformedAttackHit(this, new WarriorEventArgs(flow, this, attack));
            }

            if ((attack.Type == AttackType.Melee) ||
                (attack.Type == AttackType.Spell))
            {
                ++AttacksPerformed;
            }
        }

        /// <summary>
        /// The ID is added before the defender check. If this warrior is not a defender of the
        /// attack, a later call for the same attack is still ignored.
        /// </summary>
        public void Defense(IBattleFlowModel flow, IAttackModel attack)
        {
            if (flow == null || 
                attack == null ||
                !_attackIDsDefended.Add(attack.ID)) // we already defended this attack
            {
                return;
            }

            Attack.DefenderInfo thisDefender = attack.GetDefender(InitialStats.ID);
            if (thisDefender == null)
            {
                return;
            }

            // Takes over this warrior's own entry from the attack. Passives are also collected
            // even when that entry carries no stats.
            UpdateStats(thisDefender.StatsAfterAttack, flow as BattleFlow, attack);
            if (OnDefense != null)
            {
                OnDefense(this, new WarriorEventArgs(flow, this, attack));
            }

            // Only after Clear: with no listener, the defense step ends at once.
            if (OnDefense == null)
            {
                flow.HandleDefenseFinished(this, attack);
            }
        }

        /// <summary>
        /// Compares the active passives with the participant's snapshot without raising any event.
        /// For example, active IDs {1,2} against a snapshot with {2,3} put 1 in PassivesDeactivated
        /// and 3 in PassivesActivated, and the active array becomes [2,3]. A dead warrior, or a
        /// snapshot with HPMax at or below 0, leaves everything unchanged.
        /// </summary>
        public void UpdatePassives(Attack.ParticipantInfo participant)
        {
            if (participant == null)
            {
                return;
            }

            Stats thisWarriorStats = participant.StatsAfterAttack;
            if (thisWarriorStats == null)
            {
                return;
            }

            if (!IsAlive || thisWarriorStats.HPMax <= 0 || PassivesActive == null || thisWarriorStats.PassivesActive == null)
            {
                return;
            }

            // The set gives quick lookups for the removal pass. The addition pass below scans the
            // current array instead.
            var passivesInAttackInfo = new HashSet<int>(thisWarriorStats.PassivesActive.Keys);

            for (int i = 0; i < PassivesActive.Length; ++i)
            {
                IPassiveEffectModel passive = PassivesActive[i];
                if (!passivesInAttackInfo.Contains(passive.Stats.ID))
                {
                    AddPassive(participant.PassivesDeactivated, passive);
                }
            }

            var newPassives = new List<IPassiveEffectModel>(thisWarriorStats.PassivesActive.Values);

            for (int i = 0; i < newPassives.Count; ++i)
            {
                IPassiveEffectModel passive = newPassives[i];
                bool existing = false;
                for (int j = 0; j < PassivesActive.Length; ++j)
                {
                    if (PassivesActive[j].Stats.ID == passive.Stats.ID)
                    {
                        existing = true;
                        break;
                    }
                }

                if (!existing)
                {
                    AddPassive(participant.PassivesActivated, passive);
                }
            }

            PassivesActive = new IPassiveEffectModel[thisWarriorStats.PassivesActive.Count];
            thisWarriorStats.PassivesActive.Values.CopyTo(PassivesActive, 0);
        }

        /// <summary>
        /// Adds a passive only when no entry with the same Stats.ID is in the list yet, so calling
        /// UpdatePassives again for one participant adds no duplicates.
        /// </summary>
        private static void AddPassive(List<IPassiveEffectModel> current, IPassiveEffectModel passive)
        {
            for (int i = 0; i < current.Count; ++i)
            {
                if (current[i].Stats.ID == passive.Stats.ID)
                {
                    return;
                }
            }

            current.Add(passive);
        }

        /// <summary>
        /// Only raises the event with the round and wave. PassivesActive is changed only by
        /// UpdatePassives and UpdateStats.
        /// </summary>
        public void ActivatePassive(IBattleFlowModel flow, IPassiveEffectModel passive, int round, int wave)
        {
            if (flow == null || passive == null)
            {
                return;
            }
            if (OnPassiveActivated != null)
            {
                OnPassiveActivated(this, new PassiveEventArgs(flow, this, passive, round, wave));
            }
        }

        public void DeactivatePassive(IBattleFlowModel flow, IPassiveEffectModel passive, int round, int wave)
        {
            if (flow == null || passive == null)
            {
                return;
            }
            if (OnPassiveDeactivated != null)
            {
                OnPassiveDeactivated(this, new PassiveEventArgs(flow, this, passive, round, wave));
            }
        }

        public bool IsPlayer
        {
            get
            {
                return InitialStats.AI == WarriorAI.PlayerAttacker ||
                       InitialStats.AI == WarriorAI.PlayerCampaign ||
                       InitialStats.AI == WarriorAI.PlayerEventBoss;
            }
        }

        /// <summary>
        /// Both conditions must hold. A warrior at 0 HP with lives left counts as dead here.
        /// </summary>
        public bool IsAlive
        {
            get { return HPCurrent > 0 && Lives > 0; }
        }

        /// <summary>
        /// Linear search that returns the first spell with a matching Stats.ID, or null when there
        /// is none.
        /// </summary>
        public ISpellModel GetSpell(int spellID)
        {
            if (InitialStats.Spells == null)
            {
                return null;
            }

            for (int i = 0, c = InitialStats.Spells.Length; i < c; ++i)
            {
                var spell = InitialStats.Spells[i];

                if (spell.Stats.ID == spellID)
                {
                    return spell;
                }
            }

            return null;
        }

        public ISpellModel[] GetAllSpells()
        {
            return InitialStats.Spells;
        }

        /// <summary>
        /// For example, 5 action points, a cost of 3, CooldownLeft 0 and IsActive give true. The
        /// same spell with CooldownLeft 1 gives false.
        /// </summary>
        public bool CanUseSpell(int spellID)
        {
            if (InitialStats.Spells == null)
            {
                return false;
            }

            ISpellModel spell = GetSpell(spellID);
            return spell != null && ActionPoints >= spell.Stats.ActionPointsRequired && spell.CooldownLeft <= 0 && spell.Stats.IsActive;
        }

        public bool CanUseBonus(IPassiveEffectModel bonus)
        {
            return bonus != null && bonus.Stats.Cost <= BonusPoints;
        }

        /// <summary>
        /// Returns the largest Duration among active passives of the type, or 0 when none match.
        /// For example, durations 2 and 4 give 4.
        /// </summary>
        public int GetPassiveDuration(PassiveEffectType type)
        {
            if (PassivesActive == null)
            {
                return 0;
            }

            int max = 0;
            for (int i = 0; i < PassivesActive.Length; ++i)
            {
                IPassiveEffectModel p = PassivesActive[i];
                // A Persistent passive of the requested type returns UNLIMITED_ROUNDS at once.
                if (p.Stats.Effect == type && p.Stats.Trigger == PassiveTriggerType.Persistent)
                {
                    return UNLIMITED_ROUNDS;
                }

                if (p.Stats.Effect == type && p.Stats.Duration > max)
                {
                    max = p.Stats.Duration;
                }
            }

            return max;
        }

        /// <summary>
        /// Same rule as the overload above, matching by passive ID instead of effect type.
        /// </summary>
        public int GetPassiveDuration(int id)
        {
            if (PassivesActive == null)
            {
                return 0;
            }

            int max = 0;
            for (int i = 0; i < PassivesActive.Length; ++i)
            {
                IPassiveEffectModel p = PassivesActive[i];
                if (p.Stats.ID != id)
                {
                    continue;
                }

                if (p.Stats.Trigger == PassiveTriggerType.Persistent)
                {
                    return UNLIMITED_ROUNDS;
                }

                if (p.Stats.Duration > max)
                {
                    max = p.Stats.Duration;
                }
            }

            return max;
        }

        /// <summary>
        /// Builds a new list on every call, so changes made by the caller do not reach the
        /// dictionary.
        /// </summary>
        public List<IPassiveEffectModel> GetAllPassiveEffects()
        {
            return InitialStats.Passives == null ? null : new List<IPassiveEffectModel>(InitialStats.Passives.Values);
        }

        /// <summary>
        /// Returns null for an unknown ID, because TryGetValue leaves the out value at its default.
        /// </summary>
        public IPassiveEffectModel GetPassiveEffect(int passiveEffectID)
        {
            if (InitialStats.Passives == null)
            {
                return null;
            }

            IPassiveEffectModel passive;
            InitialStats.Passives.TryGetValue(passiveEffectID, out passive);
            return passive;
        }

        /// <summary>
        /// Returns the first non-null bonus with the given effect type, or null when there is none.
        /// </summary>
        public IPassiveEffectModel GetBonus(PassiveEffectType type)
        {
            if (Bonuses == null)
            {
                return null;
            }

            for (int i = 0; i < Bonuses.Length; ++i)
            {
                var bonus = Bonuses[i];
                if (bonus != null && bonus.Stats.Effect == type)
                {
                    return bonus;
                }
            }

            return null;
        }

        /// <summary>
        /// Holder for any object a caller wants to attach; Clear sets it back to null.
        /// </summary>
        public object CustomData { get; set; }

        #endregion

        #region Helper methods

        /// <summary>
        /// Passives are collected on the scenario before the null check, so that step runs even
        /// with no snapshot. The snapshot then replaces the current values wholesale. Lives and
        /// AttacksPerformed are not taken from it.
        /// </summary>
        private void UpdateStats(Stats updatedStats, BattleFlow battleFlow, IAttackModel attack)
        {
            if (battleFlow != null)
            {
                battleFlow.Scenario.CollectPassives(attack);
            }

            if (updatedStats == null)
            {
                return;
            }

            WaitTimeLeft = updatedStats.Wait;
            WaitTimeLeft2 = updatedStats.Wait2;
            // The snapshot's HPMax field holds the warrior's HP after the attack.
            HPCurrent = updatedStats.HPMax;
            Shield = updatedStats.Shield;
            ShieldMax = updatedStats.ShieldMax;
            ActionPoints = updatedStats.ActionPoints;
            BonusPoints = updatedStats.BonusPoints;
            PassivesActive = new IPassiveEffectModel[updatedStats.PassivesActive.Count];
            updatedStats.PassivesActive.Values.CopyTo(PassivesActive, 0);
            Bonuses = new IPassiveEffectModel[updatedStats.Bonuses.Count];
            Damage = updatedStats.Attack;
            updatedStats.Bonuses.CopyTo(Bonuses, 0);
            Level = (updatedStats.Level > 1) ? updatedStats.Level : Level; // This is to make sure level will not be reset for summons and monsters

            UpdateSpells(updatedStats);

            DotPowerUpColor = updatedStats.DotPowerUpColor;
            DotPowerUpValue = updatedStats.DotPowerUpValue;
        }

        /// <summary>
        /// For each update, copies the cooldown and value into the owned spell with the same ID.
        /// Updates for IDs this warrior does not own are skipped.
        /// </summary>
        private void UpdateSpells(Stats stats)
        {
            var updates = stats.SpellsStatsUpdate.Values;
            foreach (ISpellModel spellUpdate in updates)
            {
                ISpellModel spell = GetSpell(spellUpdate.Stats.ID);
                if (spell == null)
                {
                    continue;
                }

                spell.UpdateStats(spellUpdate.Stats);
            }
        }

        #endregion
    }
}
