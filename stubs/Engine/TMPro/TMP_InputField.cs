// Stands in for TextMeshPro's input field (TMPro.TMP_InputField). Text set from code is cut to the
// character limit, shown in the text component and raises onValueChanged when it changes; focusing
// and leaving the field raise onEndEdit and onDeselect. No keyboard types into it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Alphanumeric = 4
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected string m_Text = string.Empty;

        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private SelectionEvent m_OnDeselect = new SelectionEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }

        /// <summary>Called for each typed character; returning '\0' refuses it.</summary>
        public OnValidateInput onValidateInput { get; set; }

        public ContentType contentType { get; set; }

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; ShowText(); } }

        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; ShowText(); } }

        public TMP_FontAsset fontAsset { get { return m_GlobalFontAsset; } set { m_GlobalFontAsset = value; } }

        /// <summary>0 means no limit; a lower limit cuts the current text.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                SetText(m_Text);
            }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public bool isFocused { get; private set; }

        public bool customCaretColor { get; set; }

        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        /// <summary>The on-screen keyboard open for this field; none opens here.</summary>
        public TouchScreenKeyboard Keyboard
        {
            get { return null; }
        }

        /// <summary>The on-screen keyboard's state; with none open, focus is lost.</summary>
        public TouchScreenKeyboard.Status KeyboarStatus
        {
            get { return TouchScreenKeyboard.Status.LostFocus; }
        }

        /// <summary>Whether the on-screen keyboard was closed with cancel.</summary>
        public bool wasCanceled
        {
            get { return KeyboarStatus == TouchScreenKeyboard.Status.Canceled; }
        }

        private void SetText(string value)
        {
            string newText = value ?? string.Empty;
            if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                newText = newText.Substring(0, m_CharacterLimit);
            if (newText == m_Text)
                return;
            m_Text = newText;
            ShowText();
            m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>The text component shows the text; the placeholder shows only while it is empty.</summary>
        private void ShowText()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable())
                return;
            isFocused = true;
        }

        private void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }

        private int _caretPosition;

        /// <summary>Puts the caret after the last character.</summary>
        public void MoveTextEnd(bool shift)
        {
            _caretPosition = m_Text.Length;
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
