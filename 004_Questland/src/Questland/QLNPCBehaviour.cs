/*
 * Drives an NPC speaker with a speech cloud. Show places the cloud and NPC, applies a Spine
 * expression taken from the text, strips that expression, resets the text, then AnimateNPCIn
 * slides the main panel in from ±500 local x. When the slide finishes, AnimateTextCloudIn fades
 * and scales the cloud, and its scale tween then starts the typewriter. The four stored tween
 * handles also act as flags: a non-null in-tween makes a later in-call skip straight to the next
 * stage, and only RemoveAllAnimations, HideTextCloud, RemoveCloudAnimation or
 * FinishCloudAnimationOut clear them. FinishCloudAnimationIn and FinishCloudAnimationOut jump to
 * end states when the player skips.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLNPCBehaviour : MonoBehaviour
    {
        public enum NPCPosition
        {
            Left,
            Right
        }

        /// <summary>
        /// Target colors for SetNPCColor, which tweens to one of them over 0.5 s.
        /// </summary>
        public Color _npcActiveColor;
        public Color _npcInactiveColor;

        [Header("NPC components")]
        [SerializeField] private QLNPCImage _npcSprite;
        [SerializeField] private MeshRenderer _npcRenderer;
        [SerializeField] private SkeletonAnimation _skeletonAnimation;
        [Space(10)]
        [SerializeField] private RectTransform _textContainer;
        [SerializeField] private TMPro.TextMeshProUGUI _textToShow;
        [SerializeField] private TMPro.TextMeshProUGUI _continueText;
        [SerializeField] private QLTypeWritter _writerEffect;
        [SerializeField] private CanvasGroup _mainPanel;
        [SerializeField] private RectTransform _body;
        [SerializeField] private CanvasGroup _textCanvasGroup;
        [Header("Custom positions")]
        [SerializeField] private Transform _uuiQuestNPCPosition;
        [SerializeField] private Transform _newsNPCPosition;
        [SerializeField] private Transform _newsCloudPosition;
        [SerializeField] private Transform _rightCloudPosition;
        [SerializeField] private Transform _leftCloudPosition;
        [SerializeField] private Transform _rightNPCPosition;
        [SerializeField] private Transform _leftNPCPosition;
        [SerializeField] private Transform _wholeNPCWrapper;

        private uint _delayedJobId;
        /// <summary>
        /// Set by SetScale and used as the starting scale in ExitFadeAnimation. It is 0 if SetScale
        /// was never called.
        /// </summary>
        private float _originalScale;
        /// <summary>
        /// Keeps FinishCloudAnimationOut from running again until its slide finishes or Reset
        /// clears the flag.
        /// </summary>
        private bool _skippingAnimation;

        private TweenBase _npcAnimationIn;
        private TweenBase _npcAnimationOut;

        private TweenBase _cloudAnimationIn;
        private TweenBase _cloudAnimationOut;

        /// <summary>
        /// Uniform scale the cloud grows to and shrinks from in the cloud tweens.
        /// </summary>
        private float _cloudsScale = 1f;
        private NPCType _npcType;
        
        /// <summary>
        /// One-shot callback stored by AnimateNPCOut and cleared by OnNPCFadeOut after it runs.
        /// </summary>
        private NpcCharacter.OnNPCFadeOut _onNPCFadeOut;
        
        private void Awake()
        {
            HideTextCloud();
            SetSize();
        }

        /// <summary>
        /// Gathers every shader name first, then reassigns each material the shader that
        /// Shader.Find returns for that name. The change is made on shared materials, so every
        /// renderer using them is affected.
        /// </summary>
        private void Start()
        {
            if(_npcRenderer == null) return;
			string[] shaderNames = new string[_npcRenderer.sharedMaterials.Length];
			
			for(int i = 0; i < _npcRenderer.sharedMaterials.Length; i++)
			{
				shaderNames[i] = _npcRenderer.sharedMaterials[i].shader.name;
			}
			
			for(int i = 0; i < _npcRenderer.sharedMaterials.Length; i++)
			{
				_npcRenderer.sharedMaterials[i].shader = Shader.Find(shaderNames[i]);
			}
        }
        
        private void OnDisable()
        {
            // Continues only while the component is still marked enabled. That is the case when
            // the GameObject is deactivated, not when this component alone is disabled.
            if (!GameMaster.IsInstanceCreated() || !enabled) return;
            
            // Removes only tweens whose Creator is this. The NPC slide-outs, the cloud-out tweens
            // and some fade tweens set no Creator, so they keep running.
            TweensManager.RemoveAllAnimationsByCreator(this);
            Reset();
        }

        private void OnDestroy()
        {
            RemoveAllAnimations();
        }
        
        public void SetNPCColor(bool active)
        {
            // Only one path runs. The sprite is tinted only when there is no renderer. The
            // renderer path tints its material, which Unity instantiates per renderer.
            Color color = active ? _npcActiveColor : _npcInactiveColor;

            if (_npcRenderer == null)
            {
                new TweenGraphicColor(_npcSprite, _npcSprite.color, color)
                {
                    Time = 0.5f
                }.Play();
            }

            if (_npcRenderer != null)
            {
                new TweenRendererColor(_npcRenderer, _npcRenderer.material.color, color)
                {
                    Time = 0.5f
                }.Play();
            }
        }

        public void SetScale(float scale, float cloudsScale = 1f)
        {
            _originalScale = scale;
            _cloudsScale = cloudsScale;

            if (_body != null)
                _body.transform.localScale = new Vector3(scale, scale, scale);
        }

        public void MoveToFront()
        {
            // Raises the grandparent to the last sibling so it draws above its siblings. This
            // needs a transform at least two levels deep.
            transform.parent.parent.SetAsLastSibling();
        }

        public void Show(NPCPosition textPosition, string text, NPCType type)
        {
            // Positions are mirrored: Right puts the cloud and the NPC at the left anchors, and
            // Left puts them at the right anchors.
            _textContainer.transform.position =
                textPosition == NPCPosition.Right ? _leftCloudPosition.position : _rightCloudPosition.position;
            _wholeNPCWrapper.transform.position =
                textPosition == NPCPosition.Right ? _leftNPCPosition.position : _rightNPCPosition.position;

            _npcType = type;
            ShowInternal(text);
        }

        public void SetExpression(string text)
        {
            if (_skeletonAnimation == null)
            {
                return;
            }
            string animationName = NPCs.GetAnimationName(text);

            // The Surprised tag is compared with its square brackets removed. A match is renamed
            // to "suprised" as spelled here, because the loop below needs the exact Spine
            // animation name.
            if (animationName == NPC.GetExpressionString(NPC.ExpressionType.Surprised).Replace("[", string.Empty).Replace("]", string.Empty))
            {
                animationName = "suprised";
            }

            // Linear search by name; if no animation matches, the current animation stays.
            foreach (Spine.Animation a in _skeletonAnimation.Skeleton.Data.Animations)
            {
                if (a.Name == animationName)
                {
                    // timeScale is set before the switch and is not restored anywhere in this
                    // class.
                    _skeletonAnimation.timeScale = 1000f;
                    _skeletonAnimation.AnimationName = a.Name;
                    break;
                }
            }
        }

        #region NPC Animations

        public void AnimateNPCIn(NpcCharacter.OnNPCFadeIn onFadeIn)
        {
            // The in-tween handle is not cleared when the tween finishes, so after one slide-in
            // every later call skips the slide and goes straight to the cloud. onFadeIn is not
            // invoked on this path.
            if (_npcAnimationIn != null || _mainPanel == null)
            {
                AnimateTextCloudIn();
                return;
            }

            QLNPCImage image = _npcSprite;

            if (image == null)
            {
                // Without a sprite there is no slide and no cloud; only the callback runs.
                onFadeIn?.Invoke();
                return;
            }
            
            Vector3 startPos = Vector3.zero;
            Vector3 endPos = Vector3.zero;
            
            // The panel starts on the NPC's side of the screen. With a width of 1080 and the
            // sprite at screen x 800, 540 < 800 gives +500, so it slides in from the right.
            // Without a main camera x is 0, so it starts at -500.
            var x = Camera.main != null ? Camera.main.WorldToScreenPoint(image.transform.position).x : 0f;
            startPos.x = Screen.width / 2f < x ? 500 : -500;

            _mainPanel.transform.localPosition = startPos;

            _npcAnimationIn = new TweenPosition(_mainPanel.transform, startPos, endPos)
            {
                Time = 0.5f,
                Delay = 0.3f,
                UnscaledTime = true,
                Easing =
                {
                    Method = EasingType.ExponentialOut,
                    TimeRate = 6f,
                },
                OnFinish = () =>
                {
                    // The cloud starts first, then the position is snapped, then the callback
                    // runs. The handle is stopped but kept, so it still works as the "already
                    // animated in" flag.
                    AnimateTextCloudIn();

                    _mainPanel.transform.localPosition = endPos;
                    onFadeIn?.Invoke();

                    if (_npcAnimationIn != null)
                    {
                        _npcAnimationIn.Stop();
                    }
                },
                Creator = this
            };
            _npcAnimationIn.Play();
        }

        public void AnimateNPCOut(NpcCharacter.OnNPCFadeOut onFadeOut)
        {
            // The callback is stored before the early return, so with no main panel it waits for a
            // later OnNPCFadeOut.
            _onNPCFadeOut = onFadeOut;
            
            if (_mainPanel == null)
            {
                return;
            }
            
            QLNPCImage image = _npcSprite;

            if (image == null)
            {
                OnNPCFadeOut();
                return;
            }

            // Stops the slide-in so two position tweens do not fight over the panel.
            if (_npcAnimationIn != null && _npcAnimationIn.IsPlaying())
            {
                _npcAnimationIn.Stop();
            }

            // Starts from the current position, so an interrupted slide-in reverses from wherever
            // it stopped. It leaves toward the side chosen by the same screen-centre test.
            Vector3 startPos = _mainPanel.transform.localPosition;
            Vector3 endPos = Vector3.zero;

            var x = Camera.main != null ? Camera.main.WorldToScreenPoint(image.transform.position).x : 0f;
            endPos.x = Screen.width / 2f <  x ? 500 : -500;

            _npcAnimationOut = new TweenPosition(_mainPanel.transform, startPos, endPos)
            {
                Time = 0.6f,
                Delay = 0.1f,
                UnscaledTime = true,
                OnFinish = () =>
                {
                    _mainPanel.transform.localPosition = endPos;
                    // The handle is cleared before the callback, so IsAnimatingCloudOut is already
                    // false when the callback runs.
                    _npcAnimationOut = null;
                    
                    OnNPCFadeOut();
                }
            };
            _npcAnimationOut.Play();
        }

        public void AnimateAllOut(NpcCharacter.OnNPCFadeOut onNPCFadeOut)
        {
            // The cloud shrink (0.1 s) and the NPC slide-out (0.1 s delay plus 0.6 s) run at the
            // same time.
            AnimateTextCloudOut(null);
            AnimateNPCOut(onNPCFadeOut);
        }

        private void OnNPCFadeOut()
        {
            if (_onNPCFadeOut != null)
            {
                _onNPCFadeOut();
                _onNPCFadeOut = null;
            }
        }

        private void ShowInternal(string text)
        {
            // The == null test uses Unity's overloaded equality, which is also true for a
            // destroyed component.
            if (this == null || UnityObjectExtensions.Destroyed(this))
                return;
            SetExpression(text);
            // The expression is read from the raw text before it is cut out.
            text = NPCs.CutOutExpression(text);
            
            // Reset may deactivate the container when no cloud tween is stored, so it must run
            // before the container is reactivated.
            Reset();
            _textContainer.gameObject.SetActive(true);
            _mainPanel.gameObject.SetActive(true);

            _textToShow.text = text;

            AnimateNPCIn(null);
        }

        private void SetSize()
        {
            _wholeNPCWrapper.localScale = new Vector3(1, 1, 1);
        }

        #endregion
        #region Cloud animations

        public void AnimateTextCloudIn()
        {
            // A stored cloud tween means the cloud has already appeared, so only the typing is
            // replayed.
            if (_cloudAnimationIn != null)
            {
                AnimateText();
                return;
            }

            Audio.PlaySound("dialog_appear");

            _textContainer.transform.localScale = new Vector3(_cloudsScale, _cloudsScale, _cloudsScale);
            // Alpha starts at 0 so the cloud stays invisible during the 0.2 s delay.
            _textCanvasGroup.alpha = 0f;

            _cloudAnimationIn = new TweenCanvasGroupAlpha(_textCanvasGroup, 0f, 1f)
            {
                Time = 0.4f,
                Delay = 0.2f,
                UnscaledTime = true,
                Easing =
                {
                    Method = EasingType.ElasticOut,
                    TimeRate = 6f,
                },
                Creator = this
            };
            _cloudAnimationIn.Play();

            new TweenScale(_textContainer.transform, new Vector3(1f, 0f, 1f),
                new Vector3(_cloudsScale, _cloudsScale, _cloudsScale))
            {
                Time = 0.4f,
                UnscaledTime = true,
                Delay = 0.2f,
                Easing = {Method = EasingType.BackOut, TimeRate = 6f},
                OnFinish = () =>
                {
                    // If the text is already active, FinishCloudAnimationIn or an earlier
                    // AnimateText has started typing, so the typewriter is not started a second
                    // time.
                    if (this.Destroyed() || _textToShow.Destroyed() || _textToShow.gameObject.activeSelf)
                        return;

                    AnimateText();

                    if (_cloudAnimationIn != null)
                    {
                        _cloudAnimationIn.Stop();
                    }
                },
                Creator = this
            }.Play();
        }

        public void AnimateText()
        {
            if(this == null || this.Destroyed()|| _textToShow.Destroyed() || _writerEffect.Destroyed())
                return;
            NPCs.PlayExpressionSound(NPCs.GetAnimationName(_textToShow.text), _npcType);
            _textToShow.gameObject.SetActive(true);
            // Hands SetContinueTexts to the typewriter as its callback.
            _writerEffect.Play(SetContinueTexts);
        }

        public void SetQuestScale()
        {
            if (_uuiQuestNPCPosition != null)
            {
                _body.transform.localScale = _uuiQuestNPCPosition.localScale;
            }
        }

        public void AnimateTextCloudOut(Action onFinish)
        {
            // The fade-in is stopped but its handle stays set, so a later AnimateTextCloudIn skips
            // the appear animation and only retypes.
            if (_cloudAnimationIn != null && _cloudAnimationIn.IsPlaying())
            {
                _cloudAnimationIn.Stop();
            }

            _cloudAnimationOut = new TweenCanvasGroupAlpha(_textCanvasGroup, 1f, 0f)
            {
                UnscaledTime = true,
                Time = 0.1f,
            };
            _cloudAnimationOut.Play();

            new TweenScale(_textContainer.transform,
                new Vector3(_cloudsScale, _cloudsScale, _cloudsScale),
                new Vector3(_cloudsScale, 0f, _cloudsScale))
            {
                Time = 0.1f,
                UnscaledTime = true,
                OnFinish = () =>
                {
                    onFinish?.Invoke();
                }
            }.Play();
        }

        /// <summary>
        /// Stops both in-tweens and clears their OnFinish, so the cloud start and any fade-in
        /// callback given to AnimateNPCIn never fire. The unstored cloud scale tween still
        /// finishes, but its active-text guard keeps it from restarting the typing. Everything is
        /// then set directly to its end state.
        /// </summary>
        public void FinishCloudAnimationIn()
        {
            if (_cloudAnimationIn != null)
            {
                _cloudAnimationIn.Stop();
                _cloudAnimationIn.OnFinish = null;
            }

            if (_npcAnimationIn != null)
            {
                _npcAnimationIn.Stop();
                _npcAnimationIn.OnFinish = null;
            }
            
            Audio.StopSound("dialog_appear");
            Audio.StopSound("dialog_print_text");
            NPCs.StopAllSounds();
            
            // Sounds are stopped first so only this one expression sound plays.
            NPCs.PlayExpressionSound(NPCs.GetAnimationName(_textToShow.text), _npcType);
            _textToShow.gameObject.SetActive(true);
            _writerEffect.Finish();
            _textCanvasGroup.alpha = 1f;
            _textContainer.transform.localScale = new Vector3(_cloudsScale, _cloudsScale, _cloudsScale);
            _mainPanel.transform.localPosition = Vector3.zero;

            SetContinueTexts();
        }

        public void FinishCloudAnimationOut(Action onFinish)
        {
            if (_skippingAnimation)
                return;
            _skippingAnimation = true;

            // Unlike the other in-tween, the cloud handle is cleared here, so the next
            // AnimateTextCloudIn plays the full appear animation.
            if (_cloudAnimationIn != null)
            {
                _cloudAnimationIn.Stop();
                _cloudAnimationIn = null;
            }

            if (_npcAnimationIn != null)
            {
                _npcAnimationIn.Stop();
            }

            if (_npcAnimationOut != null)
            {
                _npcAnimationOut.Stop();
            }

            Vector3 startPos = _mainPanel.transform.localPosition;
            Vector3 endPos = Vector3.zero;
            QLNPCImage image = _npcSprite;
            // Unlike the other slide-outs a missing sprite does not end early; x is then 0, as
            // without a main camera.
            var x = Camera.main != null && image != null ? Camera.main.WorldToScreenPoint(image.transform.position).x : 0f;
            endPos.x = Screen.width / 2f < x ? 500 : -500;

            // A 0.2 s slide-out used when skipping, shorter than the 0.6 s normal exit.
            _npcAnimationOut = new TweenPosition(_mainPanel.transform, startPos, endPos)
            {
                Time = 0.2f,
                UnscaledTime = true,
                OnFinish = () =>
                {
                    _skippingAnimation = false;
                    _mainPanel.transform.localPosition = endPos;
                    onFinish?.Invoke();
                }
            };
            _npcAnimationOut.Play();

            SetContinueTexts();
            _textCanvasGroup.alpha = 0f;
            _textContainer.transform.localScale = new Vector3(1f, 0f, 1f);
            _textToShow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing the handle without stopping the tween lets Reset deactivate and collapse the
        /// container.
        /// </summary>
        public void RemoveCloudAnimation()
        {
            _cloudAnimationIn = null;
            Reset();
        }

        public void RemoveAllAnimations()
        {
            if (_cloudAnimationIn != null)
            {
                _cloudAnimationIn.Stop();
            }

            if (_cloudAnimationOut != null)
            {
                _cloudAnimationOut.Stop();
            }

            if (_npcAnimationIn != null)
            {
                _npcAnimationIn.Stop();
            }

            if (_npcAnimationOut != null)
            {
                _npcAnimationOut.Stop();
            }

            // Cleared handles let the next AnimateNPCIn and AnimateTextCloudIn run their full
            // animations.
            _cloudAnimationIn = null;
            _cloudAnimationOut = null;
            _npcAnimationIn = null;
            _npcAnimationOut = null;
        }

        #endregion

        public bool IsAnimatingCloudIn()
        {
            // True while either in-tween plays or the typewriter is still writing. Callers can use
            // it to tell whether a tap should skip.
            return (_cloudAnimationIn != null && _cloudAnimationIn.IsPlaying()) ||
                   (_npcAnimationIn != null && _npcAnimationIn.IsPlaying()) ||
                   _writerEffect.IsWritting();
        }

        public bool IsAnimatingCloudOut()
        {
            return (_cloudAnimationOut != null && _cloudAnimationOut.IsPlaying()) ||
                   (_npcAnimationOut != null && _npcAnimationOut.IsPlaying());
        }

        private void SetContinueTexts()
        {
            // The continue prompt appears only if the text object is active in the hierarchy and
            // enabled.
            _continueText.gameObject.SetActive(_textToShow.isActiveAndEnabled);
            _continueText.text = Lexicon.GetByTextTag("I_INFO_NEWS_MANAGER_TAP_TO_CONTINUE").ToUpper();
        }

        public void HideTextCloud()
        {
            _cloudAnimationIn = null;
            // A zero scale hides the cloud without deactivating it.
            _textContainer.transform.localScale = Vector3.zero;
        }

        public void Hide()
        {
            Reset();
            // AnimateNPCOut overwrites any pending fade-out callback with null.
            AnimateNPCOut(null);
        }

        public void Reset()
        {
            _continueText.gameObject.SetActive(false);
            _textToShow.text = string.Empty;
            _textToShow.gameObject.SetActive(false);
            _writerEffect.Finish();
            _skippingAnimation = false;
            
            // A stored cloud tween keeps the container visible through Reset. This lets a reset
            // between lines keep the cloud on screen.
            if (_cloudAnimationIn == null)
            {
                _textContainer.gameObject.SetActive(false);
                _textContainer.transform.localScale = Vector3.zero;
            }
        }
        
        /// <summary>
        /// Returns true when the tap only completed the typing, false when nothing was being
        /// written.
        /// </summary>
        public bool InstantFinish()
        {
            if (_writerEffect != null && _writerEffect.IsWritting())
            {
                _writerEffect.Finish();
                return true;
            }
            
            return false;
        }

        public void ExitFadeAnimation(Action finishAction)
        {
            // Subtracting (0, -100, 0) moves the transform up 100 units: (0, 20, 0) becomes (0,
            // 120, 0). This tween runs on scaled time, unlike the scale and alpha tweens.
            new TweenPosition(transform, transform.localPosition,
                    transform.localPosition - new Vector3(0, -100f, 0f))
            {
                Time = 0.8f,
                Easing =
                {
                    Method = EasingType.EaseInOut,
                    TimeRate = 2f
                },
                Creator = this
            }.Play();
            var startScale = new Vector3(_originalScale, _originalScale, _originalScale);
            // Shrinks to 70% of the scale last given to SetScale. finishAction runs when this 0.8
            // s tween ends.
            new TweenScale(transform, startScale, (startScale * 0.7f))
            {
                Time = 0.8f,
                UnscaledTime = true,
                OnFinish = () => { finishAction?.Invoke(); },
                Easing =
                {
                    Method = EasingType.EaseInOut,
                    TimeRate = 2f
                }
            }.Play();

            // The fade runs from 0.4 s to 0.7 s and then deactivates the body, so the body is
            // hidden before finishAction runs.
            new TweenCanvasGroupAlpha(_mainPanel, _mainPanel.alpha, 0f)
            {
                Delay = 0.4f,
                Time = 0.3f,
                OnFinish = () => { _body.gameObject.SetActive(false); },
                UnscaledTime = true,
            }.Play();
        }

        /// <summary>
        /// Fades the panel from its current alpha to fully visible over 0.3 s.
        /// </summary>
        public void EnterDialogAnimation(Action finishAction)
        {
            new TweenCanvasGroupAlpha(_mainPanel, _mainPanel.alpha, 1f)
            {
                Time = 0.3f,
                UnscaledTime = true,
                OnFinish = () => { finishAction?.Invoke(); },
            }.Play();
        }

        public void ExitDialogAnimation(Action finishAction)
        {
            new TweenCanvasGroupAlpha(_mainPanel, _mainPanel.alpha, 0f)
            {
                Time = 0.3f,
                UnscaledTime = true,
                OnFinish = () => { finishAction?.Invoke(); },
            }.Play();
        }

        public Transform GetNewsCloudPosition()
        {
            return _newsCloudPosition;
        }

        public void SetNewsPosition(int yOffset = 0)
        {
            if (_body != null && _newsNPCPosition != null)
            {
                var position = _newsNPCPosition.localPosition;
                // The offset is added to the anchor's local y: an anchor at y 50 with yOffset 20
                // places the body at y 70.
                position.y += yOffset;
                _body.transform.localPosition = position;
            }
        }

        public void SetQuestPosition()
        {
            if (_body != null && _uuiQuestNPCPosition != null)
            {
                var position = _uuiQuestNPCPosition.localPosition;
                _body.transform.localPosition = position;
            }
        }

        public Vector3 GetUUIQuestPoisiton()
        {
            // Returns zero when no quest anchor is assigned.
            if (_uuiQuestNPCPosition == null)
            {
                return Vector3.zero;
            }

            return _uuiQuestNPCPosition.localPosition;
        }
    }
}
