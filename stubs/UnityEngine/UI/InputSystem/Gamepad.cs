// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>A gamepad: face buttons by compass point, shoulders, analog triggers, two sticks, a d-pad, and dual-motor rumble.</summary>
    public class Gamepad : InputDevice
    {
        private static readonly List<Gamepad> s_All = new List<Gamepad>();
        private static Gamepad s_Current;

        internal Gamepad() : base("Gamepad")
        {
            buttonSouth = new ButtonControl("buttonSouth", this);
            buttonEast = new ButtonControl("buttonEast", this);
            buttonWest = new ButtonControl("buttonWest", this);
            buttonNorth = new ButtonControl("buttonNorth", this);
            startButton = new ButtonControl("start", this);
            selectButton = new ButtonControl("select", this);
            leftShoulder = new ButtonControl("leftShoulder", this);
            rightShoulder = new ButtonControl("rightShoulder", this);
            leftTrigger = new ButtonControl("leftTrigger", this);
            rightTrigger = new ButtonControl("rightTrigger", this);
            leftStick = new StickControl("leftStick", this);
            rightStick = new StickControl("rightStick", this);
            leftStickButton = new ButtonControl("leftStickPress", this);
            rightStickButton = new ButtonControl("rightStickPress", this);
            dpad = new DpadControl("dpad", this);
        }

        public static Gamepad current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        /// <summary>Every connected gamepad.</summary>
        public static ReadOnlyArray<Gamepad> all
        {
            get
            {
                InputSystem.EnsureInitialized();
                return new ReadOnlyArray<Gamepad>(s_All.ToArray());
            }
        }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public DpadControl dpad { get; }

        /// <summary>The speeds last asked of the low- and high-frequency motors (x, y).</summary>
        internal Vector2 MotorSpeeds { get; private set; }

        /// <summary>
        /// This stub only keeps the speeds, clamped to 0 to 1, for MotorSpeeds to report, and no
        /// motor runs, unlike Unity, where this sends the speeds to the gamepad's motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            MotorSpeeds = new Vector2(Mathf.Clamp01(lowFrequency), Mathf.Clamp01(highFrequency));
        }

        public void ResetHaptics()
        {
            MotorSpeeds = Vector2.zero;
        }

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnAdded()
        {
            s_All.Add(this);
        }
    }
}
