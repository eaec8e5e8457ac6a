/*
 * Confirmation popup for selling. Show reads a parameter dictionary holding an optional confirm
 * callback, an optional cancel callback and an optional message; when no message is given it falls
 * back to the localized sell question. Confirm and Cancel each run their stored callback once,
 * drop it and then call CloseSelf, and Hide also drops both callbacks. The title and button labels
 * are set in UpdateLocalization, and Awake registers for localization change events.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland {
    public class QLConfirmSellPopupBehaviour : GenericPopupBehaviour {
        /// <summary>
        /// The first three constants are keys in the Show dictionary; the last four are tags passed
        /// to Lexicon.GetByTextTag.
        /// </summary>
        private const string TAG_CONFIRM_ACTION = "confirmAction";
        private const string TAG_CANCEL_ACTION = "cancelAction";
        private const string TAG_TEXT_TO_SHOW = "textToShow";
        private const string TAG_CONFIRMATION = "T_CONFIRMATION";
        private const string TAG_YES = "T_YES";
        private const string TAG_NO = "T_NO";
        private const string TAG_REALLY_WANT_SELL = "I_REALLY_WANT_SELL";

        [SerializeField] private QLButtonLoader _buttonYes;
        [SerializeField] private QLButtonLoader _buttonNo;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _message;

        private Action _onConfirmAction;
        private Action _onCancelAction;
        private string _textToShow;

        public override TweenBase Show(object parameter) {
            // Cleared first so that a message from an earlier Show is not reused when this
            // dictionary lacks the text key.
            _textToShow = string.Empty;
            var dictionary = parameter as Dictionary<string, object>;

            // A null or non-dictionary parameter logs an error and returns null without showing
            // anything or touching the callbacks and the message label.
            if(dictionary == null) {
                Log.Message(MessageType.Error, "`parameter` parameter is not a dictionary or it's null!");
                return null;
            }

            if(dictionary.ContainsKey(TAG_CONFIRM_ACTION)) {
                // The as-cast yields null for a value of another type, so a wrong-typed entry
                // clears the callback instead of throwing. An absent key leaves any earlier
                // callback in place.
                _onConfirmAction = dictionary[TAG_CONFIRM_ACTION] as Action;
            }

            if(dictionary.ContainsKey(TAG_CANCEL_ACTION)) {
                _onCancelAction = dictionary[TAG_CANCEL_ACTION] as Action;
            }

            if(dictionary.ContainsKey(TAG_TEXT_TO_SHOW)) {
                _textToShow = dictionary[TAG_TEXT_TO_SHOW] as string;
            }

            // A null from a non-string entry and an empty string both fall back to the default
            // sell question.
            if(string.IsNullOrEmpty(_textToShow)) {
                _textToShow = Lexicon.GetByTextTag(TAG_REALLY_WANT_SELL);
            }

            _message.text = _textToShow;

            return ShowAnimation();
        }

        public override TweenBase Hide() {
            _onConfirmAction = null;
            _onCancelAction = null;
            return HideAnimation();
        }

        public void Confirm() {
            if(_onConfirmAction != null) {
                _onConfirmAction.Invoke();
                _onConfirmAction = null;
            }

            CloseSelf();
        }

        public void Cancel() {
            if(_onCancelAction != null) {
                _onCancelAction.Invoke();
                _onCancelAction = null;
            }

            CloseSelf();
        }

        protected override void Awake() {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        /// <summary>
        /// Only the title and buttons are relocalized here; the message written in Show keeps its
        /// text.
        /// </summary>
        protected override void UpdateLocalization() {
            _title.text = Lexicon.GetByTextTag(TAG_CONFIRMATION);
            _buttonYes.UpdateContent(Lexicon.GetByTextTag(TAG_YES));
            _buttonNo.UpdateContent(Lexicon.GetByTextTag(TAG_NO));
        }
    }
}
