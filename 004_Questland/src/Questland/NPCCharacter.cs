/*
 * Loads one NPC prefab from an asset bundle under a parent transform and forwards display and
 * animation calls to its QLNPCBehaviour. LoadNpc requests a type, the loader hands the bundle
 * prefab to SpawnNPCGameObject, and EndNPCLoading then runs every callback queued in _onNPCLoaded.
 * A LoadNpc call made before Start is replayed from Start. Most forwarding methods called while a
 * load is pending queue a replay of themselves and also act at once on any NPC already spawned.
 * FadeOut, the animation-finishing methods and the queries act only on the current NPC.
 */
using System;
using Tornelia.Stone.Extensions;
using Stone;
using UnityEngine;

namespace Questland
{
    public class NpcCharacter : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Type of the most recent LoadNpc request, set before the prefab arrives, so it can name
        /// an NPC that is still loading while _spawnedNPC is still the previous one.
        /// </summary>
        private NPCType _currentNPC;
        private bool _isNPCLoading;
        /// <summary>
        /// Set only in Start. Until then LoadNpc defers, and the forwarding methods queue their
        /// replay.
        /// </summary>
        private bool _isGenericNPCReady;
        /// <summary>
        /// Multicast list of actions to run when the next spawn attempt ends. Forwarding methods
        /// add to it while loading, and EndNPCLoading empties it.
        /// </summary>
        private OnNPCLoaded _onNPCLoaded;
        /// <summary>
        /// Holds only one deferred LoadNpc: each call before Start replaces it, so only the last
        /// requested type is loaded.
        /// </summary>
        private OnNPCCharacterReady _onNPCCharacterReady;
        private OnNPCFadeIn _onNPCFadeIn;
        private OnNPCFadeOut _onNPCFadeOut;
        private QLNPCBehaviour _spawnedNPC;
        [SerializeField] private Transform _npcParentTransform;

        public delegate void OnNPCLoaded();

        public delegate void OnNPCFadeIn();

        public delegate void OnNPCFadeOut();

        private delegate void OnNPCCharacterReady();

        protected void Start()
        {
            // The flag is set before the deferred load runs, so that LoadNpc call passes the
            // readiness check instead of deferring again.
            _isGenericNPCReady = true;
            if (_onNPCCharacterReady != null)
            {
                _onNPCCharacterReady();
            }
        }

        private void EndNPCLoading()
        {
            _isNPCLoading = false;

            if (_onNPCLoaded != null)
            {
                // The list is detached before it is invoked, so each callback runs once, and
                // anything a callback queues lands in a fresh list for the next load.
                var onLoaded = _onNPCLoaded;
                _onNPCLoaded = null;
                onLoaded();
            }
        }

        public void LoadNpc(NPCType type, OnNPCLoaded onNpcLoaded = null)
        {
            if (!_isGenericNPCReady)
            {
                _onNPCCharacterReady = () =>
                {
                    LoadNpc(type, onNpcLoaded);
                };

                return;
            }

            // Repeating a request for the NPC already shown returns at once and does not invoke
            // onNpcLoaded.
            if (_currentNPC == type && _spawnedNPC != null)
                return;

            // A second request during a load starts another load. Both callbacks sit in the same
            // queue, which the first finished spawn runs.
            _currentNPC = type;
            _isNPCLoading = true;
            if (onNpcLoaded != null)
            {
                _onNPCLoaded += onNpcLoaded;
            }

            ResourceLoader.LoadNPCBundlePrefab(type, SpawnNPCGameObject);
        }

        private void SpawnNPCGameObject(GameObject prefab)
        {
            // If this component or the parent was destroyed while the bundle loaded, nothing
            // spawns and the queued callbacks are not run.
            if (this == null || this.Destroyed() || _npcParentTransform == null || _npcParentTransform.Destroyed())
                return;

            if (prefab == null)
            {
                Log.Message(MessageType.Warning, "prefab of npc to spawn is null");
                EndNPCLoading();
                return;
            }

            // Only the child named npc is cloned, not the whole bundle prefab. A missing child or
            // a null prefab still ends loading, so the queued callbacks run.
            var downloadedNPCGO = prefab.transform.Find("npc");
            if (downloadedNPCGO == null)
            {
                Log.Message(MessageType.Warning, "Can't find npc object in bundle prefab");
                EndNPCLoading();
                return;
            }

            Transform npcPrefabSpawned = Instantiate(downloadedNPCGO);
            if (npcPrefabSpawned == null)
            {
                Log.Message(MessageType.Warning, "spawned npc go is null");
                _isNPCLoading = false;
                EndNPCLoading();
                return;
            }

            npcPrefabSpawned.name = "NPC GO from bundle";
            // The clone takes the parent's layer. It is then parented with identity scale,
            // rotation and position, so it sits exactly at the parent's origin.
            ResourceLoader.SetLayer(npcPrefabSpawned.transform,
                _npcParentTransform.gameObject.layer);
            npcPrefabSpawned.transform.SetParent(_npcParentTransform);
            npcPrefabSpawned.transform.localScale = Vector3.one;
            npcPrefabSpawned.transform.localEulerAngles = Vector3.zero;
            npcPrefabSpawned.transform.localPosition = Vector3.zero;

            // The previous NPC is destroyed only once the new one is in place, so any of the
            // failures above leave the old one visible.
            if (_spawnedNPC != null)
                Destroy(_spawnedNPC.gameObject);

            // If the clone has no QLNPCBehaviour, _spawnedNPC becomes null and later forwarding
            // calls do nothing, although the clone stays under the parent.
            _spawnedNPC = npcPrefabSpawned.GetComponent<QLNPCBehaviour>();
            if (_spawnedNPC == null)
                Log.Message(MessageType.Warning, "can't get downloadedNPC component from spawned npc object");

            EndNPCLoading();
        }

        public void SetNPCColor(bool active)
        {
            // While loading, the call is queued for replay after the spawn and is still applied
            // now to any NPC already present. For example, during a switch between two NPCs the
            // color is set on the old one immediately and again on the new one.
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetNPCColor(active);
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetNPCColor(active);
        }

        public void Show(QLNPCBehaviour.NPCPosition textPosition, string text)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    Show(textPosition, text);
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.Show(textPosition, text, _currentNPC);
        }

        public void SetScale(float scale, float cloudsScale = 1.0f)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetScale(scale, cloudsScale);
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetScale(scale, cloudsScale);
        }

        public void SetExpression(string text)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetExpression(text);
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetExpression(text);
        }

        public void SetQuestScale()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetQuestScale();
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetQuestScale();
        }

        public void SetQuestPosition()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetQuestPosition();
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetQuestPosition();
        }

        public void MoveToFront()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    MoveToFront();
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.MoveToFront();
        }

        public void FadeIn(OnNPCFadeIn onFadeIn)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    FadeIn(onFadeIn);
                };
            }

            if (_spawnedNPC == null)
                return;

            _onNPCFadeIn = onFadeIn;
            // The callback is stored and passed on. If this call was queued during a load while an
            // old NPC existed, both the old and the new NPC receive it.
            _spawnedNPC.AnimateNPCIn(_onNPCFadeIn);
        }

        public void FadeOut(OnNPCFadeOut onFadeOut = null)
        {
            // Nothing is queued here: during a load the fade applies only to the NPC already
            // present, and nothing happens if none is spawned.
            if (_spawnedNPC == null)
                return;

            _onNPCFadeOut = onFadeOut;
            _spawnedNPC.AnimateAllOut(_onNPCFadeOut);
        }

        public void HideTextCloud()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += HideTextCloud;
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.HideTextCloud();
        }

        public void FadeOutTextCloud(Action onFinish)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    FadeOutTextCloud(onFinish);
                };
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.AnimateTextCloudOut(onFinish);
        }

        public void RemoveCloudAnimation()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += RemoveCloudAnimation;
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.RemoveCloudAnimation();
        }

        public bool IsAnimatingCloudIn()
        {
            // Returns false while no NPC component exists, including before the first spawn
            // completes.
            return _spawnedNPC == null ? false : _spawnedNPC.IsAnimatingCloudIn();
        }

        public void RemoveAllAnimations()
        {
            if (_spawnedNPC == null)
                return;

            _spawnedNPC.RemoveAllAnimations();
        }

        public bool IsAnimatingCloudOut()
        {
            return _spawnedNPC == null ? false : _spawnedNPC.IsAnimatingCloudOut();
        }

        public void FinishCloudAnimationIn()
        {
            if (_spawnedNPC == null)
                return;

            _spawnedNPC.FinishCloudAnimationIn();
        }

        public void FinishCloudAnimationOut(Action onFinish)
        {
            if (_spawnedNPC == null)
                return;

            _spawnedNPC.FinishCloudAnimationOut(onFinish);
        }

        public void Hide()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += Hide;
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.Hide();
        }

        public void Reset()
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += Reset;
            }

            if (_spawnedNPC == null)
                return;

            _spawnedNPC.Reset();
        }

        public void SetLocalPosition(Vector3 pose)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetLocalPosition(pose);
                };
            }


            if (_spawnedNPC == null)
                return;

            _spawnedNPC.transform.localPosition = pose;
        }

        public void GetNewsCloudPosition(Action<Transform> onNPCLoaded)
        {
            // While loading, onNPCLoaded can be called twice: once now with the current NPC's
            // position or null, and once more after the spawn.
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    if (_spawnedNPC != null)
                        onNPCLoaded(_spawnedNPC.GetNewsCloudPosition());
                    else
                        onNPCLoaded(null);
                };
            }

            if (_spawnedNPC != null)
                onNPCLoaded(_spawnedNPC.GetNewsCloudPosition());
            else
                onNPCLoaded(null);
        }

        public void SetNewsPosition(int yOffset = 0)
        {
            if (_isNPCLoading || !_isGenericNPCReady)
            {
                _onNPCLoaded += () =>
                {
                    SetNewsPosition(yOffset);
                };
            }


            if (_spawnedNPC == null)
                return;

            _spawnedNPC.SetNewsPosition(yOffset);
        }

        /// <summary>
        /// Returns the requested type, which may still be loading.
        /// </summary>
        public NPCType GetyNpcType()
        {
            return _currentNPC;
        }

        public Vector3 GetUUIQuestPosition()
        {
            // Falls back to Vector3.zero when no NPC component exists.
            return _spawnedNPC == null ? Vector3.zero : _spawnedNPC.GetUUIQuestPoisiton();
        }
    }
}
