/*
 * Describes one tutorial step and drives it. Start registers for the ending event, then, after an
 * optional delay, Run shows a dialog, highlights a UI element or checks for an already open popup.
 * The step finishes through OnStepEnded, which is reached from dialog close, OnEndEvent, Run's
 * popup check or SkipStep. OnStepEnded tears down highlights and dialogs and reports to
 * QLTutorialManager. _executing prevents a step from starting twice or ending twice.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Tornelia.Stone;

namespace Questland
{
    [Serializable]
    public class TutorialStep
    {
        public SceneSwitcher.GameplayScreen StartScreen = SceneSwitcher.GameplayScreen.None;
        public SceneSwitcher.GameplayScreen EndScreen = SceneSwitcher.GameplayScreen.None;
        public List<QLNPCDialogue.Dialogue> Dialogs;

        public TutorialElementType ElementType;
        public int ElementUserData;
        public Action OnStepStart;
        public Action OnStepEnd;
        public float StartDelay;
        public PopupType? WaitForPopup;
        public GameEventType EndingEvent;
        public int SaveAs;
        public bool PreserveBackground;
        public int Marker;
        public float TextOffset;
        public TextPosition TxtPosition;
        public string CustomText = string.Empty;

        private int _stepIndex;
        private bool _executing;

        public bool BlockInput = true;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void Start(int stepIndex)
        {
            if (!QLTutorialManager.Instance.IsAnyTutorialActive())
                return;

            // Stored before the running check so that the error below reports the requested index.
            _stepIndex = stepIndex;

            if (_executing)
            {
                Log.Message(MessageType.Error, "tutorial steps is already running: ", _stepIndex);
                return;
            }

            _executing = true;

            // Unknown means the step waits for no game event. It then ends through its dialog, a
            // visible popup or a direct call to OnStepEnded or SkipStep.
            if (EndingEvent != GameEventType.Unknown)
                GameMaster.Events.AddDelegate(EndingEvent, OnEndEvent);

            if (StartDelay > 0)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(StartDelay, Run, this));
            }
            else
            {
                Run();
            }
        }

        private void Run()
        {
            // Checked again because a StartDelay may have passed since Start.
            if (!QLTutorialManager.Instance.IsAnyTutorialActive())
                return;

            QLTutorialManager.Instance.BlockInput(BlockInput);

            OnStepStarted();

            // Dialogs take precedence over ElementType, and ElementType over the popup check; only
            // one branch runs.
            if (Dialogs != null)
            {
                ShowDialog();
            }
            else if (ElementType != TutorialElementType.Unknown)
            {
                HighlightElement();
            }
            else
            {
                // Ends at once when the awaited popup is already open, unless the step waits for
                // PopupClosed and must see the popup close first.
                if (WaitForPopup != null && EndingEvent != GameEventType.PopupClosed &&
                    PopupManager.Instance.IsPopupVisible(WaitForPopup.Value))
                {
                    OnStepEnded();
                }
            }
        }

        public void OnStepStarted()
        {
            if (!QLTutorialManager.Instance.IsAnyTutorialActive())
                return;

            GLog.Info(
                $"[Tutorial] step started, index: {_stepIndex} | elementType: {ElementType} | startScreen: {StartScreen} | endScreen: {EndScreen} | waitForPopup: {WaitForPopup} | endingEvent: {EndingEvent}");
            OnStepStart?.Invoke();
        }

        public void OnStepEnded()
        {
            if (!_executing)
            {
                Log.Message(MessageType.Debug, "tutorial step already ended: " + _stepIndex);
                return;
            }

            // Cleared before the callbacks so that a re-entrant OnStepEnded from OnStepEnd or from
            // the manager hits the guard above.
            _executing = false;

            OnStepEnd?.Invoke();

            GLog.Info($"[Tutorial] step ended, index: {_stepIndex}");
            QLTutorialManager.Instance.CloseHighlightedElement(ElementType, ElementUserData);
            QLTutorialManager.Instance.CloseHighlight(PreserveBackground);
            QLTutorialManager.Instance.CloseDialog();
            // Input is blocked again after every step, whatever BlockInput was set to for this
            // one. StepFinished runs last, after the UI teardown.
            QLTutorialManager.Instance.BlockInput(true);
			QLTutorialManager.Instance.HideIndicators();
            QLTutorialManager.Instance.StepFinished();
        }

        public void SkipStep()
        {
            // Forces the flag so that the guard in OnStepEnded passes even if the step never
            // started.
            _executing = true;
            OnStepEnded();
        }

        private void HighlightElement()
        {
            GLog.Info($"[Tutorial] highlighting element type: {ElementType} | data: {ElementUserData}");

            QLTutorialManager.Instance.HideElement();
            // The element is hidden first, then highlighted two frames later.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                QLTutorialManager.Instance.HighlightElement(ElementType, ElementUserData, TxtPosition, CustomText, TextOffset);
            }, this));
        }

        private void ShowDialog()
        {
            GLog.Info("[Tutorial] opening npc dialogue");

            QLTutorialManager.Instance.ShowDialogue(Dialogs, SetDialogEndAction, true);
        }

        private void SetDialogEndAction()
        {
            // When an ending event is set, closing the dialog does not end the step; OnEndEvent
            // does.
            if (EndingEvent != GameEventType.Unknown)
                return;

            OnStepEnded();
        }

        public void RemoveMyDelegates()
        {
            RemoveDelegate(EndingEvent, OnEndEvent);
        }

        private void RemoveDelegate(GameEventType type, GameEventsManager.GameEventDelegate eventDelegate)
        {
            GameMaster.Events.RemoveDelegate(type, eventDelegate);
        }

        private void OnEndEvent(GameEvent gameEvent)
        {
            // A handler left over from an inactive tutorial or a finished step removes itself
            // without ending anything.
            if (!QLTutorialManager.Instance.IsAnyTutorialActive() || !_executing)
            {
                RemoveDelegate(EndingEvent, OnEndEvent);
                return;
            }

            if (gameEvent.Parameter == null && gameEvent.Type == EndingEvent && WaitForPopup == null)
            {
                RemoveDelegate(EndingEvent, OnEndEvent);
                OnStepEnded();
                return;
            }

            // Any event whose parameter is a PopupType equal to WaitForPopup ends the step. The
            // event type is not compared here.
            if (gameEvent.Parameter is PopupType)
            {
                var screenType = (PopupType) gameEvent.Parameter;
                if (WaitForPopup != null && screenType == WaitForPopup && WaitForPopup != null)
                {
                    RemoveDelegate(EndingEvent, OnEndEvent);
                    OnStepEnded();
                    return;
                }
            }

            // An event with a non-popup parameter still ends the step when its type matches and no
            // popup is awaited.
            if (gameEvent.Type == EndingEvent && WaitForPopup == null)
            {
                RemoveDelegate(EndingEvent, OnEndEvent);
                OnStepEnded();
            }
        }
    }
}
