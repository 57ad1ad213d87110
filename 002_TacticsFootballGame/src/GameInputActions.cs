/*
 * Builds an input action asset entirely in code, with one "Match" action map, and exposes each
 * action as a property for gameplay code to read. The constructor declares three control schemes,
 * then creates each action and tags every binding with a scheme group, so the Input System can
 * filter bindings by the active scheme. Callers must call Enable before any action reports input.
 * Dispose disables the asset and destroys it, because it is a ScriptableObject created at runtime.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Runtime, asset-backed action map for match controls.
    /// </summary>
    public sealed class GameInputActions : IDisposable
    {
        /// <summary>
        /// Owns every action below. The properties point into this asset's single map, so they stop
        /// working once Dispose destroys it.
        /// </summary>
        private readonly InputActionAsset _asset;

        public InputAction Navigate { get; }
        public InputAction Submit { get; }
        public InputAction Cancel { get; }
        public InputAction CyclePlayer { get; }
        public InputAction Pause { get; }
        public InputAction CycleCameraView { get; }
        public InputAction CameraLeft { get; }
        public InputAction CameraRight { get; }
        public InputAction CameraZoomIn { get; }
        public InputAction CameraZoomOut { get; }
        public InputAction NextTarget { get; }
        public InputAction PreviousTarget { get; }

        public GameInputActions()
        {
            _asset = ScriptableObject.CreateInstance<InputActionAsset>();
            _asset.name = "TacticsFootballControls";

            _asset.AddControlScheme("Gamepad").WithRequiredDevice<Gamepad>();
            _asset.AddControlScheme("Keyboard&Mouse")
                .WithRequiredDevice<Keyboard>()
                .WithOptionalDevice<Mouse>();
            // The Touch scheme is declared, but no binding in this constructor carries the Touch
            // group.
            _asset.AddControlScheme("Touch").WithRequiredDevice<Touchscreen>();

            var match = _asset.AddActionMap("Match");
            // Value type with a Vector2 layout, so the dpad, the left stick and the arrow-key
            // composite all feed one Vector2 value.
            Navigate = match.AddAction(
                "Navigate",
                InputActionType.Value,
                expectedControlLayout: "Vector2");
            Navigate.AddBinding("<Gamepad>/dpad", groups: "Gamepad");
            Navigate.AddBinding("<Gamepad>/leftStick", groups: "Gamepad");
            // The 2DVector composite turns four keys into one Vector2. For example, up plus right
            // gives about (0.707, 0.707) in the composite's default normalized mode.
            Navigate.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow", groups: "Keyboard&Mouse")
                .With("Down", "<Keyboard>/downArrow", groups: "Keyboard&Mouse")
                .With("Left", "<Keyboard>/leftArrow", groups: "Keyboard&Mouse")
                .With("Right", "<Keyboard>/rightArrow", groups: "Keyboard&Mouse");

            Submit = match.AddAction("Submit", InputActionType.Button);
            Submit.AddBinding("<Gamepad>/buttonSouth", groups: "Gamepad");
            Submit.AddBinding("<Keyboard>/enter", groups: "Keyboard&Mouse");

            Cancel = match.AddAction("Cancel", InputActionType.Button);
            Cancel.AddBinding("<Gamepad>/buttonEast", groups: "Gamepad");
            Cancel.AddBinding("<Keyboard>/backspace", groups: "Keyboard&Mouse");

            CyclePlayer = match.AddAction("CyclePlayer", InputActionType.Button);
            CyclePlayer.AddBinding("<Gamepad>/buttonWest", groups: "Gamepad");

            Pause = match.AddAction("Pause", InputActionType.Button);
            Pause.AddBinding("<Gamepad>/start", groups: "Gamepad");
            Pause.AddBinding("<Keyboard>/escape", groups: "Keyboard&Mouse");

            CycleCameraView = match.AddAction("CycleCameraView", InputActionType.Button);
            CycleCameraView.AddBinding("<Gamepad>/buttonNorth", groups: "Gamepad");

            CameraLeft = match.AddAction("CameraLeft", InputActionType.Button);
            CameraLeft.AddBinding("<Gamepad>/leftShoulder", groups: "Gamepad");

            CameraRight = match.AddAction("CameraRight", InputActionType.Button);
            CameraRight.AddBinding("<Gamepad>/rightShoulder", groups: "Gamepad");

            CameraZoomIn = match.AddAction("CameraZoomIn", InputActionType.Button);
            CameraZoomIn.AddBinding("<Gamepad>/rightTrigger", groups: "Gamepad");

            CameraZoomOut = match.AddAction("CameraZoomOut", InputActionType.Button);
            CameraZoomOut.AddBinding("<Gamepad>/leftTrigger", groups: "Gamepad");

            // The dpad directions, left stick directions and arrow keys are also bound to
            // Navigate, so one right-arrow press triggers both NextTarget and Navigate.
            NextTarget = match.AddAction("NextTarget", InputActionType.Button);
            NextTarget.AddBinding("<Gamepad>/dpad/right", groups: "Gamepad");
            NextTarget.AddBinding("<Gamepad>/leftStick/right", groups: "Gamepad");
            NextTarget.AddBinding("<Keyboard>/rightArrow", groups: "Keyboard&Mouse");

            PreviousTarget = match.AddAction("PreviousTarget", InputActionType.Button);
            PreviousTarget.AddBinding("<Gamepad>/dpad/left", groups: "Gamepad");
            PreviousTarget.AddBinding("<Gamepad>/leftStick/left", groups: "Gamepad");
            PreviousTarget.AddBinding("<Keyboard>/leftArrow", groups: "Keyboard&Mouse");
        }

        /// <summary>
        /// Enables the whole asset, and with it every action in the Match map.
        /// </summary>
        public void Enable() => _asset.Enable();

        public void Dispose()
        {
            // Destroy is deferred to the end of the frame, so disabling first stops the actions
            // straight away.
            _asset.Disable();
            UnityEngine.Object.Destroy(_asset);
        }
    }
}
