// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A 2D value made of an x and a y axis.</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        /// <summary>With storedAxes the x and y axes hold values; otherwise the subclass derives them.</summary>
        internal Vector2Control(string name, InputControl parent, bool storedAxes) : base(name, parent)
        {
            if (storedAxes)
            {
                x = new AxisControl("x", this);
                y = new AxisControl("y", this);
            }
        }

        public AxisControl x { get; internal set; }

        public AxisControl y { get; internal set; }

        public override Vector2 ReadValue()
        {
            return new Vector2(x.ReadValue(), y.ReadValue());
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue().magnitude;
        }
    }
}
