/*
 * Sends spell and passive animations to one of two SpellBehaviour children, picked by the
 * warrior's side. _isPassiveSpell switches the mode. Passive mode handles passive activation and
 * deactivation and passes child passive-finished events on through OnEffectFinished. Attack mode
 * plays spells whose asset ID matches AnimationID and defers the hit when needed. Child events are
 * subscribed lazily the first time a child is picked. Running passive animations are tracked per
 * warrior and passive in _passivesActivated.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;

using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class MultipleSpellsBehaviour : MonoBehaviour, ISpellView, IPassivesNotificationView, IAttackView
    {
        [SerializeField] private SpellBehaviour _ourSpell;
        [SerializeField] private SpellBehaviour _enemySpell;
        /// <summary>
        /// When true, the player side uses _enemySpell and the enemy side uses _ourSpell.
        /// </summary>
        [SerializeField] private bool _isOppositeDirection;
        [SerializeField] private bool _isPassiveSpell;

        /// <summary>
        /// Only attacks or passives whose AnimationAssetID equals this value are handled.
        /// </summary>
        public int AnimationID;
        
        /// <summary>
        /// Kept when a spell does not hit at once; the next matching HandleAttackHit takes it and
        /// clears it.
        /// </summary>
        private SpellEventArgs _hitSpellArgs;
        private bool _areCallbacksSet;

        /// <summary>
        /// These start with an empty handler, and Clear resets them to one, dropping every outside
        /// subscriber.
        /// </summary>
        public event EventHandler<SpellEventArgs> OnSpellHit = delegate { };
        public event EventHandler<SpellEventArgs> OnSpellFinished = delegate { };
        public event EventHandler<PassiveEventArgs> OnEffectFinished;

        /// <summary>
        /// The flag prevents double subscription to the children. Clear resets it, so the next
        /// GetSpellBehaviour subscribes again.
        /// </summary>
        private void SetCallbacks()
        {
            if (_areCallbacksSet)
            {
                return;
            }

            _areCallbacksSet = true;
            _ourSpell.OnSpellHit += OnSpellHitCalled;
            _enemySpell.OnSpellHit += OnSpellHitCalled;
            
            _ourSpell.OnSpellFinished += OnSpellFinishedCalled;
            _enemySpell.OnSpellFinished += OnSpellFinishedCalled;
            
            _ourSpell.OnPassiveFinished += OnPassiveFinishedCalled;
            _enemySpell.OnPassiveFinished += OnPassiveFinishedCalled;
        }

        public void Clear()
        {
            _ourSpell.Clear();
            _enemySpell.Clear();

            OnSpellFinished = delegate { };
            OnSpellHit = delegate { };
            
            _areCallbacksSet = false;

            OnEffectFinished = null;
        }

        private void OnDestroy()
        {
            _ourSpell.Clear();
            _enemySpell.Clear();
        }

        /// <summary>
        /// Attack mode only. The args are forced on the chosen child before its animation starts.
        /// When StartSpellAnimation returns false, the args wait for HandleAttackHit.
        /// </summary>
        public void HandleSpellUsed(object sender, SpellEventArgs e)
        {
            if (_isPassiveSpell)
            {
                return;
            }

            if (e.Attack.AnimationAssetID != AnimationID)
            {
                return;
            }

            if (e.Attacker == null)
            {
                GLog.Error("Multi Spell: Attacker is null");
                return;
            }
            
            SpellBehaviour spell = GetSpellBehaviour(e.Attacker.IsPlayer);
            spell.ForceSpellArgs(e);
            bool immediate = spell.StartSpellAnimation(false, e.Attack, e.Defenders, false);

            if (!immediate)
            {
                _hitSpellArgs = e;
            }
        }
        
        private SpellBehaviour GetSpellBehaviour(bool isPlayer)
        {
            SetCallbacks();

            // Example: with _isOppositeDirection true, a player attacker gets _enemySpell.
            SpellBehaviour ourSpell = _isOppositeDirection ? _enemySpell : _ourSpell;
            SpellBehaviour enemySpell = _isOppositeDirection ? _ourSpell : _enemySpell;

            return isPlayer ? ourSpell : enemySpell;
        }
        
        /// <summary>
        /// Static; it only passes the child's hit to the args' own handler.
        /// </summary>
        private static void OnSpellHitCalled(object sender, SpellEventArgs args)
        {
            args?.HandleAttackHit();
        }

        private void OnSpellFinishedCalled(object sender, SpellEventArgs args)
        {
            if (_isPassiveSpell)
            {
                return;
            }
            
            args?.HandleAttackFinished();
        }
        
        /// <summary>
        /// Passive mode only; forwards non-null finished events to OnEffectFinished with the child
        /// as sender.
        /// </summary>
        private void OnPassiveFinishedCalled(object sender, PassiveEventArgs args)
        {
            if (!_isPassiveSpell)
            {
                return;
            }
            
            if (args == null)
            {
                return;
            }
            
            if (OnEffectFinished != null)
            {
                OnEffectFinished(sender, args);                
            }
        }
        
        public void HandlePassiveActivated(object sender, PassiveEventArgs args)
        {
            if (!_isPassiveSpell)
            {
                return;
            }
            
            if (args.Passive.Stats.AnimationAssetID != AnimationID)
            {
                return;
            }

            // A zero AnimationID gives a warning but the animation still plays.
            if (AnimationID == 0)
            {
                GLog.Warning("Multi Spell: loading default animation, probably missing passive bundle");
            }

            SpellBehaviour spell = null;
            // If this warrior already has an entry for this passive, its child instance is reused
            // and the animation restarts; otherwise a side-picked child is recorded.
            for (int i = 0; i < _passivesActivated.Count; i++)
            {
                PassiveAnimInfo passive = _passivesActivated[i];
                if (passive.WarriorID == args.Warrior.InitialStats.ID &&
                    passive.PassiveID == args.Passive.Stats.ID)
                {
                    spell = passive.Instance;
                    break;
                }
            }

            if (spell == null)
            {
                spell = GetSpellBehaviour(args.Warrior.IsPlayer);
                GLog.Info("Multi Spell: current passive not found, creating new one");
                _passivesActivated.Add(new PassiveAnimInfo
                {
                    WarriorID = args.Warrior.InitialStats.ID,
                    PassiveID = args.Passive.Stats.ID,
                    Instance = spell
                });

            }
            else
            {
                GLog.Info("Multi Spell: current passive found, starting animation once more");
            }
            
            spell.StartPassiveSpellAnimation(args.Warrior, args);
        }
        
        /// <summary>
        /// Removes the first entry matching the warrior and passive and stops its animation; when
        /// nothing matches, nothing happens.
        /// </summary>
        public void HandlePassiveDeactivated(object sender, PassiveEventArgs args)
        {
            if (!_isPassiveSpell)
            {
                return;
            }
            
            PassiveAnimInfo passiveInfo = null;
            for (int i = 0; i < _passivesActivated.Count; i++)
            {
                PassiveAnimInfo passive = _passivesActivated[i];
                if (passive.WarriorID != args.Warrior.InitialStats.ID ||
                    passive.PassiveID != args.Passive.Stats.ID)
                {
                    continue;
                }

                passiveInfo = passive;
                _passivesActivated.RemoveAt(i);
                break;
            }
            
            if (passiveInfo != null)
            {
                GLog.Info("Multi Spell: found passive to deactivate");
                passiveInfo.Instance.StopPassiveSpellAnimation(args.Passive.Stats.ID, args.Warrior.InitialStats.ID, args, AnimationID);
            }
        }
        
        public void HandleAttackPerforming(object sender, AttackEventArgs e)
        { }
        
        public void HandleAttackHit(object sender, AttackEventArgs e)
        {
            if (e == null || e.Attack == null)
            {
                return;
            }
            
            if (e.Attack.AnimationAssetID == AnimationID &&
                _hitSpellArgs != null)
            {
                DefenderInfo defender = e.Attack.GetFirstDefender();
                IWarriorModel warrior = defender != null
                    ? e.Flow.BattleInfo().GetWarrior(defender.ID)
                    : null;
                
                if (warrior != null)
                {
                    // The side is inverted from the defender: a non-player defender selects the
                    // player's child, which is the side that cast the deferred spell.
                    SpellBehaviour spell = GetSpellBehaviour(!warrior.IsPlayer);
                    
                    spell.ForceSpellArgs(_hitSpellArgs);
                    _hitSpellArgs = null;
            
                    spell.HandleAttackHit(sender, e);                    
                }
            }

            List<ParticipantInfo> defendersAndAttackers = e.Attack.GetAllParticipants();
            if (defendersAndAttackers == null)
            {
                return;
            }

            // For each participant that is no longer alive, every passive animation recorded for
            // that warrior is stopped. The entries stay in _passivesActivated.
            for (int i = 0; i < defendersAndAttackers.Count; i++)
            {
                IWarriorModel participant = e.Flow.BattleInfo().GetWarrior(defendersAndAttackers[i].ID);
                
                if (participant == null ||
                    participant.IsAlive)
                {
                    continue;
                }

                for (int j = 0; j < _passivesActivated.Count; j++)
                {
                    PassiveAnimInfo passiveInfo = _passivesActivated[j];
                    if (passiveInfo.WarriorID == participant.InitialStats.ID)
                    {
                        passiveInfo.Instance.StopPassiveSpellAnimation(passiveInfo.PassiveID, passiveInfo.WarriorID, null, AnimationID);
                    }
                }
            }
        }

        /// <summary>
        /// One running passive animation: the warrior, the passive's Stats.ID and the child that
        /// plays it.
        /// </summary>
        class PassiveAnimInfo
        {
            public int WarriorID;
            public int PassiveID;
            public SpellBehaviour Instance;
        }
        private readonly List<PassiveAnimInfo> _passivesActivated = new List<PassiveAnimInfo>();
    }
}
