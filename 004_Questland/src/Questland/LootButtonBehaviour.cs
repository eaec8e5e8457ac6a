/*
 * Reports a chest or item button as collected a fixed delay after it becomes active. Each enable
 * schedules a time-scaled job that, after _collectDelay, immediately raises BattleRewardCollected
 * with this button's ID and its current screen position. The ID is assigned by
 * BattleLootBehaviour, and the camera is shared through the static SetCamera.
 */
using Tornelia.Questland.MVC;
using UnityEngine;
using System.Collections.Generic;
using strange.extensions.mediation.impl;

namespace Questland
{
    public class LootButtonBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private float _collectDelay;

        public int ID;

        private static Camera _camera;

        public static void SetCamera(Camera camera)
        {
            _camera = camera;
        }

        private Vector2 ScreenPosition()
        {
            if (_camera == null)
            {
                return Vector2.zero;
            }

            Vector3 position = _camera.WorldToScreenPoint(transform.position);
            return new Vector2(position.x, position.y);
        }

        protected override void OnEnable()
        {
            base.OnEnable(); 

            // Every enable schedules another job, so a button enabled twice reports twice.
            Job job = Job.CreateDelayedSec(_collectDelay, SendCollectEvent, this);
            job.Type = Job.ExecuteType.TimeScaledUpdate;

            GameMaster.Jobs.AddJob(job);
        }

        private void SendCollectEvent()
        {
            // Unlike BattleLootBehaviour, this raises the event at once rather than on the next
            // frame.
            GameMaster.Events.Rise(GameEventType.BattleRewardCollected, new Dictionary<string, object>
            {
                { "id", ID },
                { "position", ScreenPosition() }
            });
        }
    }
}
