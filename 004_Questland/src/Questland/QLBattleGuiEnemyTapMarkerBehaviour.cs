/*
 * Shows a tap marker over one enemy warrior during the player's decision phase and reports a tap
 * as the player's choice of target. Game events open and close the decision phase, supply the
 * camera and report the chosen attack. The warrior model arrives through HandleInit. Show only
 * activates the marker when all of its gates pass. While the marker is active, Update keeps it
 * positioned over the warrior's hit point in canvas space. A tap hides the marker and raises
 * BattlePlayerDecisionEnd carrying this warrior.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
    public class QLBattleGuiEnemyTapMarkerBehaviour : ExtendedMonoBehaviour, IWarriorListenerView, IAttackView
    {
        /// <summary>
        /// Only this child is switched on and off. The component itself stays active, so Update
        /// keeps running and simply skips positioning while the marker is hidden.
        /// </summary>
        [SerializeField] RectTransform _marker;

        IWarriorModel _warrior;
        Camera _camera;
        bool _isPlayerDecision;
        /// <summary>
        /// Set the first time this warrior is listed among the defenders of a decision start, and
        /// never cleared in this class. Once set, a later GUI_AttackSelected can show the marker
        /// even though that event doesn't check the defender list.
        /// </summary>
        bool _wasEverShowed;
        bool _spellDontShow;

        protected override void Awake()
        {
            ListenToEvents
            (
                GameEventType.BattlePlayerDecisionStart,
                GameEventType.NewBattleEnemyCamera,
                GameEventType.BattlePlayerDecisionEnd,
                GameEventType.GUI_AttackSelected,
                GameEventType.BattleEnded
            );

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattlePlayerDecisionStart:
                    _isPlayerDecision = true;
                    var paramStart = gameEvent.Parameter as BattlePlayerDecisionStartEventParam;
                    // Defenders are matched to this warrior by InitialStats.ID, not by reference.
                    // If the parameter, the defender list or the warrior is missing, the marker
                    // stays hidden.
                    if (paramStart != null && paramStart.Defenders != null && _warrior != null)
                    {
                        for (int i = 0; i < paramStart.Defenders.Length; i++)
                        {
                            if (paramStart.Defenders[i].InitialStats.ID == _warrior.InitialStats.ID)
                            {
                                _wasEverShowed = true;
                                Show();
                                break;
                            }
                        }
                    }
                    break;

                case GameEventType.BattlePlayerDecisionEnd:
                    _isPlayerDecision = false;
                    Hide();
                    break;

                case GameEventType.NewBattleEnemyCamera:
                    // A parameter that isn't a Camera leaves _camera null, and UpdatePosition then
                    // does nothing.
                    _camera = gameEvent.Parameter as Camera;
                    break;

                case GameEventType.GUI_AttackSelected:
                    // The flag is cleared before the new selection is checked, so switching from
                    // an all-enemies or self spell back to a single-target attack lets Show
                    // succeed again.
                    _spellDontShow = false;
                    var paramSpell = gameEvent.Parameter as GUIAttackSelectedEventParam;
                    if (paramSpell != null)
                    {
                        // A null spell is treated as a plain attack, which needs an enemy target.
                        if (paramSpell.Spell == null) Show();
                        else
                        {
                            switch (paramSpell.Spell.Stats.Target)
                            {
                                case SpellTargetType.AllEnemies:
                                case SpellTargetType.Self:
                                    _spellDontShow = true;
                                    Hide();
                                    break;

                                default:
                                    Show();
                                    break;
                            }
                        }
                    }
                    break;

                case GameEventType.BattleEnded:
                    Hide();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        void Show()
        {
            // All gates must pass: decision phase active, warrior ever listed as a defender, no
            // self or all-enemies spell selected, warrior set and alive.
            if (!_isPlayerDecision || !_wasEverShowed || _spellDontShow || _warrior == null || !_warrior.IsAlive) return;

            _marker.gameObject.Activate();
            // Positions the marker at once, so it does not sit in its old place until the next
            // frame.
            UpdatePosition();
        }

        void Hide()
        {
            _marker.gameObject.Deactivate();
        }

        public void Tapped()
        {
            Hide();
            // Ends the decision with this warrior as the chosen target. Any listener for this
            // event, this component included, reacts to it.
            GameMaster.Events.Rise(GameEventType.BattlePlayerDecisionEnd, new BattlePlayerDecisionEndEventParam { Warrior = _warrior });
        }

        protected void Update()
        {
            UpdatePosition();
        }

        void UpdatePosition()
        {
            // Positioning needs the warrior, an active marker and the enemy camera. The
            // HitMarkerPosition point comes from the warrior's WarriorCustomData, so a warrior
            // without that data is skipped.
            if (_warrior == null || !_marker.gameObject.activeSelf || _camera == null) return;

            var customData = _warrior.CustomData as WarriorCustomData;
            if (customData == null) return;

            transform.position = QLUIUtils.WorldToCanvas(_camera, customData.HitMarkerPosition());
        }

        #region IWarriorListenerView
        public void HandleInit(object sender, WarriorEventArgs e)
        {
            // Only the warrior reference is kept. The other warrior callbacks below are
            // deliberately empty.
            _warrior = e.Warrior;
        }

        public void HandleAttack(object sender, WarriorEventArgs e)
        {
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e)
        {
        }

        public void HandleDefense(object sender, WarriorEventArgs e)
        {
        }

        public void Clear() { }
        #endregion

        #region IAttackView
        public void HandleAttackPerforming(object sender, AttackEventArgs e)
        {
            // Once an attack starts playing, the marker is hidden until the next Show succeeds.
            Hide();
        }

        public void HandleAttackHit(object sender, AttackEventArgs e) { }
        #endregion
    }
}
