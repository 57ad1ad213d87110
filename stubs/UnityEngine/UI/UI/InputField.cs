// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine.UI
{
    /// <summary>
    /// An editable one-line (or multi-line) text field. Selecting or clicking it starts editing; while
    /// editing it takes the keyboard's text input, Backspace deletes, Enter submits and ends editing
    /// (a newline instead in MultiLineNewline), Escape ends editing. The text is shown in textComponent,
    /// the placeholder only while the text is empty.
    /// </summary>
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private Text m_TextComponent;
        private Graphic m_Placeholder;
        private int m_CharacterLimit;
        private LineType m_LineType = LineType.SingleLine;
        private Keyboard m_Keyboard;
        private int m_ActivatedFrame = -1;

        /// <summary>Setting it applies the line type and character limit and raises onValueChanged on a change.</summary>
        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        /// <summary>The most characters the text may hold; 0 means no limit.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text); }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; SetText(m_Text); }
        }

        public bool isFocused
        {
            get { return m_Keyboard != null; }
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Raised with the text whenever editing ends.</summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>Raised with the text when Enter ends editing.</summary>
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable() || Keyboard.current == null)
            {
                return;
            }
            m_Keyboard = Keyboard.current;
            m_Keyboard.onTextInput += OnTextInput;
            m_ActivatedFrame = Time.frameCount;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            m_Keyboard.onTextInput -= OnTextInput;
            m_Keyboard = null;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>Being selected starts editing; losing the selection ends it.</summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        /// <summary>Submit starts editing; while editing, Enter is handled by the field itself.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            ActivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>
        /// Keys while editing. It runs after the event system's Update, so the Enter that ends editing
        /// is not also taken as a submit that starts it; the frame editing started in is skipped, so the
        /// submit that started it does not end it.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (!isFocused || Time.frameCount == m_ActivatedFrame)
            {
                return;
            }
            Keyboard keyboard = m_Keyboard;
            if (keyboard.backspaceKey.wasPressedThisFrame && m_Text.Length > 0)
            {
                SetText(m_Text.Substring(0, m_Text.Length - 1));
            }
            if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame)
            {
                if (m_LineType == LineType.MultiLineNewline)
                {
                    Append('\n');
                }
                else
                {
                    onSubmit.Invoke(m_Text);
                    DeactivateInputField();
                }
            }
            else if (keyboard.escapeKey.wasPressedThisFrame)
            {
                DeactivateInputField();
            }
        }

        private void OnTextInput(char character)
        {
            if (character == '\b')
            {
                if (m_Text.Length > 0)
                {
                    SetText(m_Text.Substring(0, m_Text.Length - 1));
                }
                return;
            }
            if (!char.IsControl(character))
            {
                Append(character);
            }
        }

        private void Append(char character)
        {
            if (!isFocused || (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit))
            {
                return;
            }
            SetText(m_Text + character);
        }

        private void SetText(string value)
        {
            value = value ?? "";
            if (m_LineType == LineType.SingleLine)
            {
                value = value.Replace("\r", "").Replace("\n", "");
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            if (value == m_Text)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            onValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }
    }
}
