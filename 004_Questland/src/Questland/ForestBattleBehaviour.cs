/*
 * Ties a battle scene to its camera and supplies monster placements. While the component is
 * enabled, its camera is published to DistanceEnabler and BattleLootBehaviour, and it is cleared
 * again on disable after OnDisableDelegate runs. Movement and animation calls are forwarded to an
 * optional BattleCameraBehaviour and silently ignored when none is assigned. Static and instance
 * helpers turn slots, grid ids or offsets into local monster positions, returning Vector3.zero for
 * any input they do not cover.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class ForestBattleBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Camera _battleCamera;

        public Camera BattleCamera
        {
            get
            {
                return _battleCamera;
            }
        }

        [SerializeField]
        private BattleCameraBehaviour _battleCameraBehaviour;

        public Action OnDisableDelegate;

        protected void OnEnable()
        {
            DistanceEnabler.SetCamera(_battleCamera);
            BattleLootBehaviour.SetCamera(_battleCamera);
        }

        protected void OnDisable()
        {
            // The delegate runs before the cameras are cleared, so a handler can still read them.
            if (OnDisableDelegate != null)
            {
                OnDisableDelegate();
            }

            DistanceEnabler.SetCamera(null);
            BattleLootBehaviour.SetCamera(null);
        }

        public void MoveToNextMonster()
        {
            ResumeAnimation();
        }

        public void MoveToEnd()
        {
            FinishAnimation();
        }

        /// <summary>
        /// يتم ندائها عند نهاية الانميشن
        /// </summary>
        public void SetAnimationAction(Action action)
        {
            // With no camera behaviour assigned, the action is dropped and never called.
            if (_battleCameraBehaviour != null)
            {
                _battleCameraBehaviour.AnimationFinishedAction = action;
            }
        }

        public void SetAnimationToEnemy(int index)
        {
            if (_battleCameraBehaviour != null)
            {
                _battleCameraBehaviour.SetEnemyAnimation(index);
            }
        }

        private void ResumeAnimation()
        {
            if (_battleCameraBehaviour != null)
            {
                _battleCameraBehaviour.Resume();
            }
        }

        private void FinishAnimation()
        {
            if (_battleCameraBehaviour != null)
            {
                _battleCameraBehaviour.FinishAnimation();
            }
        }

        public void StopAnimations()
        {
            if (_battleCameraBehaviour != null)
            {
                _battleCameraBehaviour.StopAnimations();
                // The camera behaviour is also disabled, and nothing here enables it again.
                _battleCameraBehaviour.enabled = false;
            }
        }

        /// <summary>
        /// Slots are 1-based here. With one enemy, the slot is ignored and the monster stands at
        /// (0,0,-1). With three enemies, slot 1 stands at the back centre (0,0,1) and slots 2 and 3
        /// at x -1 and 1 on z 0. Any other pairing returns zero.
        /// </summary>
        public static Vector3 GetMonsterPosition(int battleSlot, int enemiesCount)
        {
            switch (enemiesCount)
            {
                case 1:
                    return new Vector3(0f, 0f, -1f);

                case 2:
                    switch (battleSlot)
                    {
                        case 1:
                            return new Vector3(-0.7f, 0f, 0);
                        case 2:
                            return new Vector3(0.7f, 0f, 0);
                    }

                    break;
                case 3:
                    switch (battleSlot)
                    {
                        case 1:
                            return new Vector3(0f, 0f, 1);
                        case 2:
                            return new Vector3(-1f, 0f, 0);
                        case 3:
                            return new Vector3(1f, 0f, 0);
                    }

                    break;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Columns are centred on pos 2. For example, pos 3 with back 1 gives (1.3, 0, 0.7) with
        /// the default offsets. Any back value other than 1 places the monster in front, at z -0.7.
        /// </summary>
        public Vector3 GetNewMonsterPosition(int pos, int back)
        {
            float deltaX = (pos - 2) * _monsterXOffset;
            float deltaZ = (back == 1) ? _monsterZOffset : -_monsterZOffset;
            return new Vector3(deltaX, 0f, deltaZ);
        }

        /// <summary>
        /// A 3x5 grid numbered row by row from back (z 1) to front (z -1).
        /// </summary>
        public static Vector3 GetMonsterPosition(int positionID)
        {
            // Ids outside 1 to 15 return zero. The column x values -1, -0.7, 0, 0.7 and 1 are not
            // evenly spaced, and id 8 is the origin.
            switch (positionID)
            {
                case 1:
                    return new Vector3(-1f, 0f, 1f);
                case 2:
                    return new Vector3(-0.7f, 0f, 1f);
                case 3:
                    return new Vector3(0f, 0f, 1f);
                case 4:
                    return new Vector3(0.7f, 0f, 1f);
                case 5:
                    return new Vector3(1f, 0f, 1f);
                case 6:
                    return new Vector3(-1f, 0f, 0f);
                case 7:
                    return new Vector3(-0.7f, 0f, 0f);
                case 8:
                    return new Vector3(0f, 0f, 0f);
                case 9:
                    return new Vector3(0.7f, 0f, 0f);
                case 10:
                    return new Vector3(1f, 0f, 0f);
                case 11:
                    return new Vector3(-1f, 0f, -1f);
                case 12:
                    return new Vector3(-0.7f, 0f, -1f);
                case 13:
                    return new Vector3(0f, 0f, -1f);
                case 14:
                    return new Vector3(0.7f, 0f, -1f);
                case 15:
                    return new Vector3(1f, 0f, -1f);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Unlike GetMonsterPosition, slots here are 0-based. Attack positions sit further forward,
        /// at z -2, or at z -3 for a single enemy.
        /// </summary>
        public static Vector3 GetMonsterAttackPosition(int battleSlot, int enemiesCount)
        {
            switch (enemiesCount)
            {
                case 1:
                    return new Vector3(0f, 0f, -3f);
                case 2:
                    switch (battleSlot)
                    {
                        case 0:
                            return new Vector3(-0.2f, 0f, -2);
                        case 1:
                            return new Vector3(0.2f, 0f, -2);
                    }

                    break;
                case 3:
                    switch (battleSlot)
                    {
                        case 0:
                            return new Vector3(0f, 0f, -2);
                        case 1:
                            return new Vector3(-0.2f, 0f, -2);
                        case 2:
                            return new Vector3(0.2f, 0f, -2);
                    }

                    break;
            }

            return Vector3.zero;
        }

        [SerializeField]
        private float _monsterXOffset = 1.3f;

        [SerializeField]
        private float _monsterZOffset = 0.7f;

        public Transform[] _monsterPositions;
    }
}
