// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// A named input bound to controls. While enabled, every input update takes the most actuated of its
    /// bindings (a 2DVector composite counts as one, its up/down/left/right parts giving a normalised
    /// vector) as its value. It is pressed at an actuation of 0.5 or more; a Button action is performed
    /// when it becomes pressed, a Value action whenever its actuated value changes.
    /// </summary>
    public sealed class InputAction
    {
        private const float PressPoint = 0.5f;

        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private bool m_Enabled;
        private bool m_Pressed;
        private Vector2 m_Vector;
        private float m_Scalar;
        private int m_PerformedUpdate = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
                           string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding))
            {
                AddBinding(binding);
            }
        }

        public string name { get; }

        public InputActionType type { get; }

        public void AddBinding(string path, string groups = null)
        {
            m_Bindings.Add(new InputBinding { path = path });
        }

        /// <summary>Adds a composite; its parts are added with CompositeSyntax.With. Only "2DVector" is read.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            m_Bindings.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        public void Enable()
        {
            if (m_Enabled)
            {
                return;
            }
            m_Enabled = true;
            InputSystem.s_EnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            m_Enabled = false;
            InputSystem.s_EnabledActions.Remove(this);
            m_Pressed = false;
            m_Vector = Vector2.zero;
            m_Scalar = 0f;
        }

        public bool WasPerformedThisFrame()
        {
            return m_Enabled && m_PerformedUpdate == InputSystem.UpdateCount;
        }

        /// <summary>The value as Vector2 or float (for a 2D source, its length).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2))
            {
                return (TValue)(object)m_Vector;
            }
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)m_Scalar;
            }
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + name + "'");
        }

        /// <summary>Called by the input update for every enabled action.</summary>
        internal void Evaluate()
        {
            float best = 0f;
            Vector2 vector = Vector2.zero;
            float scalar = 0f;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding binding = m_Bindings[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                if (binding.isComposite)
                {
                    Vector2 composite = Read2DVector(i);
                    if (composite.magnitude > best)
                    {
                        best = composite.magnitude;
                        vector = composite;
                        scalar = best;
                    }
                    continue;
                }
                foreach (InputControl control in InputSystem.FindControls(binding.path))
                {
                    float magnitude = control.EvaluateMagnitude();
                    if (magnitude <= best)
                    {
                        continue;
                    }
                    best = magnitude;
                    Vector2Control vectorControl = control as Vector2Control;
                    AxisControl axis = control as AxisControl;
                    vector = vectorControl != null ? vectorControl.ReadValue() : new Vector2(axis != null ? axis.ReadValue() : magnitude, 0f);
                    scalar = axis != null ? axis.ReadValue() : magnitude;
                }
            }

            int now = InputSystem.UpdateCount;
            bool wasPressed = m_Pressed;
            bool changed = vector != m_Vector || scalar != m_Scalar;
            m_Pressed = best >= PressPoint;
            m_Vector = vector;
            m_Scalar = scalar;
            bool performed = type == InputActionType.Button ? m_Pressed && !wasPressed : best > 0f && changed;
            if (performed)
            {
                m_PerformedUpdate = now;
            }
        }

        /// <summary>(right - left, up - down) from the parts after the composite, each the strongest of its controls; normalised.</summary>
        private Vector2 Read2DVector(int compositeIndex)
        {
            float up = 0f;
            float down = 0f;
            float left = 0f;
            float right = 0f;
            for (int i = compositeIndex + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                float value = 0f;
                foreach (InputControl control in InputSystem.FindControls(m_Bindings[i].path))
                {
                    value = Mathf.Max(value, control.EvaluateMagnitude());
                }
                switch (m_Bindings[i].name.ToLowerInvariant())
                {
                    case "up":
                        up = Mathf.Max(up, value);
                        break;
                    case "down":
                        down = Mathf.Max(down, value);
                        break;
                    case "left":
                        left = Mathf.Max(left, value);
                        break;
                    case "right":
                        right = Mathf.Max(right, value);
                        break;
                }
            }
            Vector2 result = new Vector2(right - left, up - down);
            return result.sqrMagnitude > 0f ? result.normalized : result;
        }

        private void AddPart(string partName, string path)
        {
            m_Bindings.Add(new InputBinding { name = partName, path = path, isPartOfComposite = true });
        }

        /// <summary>Adds the parts of the composite just added.</summary>
        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                m_Action.AddPart(name, binding);
                return this;
            }
        }
    }
}
