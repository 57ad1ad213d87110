// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Pressed while any key of the keyboard is pressed.</summary>
    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl(string name, InputControl parent, Func<bool, float> source) : base(name, parent, source)
        {
        }
    }
}
