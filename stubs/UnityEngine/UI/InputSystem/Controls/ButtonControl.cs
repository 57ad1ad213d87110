// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>An axis read as a button: pressed at or past the press point (0.5).</summary>
    public class ButtonControl : AxisControl
    {
        internal ButtonControl(string name, InputControl parent, Func<bool, float> source = null) : base(name, parent, source)
        {
        }

        public float pressPoint { get; set; } = 0.5f;

        public bool isPressed
        {
            get { return Read(false) >= pressPoint; }
        }

        public bool wasPressedThisFrame
        {
            get { return isPressed && Read(true) < pressPoint; }
        }

        public bool wasReleasedThisFrame
        {
            get { return !isPressed && Read(true) >= pressPoint; }
        }
    }
}
