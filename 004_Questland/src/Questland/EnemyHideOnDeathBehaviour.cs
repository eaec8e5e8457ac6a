/*
 * Fades a dead enemy out. When a defense event reports that the warrior is no longer alive, a job
 * scheduled 0.5 seconds later plays the required MaterialFadeInBehaviour in reverse and keeps the
 * object enabled when the fade ends. The other listener callbacks do nothing.
 */
using Tornelia.Questland.MVC;
using DataEntity;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// RequireComponent guarantees that GetComponent in Awake finds the fade behaviour.
    /// </summary>
    [RequireComponent(typeof(MaterialFadeInBehaviour))]
    public class EnemyHideOnDeathBehaviour : MonoBehaviour, IWarriorListenerView
    {
        private const float START_HIDE_DELAY_SEC = 0.5f;

        private MaterialFadeInBehaviour _animationBehaviour;

        protected void Awake()
        {
            _animationBehaviour = GetComponent<MaterialFadeInBehaviour>();
        }

        public void Clear()
        {
        }

        public void HandleInit(object sender, WarriorEventArgs e)
        {
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
            if (e == null || e.Warrior == null)
            {
                return;
            }

            if (!e.Warrior.IsAlive)
            {
                // A new delayed fade is scheduled for every defense event that arrives while the
                // warrior is dead, and each one restarts the fade.
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(START_HIDE_DELAY_SEC, () =>
                {
                    _animationBehaviour.DisableOnFinish = false;
                    _animationBehaviour.Reversed = true;
                    _animationBehaviour.Restart();
                }, this));
            }
        }
    }
}
