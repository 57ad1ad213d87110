// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// How the start feeds input to the stand-in. Values set here are taken by the next input update (at
    /// the start of the next frame). A press is down for exactly that one frame (isPressed and
    /// wasPressedThisFrame) and up again the frame after (wasReleasedThisFrame). Gamepad calls connect
    /// a gamepad when none is present.
    /// </summary>
    public static class InputSimulation
    {
        public static void Press(Key key)
        {
            Keyboard.current[key].Set(1f, true);
        }

        /// <summary>Characters for the focused text field, delivered in the next update.</summary>
        public static void TypeText(string text)
        {
            Keyboard.current.QueueText(text ?? "");
        }

        /// <summary>One press of a gamepad button by control path: "buttonSouth", "start", "dpad/up", "leftTrigger"...</summary>
        public static void PressGamepad(string buttonName)
        {
            Gamepad gamepad = Gamepad.current ?? InputSystem.AddDevice<Gamepad>();
            ButtonControl button = gamepad.TryGetChildControl(buttonName) as ButtonControl;
            if (button == null)
            {
                throw new ArgumentException("No gamepad button named '" + buttonName + "'.");
            }
            button.Set(1f, true);
        }
    }
}
