// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A thumbstick: x and y axes, with up/down/left/right read as buttons.</summary>
    public class StickControl : Vector2Control
    {
        internal StickControl(string name, InputControl parent) : base(name, parent, true)
        {
            up = new ButtonControl("up", this, previous => Mathf.Max(0f, y.Read(previous)));
            down = new ButtonControl("down", this, previous => Mathf.Max(0f, -y.Read(previous)));
            left = new ButtonControl("left", this, previous => Mathf.Max(0f, -x.Read(previous)));
            right = new ButtonControl("right", this, previous => Mathf.Max(0f, x.Read(previous)));
        }

        public ButtonControl up { get; }

        public ButtonControl down { get; }

        public ButtonControl left { get; }

        public ButtonControl right { get; }
    }
}
