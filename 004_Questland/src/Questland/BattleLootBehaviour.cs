/*
 * Spawns battle loot from fixed pools of gold and item transforms and reports each piece as
 * collected by raising BattleRewardCollected with its id and screen position. SetupGold activates
 * the next free gold transform and schedules its automatic collection, while the public SetupItem
 * picks an item transform by quality, shows it after a delay and hands the id to its
 * LootButtonBehaviour child. A static camera set through SetCamera is shared with
 * LootButtonBehaviour and used for touch raycasts and world-to-screen conversion. When the auto
 * attack mode changes to anything but Off, every active gold piece is reported at once.
 */
using Tornelia.Questland.MVC;
using strange.extensions.mediation.impl;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class BattleLootBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private float _autoGoldCollectDelay = 2f;

        [SerializeField]
        private float _chestShowDelay = 0.3f;

        [SerializeField]
        private Transform[] _gold;

        [SerializeField]
        private Transform[] _item;

        /// <summary>
        /// Count of gold transforms handed out so far, which is also the index of the next free
        /// slot in _gold.
        /// </summary>
        private int _goldCount;

        /// <summary>
        /// Reward id for each gold transform set up so far. ForceCollect and CheckItemsSelected
        /// index it directly, so an active gold transform needs an entry here.
        /// </summary>
        private readonly Dictionary<Transform, int> _ids = new Dictionary<Transform, int>();

        private int _layerMask;

        private bool _autoCollect;

        private static Camera _camera;

        /// <summary>
        /// Maps each quality to an index into _item. Qualities missing from this table are rejected
        /// by the public SetupItem. All four listed qualities map to index 0.
        /// </summary>
        private static readonly Dictionary<GearItem.ItemQuality, int> QualityIndex =
            new Dictionary<GearItem.ItemQuality, int>
            {
                { GearItem.ItemQuality.Common, 0 },
                { GearItem.ItemQuality.Uncommon, 0 },
                { GearItem.ItemQuality.Rare, 0 },
                { GearItem.ItemQuality.Epic, 0 }
            };

        /// <summary>
        /// Static, so the camera is shared by every instance of this class, and it is passed on to
        /// every loot button.
        /// </summary>
        public static void SetCamera(Camera camera)
        {
            _camera = camera;
            LootButtonBehaviour.SetCamera(camera);
        }

        public void SetAutoCollect(bool autoCollect)
        {
            _autoCollect = autoCollect;
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.BattleAutoAttackChanged);

            base.Awake();

            // Shifts each layer index into its bit, so the raycast tests only these two layers.
            _layerMask = (1 << LayerMask.NameToLayer("RewardGold")) | (1 << LayerMask.NameToLayer("RewardExperience"));
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleAutoAttackChanged:
                    // Only gold is force-collected here. Item transforms are left to their own
                    // buttons.
                    if ((BattleAttackMode) gameEvent.Parameter != BattleAttackMode.Off)
                    {
                        ForceCollect(_gold);
                    }

                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void CheckSelectedItems()
        {
            // Touch picking is skipped when there is no battle camera or no touch, while
            // auto-collect is on, or when Camera.main is missing, since its z is read below.
            if (_camera == null || !GestureRecognizer.IsAnyTouch() || _autoCollect || Camera.main == null)
            {
                return;
            }

            Vector3 touchStartPosition = GestureRecognizer.CurrentPosition();

            Vector3 screenToTouchPos = new Vector3(touchStartPosition.x, touchStartPosition.y, Camera.main.transform.position.z);
            Ray touchRay = _camera.ScreenPointToRay(screenToTouchPos);
            // RaycastAll returns every hit along the ray on the two reward layers, so overlapping
            // coins can all be reported from one touch.
            RaycastHit[] hits = Physics.RaycastAll(touchRay, Mathf.Infinity, _layerMask);

            if (hits == null || hits.Length <= 0)
            {
                return;
            }

            for (var i = 0; i < hits.Length; i++)
            {
                // Only the gold pool is matched against hits.
                CheckItemsSelected(_gold, hits[i], touchStartPosition);
            }
        }

        /// <summary>
        /// A hit matches a piece when its collider is the Collider on that piece's child named
        /// "Collider". The Vector3 touch position arrives here as a Vector2, which drops its z.
        /// </summary>
        private void CheckItemsSelected(Transform[] items, RaycastHit hit, Vector2 hitPosition)
        {
            for (var i = 0; i < items.Length; i++)
            {
                if (!items[i].gameObject.activeSelf)
                {
                    continue;
                }

                if (hit.collider == items[i].transform.Find("Collider").GetComponent<Collider>())
                {
                    NotifyLootCollected(_ids[items[i]], hitPosition, items[i].gameObject);
                }
            }
        }

        /// <summary>
        /// The delayed job checks the body again because Unity reports a destroyed object as null,
        /// and it takes the screen position at firing time, not when it was scheduled.
        /// </summary>
        private void ScheduleAutoCollect(int id, Transform body, float time)
        {
            Job job = Job.CreateDelayedSec(time, () =>
            {
                if (body == null)
                {
                    return;
                }

                NotifyLootCollected(id, BodyScreenPosition(body), body.gameObject);
            }, this);
            job.Type = Job.ExecuteType.TimeScaledUpdate;

            GameMaster.Jobs.AddJob(job);
        }

        private void NotifyLootCollected(int id, Vector2 hitPosition, GameObject gameObject)
        {
            // Inactive or destroyed pieces raise nothing. Nothing here deactivates the piece, so
            // the scheduled job and ForceCollect can each report a piece that is still active.
            if (gameObject == null || !gameObject.activeSelf)
            {
                return;
            }

            GameMaster.Events.RiseNextFrame(GameEventType.BattleRewardCollected, new Dictionary<string, object>
            {
                { "id", id },
                { "position", hitPosition }
            });
        }

        private Vector2 BodyScreenPosition(Transform body)
        {
            // Without a camera or body, the position falls back to the screen origin.
            if (_camera == null || body == null)
            {
                return Vector2.zero;
            }

            var screenPosition = _camera.WorldToScreenPoint(body.position);

            return new Vector2(screenPosition.x, screenPosition.y);
        }

        private void DisableItems(Transform[] items)
        {
            for (var i = 0; i < items.Length; i++)
            {
                items[i].gameObject.SetActive(false);
            }
        }

        public void DisableAll()
        {
            DisableItems(_gold);
            DisableItems(_item);
        }

        /// <summary>
        /// The count is passed by ref, so this advances the pool's cursor. With three gold
        /// transforms, the fourth call returns false and activates nothing. A reused transform has
        /// its id overwritten.
        /// </summary>
        private bool SetupItem(int id, Transform[] items, ref int count)
        {
            if (count >= items.Length)
            {
                return false;
            }

            items[count].gameObject.SetActive(true);

            _ids[items[count]] = id;

            ScheduleAutoCollect(id, items[count], _autoGoldCollectDelay);

            count++;

            return true;
        }

        private void ForceCollect(Transform[] items)
        {
            for (var i = 0; i < items.Length; i++)
            {
                if (!items[i].gameObject.activeSelf)
                {
                    continue;
                }

                NotifyLootCollected(_ids[items[i]], BodyScreenPosition(items[i]), items[i].gameObject);
            }
        }

        public bool SetupItem(int id, GearItem.ItemQuality quality)
        {
            // Qualities not in QualityIndex are logged and refused before any job is scheduled.
            if (!QualityIndex.ContainsKey(quality))
            {
                Log.Message(MessageType.Warning,"missing item quality during loot spawn, quality: " + quality);
                return false;
            }

            var index = QualityIndex[quality];

            if (index < 0 || index >= _item.Length)
            {
                Log.Message(MessageType.Warning, "missing loot item of quality: " + quality);
                return false;
            }

            // The chest appears only after _chestShowDelay. The button lookup below must therefore
            // include inactive children.
            Job job = Job.CreateDelayedSec(_chestShowDelay, () => { _item[index].gameObject.SetActive(true); }, this);
            job.Type = Job.ExecuteType.TimeScaledUpdate;

            GameMaster.Jobs.AddJob(job);

            LootButtonBehaviour[] button = _item[index].transform.GetComponentsInChildren<LootButtonBehaviour>(true);

            // With no button, the pending show job is removed and the item is kept hidden, so no
            // chest appears that cannot report its id.
            if (button == null || button.Length == 0)
            {
                uint jobId = job.Id;
                GameMaster.Jobs.RemoveDelayedJob(ref jobId);

                _item[index].gameObject.SetActive(false);

                Log.Message(MessageType.Warning, "cannot find loot button behaviour script for quality: " + quality);
                return false;
            }

            // Only the first button found receives the id.
            button[0].ID = id;

            return true;
        }

        public bool SetupGold(int id)
        {
            return SetupItem(id, _gold, ref _goldCount);
        }
    }
}
