/*
 * Boss version of the enemy panel. After the base handling at init, and after each Melee, Spell or
 * Wait hit, it rewrites the damage and level texts. It also redraws a row of markers showing how
 * many attacks have passed toward the next damage increase. When damage differs from the last
 * value seen, it plays the increase animation and sound and spawns a particle effect on the
 * warrior. The effect is destroyed after _removeBonusEffectDelay, or sooner if a new one replaces
 * it.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class
    QLBattleGuiBossBehaviour : QLBattleGuiEnemyBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI
        _damage;
        [SerializeField]
        private TextMeshProUGUI
        _level;

        [SerializeField]
        private Transform
        _attackContainer;
        [SerializeField]
        private QLBossAttackIncreaseSlotBehaviour
        _template;

        [SerializeField]
        private Animator
        _incresedDamageAnimator;
        [SerializeField]
        private QLBattleGuiPassivesActivationsBehaviour.PassiveInfo
        _bonusEffect;
        [SerializeField]
        private float
        _removeBonusEffectDelay = 2.0f;
        [SerializeField]
        private AudioSource
        _levelUpSound;

        /// <summary>
        /// A pool of attack markers. It only grows; markers beyond the needed count are deactivated
        /// rather than destroyed.
        /// </summary>
        private readonly List<QLBossAttackIncreaseSlotBehaviour>
        _attackSlots = new List<QLBossAttackIncreaseSlotBehaviour>();

        private GameObject
        _bonusEffectObject;
        /// <summary>
        /// Id of the pending delayed job that will remove the current effect. Kept so the job can
        /// be cancelled when the effect is replaced.
        /// </summary>
        private uint
        _removeBonusEffectJobID;
        /// <summary>
        /// -1 means no damage has been seen yet. The first UpdateData records a baseline without
        /// animating anything.
        /// </summary>
        private long
        _lastDamage = -1;

        private void
        Start()
        {
            if (_bonusEffect != null)
                _bonusEffect.Preload();
        }

        public override void
        HandleInit(object sender, WarriorEventArgs e)
        {
            base.HandleInit(sender, e);
            UpdateData(e);
        }

        public override void
        HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
            base.HandlePerformedAttackHit(sender, e);
            // Only these attack types refresh the panel. A Bonus attack leaves it as it was.
            switch (e.Attack.Type)
            {
                case AttackType.Melee:
                case AttackType.Spell:
                case AttackType.Wait:
                    UpdateData(e);
                    break;
            }
        }

        private void
        UpdateData(WarriorEventArgs e)
        {
            IWarriorModel
            warrior = e.Warrior;
            AnimateDamage(warrior);
            // Puts a TextMeshPro sprite tag in front of the damage number, tinted with the hash of
            // the text's current color.
            _damage.text = string.Format(
            "<sprite=\"log_skills_atlas\" index=8 color={0}> {1}",
            StringFormatter.GetColorHash(_damage.color), warrior.Damage.StatNumber());
            _level.text = warrior.Level.ToString();

            // Clears every marker first. If there is no current battle info, they stay cleared.
            for (int i = 0; i < _attackSlots.Count; i++)
                _attackSlots[i].SetAttackPerformed(false);

            BattleInfo
            info = GameMaster.World.CurrentBattleInfo;
            if (info != null)
            {
                // The number of attacks into the current increment cycle. For example, with
                // TurnsDamageIncrement 3 and 7 attacks performed, this is 7 % 3 = 1.
                int
                showAttacks = warrior.AttacksPerformed % info.Config.TurnsDamageIncrement;
                SetAttacks(info.Config.TurnsDamageIncrement, showAttacks);
            }
        }

        private void
        SetAttacks(int maxAttacks, int performedAttacks)
        {
            // Creates markers until there are maxAttacks of them. A failed Instantiate is skipped,
            // so the pool can end up smaller than that.
            for (int i = _attackSlots.Count; i < maxAttacks; i++)
            {
                var
                attack = Instantiate(_template, _attackContainer, false);
                if (attack != null)
                    _attackSlots.Add(attack);
            }

            for (int i = 0; i < _attackSlots.Count; i++)
            {
                if (i >= maxAttacks)
                {
                    _attackSlots[i].gameObject.Deactivate();
                    continue;
                }

                _attackSlots[i].gameObject.Activate();
                // Marks the last performedAttacks markers. For example, with max 3 and 1
                // performed, i >= 2 marks only index 2.
                _attackSlots[i].SetAttackPerformed(i >= maxAttacks - performedAttacks);
            }
        }

        private void
        AnimateDamage(IWarriorModel warrior)
        {
            if (_lastDamage < 0)
                _lastDamage = warrior.Damage;
            // No change in damage means no animation.
            if (_lastDamage == warrior.Damage)
                return;

            _lastDamage = warrior.Damage;
            _incresedDamageAnimator.SetTrigger("increase");
            ShowLevelUp(warrior);
            Audio.PlaySound(_levelUpSound);
        }

        private void
        ShowLevelUp(IWarriorModel warrior)
        {
            if (warrior == null || _bonusEffect == null)
                return;

            GameObject
            particles = _bonusEffect.GetParticles(warrior.IsPlayer);
            if (particles != null)
            {
                WarriorCustomData
                data = warrior.CustomData as WarriorCustomData;
                if (data != null)
                {
                    // Destroys the previous effect and cancels its removal job before spawning a
                    // new one, so only one effect exists at a time.
                    RemoveLevelUpEffect();
                    _bonusEffectObject = Instantiate(particles, data.GameObject.transform);
                    if (_bonusEffectObject == null)
                        return;

                    Transform
                    tf = _bonusEffectObject.transform;
                    // The effect goes either onto the HP bar in world space or onto the warrior's
                    // own origin.
                    if (_bonusEffect.SpawnEnemyTemplateOnHPBar)
                        tf.position = data.HPBarPosition();
                    else
                        tf.localPosition = Vector3.zero;
                    tf.localRotation = Quaternion.identity;
                    tf.localScale = Vector3.one;

                    // The removal job is created with this as creator and its id is stored, so
                    // RemoveLevelUpEffect can cancel it if it runs first.
                    _removeBonusEffectJobID = GameMaster.Jobs.AddJob(
                    Job.CreateDelayedSec(_removeBonusEffectDelay, RemoveLevelUpEffect, this));
                }
            }
        }

        private void
        RemoveLevelUpEffect()
        {
            // Cancels the pending job through its stored id, so an early removal does not leave a
            // timer behind.
            GameMaster.Jobs.RemoveDelayedJob(ref _removeBonusEffectJobID);
            if (_bonusEffectObject == null)
                return;

            Destroy(_bonusEffectObject);
            _bonusEffectObject = null;
        }
    }
}
