// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// How the start feeds input to the stand-in. Values set here are taken by the next input update (at
    /// the start of the next frame). A press is down for exactly that one frame (isPressed and
    /// wasPressedThisFrame) and up again the frame after (wasReleasedThisFrame); Hold/Release keep a
    /// control down until released. Gamepad and touch calls connect the device when none is present.
    /// </summary>
    public static class InputSimulation
    {
        public static void Press(Key key)
        {
            Keyboard.current[key].Set(1f, true);
        }

        public static void Hold(Key key)
        {
            Keyboard.current[key].Set(1f, false);
        }

        public static void Release(Key key)
        {
            Keyboard.current[key].Set(0f, false);
        }

        /// <summary>Characters for the focused text field, delivered in the next update.</summary>
        public static void TypeText(string text)
        {
            Keyboard.current.QueueText(text ?? "");
        }

        /// <summary>One press of a gamepad button by control path: "buttonSouth", "start", "dpad/up", "leftTrigger"...</summary>
        public static void PressGamepad(string buttonName)
        {
            GamepadButton(buttonName).Set(1f, true);
        }

        public static void HoldGamepad(string buttonName)
        {
            GamepadButton(buttonName).Set(1f, false);
        }

        public static void ReleaseGamepad(string buttonName)
        {
            GamepadButton(buttonName).Set(0f, false);
        }

        /// <summary>Holds a stick ("leftStick" or "rightStick") at a position until set again.</summary>
        public static void SetGamepadStick(string stickName, Vector2 value)
        {
            StickControl stick = RequireGamepad().TryGetChildControl(stickName) as StickControl;
            if (stick == null)
            {
                throw new ArgumentException("No gamepad stick named '" + stickName + "'.");
            }
            stick.x.Set(value.x, false);
            stick.y.Set(value.y, false);
        }

        public static Gamepad ConnectGamepad()
        {
            return InputSystem.AddDevice<Gamepad>();
        }

        public static void DisconnectGamepad()
        {
            InputSystem.RemoveDevice(Gamepad.current);
        }

        /// <summary>The current gamepad's rumble: x the low-frequency motor, y the high-frequency one.</summary>
        public static Vector2 GamepadMotorSpeeds
        {
            get { return Gamepad.current != null ? Gamepad.current.MotorSpeeds : Vector2.zero; }
        }

        /// <summary>Screen pixels, origin at the lower left.</summary>
        public static void SetMousePosition(Vector2 position)
        {
            Mouse mouse = Mouse.current;
            mouse.position.x.Set(position.x, false);
            mouse.position.y.Set(position.y, false);
        }

        /// <summary>One press of a mouse button: "leftButton", "rightButton" or "middleButton".</summary>
        public static void PressMouse(string buttonName = "leftButton")
        {
            ButtonControl button = Mouse.current.TryGetChildControl(buttonName) as ButtonControl;
            if (button == null)
            {
                throw new ArgumentException("No mouse button named '" + buttonName + "'.");
            }
            button.Set(1f, true);
        }

        /// <summary>Scroll for one frame.</summary>
        public static void ScrollMouse(Vector2 delta)
        {
            Mouse.current.scroll.x.Set(delta.x, true);
            Mouse.current.scroll.y.Set(delta.y, true);
        }

        /// <summary>One finger down for one frame at a screen position (primary touch and first contact).</summary>
        public static void Tap(Vector2 position)
        {
            Touchscreen touchscreen = Touchscreen.current ?? InputSystem.AddDevice<Touchscreen>();
            foreach (TouchControl touch in new[] { touchscreen.primaryTouch, touchscreen.touches[0] })
            {
                touch.position.x.Set(position.x, false);
                touch.position.y.Set(position.y, false);
                touch.press.Set(1f, true);
            }
        }

        private static Gamepad RequireGamepad()
        {
            return Gamepad.current ?? ConnectGamepad();
        }

        private static ButtonControl GamepadButton(string buttonName)
        {
            ButtonControl button = RequireGamepad().TryGetChildControl(buttonName) as ButtonControl;
            if (button == null)
            {
                throw new ArgumentException("No gamepad button named '" + buttonName + "'.");
            }
            return button;
        }
    }
}
