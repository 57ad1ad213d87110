// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A float control. A stored control holds its value in this input update and the one before, and
    /// the value the next update takes; a derived control computes both from other controls.
    /// </summary>
    public class AxisControl : InputControl<float>
    {
        private readonly Func<bool, float> m_Source;
        private float m_Current;
        private float m_Previous;
        private float m_Pending;
        private bool m_ReleaseAfterNext;

        internal AxisControl(string name, InputControl parent, Func<bool, float> source = null) : base(name, parent)
        {
            m_Source = source;
            if (source == null)
            {
                device.m_StoredControls.Add(this);
            }
        }

        public override float ReadValue()
        {
            return Read(false);
        }

        public override float EvaluateMagnitude()
        {
            return Mathf.Abs(ReadValue());
        }

        /// <summary>The value in this input update, or in the one before.</summary>
        internal float Read(bool previous)
        {
            if (m_Source != null)
            {
                return m_Source(previous);
            }
            return previous ? m_Previous : m_Current;
        }

        /// <summary>The value the next input update takes; with forOneFrame it falls back to 0 the update after.</summary>
        internal void Set(float value, bool forOneFrame)
        {
            m_Pending = value;
            m_ReleaseAfterNext = forOneFrame;
        }

        internal void Advance()
        {
            m_Previous = m_Current;
            m_Current = m_Pending;
            if (m_ReleaseAfterNext)
            {
                m_Pending = 0f;
                m_ReleaseAfterNext = false;
            }
        }
    }
}
