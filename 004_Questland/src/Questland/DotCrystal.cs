/*
 * Tints a dot crystal for enabled or disabled moves and drives its Animator through an integer
 * "State" and a "SetState" trigger. It resets to Idle on each enable.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Questland
{
    public class DotCrystal : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer _mesh;
        [SerializeField]
        private SpriteRenderer _sprite;
        [SerializeField]
        private Color _meshDisabledColor;
        [SerializeField]
        private Color _spriteDisabledColor;

        [SerializeField]
        private Animator _animator;

        private void OnEnable()
        {
            SetState(DotAnimationState.Idle);
        }

        public void EnableMoves(bool enable)
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so late
            // calls return here.
            if (this == null || this.Destroyed())
            {
                return;
            }

            if (_sprite != null)
            {
                _sprite.color = enable ? Color.white : _spriteDisabledColor;
            }

            if (_mesh != null)
            {
                // Accessing material gives this renderer its own material instance, so the tint
                // affects only this crystal.
                _mesh.material.SetColor("_MultFinalColor", enable ? Color.white : _meshDisabledColor);
            }
        }

        public void SetState(DotAnimationState state)
        {
            if (_animator == null)
            {
                return;
            }
            
            // Changes are skipped while inactive or when the state is unchanged, so the trigger
            // never fires twice for the same state.
            if (!gameObject.activeInHierarchy || _animator.GetInteger("State") == (int) state)
            {
                return;
            }

            _animator.SetInteger("State", (int) state);
            _animator.SetTrigger("SetState");
        }

        /// <summary>
        /// Counts other than 1, 2 and 4, including 0 and 3, fall back to Idle.
        /// </summary>
        public void SetState(int mergeCount)
        {
            switch (mergeCount)
            {
                case 1:
                    SetState(DotAnimationState.MergeOne);
                    break;
                case 2:
                    SetState(DotAnimationState.MergeTwo);
                    break;
                case 4:
                    SetState(DotAnimationState.MergeFour);
                    break;
                default:
                    SetState(DotAnimationState.Idle);
                    break;
            }
        }
    }
}
