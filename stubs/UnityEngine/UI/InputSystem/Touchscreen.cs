// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>A touchscreen: the primary (first) touch and ten contacts.</summary>
    public class Touchscreen : InputDevice
    {
        private const int ContactCount = 10;
        private static Touchscreen s_Current;
        private readonly TouchControl[] m_Touches = new TouchControl[ContactCount];

        internal Touchscreen() : base("Touchscreen")
        {
            primaryTouch = new TouchControl("primaryTouch", this);
            for (int i = 0; i < ContactCount; i++)
            {
                m_Touches[i] = new TouchControl("touch" + i, this);
            }
        }

        public static Touchscreen current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public TouchControl primaryTouch { get; }

        public ReadOnlyArray<TouchControl> touches
        {
            get { return new ReadOnlyArray<TouchControl>(m_Touches); }
        }

        public override void MakeCurrent()
        {
            s_Current = this;
        }
    }
}
