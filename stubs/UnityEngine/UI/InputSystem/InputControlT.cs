// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine.InputSystem
{
    /// <summary>A control with a value of type TValue.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, InputControl parent) : base(name, parent)
        {
        }

        public abstract TValue ReadValue();
    }
}
