// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>One finger on a touchscreen: whether it is down and where.</summary>
    public class TouchControl : InputControl
    {
        internal TouchControl(string name, InputControl parent) : base(name, parent)
        {
            press = new ButtonControl("press", this);
            position = new Vector2Control("position", this, true);
        }

        public ButtonControl press { get; }

        public Vector2Control position { get; }

        public override float EvaluateMagnitude()
        {
            return press.ReadValue();
        }
    }
}
