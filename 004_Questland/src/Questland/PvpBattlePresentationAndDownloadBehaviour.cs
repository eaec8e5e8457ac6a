/*
 * Presents the two PvP opponents before a battle and holds the start until both the intro
 * animation and the downloads are done. Show resets the animator and loads the attacker and then
 * the defender through HeroProfiles. The attacker reuses the main hero body rendered to a texture,
 * while the defender's body is moved into the screen itself. The intro plays once the bodies are
 * loaded and CallWhenReadyToStart has marked the level loaded, in either order. When the intro
 * ends, OnAnimationPresentationFinish reruns the base readiness check, which also needs
 * IsDownloadingFinished. Empty overrides turn off the progress display and the background hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
    {
        public class PvpBattlePresentationAndDownloadBehaviour : BattleDownloadBehaviour
        {
            #region Animator constants
            const string ANIMATOR_START_PRESENTATION = "StartPresentation";
            const string ANIMATOR_RESET = "Reset";
            const string ANIMATOR_HIDE = "StartGame";
            #endregion

            #region Fields

            /// <summary>
            /// Set only when the intro animation finishes; it is one half of IsReadyToStartBattle.
            /// </summary>
            bool _isReadyToStart;

            [Header("PVP Presentation bars")]
            [SerializeField]
            QLPvpPresentationHeroBar _attackerBar;
            [SerializeField]
            QLPvpPresentationHeroBar _defenderBar;
            [SerializeField]
            Animator _animator;
            [SerializeField]
            CanvasGroup _fader;
            [SerializeField]
            Image _defenderParent;

            /// <summary>
            /// Base position and scale of each body, captured after it loads; Update applies the
            /// public modifiers on top of them.
            /// </summary>
            Vector3 _heroAttackerLocalPosition;
            Vector3 _heroDefenderLocalPosition;

            Vector3 _heroAttackerScale;
            Vector3 _heroDefenderScale;

            /// <summary>
            /// True from the intro's start until OnAnimationPresentationFinish; gates Update.
            /// </summary>
            bool _isAnimating;

            /// <summary>
            /// StartPresentation needs both flags; ResetPresentation clears them.
            /// </summary>
            bool _bodiesLoaded;
            bool _levelLoaded;

            /// <summary>
            /// Public so they can be driven from outside during the intro. Each frame, Update
            /// multiplies the scales by them and adds the offsets. SetupHeroBars resets only the
            /// scale factors to 1.
            /// </summary>
            public float HeroAttackerScaleModyficator = 1f;
            public float HeroDefenderScaleModyficator = 1f;
            public Vector3 HeroAttackerPositionModyficator = Vector3.zero;
            public Vector3 HeroDefenderPositionModyficator = Vector3.zero;
            public Action OnAnimationFinish;

            /// <summary>
            /// Index 0 is the attacker and index 1 the defender, because the defender load starts
            /// only after the attacker's finishes. If no attacker body is added, the defender lands
            /// at index 0 and the two-body checks skip the per-hero code.
            /// </summary>
            readonly List<HeroBodyBehaviour> _heroBodyBehaviours = new List<HeroBodyBehaviour>();
            /// <summary>
            /// Holds only the bodies that have a SpineBodyBehaviour; used for the helm and idle
            /// toggles.
            /// </summary>
            readonly List<SpineBodyBehaviour> _spineBodies = new List<SpineBodyBehaviour>();

            #endregion

            #region MonoBehaviour methods

            protected void Update()
            {
                // Needs both bodies. For example, base scale (1,1,1) with a factor of 1.2 gives
                // (1.2,1.2,1.2), and an offset of (0,0.5,0) lifts the body half a unit.
                if (!_isAnimating || _heroBodyBehaviours.Count < 2) return;

                _heroBodyBehaviours[0].LocalScale = _heroAttackerScale *
                                                  HeroAttackerScaleModyficator;
                _heroBodyBehaviours[1].LocalScale = _heroDefenderScale *
                                                  HeroDefenderScaleModyficator;

                _heroBodyBehaviours[0].LocalPosition = _heroAttackerLocalPosition + HeroAttackerPositionModyficator;
                _heroBodyBehaviours[1].LocalPosition = _heroDefenderLocalPosition + HeroDefenderPositionModyficator;
            }

            /// <summary>
            /// Replaces the base OnEnable without calling it, so Show is not run on enable; the
            /// DownloadProgress call reaches the empty override here.
            /// </summary>
            protected override void OnEnable()
            {
                DownloadProgress(0);
            }

            public override void Show()
            {
                if (this == null || this.Destroyed()) return;

                // Hides the fader used by AnimateShowBackground, rewinds the animator and clears
                // readiness before the bodies reload.
                _fader.gameObject.Deactivate();

                ResetPresentation();

                _isReadyToStart = false;

                SetupHeroBars();
            }


            /// <summary>
            /// Marks the level loaded and starts the intro if the bodies are already in. The action
            /// replaces any stored one, and base.CallWhenReadyToStart runs it once
            /// IsReadyToStartBattle holds.
            /// </summary>
            public override void CallWhenReadyToStart(System.Action onReadyAction)
            {
                _levelLoaded = true;

                StartPresentation();

                OnReadyToStartBattle = onReadyAction;
            }

            void SetupHeroBars()
            {
                HeroDefenderScaleModyficator = 1f;
                HeroAttackerScaleModyficator = 1f;

                _heroBodyBehaviours.Clear();
                _spineBodies.Clear();

                List<IWarriorModel> attackers = GameMaster.World.CurrentBattleInfo.GetAllAttackers();
                List<IWarriorModel> defenders = GameMaster.World.CurrentBattleInfo.GetAllDefenders();

                // Takes the first warrior's InitialStats.ID as a positive number, or 0 for a
                // missing or empty list; e.g. -42 becomes 42.
                int attackerID = Mathf.Abs(attackers != null && attackers.Count > 0 ? attackers[0].InitialStats.ID : 0);
                int defenderID = Mathf.Abs(defenders != null && defenders.Count > 0 ? defenders[0].InitialStats.ID : 0);

                // Loads in sequence: the defender starts inside the attacker's completion
                // callback, and the intro is tried only after both finish. The attacker uses the
                // main body with a render texture; the defender gets its own body without one.
                SetupHeroBar(true, attackerID, _attackerBar, () =>
                {
                    if (_heroBodyBehaviours.Count > 0)
                    {
                        _heroAttackerScale = _heroBodyBehaviours[0].LocalScale;
                        _heroAttackerLocalPosition = _heroBodyBehaviours[0].LocalPosition;
                    }

                    SetupHeroBar(false, defenderID, _defenderBar, () =>
                    {
                        if (_heroBodyBehaviours.Count > 1)
                        {
                            _heroDefenderScale = _heroBodyBehaviours[1].LocalScale;
                            _heroDefenderLocalPosition = _heroBodyBehaviours[1].LocalPosition;
                        }

                        _bodiesLoaded = true;

                        StartPresentation();

                    }, false);

                }, true);
            }

            /// <summary>
            /// Empty, so the base OnBattleStarted's delayed background fade does nothing here.
            /// </summary>
            protected override void AnimateHideBackground()
            {
            }

            /// <summary>
            /// Fades _fader instead of the base overlay, over 2 seconds without UnscaledTime, and
            /// without first cancelling this object's other tweens.
            /// </summary>
            public override void AnimateShowBackground(Action onFinish)
            {
                _fader.gameObject.Activate();
                _fader.alpha = 0f;
                new TweenCanvasGroupAlpha(_fader, 0f, 1f)
                {
                    Time = 2f,
                    Creator = this,
                    OnFinish = onFinish
                }.Play();
            }

            /// <summary>
            /// Empty: this screen shows no progress bar or labels, though the base download
            /// callbacks still call it.
            /// </summary>
            protected override void DownloadProgress(float progress)
            {
            }

            /// <summary>
            /// onFinish carries the load chain forward, and every branch below ends in a call to
            /// it, including a missing profile or main body. With a null onFinish, nothing is
            /// loaded.
            /// </summary>
            void SetupHeroBar(bool useMainBody, long heroId, QLPvpPresentationHeroBar bar, Action onFinish, bool useRenderTexture)
            {
                if (onFinish == null)
                {
                Log.Message(MessageType.Warning, "On finish was not provided to SetupHeroBars");
                return;
            }

            GameMaster.World.HeroProfiles.Get(heroId, profile =>
            {
                if (profile == null)
                {
                    Log.Message(MessageType.Warning, "profile for id : ", heroId, " is null");
                    onFinish();
                    return;
                }

                if (useMainBody)
                {
                    // With no current main body, no body is added and onFinish is called directly,
                    // so loading continues.
                    if (HeroBodiesManager.MainHeroBody.CurrentBody != null)
                    {
                        SpineBodyBehaviour bodyBehaviour = HeroBodiesManager.MainHeroBody.CurrentBody.GetComponent<SpineBodyBehaviour>();
                        bodyBehaviour.OnSet(() =>
                        {
                            // The local hero's body keeps its equipment. For anyone else the main
                            // body is reused and restyled to that profile's skin and hair colours,
                            // with all items removed and an empty item list forced.
                            if (heroId == (long)GameMaster.Hero.ID)
                            {
                                bodyBehaviour.UpdateItems();

                                bodyBehaviour.ExecuteOnUpdateFinished(() =>
                                {
                                    AfterBodyReceived(HeroBodiesManager.MainHeroBody, bar, profile, useRenderTexture);
                                    onFinish();
                                });
                            }
                            else
                            {
                                bodyBehaviour.ProfileID = profile.ID;

                                bodyBehaviour.RemoveAllItems();
                                bodyBehaviour.SetSkinColor(HeroBody.GetBodyColor(profile.Data.BodyColor));
                                bodyBehaviour.SetHairColor(HeroBody.GetHairColor(profile.Data.HairColor));
                                bodyBehaviour.ForceUpdateLook();
                                bodyBehaviour.ForceItems(new List<GameObject>());
                                bodyBehaviour.UpdateItems();

                                bodyBehaviour.ExecuteOnUpdateFinished(() =>
                                {
                                    AfterBodyReceived(HeroBodiesManager.MainHeroBody, bar, profile, useRenderTexture);
                                    onFinish();
                                });
                            }
                        });
                    }
                    else
                    {
                        Log.Message(MessageType.Warning, "Main hero body has no current body");
                        onFinish();
                    }
                }
                else
                {
                    // Bodies that are not the main body come from HeroBodiesManager for this
                    // profile.
                    HeroBodiesManager.Instance.GetBody(profile, body =>
                    {
                        AfterBodyReceived(body, bar, profile, useRenderTexture);
                        onFinish();
                    });
                }

            }, false);
        }

        /// <summary>
        /// Adds the body before checking for a spine component, so list indices stay aligned with
        /// attacker and defender even when the check fails. Helms stay hidden until PutOnHelms.
        /// </summary>
        void AfterBodyReceived(HeroBodyBehaviour body, QLPvpPresentationHeroBar bar, HeroProfile profile, bool useRenderTexture)
        {
            _heroBodyBehaviours.Add(body);

            GameObject currentBody = body.CurrentBody;
            SpineBodyBehaviour spineBody = currentBody != null ? currentBody.GetComponent<SpineBodyBehaviour>() : null;

            if (spineBody == null)
            {
                Log.Message(MessageType.Warning, "Can't retrieve SpineBodyBehaviour from spawned body");
                return;
            }

            spineBody.EnableDisableHelmWithoutChangingSettings(false);
            _spineBodies.Add(spineBody);

            // The bar receives the hero texture only when rendering to a texture; otherwise the
            // body object itself is placed in the screen.
            bar.Setup(profile, useRenderTexture ? body.GetHeroTexture2D() : null);

            if (!useRenderTexture)
                SetupHeroBodyWithoutRenderTexture(body.gameObject);
        }

        /// <summary>
        /// Reparents the body under _defenderParent, copies that object's layer and resets local
        /// position and scale. It then raises every renderer's sortingOrder by 10005, inactive ones
        /// included; e.g. an order of 3 becomes 10008.
        /// </summary>
        void SetupHeroBodyWithoutRenderTexture(GameObject heroBody)
        {
            if (this == null || this.Destroyed() || heroBody == null) return;

            heroBody.transform.SetParent(_defenderParent.transform);
            ResourceLoader.SetLayer(heroBody.transform, _defenderParent.gameObject.layer);

            heroBody.transform.localPosition = Vector3.zero;
            heroBody.transform.localScale = Vector3.one;

            Renderer[] renderers = heroBody.GetComponentsInChildren<Renderer>(includeInactive: true);

            foreach (Renderer r in renderers)
            {
                r.sortingOrder += 10005;
            }
        }

        void ResetPresentation()
        {
            // Clearing both flags means the intro needs a fresh body load and a fresh
            // CallWhenReadyToStart after each Show.
            _bodiesLoaded = false;
            _levelLoaded = false;

            _animator.SetTrigger(ANIMATOR_RESET);
        }

        void StartPresentation()
        {
            // Called from both load paths; whichever of the two arrives last passes this check.
            if (this == null || this.Destroyed() || !_bodiesLoaded || !_levelLoaded) return;

            _isAnimating = true;

            _animator.SetTrigger(ANIMATOR_START_PRESENTATION);

            Audio.PlayJingle("arena_fight_intro");
        }

        /// <summary>
        /// End-of-intro hook. It stops the per-frame transform updates, marks the intro done and
        /// reruns the base readiness check with no new action. The stored OnReadyToStartBattle and
        /// OnBattleStarted run only if the downloads have finished too.
        /// </summary>
        public void OnAnimationPresentationFinish()
        {
            _isAnimating = false;

            _isReadyToStart = true;

            base.CallWhenReadyToStart(null);
        }

        public void ToggleIdleAnimations()
        {
            // Toggles the waiting animation on each collected spine body.
            for (int i = 0; i < _spineBodies.Count; i++)
            {
                _spineBodies[i].ToggleWaitingForBattleAnimation();
            }
        }

        protected override bool IsReadyToStartBattle()
        {
            // The base version is always true; here both the intro and the downloads must be done.
            return _isReadyToStart && IsDownloadingFinished;
        }

        protected override void OnBattleStarted()
        {
            // Fires StartGame before the base hides the download container and schedules the
            // background hide, which is empty here.
            _animator.SetTrigger(ANIMATOR_HIDE);

            base.OnBattleStarted();
        }

        public void ShowAnimationFinished()
        {
            OnAnimationFinish?.Invoke();
        }

        public void PutOnHelms()
        {
            // Restores the helms hidden in AfterBodyReceived.
            for (int i = 0; i < _spineBodies.Count; i++)
            {
                _spineBodies[i].EnableDisableHelmWithoutChangingSettings(true);
            }
        }

        public void FadeUpperHero()
        {
            // Index 1 is the defender when both bodies loaded; with fewer than two bodies nothing
            // fades.
            if (_heroBodyBehaviours == null || _heroBodyBehaviours.Count < 2) return;

            _heroBodyBehaviours[1].Fade(1, 0, 0.15f);
        }

        #endregion
    }
}
