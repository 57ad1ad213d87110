// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named control of a device (a key, a button, a stick...), with child controls found by path.</summary>
    public abstract class InputControl
    {
        private readonly List<InputControl> m_Children = new List<InputControl>();
        private readonly InputDevice m_Device;

        internal InputControl(string name, InputControl parent)
        {
            this.name = name;
            this.parent = parent;
            m_Device = parent != null ? parent.m_Device : (InputDevice)this;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
        }

        public string name { get; }

        public InputControl parent { get; }

        public InputDevice device
        {
            get { return m_Device; }
        }

        public string path
        {
            get { return (parent != null ? parent.path : "") + "/" + name; }
        }

        /// <summary>The control at a path of child names below this one ("dpad/up"), ignoring case; null if absent.</summary>
        public InputControl TryGetChildControl(string path)
        {
            InputControl current = this;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                InputControl next = null;
                foreach (InputControl child in current.m_Children)
                {
                    if (string.Equals(child.name, part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>How far the control is actuated (0 = at rest); -1 when it has no magnitude.</summary>
        public virtual float EvaluateMagnitude()
        {
            return -1f;
        }

        public override string ToString()
        {
            return path;
        }
    }
}
