// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A mouse: position in screen pixels, the movement since the last update, scroll and three buttons.</summary>
    public class Mouse : InputDevice
    {
        private static Mouse s_Current;

        internal Mouse() : base("Mouse")
        {
            position = new Vector2Control("position", this, true);
            delta = new Vector2Control("delta", this, false);
            delta.x = new AxisControl("x", delta, previous => Moved(position.x, previous));
            delta.y = new AxisControl("y", delta, previous => Moved(position.y, previous));
            scroll = new Vector2Control("scroll", this, true);
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
            middleButton = new ButtonControl("middleButton", this);
        }

        public static Mouse current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public Vector2Control position { get; }

        public Vector2Control delta { get; }

        public Vector2Control scroll { get; }

        public ButtonControl leftButton { get; }

        public ButtonControl rightButton { get; }

        public ButtonControl middleButton { get; }

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        /// <summary>The axis' change over the last update (previous: over the update before).</summary>
        private static float Moved(AxisControl axis, bool previous)
        {
            return previous ? 0f : axis.Read(false) - axis.Read(true);
        }
    }
}
