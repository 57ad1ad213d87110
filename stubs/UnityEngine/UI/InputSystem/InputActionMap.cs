// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named set of actions, enabled and disabled together.</summary>
    public sealed class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null,
                                     string groups = null, string expectedControlLayout = null)
        {
            if (FindAction(name) != null)
            {
                throw new InvalidOperationException("Cannot add action with duplicate name '" + name + "' to set '" + this.name + "'");
            }
            InputAction action = new InputAction(name, type, null, expectedControlLayout);
            if (!string.IsNullOrEmpty(binding))
            {
                action.AddBinding(binding, groups);
            }
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only action names are compared here, so an ID string gives null, while Unity's map
            // also matches an action by its ID.
            InputAction found = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action named '" + actionNameOrId + "' in map '" + name + "'");
            }
            return found;
        }

        public void Enable()
        {
            m_Actions.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            m_Actions.ForEach(a => a.Disable());
        }
    }
}
