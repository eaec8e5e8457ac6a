/*
 * Shows an enemy's name, attack, defense and magic in a stats panel while the player holds a press
 * on it. A press, or a held touch moving onto the element, schedules the panel to appear after 0.3
 * seconds through the game's job queue. Releasing or leaving cancels that pending job and hides
 * the panel. Releasing also raises HideEnemyStats, which each listening instance handles by hiding
 * its own panel. The button stays disabled while the panel shows and comes back one frame after
 * hiding.
 */
using System;
using static Tornelia.Questland.Battle.Warrior;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
    public class EnemyStatsBehaviour : ExtendedMonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject _stats;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _attack;
        [SerializeField] private TextMeshProUGUI _defense;
        [SerializeField] private TextMeshProUGUI _magic;
        [SerializeField] private Button _button;
        
        /// <summary>
        /// Id of the pending delayed show job, passed by ref to RemoveDelayedJob so it can be
        /// cancelled before a new one is scheduled or when the press ends.
        /// </summary>
        private uint _jobID;
        
        protected override void Awake()
        {
            // Subscribes to HideEnemyStats, so a release on any instance hides this panel as well.
            ListenToEvents(GameEventType.HideEnemyStats);
            base.Awake();
        }
        
        protected override void OnDisable()
        {
            // Cancels the pending show and any other job this instance created, including the
            // one-frame button re-enable, so none of them run against a disabled object.
            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HideEnemyStats:
                    HideEnemyInfo();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }
        
        public void Setup(IWarriorModel warrior)
        {
            // A null warrior or null InitialStats leaves every label empty instead of throwing.
            var stats = warrior !=  null ? warrior.InitialStats : null;
            
            _name.text = stats != null && !string.IsNullOrEmpty(stats.Name) ? stats.Name : string.Empty;
            _attack.text = stats != null ? StringFormatter.StatNumber( stats.Attack, false) : string.Empty;
            _defense.text = stats != null ? StringFormatter.StatNumber( stats.Defense, false) : string.Empty;
            _magic.text = stats != null ? StringFormatter.StatNumber( stats.Magic, false) : string.Empty;
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            // Replacing any earlier job first keeps one pending show at a time, and the panel
            // appears only if the press lasts 0.3 seconds.
            _jobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.3f, ShowEnemyInfo, this));
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            HideEnemyInfo();
            GameMaster.Events.Rise(GameEventType.HideEnemyStats);
        }

        private void ShowEnemyInfo()
        {
            _button.enabled = false;
            _stats.Activate();
        }

        private void HideEnemyInfo()
        {
            _stats.Deactivate();
            // The button is re-enabled in the next frame, and the job is registered with this as
            // creator so OnDisable can remove it.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                _button.enabled = true;
            }, this));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only a touch that is already down counts, so hovering with nothing pressed never
            // opens the panel, while dragging a held touch onto another enemy starts that enemy's
            // own timer.
            if (!GestureRecognizer.IsAnyTouch()) return;
            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            _jobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.3f, ShowEnemyInfo, this));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            HideEnemyInfo();
        }
    }
}
