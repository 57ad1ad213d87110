// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A d-pad: four buttons, read together as a 2D value.</summary>
    public class DpadControl : Vector2Control
    {
        internal DpadControl(string name, InputControl parent) : base(name, parent, false)
        {
            up = new ButtonControl("up", this);
            down = new ButtonControl("down", this);
            left = new ButtonControl("left", this);
            right = new ButtonControl("right", this);
            x = new AxisControl("x", this, previous => right.Read(previous) - left.Read(previous));
            y = new AxisControl("y", this, previous => up.Read(previous) - down.Read(previous));
        }

        public ButtonControl up { get; }

        public ButtonControl down { get; }

        public ButtonControl left { get; }

        public ButtonControl right { get; }
    }
}
