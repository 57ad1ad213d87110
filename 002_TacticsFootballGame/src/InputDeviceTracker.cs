/*
 * Tracks whether the player is using a gamepad or a pointer and keeps UI selection consistent with
 * that choice. Each frame, Update reads this frame's input, switches Active (checking the gamepad
 * first) and raises shoulder-button tab requests. It then polices EventSystem selection against
 * UiModalStack.TopRoot: gamepad mode keeps something focused, and pointer mode clears focus except
 * in text fields. _lastSelected, fed here and by UiFocus.Focus, is where focus returns when the
 * gamepad comes back. Modal changes and app resume reseat focus through the same UiFocus helpers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    public sealed class InputDeviceTracker : MonoBehaviour
    {
        private const float MouseMoveThreshold = 4f;
        private const float StickThreshold = 0.5f;
        private const float TriggerThreshold = 0.35f;
        private const float RefocusInterval = 0.25f;

        /// <summary>
        /// Static so any code can read it without a tracker reference. It starts as Pointer until
        /// ResolveStartingDevice or real input proves otherwise.
        /// </summary>
        public static InputDeviceKind Active { get; private set; } = InputDeviceKind.Pointer;
        public static bool GamepadActive => Active == InputDeviceKind.Gamepad;

        public static bool AutoFocusFirstSelectable { get; set; } = true;

        public static event Action<InputDeviceKind> ActiveChanged;
        public static event Action<int> MenuTabRequested;

        /// <summary>
        /// These statics survive a tracker being destroyed and recreated, so the starting device is
        /// resolved at most once per run.
        /// </summary>
        private static GameObject _lastSelected;
        private static bool _startingDeviceResolved;
        private static float _nextRefocusTime;
        private bool _refocusAfterResume;

        /// <summary>
        /// Also ensures the haptics component on the same host, so both come up together.
        /// </summary>
        public static void Ensure(GameObject host)
        {
            if (host == null) return;
            if (host.GetComponent<InputDeviceTracker>() == null)
                host.AddComponent<InputDeviceTracker>();
            GamepadHaptics.Ensure(host);
        }

        public static void RememberFocus(GameObject selected)
        {
            if (selected != null) _lastSelected = selected;
        }

        private void Awake()
        {
            KeepScreenAwake();
            ResolveStartingDevice();
            TvOSExitPolicy.KeepExitLocked();
            // The handler is static, so the matching unsubscribe in OnDestroy is what keeps a
            // recreated tracker from registering a second call.
            UiModalStack.Changed += OnModalScopeChanged;
        }

        private void OnDestroy()
        {
            UiModalStack.Changed -= OnModalScopeChanged;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus) return;
            KeepScreenAwake();
            TvOSExitPolicy.KeepExitLocked();
            // Deferred to the next Update, which reseats focus only if a gamepad is present.
            _refocusAfterResume = true;
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused) return;
            KeepScreenAwake();
            TvOSExitPolicy.KeepExitLocked();
            _refocusAfterResume = true;
        }

        private static void KeepScreenAwake()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// Waits until a gamepad or a mouse is known, then chooses once. Active becomes Gamepad
        /// only when there is a gamepad and no mouse; otherwise it stays Pointer.
        /// </summary>
        private static void ResolveStartingDevice()
        {
            if (_startingDeviceResolved) return;
            if (Gamepad.current == null && Mouse.current == null) return;

            _startingDeviceResolved = true;
            if (Mouse.current == null && Gamepad.current != null)
                Active = InputDeviceKind.Gamepad;
        }

        private void Update()
        {
            TvOSExitPolicy.KeepExitLocked();
            ResolveStartingDevice();

            if (_refocusAfterResume)
            {
                _refocusAfterResume = false;
                // After a resume with a gamepad present, Gamepad is forced active and
                // ActiveChanged fires even if Active was already Gamepad.
                if (Gamepad.current != null)
                {
                    Active = InputDeviceKind.Gamepad;
                    ReseatFocusForGamepad();
                    ActiveChanged?.Invoke(Active);
                }
            }

            // Gamepad activity is tested first, so in a frame with both kinds of input the gamepad
            // wins. A held trigger or stick keeps pointer input from switching modes at all.
            if (DetectGamepadActivity())
                SetActive(InputDeviceKind.Gamepad);
            else if (DetectPointerActivity())
                SetActive(InputDeviceKind.Pointer);

            DispatchMenuTabInput();

            var es = EventSystem.current;
            if (es == null) return;

            var selected = es.currentSelectedGameObject;
            var topMenu = UiModalStack.TopRoot;
            // A selection that is inactive, non-interactable or outside the topmost modal is
            // dropped, which keeps focus from landing behind an open dialog.
            if (selected != null && (!UiFocus.IsUsable(selected) || !UiFocus.IsInside(selected, topMenu)))
            {
                es.SetSelectedGameObject(null);
                selected = null;
            }

            if (selected == null)
            {
                // While nothing is selected, refocus attempts are throttled to one per 0.25 s of
                // unscaled time.
                if (Active == InputDeviceKind.Gamepad
                    && AutoFocusFirstSelectable
                    && Time.unscaledTime >= _nextRefocusTime)
                {
                    _nextRefocusTime = Time.unscaledTime + RefocusInterval;
                    RestoreFocusForGamepad();
                }
                return;
            }

            // In pointer mode a click still selects its control, so the selection is remembered
            // and then cleared. Input fields stay selected so typing keeps working.
            if (Active == InputDeviceKind.Gamepad)
                _lastSelected = selected;
            else if (selected.GetComponent<InputField>() == null)
            {
                _lastSelected = selected;
                es.SetSelectedGameObject(null);
            }
        }

        private static void DispatchMenuTabInput()
        {
            var gamepad = Gamepad.current;
            if (gamepad == null) return;

            var previous = gamepad.leftShoulder.wasPressedThisFrame;
            var next = gamepad.rightShoulder.wasPressedThisFrame;
            // Both shoulders or neither in the same frame cancel out. Otherwise left requests -1
            // and right requests +1.
            if (previous == next) return;

            MenuTabRequested?.Invoke(previous ? -1 : 1);
        }

        public static GameObject LastFocused => _lastSelected;

        private static void SetActive(InputDeviceKind kind)
        {
            if (Active == kind) return;
            Active = kind;
            if (kind == InputDeviceKind.Pointer)
                ReleaseFocusForPointer();
            else if (AutoFocusFirstSelectable)
                RestoreFocusForGamepad();
            // Raised after the focus change, so handlers see the new selection state.
            ActiveChanged?.Invoke(kind);
        }

        private static void ReleaseFocusForPointer()
        {
            var es = EventSystem.current;
            if (es == null) return;
            if (es.currentSelectedGameObject != null)
                _lastSelected = es.currentSelectedGameObject;
            es.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Leaves an existing selection alone. Otherwise it falls back in order: the last focused
        /// control if still usable and inside the top modal, then the first interactable in the top
        /// modal, then the first one found in the scene.
        /// </summary>
        private static void RestoreFocusForGamepad()
        {
            var es = EventSystem.current;
            if (es == null || es.currentSelectedGameObject != null) return;

            var topMenu = UiModalStack.TopRoot;
            if (UiFocus.IsUsable(_lastSelected) && UiFocus.IsInside(_lastSelected, topMenu))
                UiFocus.Focus(_lastSelected);
            else if (topMenu != null)
                UiFocus.FocusFirst(topMenu);
            else
                UiFocus.FocusFirstInScene();
        }

        /// <summary>
        /// Unlike RestoreFocusForGamepad, this clears and re-selects even a valid selection. That
        /// makes deselect and select handlers run again, for example reapplying
        /// InputFieldFocusHighlight.
        /// </summary>
        private static void ReseatFocusForGamepad()
        {
            var es = EventSystem.current;
            if (es == null) return;

            var topMenu = UiModalStack.TopRoot;
            var selected = es.currentSelectedGameObject;
            if (!UiFocus.IsUsable(selected) || !UiFocus.IsInside(selected, topMenu))
                selected = UiFocus.IsUsable(_lastSelected) && UiFocus.IsInside(_lastSelected, topMenu) ? _lastSelected : null;

            es.SetSelectedGameObject(null);
            if (selected != null) UiFocus.Focus(selected);
            else if (topMenu != null) UiFocus.FocusFirst(topMenu);
            else UiFocus.FocusFirstInScene();
        }

        private static void OnModalScopeChanged()
        {
            // Pointer mode ignores modal changes. A still-valid selection survives; otherwise
            // focus goes to the first control of the new top modal, or through
            // RestoreFocusForGamepad when no modal is open.
            if (Active != InputDeviceKind.Gamepad || EventSystem.current == null) return;

            var topMenu = UiModalStack.TopRoot;
            var selected = EventSystem.current.currentSelectedGameObject;
            if (UiFocus.IsUsable(selected) && UiFocus.IsInside(selected, topMenu))
                return;

            EventSystem.current.SetSelectedGameObject(null);
            if (topMenu != null) UiFocus.FocusFirst(topMenu);
            else RestoreFocusForGamepad();
        }

        private static bool DetectPointerActivity()
        {
            var touch = Touchscreen.current;
            if (touch != null && touch.primaryTouch.press.wasPressedThisFrame) return true;

            var mouse = Mouse.current;
            if (mouse == null) return false;
            if (mouse.leftButton.wasPressedThisFrame
                || mouse.rightButton.wasPressedThisFrame
                || mouse.middleButton.wasPressedThisFrame
                || Mathf.Abs(mouse.scroll.ReadValue().y) > 0.1f)
                return true;
            // The delta is compared as a squared length, so movement must exceed 2 units in a
            // frame. A delta of (1, 1) gives 2 and is ignored; (2, 1) gives 5 and counts.
            return mouse.delta.ReadValue().sqrMagnitude > MouseMoveThreshold;
        }

        private static bool DetectGamepadActivity()
        {
            var pad = Gamepad.current;
            if (pad == null) return false;
            if (pad.buttonSouth.wasPressedThisFrame
                || pad.buttonEast.wasPressedThisFrame
                || pad.buttonWest.wasPressedThisFrame
                || pad.buttonNorth.wasPressedThisFrame
                || pad.startButton.wasPressedThisFrame
                || pad.selectButton.wasPressedThisFrame
                || pad.leftShoulder.wasPressedThisFrame
                || pad.rightShoulder.wasPressedThisFrame
                || pad.leftStickButton.wasPressedThisFrame
                || pad.rightStickButton.wasPressedThisFrame
                || pad.dpad.up.wasPressedThisFrame
                || pad.dpad.down.wasPressedThisFrame
                || pad.dpad.left.wasPressedThisFrame
                || pad.dpad.right.wasPressedThisFrame)
                return true;
            // Triggers and the left stick count by level, not by press, so they count every frame
            // they are held. A trigger must exceed 0.35, and the left stick must be longer than
            // 0.5 (0.25 squared). A stick at (0.4, 0.3) has length exactly 0.5 and does not count.
            // The right stick is not checked.
            if (pad.leftTrigger.ReadValue() > TriggerThreshold || pad.rightTrigger.ReadValue() > TriggerThreshold)
                return true;
            if (pad.leftStick.ReadValue().sqrMagnitude > StickThreshold * StickThreshold)
                return true;
            return false;
        }
    }
}
