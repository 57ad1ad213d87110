// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The devices and the input update. A keyboard and a mouse are present from the start. Once a frame,
    /// before any Update, the update moves every device's controls to the values set for this frame,
    /// delivers typed text, and works out the state of every enabled action.
    /// </summary>
    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();

        static InputSystem()
        {
            PlayerLoopDriver.BeforeUpdate += Update;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }

        /// <summary>Counts input updates; "this frame" means "in the latest update".</summary>
        internal static int UpdateCount { get; private set; }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            TDevice device = (TDevice)Activator.CreateInstance(typeof(TDevice), true);
            s_Devices.Add(device);
            device.OnAdded();
            device.MakeCurrent();
            return device;
        }

        /// <summary>Touching this class runs its static constructor, which adds the default devices.</summary>
        internal static void EnsureInitialized()
        {
        }

        /// <summary>The controls a binding path such as "&lt;Gamepad&gt;/leftStick/up" names on the connected devices.</summary>
        internal static List<InputControl> FindControls(string path)
        {
            List<InputControl> found = new List<InputControl>();
            int close = path.IndexOf('>');
            if (!path.StartsWith("<", StringComparison.Ordinal) || close < 0)
            {
                return found;
            }
            string layout = path.Substring(1, close - 1);
            string rest = path.Substring(close + 1);
            foreach (InputDevice device in s_Devices)
            {
                if (IsLayout(device, layout))
                {
                    InputControl control = device.TryGetChildControl(rest);
                    if (control != null)
                    {
                        found.Add(control);
                    }
                }
            }
            return found;
        }

        /// <summary>A device matches its own type's name or any base type's, as "&lt;InputDevice&gt;" matches all.</summary>
        internal static bool IsLayout(InputDevice device, string layout)
        {
            for (Type t = device.GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
            {
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static void Update()
        {
            UpdateCount++;
            foreach (InputDevice device in s_Devices.ToArray())
            {
                device.Advance();
            }
            foreach (InputAction action in s_EnabledActions.ToArray())
            {
                action.Evaluate();
            }
        }
    }
}
