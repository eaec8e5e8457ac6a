/*
 * Displays one round of the attack order as a row of avatars with a round number and a background
 * tinted for the current or upcoming turn. Setup reuses avatar instances, creating more from the
 * template when needed and hiding leftovers, then widens the row to fit them. When a slot becomes
 * current, its background fades from the next-turn colour to the current-turn colour over one
 * second. ColorBackground cancels any fade and sets the colour directly.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLAttackOrderSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _roundNumber;

        [SerializeField] private Transform _slotParent;
        [SerializeField] private QLAttackOrderAvatarBehaviour _avatarTemplate;

        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private float _initialSize;
        [SerializeField] private float _avatarSize;

        [SerializeField] private Image _background;
        [SerializeField] private Color _currentTurnColor;
        [SerializeField] private Color _nextTurnColor;

        private readonly List<QLAttackOrderAvatarBehaviour> _avatars = new List<QLAttackOrderAvatarBehaviour>();

        /// <summary>
        /// Becomes true only when the fade finishes or ColorBackground sets it. While a fade runs
        /// it stays false.
        /// </summary>
        private bool _isCurrent;
        private TweenBase _animation;

        private void OnDisable()
        {
            // A fade cut short here leaves _isCurrent false, so the next Setup with currentTurn
            // starts the fade again.
            TweensManager.RemoveAnimation(_animation);
            _animation = null;
        }

        private void OnAnimationFinished()
        {
            _animation = null;
            _isCurrent = true;
        }

        public void MakeCurrentTurn()
        {
            // A fade already running is left to finish rather than restarted.
            if (_animation != null) return;
            
            // Follows the scaled game time. OnAnimationFinished clears the handle and marks the
            // slot current.
            _animation = new TweenImageColor(_background, _nextTurnColor, _currentTurnColor)
            {
                UnscaledTime = false,
                Creator = this,
                Time = 1,
                OnFinish = OnAnimationFinished
            };

            _animation.Play();
        }
        
        public void MakeNextTurn()
        {
            ColorBackground(false);
        }

        private void ColorBackground(bool isCurrentTurn)
        {
            TweensManager.RemoveAnimation(_animation);
            _animation = null;
            
            _isCurrent = isCurrentTurn;
            _background.color = isCurrentTurn ? _currentTurnColor : _nextTurnColor;
        }
        
        public void Setup(List<QLBattleGuiAttackOrderBehaviour.AttackLog> attacks, bool currentTurn)
        {
            if (attacks == null || attacks.Count <= 0)
            {
                GLog.Warning("no attacks given to attack order slot");
                return;
            }
  
            // The fade plays only on the change from not-current to current. Slots that are
            // already current, or that are next-turn, get their colour set directly.
            if (!_isCurrent && currentTurn)
            {
                MakeCurrentTurn();
            }
            else
            {
                ColorBackground(currentTurn);
            }

            // Turn is zero-based, so turn 0 is shown as "1".
            _roundNumber.text = (attacks[0].Turn + 1).ToString();
            
            for (int i = 0; i < attacks.Count; i++)
            {
                // Avatars are created on demand and kept. Extra ones from a longer earlier round
                // are hidden by the loop below.
                if (_avatars.Count <= i)
                {
                    _avatars.Add(Instantiate(_avatarTemplate, _slotParent));
                }

                var avatar = _avatars[i];
                avatar.Setup(attacks[i]);
                avatar.gameObject.Activate();
            }

            for (int i = attacks.Count; i < _avatars.Count; i++)
            {
                _avatars[i].gameObject.Deactivate();
            }
            
            // For example, _initialSize 40, _avatarSize 60 and 3 attacks give a width of 220.
            _rectTransform.sizeDelta = new Vector2(_initialSize + _avatarSize * attacks.Count, _rectTransform.sizeDelta.y);
        }

        public float GetWidth()
        {
            // Returns the width set by the last Setup, or the serialized size before any Setup.
            return _rectTransform.sizeDelta.x;
        }
    }
}
