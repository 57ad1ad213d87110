/*
 * Draws an animated rectangular frame just outside a Selectable's bounds when it is hovered or is
 * the EventSystem's current selection, and only while it is interactable. Awake builds a child
 * frame of four RawImage edges under a CanvasGroup. Each Update re-reads selection and hover,
 * fades the group alpha toward the wanted state and keeps the frame as the last child so it draws
 * over siblings. While the frame is visible, Update also scrolls the gradient UVs and pulses the
 * tint. Edge thickness follows the control's shorter side and is rewritten only when it changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Uses the central copper gradient to draw a rectangular outline around the entire
    /// Selectable wherever it sits in the UI hierarchy. Selection works via Unity
    /// EventSystem events, which are hierarchy-independent.
    /// </summary>
    [RequireComponent(typeof(Selectable))]
    public sealed class GamepadFocusOutline : MonoBehaviour, ISelectHandler, IDeselectHandler,
                                              IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// One full scroll of the gradient along each edge takes this many seconds; Update turns
        /// the clock into a UV offset in (-1, 0].
        /// </summary>
        private const float CycleDurationSeconds = 3f;
        /// <summary>
        /// Angular speed in radians per second for the brightness sine, which gives a pulse period
        /// of about 2π / 3.5 ≈ 1.8 s.
        /// </summary>
        private const float BrightnessPulseSpeed = 3.5f;
        private const float MinimumBrightness = 0.78f;
        /// <summary>
        /// Alpha change per second, so a full fade from 0 to 1 takes 1/12 s, about 0.083 s.
        /// </summary>
        private const float FadeSpeed = 12f;
        /// <summary>
        /// Thickness is this share of the shorter side, clamped to the two limits below: a 200×60
        /// control gives 60 × 0.035 = 2.1, a 40-high one gives 1.4 and is raised to 2, and a
        /// 300-high one gives 10.5 and is capped at 6.
        /// </summary>
        private const float ThicknessRatio = 0.035f;
        private const float MinimumThickness = 2f;
        private const float MaximumThickness = 6f;

        private Selectable _selectable;
        private RectTransform _controlRect;
        private RectTransform _frameRect;
        private CanvasGroup _group;
        /// <summary>
        /// Top and bottom edges, whose gradient scrolls along U; _vertical holds left and right,
        /// which scroll along V.
        /// </summary>
        private RawImage[] _horizontal;
        private RawImage[] _vertical;
        private bool _selected;
        private bool _hovered;
        /// <summary>
        /// Set only by pointer enter and exit events; Update ORs it with a geometric mouse test to
        /// get _hovered.
        /// </summary>
        private bool _pointerEventHover;
        /// <summary>
        /// Whether the outline was wanted last frame, so haptic ticks fire only on a change from
        /// false to true.
        /// </summary>
        private bool _outlineVisible;
        private float _alpha;
        /// <summary>
        /// Starts at -1, which no clamped thickness (at least 2) can match, so the first
        /// UpdateFrameGeometry call always sizes the edges.
        /// </summary>
        private float _currentThickness = -1f;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
            _controlRect = (RectTransform)transform;
            BuildFrame();
        }

        private void BuildFrame()
        {
            // The CanvasGroup doubles as the built flag, so the per-frame call from Update returns
            // here once Awake has built the frame.
            if (_group != null)
            {
                return;
            }

            // The frame stretches over the whole control with zero offsets, so the edges are
            // placed relative to the control's own rect.
            var frame = new GameObject("GamepadFocusOutline", typeof(RectTransform));
            var frameRect = (RectTransform)frame.transform;
            frameRect.SetParent(transform, false);
            frameRect.anchorMin = Vector2.zero;
            frameRect.anchorMax = Vector2.one;
            frameRect.offsetMin = frameRect.offsetMax = Vector2.zero;
            frameRect.SetAsLastSibling();
            _frameRect = frameRect;
            // Fading is done through this group's alpha rather than per edge; the group neither
            // takes input nor blocks raycasts, so the control beneath stays clickable.
            _group = frame.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            _group.interactable = false;
            _group.blocksRaycasts = false;

            // Each edge is anchored along one side of the frame with its pivot on the inner side,
            // so it sits just outside the control: the top edge, anchored at y = 1 with pivot y =
            // 0, grows upward.
            _horizontal = new[]
            {
                CreateEdge(frameRect, "Top",    new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0.5f, 0f), false),
                CreateEdge(frameRect, "Bottom", new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 1f), false)
            };
            _vertical = new[]
            {
                CreateEdge(frameRect, "Left",  new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 0.5f), true),
                CreateEdge(frameRect, "Right", new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0.5f), true)
            };
            UpdateFrameGeometry();
        }

        private static RawImage CreateEdge(Transform parent, string name,
                                           Vector2 anchorMin, Vector2 anchorMax,
                                           Vector2 pivot, bool vertical)
        {
            var edge = new GameObject(name, typeof(RectTransform), typeof(RawImage));
            var rect = (RectTransform)edge.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = Vector2.zero;
            var image = edge.GetComponent<RawImage>();
            // The vertical flag asks UiSupport for the gradient orientation that matches the edge;
            // a white color leaves the texture as it is until Update applies the pulsing tint.
            image.texture = UiSupport.CopperGradientTexture(vertical);
            image.color = Color.white;
            image.raycastTarget = false;
            return image;
        }

        private void OnEnable()
        {
            // Picks up a selection that was made while the component was disabled.
            _selected = EventSystem.current != null
                        && EventSystem.current.currentSelectedGameObject == gameObject;
        }

        private void OnDisable()
        {
            // Clears all state and hides the frame at once, so re-enabling starts fully faded out
            // instead of mid-fade.
            _selected = false;
            _hovered = false;
            _pointerEventHover = false;
            _outlineVisible = false;
            _alpha = 0f;
            if (_group != null)
            {
                _group.alpha = 0f;
            }
        }

        private void Update()
        {
            // Cheap after the first build; the geometry call returns early unless a size change
            // alters the thickness.
            BuildFrame();
            UpdateFrameGeometry();
            // Children added to the control after the frame would draw over it, so the frame is
            // moved back to the last sibling to keep the outline on top.
            if (_frameRect != null && _frameRect.GetSiblingIndex() != transform.childCount - 1)
            {
                _frameRect.SetAsLastSibling();
            }

            // Polling the EventSystem each frame makes selection follow it even when select and
            // deselect events do not arrive here; this value replaces whatever OnSelect or
            // OnDeselect set.
            _selected = EventSystem.current != null
                        && EventSystem.current.currentSelectedGameObject == gameObject;
            _hovered = _pointerEventHover || IsPointerInsideControl();
            // A non-interactable control shows no outline even when it is hovered or selected.
            var target = (_hovered || _selected)
                         && _selectable != null
                         && _selectable.IsInteractable();
            // Ticks only when the outline turns on; hover takes the first call, and selection
            // alone plays the gamepad tick only when InputDeviceTracker reports a gamepad as
            // active.
            if (target && !_outlineVisible)
            {
                if (_hovered)
                {
                    MacTrackpadHaptics.PlayNavigationTick();
                }
                else if (_selected && InputDeviceTracker.GamepadActive)
                {
                    GamepadHaptics.PlayNavigationTick();
                }
            }
            _outlineVisible = target;
            // Moves alpha linearly toward 1 or 0; because it uses unscaled time, the fade still
            // runs while Time.timeScale is zero.
            _alpha = Mathf.MoveTowards(_alpha, target ? 1f : 0f,
                                       Time.unscaledDeltaTime * FadeSpeed);
            _group.alpha = _alpha;
            // Once the frame is fully faded out, the UV and tint animation is skipped.
            if (_alpha <= 0f)
            {
                return;
            }

            // Example: at unscaledTime 4.5, 4.5 % 3 = 1.5 and travel = -0.5, so the gradient is
            // offset by half a texture; the offset runs from 0 toward -1 every 3 seconds and then
            // jumps back.
            var travel = -(Time.unscaledTime % CycleDurationSeconds) / CycleDurationSeconds;
            // The sine is remapped from [-1, 1] to [0, 1] and then to [0.78, 1]; for example, sin
            // = 0 gives 0.5 and a brightness of 0.89.
            var brightness = Mathf.Lerp(MinimumBrightness, 1f,
                                        0.5f + 0.5f * Mathf.Sin(
                                            Time.unscaledTime * BrightnessPulseSpeed));
            var tint = new Color(brightness, brightness, brightness, 1f);
            foreach (var edge in _horizontal)
            {
                // Horizontal edges shift the texture along U and vertical ones along V, so the
                // gradient travels along each edge's length.
                edge.uvRect = new Rect(travel, 0f, 1f, 1f);
                edge.color = tint;
            }
            foreach (var edge in _vertical)
            {
                edge.uvRect = new Rect(0f, travel, 1f, 1f);
                edge.color = tint;
            }
        }

        private bool IsPointerInsideControl()
        {
            // Reads the Input System mouse; with no mouse device the test reports false, and only
            // pointer events can mark hover.
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null || _controlRect == null)
            {
                return false;
            }

            var canvas = _controlRect.GetComponentInParent<Canvas>();
            // Screen Space Overlay canvases need a null camera for the screen-point test, while
            // other render modes use the canvas's worldCamera.
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                         ? canvas.worldCamera : null;
            return RectTransformUtility.RectangleContainsScreenPoint(
                _controlRect, mouse.position.ReadValue(), cam);
        }

        private void UpdateFrameGeometry()
        {
            if (_controlRect == null || _horizontal == null || _vertical == null)
            {
                return;
            }

            var shortSide = Mathf.Min(_controlRect.rect.width, _controlRect.rect.height);
            var thickness = Mathf.Clamp(shortSide * ThicknessRatio,
                                        MinimumThickness, MaximumThickness);
            if (Mathf.Approximately(thickness, _currentThickness))
            {
                return;
            }
            _currentThickness = thickness;

            // Each horizontal edge is 2 × thickness wider than the control, reaching thickness
            // beyond each end, and each vertical edge is equally taller, so the edges overlap at
            // the corners; a 200×60 control with thickness 2.1 gets 204.2×2.1 top and bottom edges
            // and 2.1×64.2 side edges.
            var extension = thickness;
            foreach (var edge in _horizontal)
            {
                ((RectTransform)edge.transform).sizeDelta = new Vector2(extension * 2f, thickness);
            }
            foreach (var edge in _vertical)
            {
                ((RectTransform)edge.transform).sizeDelta = new Vector2(thickness, extension * 2f);
            }
        }

        /// <summary>
        /// These handlers only set flags for Update to read on the next frame, and Update
        /// overwrites _selected from the EventSystem.
        /// </summary>
        public void OnSelect(BaseEventData eventData) => _selected = true;
        public void OnDeselect(BaseEventData eventData) => _selected = false;
        public void OnPointerEnter(PointerEventData eventData) => _pointerEventHover = true;
        public void OnPointerExit(PointerEventData eventData) => _pointerEventHover = false;
    }
}
