/*
 * Drives the guided tutorials. It holds at most one running Tutorial, the highlight, dialogue,
 * fade and input-blocking widgets, and a static registry of on-screen elements that steps can
 * point at. StartTutorial, SkipTutorial and ForceStartTutorial build a Tutorial by type; its steps
 * call HighlightElement, ShowDialogue and StepFinished, and FinishTutorial tears everything down
 * and raises TutorialCompleted. A highlight request for an element that has not registered yet is
 * parked in _waitForStep, replayed by RegisterElement when the element appears, and ended by
 * Update if it does not appear in time. Completion is read from flags packed in the hero's
 * tutorial step value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLTutorialManager : ExtendedMonoBehaviour
    {
        [SerializeField] private Canvas _panelCanvas;
        [SerializeField] private GameObject _inputBlocker;
        [SerializeField] private QLTutorialHighlighter _widgetHighlighter;
        [SerializeField] private QLNPCDialogue _npcDialog;
        [SerializeField] private Tutorial _tutorial;
        [SerializeField] private GameObject _tappableAreas;
        [SerializeField] private Image _customFade;
        [Space(10f)]
        [SerializeField] private AnimationCurve _cameraEasing;

        /// <summary>
        /// Seconds Update waits for a requested element before forcing the tutorial to end; the
        /// longer value applies when Device.GetMemoryEfficiency returns 0.
        /// </summary>
        private const int WAIT_FOR_GUI_ELEMENT_TIMEOUT_SEC = 5;

        // older devices can load UI longer
        private const int WAIT_FOR_GUI_ELEMENT_TIMEOUT_SEC_OLD_DEVICES = 10;

        /// <summary>
        /// The first manager to wake keeps the slot; later ones leave it unchanged.
        /// </summary>
        private static QLTutorialManager _instance;
        /// <summary>
        /// Static, so elements can register and stay listed independently of the manager; entries
        /// can be destroyed objects, so lookups prune them first.
        /// </summary>
        private static readonly List<TutorialElementBehaviour> _elements = new List<TutorialElementBehaviour>();

        private TweenBase _animHighlight;
        private TweenBase _animDialog;

        /// <summary>
        /// Unscaled seconds spent waiting for a parked element; reset on ScreenChanged, on each
        /// HighlightElement call and while network or download work is running.
        /// </summary>
        private float _alredyWaitSec;

        /// <summary>
        /// Parked highlight request; an ElementType of Unknown means nothing is waiting.
        /// </summary>
        private readonly TutorialStep _waitForStep = new TutorialStep();

        protected override void Awake()
        {
            ListenToEvents(GameEventType.ScreenChanged);

            if (_instance == null) {
                _instance = this;
            }

            // Starts with the blocker hidden and the tutorial UUI block released.
            BlockInput(false);

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type) {
                case GameEventType.ScreenChanged:
                    _alredyWaitSec = 0f;
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        public static QLTutorialManager Instance {
            get {
                // Null before GameMaster exists, which turns the static helpers below into no-ops.
                if (GameMaster.IsInstanceCreated() == false || _instance == null) {
                    return null;
                }
                return _instance;
            }
        }

        /// <summary>
        /// The tween is passed by ref so the caller's field tracks the new tween. A running tween
        /// is stopped and the fade starts from the current alpha, so reversing mid-fade has no
        /// jump. obj needs a CanvasGroup.
        /// </summary>
        private static void AnimateIn(ref TweenBase anim, GameObject obj, float time = 0.8f)
        {
            obj.gameObject.SetActive(true);

            CanvasGroup cg = obj.GetComponent<CanvasGroup>();

            if (anim != null && anim.IsPlaying()) {
                anim.Stop();
            }

            anim = new TweenCanvasGroupAlpha(cg, cg.alpha, 1.0f) {
                Time = time
            };
            anim.Play();
        }

        private static void AnimateOut(ref TweenBase anim, GameObject obj, float time = 0.8f)
        {
            CanvasGroup cg = obj.GetComponent<CanvasGroup>();

            if (anim != null && anim.IsPlaying()) {
                anim.Stop();
            }

            // Fades to 0.01 rather than 0 and deactivates the object only when the fade finishes.
            anim = new TweenCanvasGroupAlpha(cg, cg.alpha, 0.01f) {
                Time = time,
                OnFinish = () => { obj.gameObject.SetActive(false); }
            };
            anim.Play();
        }

        public bool IsDialogueCloudFinished()
        {
            return _npcDialog.NpcsDialogueAnimationsIsFinished();
        }

        public void ShowHighlight()
        {
            AnimateIn(ref _animHighlight, _widgetHighlighter.gameObject);
        }

        public void CloseHighlight(bool preserveBackground = false)
        {
            // With preserveBackground the highlighter stays as it is and only the closed event is
            // raised.
            if (preserveBackground) {
                GameMaster.Events.Rise(GameEventType.TutorialHighlightClosed);
                return;
            }

            AnimateOut(ref _animHighlight, _widgetHighlighter.gameObject);
            GameMaster.Events.Rise(GameEventType.TutorialHighlightClosed);
            _widgetHighlighter.gameObject.SetActive(false);
        }

        public void CloseDialog()
        {
            AnimateOut(ref _animDialog, _npcDialog.gameObject, 0.6f);
        }

        public void HideIndicators()
        {
            _widgetHighlighter.HideHand();
        }

        /// <summary>
        /// Passed to the highlighter as the tap callback; it ends the tutorial's current step, if
        /// there is one.
        /// </summary>
        private void ButtonElementTapped()
        {
            if (_tutorial == null) return;
            TutorialStep step = _tutorial.GetCurrentStep();
            if (step != null) {
                step.OnStepEnded();
            }
        }

        public void UseCustomFade(bool fadeIn, float time, Action onFinish)
        {
            _customFade.gameObject.SetActive(true);
            // Fade-in goes from 0 to 1 alpha and fade-out from 1 to 0. onFinish runs first, then
            // the image is hidden, even after a fade-in. Creator is set so FinishTutorial can
            // remove the tween.
            new TweenImageAlpha(_customFade, (fadeIn ? 0 : 1), (fadeIn ? 1 : 0)) {
                Time = time,
                OnFinish = () => {
                    onFinish?.Invoke();

                    _customFade.gameObject.SetActive(false);
                },
                Creator = this,
            }.Play();
        }

        /**
         * Highlight gui element on screen (for example: button)
         * and show in combination with npc text
         */
        public void HighlightElement(TutorialElementType elementType, int userData, TextPosition textPosition, string titleText = "", float textOffset = 0f)
        {
            // Any call resets the wait timer, including one that ends up parking a new request.
            _alredyWaitSec = 0f;
            RemoveDestroyedElements();

            // Takes the first registered element that matches both type and user data.
            for (int i = 0; i < _elements.Count; i++) {
                TutorialElementBehaviour ele = _elements[i];
                if (ele.Type != elementType || ele.UserData != userData) continue;

                ShowHighlight();
                ResetWaitForElements();
                BlockInput(false);

                // Highlight forms are chosen in this order: several rects, one rect, a button
                // widget, then the element's own transform. Only the several-rect and button forms
                // receive the tap callback.
                if (ele.TutorialElementRects != null && ele.TutorialElementRects.Count > 0) {
                    _widgetHighlighter.HighlightRectElements(ele.Type, ele.TutorialElementRects, textPosition, titleText, textOffset, ButtonElementTapped);
                }
                else if (ele.TutorialElementRectToHighlight != null) {
                    _widgetHighlighter.HighlightRectElement(elementType, ele.TutorialElementRectToHighlight, ele.RoundCorners, ele.TapInZone, ele.ShowTap, ele.ShowArrow, textPosition, titleText, textOffset);
                }
                else if (ele.ButtonWidget != null) {
                    _widgetHighlighter.HighlightButtonElement(ele.Type, ele.ButtonWidget, ButtonElementTapped, ele.RoundCorners);
                }
                else {
                    _widgetHighlighter.HighlightElement(ele.Type, ele.transform, ele.RoundCorners, ele.TapInZone, ele.ShowTap, ele.ShowArrow, textPosition, titleText, textOffset);
                }

                return;
            }

            // No match yet, so the request is parked and the highlighter is shown with the
            // background blocked. The screen stays locked until RegisterElement replays the
            // request or Update times out.
            _waitForStep.ElementType = elementType;
            _waitForStep.ElementUserData = userData;
            _waitForStep.CustomText = titleText;
            _waitForStep.TxtPosition = textPosition;
            _waitForStep.TextOffset = textOffset;
            ShowHighlight();
            _widgetHighlighter.BlockBackground(true, QLTutorialHighlighter.BackgroundOpacityMode.Normal);
        }

        public void HideElement()
        {
            _widgetHighlighter.HideElement();
        }

        private void ResetWaitForElements()
        {
            // Only type, user data and text are cleared. Type Unknown alone marks that nothing is
            // pending, and position and offset are overwritten on the next park.
            _waitForStep.ElementType = TutorialElementType.Unknown;
            _waitForStep.ElementUserData = 0;
            _waitForStep.CustomText = string.Empty;
        }

        protected void Update()
        {
            if (_waitForStep.ElementType != TutorialElementType.Unknown) {
                // Unscaled time keeps the timeout running when the game's time scale is zero.
                _alredyWaitSec += Time.unscaledDeltaTime;

                if (GameMaster.Network.IsRequestInProgress() || GameMaster.Resources.IsDownloading()) {
                    // Pending network requests or downloads restart the count every frame, so slow
                    // loading is not mistaken for a missing element.
                    _alredyWaitSec = 0;
                }

                // older devices can load game ui for several seconds, so we need to increase timeout handling
                if (_alredyWaitSec > (Device.GetMemoryEfficiency() == 0? WAIT_FOR_GUI_ELEMENT_TIMEOUT_SEC_OLD_DEVICES : WAIT_FOR_GUI_ELEMENT_TIMEOUT_SEC)) {
                    // With the 5-second limit, the first frame after 5 unscaled seconds without
                    // the element logs a warning and hands over to ForceEndTutorial.
                    Log.Message(MessageType.Warning, "tutorial - element not found (timeout), type: ", _waitForStep.ElementType, " data: ", _waitForStep.ElementUserData);
                    ForceEndTutorial();
                }
            }
            else {
                _alredyWaitSec = 0f;
            }
        }

        public void CloseHighlightedElement(TutorialElementType elementType, int userData)
        {
            RemoveDestroyedElements();

            for (int i = 0; i < _elements.Count; i++) {
                TutorialElementBehaviour ele = _elements[i];
                if (ele.Type == elementType && ele.UserData == userData) {
                    return;
                }
            }
        }

        /**
         * Show dialogue
         */
        public void ShowDialogue(List<QLNPCDialogue.Dialogue> dialogues, Action onEnd = null, bool showBackground = true)
        {
            // Fades the dialogue widget in, then passes the dialogues, the end callback and the
            // background choice to it.
            AnimateIn(ref _animDialog, _npcDialog.gameObject);
            _npcDialog.ShowDialogue(dialogues, onEnd, showBackground);
        }

        private void HideAllWidgets()
        {
            _npcDialog.gameObject.SetActive(false);
            _inputBlocker.gameObject.SetActive(false);
            _widgetHighlighter.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps a type to its Tutorial subclass; any other type logs a warning and returns null,
        /// which callers check.
        /// </summary>
        private Tutorial CreateTutorial(TutorialType type)
        {
            switch (type)
            {
                case TutorialType.Initial:
                    return new TutorialInitial();
                case TutorialType.Market:
                    return new TutorialMarket();
                case TutorialType.Tavern:
                    return new TutorialTavern();
                case TutorialType.Orb:
                    return new TutorialOrb();
                case TutorialType.BossStage:
                    return new TutorialBossStage();
                case TutorialType.ChallengeCraft:
                    return new TutorialChallengeCraft();
                default:
                    Log.Message(MessageType.Warning, "tutorial - can't create tutorial instance");
                    break;
            }

            return null;
        }

        public static bool IsTutorialActive()
        {
            // False when no manager instance is available.
            return Instance?.IsAnyTutorialActive() ?? false;
        }

        public static void BreakTutorial()
        {
            Instance?.FinishTutorial(false);
        }

        public static void EndTutorial()
        {
            Instance?.FinishTutorial(true);
        }

        public void FinishTutorial(bool markCompleted)
        {
            // Widgets, input blocking, the pending request and the manager's own tweens are reset
            // even when no tutorial is running.
            BlockInput(false);
            ResetWaitForElements();
            HideAllWidgets();
            TweensManager.RemoveAllAnimationsByCreator(this);
            _customFade.gameObject.SetActive(false);

            if (_tutorial == null) return;
            _tutorial.Cancel();

            // Each step's tweens, delayed jobs and delegates are removed so nothing left over from
            // the finished tutorial fires later.
            foreach (var step in _tutorial.GetAllSteps()) {
                TweensManager.RemoveAllAnimationsByCreator(step);
                GameMaster.Jobs.RemoveDelayedJobByCreator(step);
                step.RemoveMyDelegates();
            }

            // The type is read before the field is cleared. End runs only when the tutorial counts
            // as completed, and finishing the Initial tutorial that way asks NotificationManager
            // for a token.
            TutorialType type = _tutorial.Type;

            if (markCompleted) {
                _tutorial.End();
            }

            _tutorial = null;

            if (markCompleted && type == TutorialType.Initial) {
                NotificationManager.AskForToken();
            }

            // Raised for breaks as well as completions, but not when there was no tutorial.
            GameMaster.Events.Rise(GameEventType.TutorialCompleted);
        }

        // skip tutorial and mark as completed
        public void SkipTutorial(TutorialType type)
        {
            // Ignored while another tutorial runs. The instance is created only so that
            // FinishTutorial(true), reached through EndTutorial, can call End on it without ever
            // starting it.
            if (_tutorial != null || type == TutorialType.Unknown) return;

            _tutorial = CreateTutorial(type);
            if (_tutorial == null) return;

            EndTutorial();
        }

        public bool StartTutorial(TutorialType type)
        {
            // Refuses when a tutorial is running, when the type is Unknown, or when the tutorial
            // is already completed.
            if (_tutorial != null || type == TutorialType.Unknown || IsTutorialCompleted(type)) return false;

            if (type == TutorialType.Initial) {
                GameMaster.Analytics.InitialFlowEvent("tutorial_start");
            }

            _tutorial = CreateTutorial(type);
            if (_tutorial == null) return false;

            // Returns true once the instance exists; input is blocked and tappable areas are shown
            // only when Initialize succeeds.
            if (_tutorial.Initialize()) {
                BlockInput(true);
                _tappableAreas.SetActive(true);
            }

            return true;
        }

        public bool ForceStartTutorial(TutorialType type)
        {
            // Skips StartTutorial's checks, overwrites the current tutorial and begins at step 0
            // through Start instead of Initialize.
            _tutorial = CreateTutorial(type);
            if (_tutorial == null) return false;

            _tutorial.StepIndex = 0;
            _tutorial.Start();

            BlockInput(true);
            _tappableAreas.SetActive(true);

            return true;
        }

        public void StepFinished()
        {
            // With no tutorial, stray widgets are hidden instead of advancing.
            if (_tutorial == null) {
                HideAllWidgets();
                return;
            }

            Log.Message(MessageType.Debug, _tutorial.Type, " tutorial step finished: ", _tutorial.StepIndex + " | HeroLvl: " + GameMaster.Hero.Data.Level);
            _tutorial.NextStep();
        }

        public void ForceEndTutorial()
        {
            if (_tutorial == null) {
                HideAllWidgets();
                return;
            }

            // Ends the tutorial marked as completed, then shows the failure alert; before a hero
            // exists the loading screen is shown as well.
            EndTutorial();
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_TUTORIAL_FAILED);

            if (GameplaySettings.HeroCreated.Get() == false) {
                GameMaster.Switcher.ShowLoadingScreen();
            }
        }

        /**
         * Is step marked as completed?
         */
        public bool IsStepCompleted(TutorialType type, int marker)
        {
            if (_tutorial == null || _tutorial.Type != type) return true; // all steps are by default marked as completed if other tutorial is in progress

            int step = _tutorial.StepIndex;
            // Looks only at steps before the current index: with StepIndex 3, steps 0 to 2 are
            // checked for the marker.
            for (int i = 0; i < step; i++) {
                TutorialStep s = _tutorial.GetStep(i);
                if (s != null && s.Marker == marker) {
                    return true;
                }
            }

            return false;
        }

        public bool IsSaveAbleStepCompleted(TutorialType type, int saveableStep)
        {
            if (_tutorial == null || _tutorial.Type != type) return true; // all steps are by default marked as completed if other tutorial is in progress

            // Stops one step earlier than IsStepCompleted: with StepIndex 3, only steps 0 and 1
            // are checked for the save id.
            int step = _tutorial.StepIndex - 1;
            for (int i = 0; i < step; i++) {
                TutorialStep s = _tutorial.GetStep(i);
                if (s != null && s.SaveAs == saveableStep) {
                    return true;
                }
            }

            return false;
        }

        public bool IsTutorialActive(TutorialType type)
        {
            return _tutorial != null && _tutorial.Type == type;
        }

        public static bool IsTutorialCompleted(TutorialType type)
        {
            // OverrideOldSave runs first, so old saves are converted before the flags are read.
            OverrideOldSave();

            // A created hero without a valid id has no data, so every tutorial counts as
            // completed.
            if (GameplaySettings.HeroCreated.Get() && GameMaster.Hero.ID <= 0) {
                Log.Message(MessageType.Info, "There is no data to check from, hero created:", GameplaySettings.HeroCreated.Get(), " id:", GameMaster.Hero.ID);
                return true;
            }

            if (type == TutorialType.Unknown) return false;

            uint tut = GameMaster.Hero.Data.TutorialStep;
            uint combination = Tutorial.GetCompletedTutorialFlags(tut);
            TutorialType idInProgress = Tutorial.GetIdOfTutorialInProgress(tut);
            uint tutorialFlag = Tutorial.GetTutorialFlagFromTutorialId(type);
            // Completed means the type's flag bit is set and the type is not the one recorded as
            // in progress; a set bit for the in-progress tutorial still gives false.
            return (combination & tutorialFlag) == tutorialFlag && !(idInProgress == type);
        }

        public static void OverrideOldSave()
        {
            // The conversion runs only for an existing hero with a stored version below 4. Pack is
            // called for every type except Unknown, and the hero's tutorial step is then sent to
            // the server.
            if (GameplaySettings.HeroCreated.Get() && GameplaySettings.TutorialVersion.Get() < 4) {
                // override old bit flags
                foreach (TutorialType type in Enum.GetValues(typeof(TutorialType))) {
                    if (type == TutorialType.Unknown) continue;

                    Tutorial.Pack(0, type, true);
                }
                GameMaster.Network.SendRequest(new SetTutorialStepRequest(GameMaster.Hero.Stats.TutorialStep));
            }

            // The version is set to 4 in every case, so the conversion runs at most once, and
            // never for a save that has no hero created at this point.
            GameplaySettings.TutorialVersion.Set(4);
        }

        private static void RemoveDestroyedElements()
        {
            // Iterates backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = _elements.Count - 1; i >= 0; i--) {
                TutorialElementBehaviour be = _elements[i];
                if (be == null || be.Destroyed()) {
                    _elements.RemoveAt(i);
                }
            }
        }

        public static void RegisterElement(TutorialElementBehaviour element)
        {
            // Null, Unknown-typed or already listed elements are ignored.
            if (element == null || element.Type == TutorialElementType.Unknown || _elements.Contains(element)) return;
            RemoveDestroyedElements();
            // An earlier element with the same type and user data is replaced, so the newest
            // registration wins.
            for (int i = 0; i < _elements.Count; i++) {
                TutorialElementBehaviour current = _elements[i];
                if (current.Type == element.Type && current.UserData == element.UserData) {
                    _elements.RemoveAt(i);
                    break;
                }
            }
            _elements.Add(element);

            // If a highlight request is parked for this element, it is replayed now with the
            // stored text settings, which also clears the wait.
            if (Instance != null && Instance._waitForStep.ElementType == element.Type && Instance._waitForStep.ElementUserData == element.UserData) {
                Instance.HighlightElement(Instance._waitForStep.ElementType, Instance._waitForStep.ElementUserData, Instance._waitForStep.TxtPosition, Instance._waitForStep.CustomText, Instance._waitForStep.TextOffset);
            }
        }

        public static void UnregisterElement(TutorialElementBehaviour element)
        {
            RemoveDestroyedElements();
            if (element != null) {
                _elements.Remove(element);
            }
        }

        /// <summary>
        /// Returns the first element of the type regardless of user data. There is no pruning here,
        /// but Unity's null check skips destroyed entries.
        /// </summary>
        public static TutorialElementBehaviour GetElement(TutorialElementType type)
        {
            for (int i = 0; i < _elements.Count; i++) {
                TutorialElementBehaviour current = _elements[i];
                if (current != null && current.Type == type) {
                    return current;
                }
            }

            return null;
        }

        public void BlockUUI(bool block)
        {
            UUIBlocker.Enable(UUIBlockerType.Tutorial, block);
        }

        public void BlockInput(bool block)
        {
            // Toggles both the blocker object and the UUI block under the Tutorial key.
            _inputBlocker.SetActive(block);
            BlockUUI(block);
        }

        public bool IsAnyTutorialActive()
        {
            return _tutorial != null;
        }

        public bool IsAnyWidgetVisible()
        {
            return _widgetHighlighter.gameObject.activeSelf || _npcDialog.gameObject.activeSelf || _inputBlocker.activeSelf;
        }

        public bool IsNPCVisible()
        {
            return _npcDialog.gameObject.activeSelf;
        }

        public bool IsAnyWidgetHighlighted()
        {
            // True only when the highlighter object is active and reports itself visible.
            return _widgetHighlighter.gameObject.activeSelf && _widgetHighlighter.IsVisible();
        }
        
        public AnimationCurve GetCameraEasing()
        {
            return _cameraEasing;
        }

        public int GetBaseSortingOrder()
        {
            return _panelCanvas.sortingOrder;
        }

        public int GetLastSavedStep()
        {
            // Returns 0 when no tutorial is running.
            if(_tutorial == null) return 0;
            return _tutorial.GetLastSaveableStep();
        }
    }
}
