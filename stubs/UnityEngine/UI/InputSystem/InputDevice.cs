// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A device: the root control of its controls. Each input update moves its stored controls on one step.</summary>
    public class InputDevice : InputControl
    {
        internal readonly List<AxisControl> m_StoredControls = new List<AxisControl>();

        internal InputDevice(string name) : base(name, null)
        {
        }

        /// <summary>Makes this the device the type's static current returns.</summary>
        public virtual void MakeCurrent()
        {
        }

        /// <summary>Called when the device joins the system.</summary>
        internal virtual void OnAdded()
        {
        }

        internal virtual void Advance()
        {
            foreach (AxisControl control in m_StoredControls)
            {
                control.Advance();
            }
        }
    }
}
