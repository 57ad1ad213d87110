// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The per-frame work of a UI input module: the mouse or first touch as a pointer (hover, press,
    /// release, click), Enter or the gamepad's south button as submit, Escape or the east button as
    /// cancel, and arrows, d-pad or left stick as navigation with a held-direction repeat.
    /// </summary>
    internal sealed class UiInputProcessing
    {
        private const float NavigationDeadZone = 0.5f;

        private readonly List<RaycastResult> m_Hits = new List<RaycastResult>();
        private PointerEventData m_Pointer;
        private bool m_PointerSeen;
        private MoveDirection m_HeldDirection = MoveDirection.None;
        private float m_NextMoveTime;

        internal void Run(EventSystem eventSystem, float repeatDelay, float repeatRate)
        {
            // Only pointer, submit, cancel and move events are sent here; nothing sends drag,
            // scroll or initialize-potential-drag events, unlike Unity's UI input module, which
            // sends them too.
            ProcessPointer(eventSystem);
            ProcessSubmitAndCancel(eventSystem);
            ProcessMove(eventSystem, repeatDelay, repeatRate);
        }

        private void ProcessPointer(EventSystem eventSystem)
        {
            Vector2 position;
            bool pressed;
            bool released;
            Touchscreen touchscreen = Touchscreen.current;
            Mouse mouse = Mouse.current;
            // One pointer is driven, by the primary touch or else the mouse, and it always reports
            // the left button; other fingers and the right and middle mouse buttons raise no
            // events, unlike Unity's Input System UI module, which tracks each touch and all three
            // mouse buttons.
            if (touchscreen != null && (touchscreen.primaryTouch.press.isPressed || touchscreen.primaryTouch.press.wasReleasedThisFrame))
            {
                position = touchscreen.primaryTouch.position.ReadValue();
                pressed = touchscreen.primaryTouch.press.wasPressedThisFrame;
                released = touchscreen.primaryTouch.press.wasReleasedThisFrame;
            }
            else if (mouse != null)
            {
                position = mouse.position.ReadValue();
                pressed = mouse.leftButton.wasPressedThisFrame;
                released = mouse.leftButton.wasReleasedThisFrame;
            }
            else
            {
                return;
            }

            if (m_Pointer == null)
            {
                m_Pointer = new PointerEventData(eventSystem);
            }
            PointerEventData data = m_Pointer;
            data.Reset();
            data.delta = position - data.position;
            // Hits are looked for when the pointer moves or a button changes, not every still frame.
            if (m_PointerSeen && !pressed && !released && data.delta == Vector2.zero)
            {
                return;
            }
            m_PointerSeen = true;
            data.position = position;
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_Hits);
            data.pointerCurrentRaycast = m_Hits.Count > 0 ? m_Hits[0] : default;
            GameObject over = data.pointerCurrentRaycast.gameObject;

            UpdateHover(data, over);
            if (pressed)
            {
                Press(eventSystem, data, over);
            }
            if (released)
            {
                Release(data, over);
            }
        }

        private static void Press(EventSystem eventSystem, PointerEventData data, GameObject over)
        {
            data.eligibleForClick = true;
            // Pressing anything but the selected control drops the selection; a Selectable takes it
            // back in its own OnPointerDown.
            Selectable control = over != null ? over.GetComponentInParent<Selectable>() : null;
            if (control == null || control.gameObject != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            GameObject pressHandler = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
            data.pointerPress = pressHandler != null ? pressHandler : ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
        }

        private static void Release(PointerEventData data, GameObject over)
        {
            GameObject pressed = data.pointerPress;
            if (pressed != null)
            {
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
                if (data.eligibleForClick && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                {
                    ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
                }
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
        }

        /// <summary>Exit for the objects the pointer left, enter for the ones it came over, below their common ancestor.</summary>
        private static void UpdateHover(PointerEventData data, GameObject over)
        {
            GameObject previous = data.pointerEnter;
            if (previous == over)
            {
                return;
            }
            Transform common = null;
            for (Transform t = previous != null ? previous.transform : null; t != null && over != null; t = t.parent)
            {
                if (over.transform.IsChildOf(t))
                {
                    common = t;
                    break;
                }
            }
            for (Transform t = previous != null ? previous.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            }
            data.pointerEnter = over;
            for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }

        private static void ProcessSubmitAndCancel(EventSystem eventSystem)
        {
            Keyboard keyboard = Keyboard.current;
            Gamepad pad = Gamepad.current;
            bool submit = (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame))
                          || (pad != null && pad.buttonSouth.wasPressedThisFrame);
            bool cancel = (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
                          || (pad != null && pad.buttonEast.wasPressedThisFrame);
            if (submit && eventSystem.currentSelectedGameObject != null)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            }
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (cancel && selected != null)
            {
                // Cancel travels from the selection up through its parents until a handler uses it.
                BaseEventData data = new BaseEventData(eventSystem);
                for (Transform t = selected.transform; t != null && !data.used; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.cancelHandler);
                }
            }
        }

        private void ProcessMove(EventSystem eventSystem, float repeatDelay, float repeatRate)
        {
            Vector2 move = ReadNavigation();
            MoveDirection direction = DirectionOf(move);
            if (direction == MoveDirection.None)
            {
                m_HeldDirection = MoveDirection.None;
                return;
            }
            float now = Time.unscaledTime;
            bool repeat = direction == m_HeldDirection;
            if (repeat && now < m_NextMoveTime)
            {
                return;
            }
            m_HeldDirection = direction;
            m_NextMoveTime = now + (repeat ? repeatRate : repeatDelay);
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected != null)
            {
                AxisEventData data = new AxisEventData(eventSystem) { moveDir = direction };
                ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            }
        }

        /// <summary>The strongest of the arrow keys, the d-pad and the left stick.</summary>
        private static Vector2 ReadNavigation()
        {
            Vector2 best = Vector2.zero;
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                best = new Vector2(keyboard.rightArrowKey.ReadValue() - keyboard.leftArrowKey.ReadValue(),
                                   keyboard.upArrowKey.ReadValue() - keyboard.downArrowKey.ReadValue());
            }
            Gamepad pad = Gamepad.current;
            if (pad != null)
            {
                foreach (Vector2 candidate in new[] { pad.dpad.ReadValue(), pad.leftStick.ReadValue() })
                {
                    if (candidate.sqrMagnitude > best.sqrMagnitude)
                    {
                        best = candidate;
                    }
                }
            }
            return best;
        }

        private static MoveDirection DirectionOf(Vector2 move)
        {
            if (move.sqrMagnitude < NavigationDeadZone * NavigationDeadZone)
            {
                return MoveDirection.None;
            }
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                return move.x > 0f ? MoveDirection.Right : MoveDirection.Left;
            }
            return move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }
    }
}
