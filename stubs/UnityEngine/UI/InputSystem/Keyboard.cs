// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A keyboard: one KeyControl per Key, named like the key in camel case ("upArrow", "1" for Digit1), and anyKey.</summary>
    public class Keyboard : InputDevice
    {
        private static Keyboard s_Current;
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        private readonly Queue<char> m_PendingText = new Queue<char>();

        internal Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    m_Keys[key] = new KeyControl(ControlName(key), this);
                }
            }
            anyKey = new AnyKeyControl("anyKey", this, AnyKeyValue);
        }

        public static Keyboard current
        {
            get
            {
                // Touching InputSystem adds a keyboard and makes it current, so this is not null
                // here, unlike Unity, where it is null while no keyboard is connected.
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        /// <summary>Characters typed, delivered once each in the input update after they were typed.</summary>
        public event Action<char> onTextInput;

        public KeyControl this[Key key]
        {
            // Key.None has no entry, so it throws KeyNotFoundException here, where Unity throws
            // ArgumentOutOfRangeException.
            get { return m_Keys[key]; }
        }

        public AnyKeyControl anyKey { get; }
        public KeyControl spaceKey => m_Keys[Key.Space];
        public KeyControl enterKey => m_Keys[Key.Enter];
        public KeyControl numpadEnterKey => m_Keys[Key.NumpadEnter];
        public KeyControl escapeKey => m_Keys[Key.Escape];
        public KeyControl backspaceKey => m_Keys[Key.Backspace];
        public KeyControl upArrowKey => m_Keys[Key.UpArrow];
        public KeyControl downArrowKey => m_Keys[Key.DownArrow];
        public KeyControl leftArrowKey => m_Keys[Key.LeftArrow];
        public KeyControl rightArrowKey => m_Keys[Key.RightArrow];
        public KeyControl cKey => m_Keys[Key.C];

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal void QueueText(string text)
        {
            foreach (char c in text)
            {
                m_PendingText.Enqueue(c);
            }
        }

        internal override void Advance()
        {
            base.Advance();
            while (m_PendingText.Count > 0)
            {
                char c = m_PendingText.Dequeue();
                onTextInput?.Invoke(c);
            }
        }

        private float AnyKeyValue(bool previous)
        {
            foreach (KeyControl key in m_Keys.Values)
            {
                if (key.Read(previous) >= key.pressPoint)
                {
                    return 1f;
                }
            }
            return 0f;
        }

        private static string ControlName(Key key)
        {
            string name = key.ToString();
            if (name.StartsWith("Digit", StringComparison.Ordinal))
            {
                return name.Substring(5);
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
