/*
 * Gives a Button a white highlight overlay and a scale change that ease toward targets chosen from
 * hover, press and selection state. Pointer and selection events only set flags. Update picks a
 * target alpha and scale and moves toward them using unscaled time. ApplyState then writes the
 * results to a child Image that copies the button's sprite and to the button's localScale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Retro highlight for buttons: a soft white tint that brightens when the button
    /// is hovered, pressed or selected. It reuses the button's own sprite for a
    /// translucent white overlay and slightly scales the button.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public sealed class RetroButtonHover : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Overlay alpha per state; Update ranks pressed above focused above hovered, so pressing a
        /// focused button lowers alpha from 0.34 to 0.30 and shrinks the button from 1.05 to 0.97.
        /// </summary>
        private const float HoverAlpha = 0.17f;
        private const float PressedAlpha = 0.30f;
        private const float FocusedAlpha = 0.34f;
        private const float HoverScale = 1.03f;
        private const float FocusedScale = 1.05f;
        private const float PressedScale = 0.97f;
        /// <summary>
        /// Alpha moves 12 per second and scale 12 × 0.35 = 4.2 per second, so a hover fade-in to
        /// 0.17 takes about 0.014 s and the scale step from 1 to 1.03 about 0.007 s.
        /// </summary>
        private const float FadeSpeed = 12f;

        private Button _button;
        private Image _buttonImage;
        private Image _overlay;
        private RectTransform _rt;
        private bool _hovered, _focused, _pressed;
        private float _alpha;
        private float _scale = 1f;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Null when the button has no Image on the same object; ApplyState then leaves the
            // overlay sprite unset.
            _buttonImage = GetComponent<Image>();
            _rt = (RectTransform)transform;
            EnsureOverlay();
        }

        private void EnsureOverlay()
        {
            if (_overlay != null)
            {
                return;
            }
            // Stretched over the whole button with zero offsets, so it covers the same rect as the
            // button's own graphic.
            var go = new GameObject("HoverOverlay", typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;

            _overlay = go.AddComponent<Image>();
            _overlay.raycastTarget = false;
            // Sliced drawing keeps the copied sprite's borders intact when the overlay stretches
            // to the button's size.
            _overlay.type = Image.Type.Sliced;
            _overlay.color = new Color(1f, 1f, 1f, 0f);

            // Keep the overlay behind any label so text stays legible on white.
            rt.SetSiblingIndex(0);
        }

        /// <summary>
        /// Resets the flags, hides the overlay and restores scale 1 at once, so a disabled button
        /// is not left enlarged or highlighted.
        /// </summary>
        private void OnDisable()
        {
            _hovered = false;
            _focused = false;
            _pressed = false;
            _alpha = 0f;
            _scale = 1f;
            if (_overlay != null)
            {
                _overlay.color = new Color(1f, 1f, 1f, 0f);
            }
            transform.localScale = Vector3.one;
        }

        private void Update()
        {
            // A non-interactable button targets alpha 0 and scale 1 whatever the flags say.
            var interactable = _button != null && _button.IsInteractable();
            var targetAlpha = !interactable ? 0f
                              : _pressed ? PressedAlpha
                              : _focused ? FocusedAlpha
                              : _hovered ? HoverAlpha
                              : 0f;
            var targetScale = !interactable ? 1f
                              : _pressed ? PressedScale
                              : _focused ? FocusedScale
                              : _hovered ? HoverScale
                              : 1f;

            // Once both values have settled nothing is written, so idle buttons skip ApplyState
            // every frame.
            if (Mathf.Approximately(_alpha, targetAlpha)
                && Mathf.Approximately(_scale, targetScale))
            {
                return;
            }

            var t = Time.unscaledDeltaTime * FadeSpeed;
            _alpha = Mathf.MoveTowards(_alpha, targetAlpha, t);
            _scale = Mathf.MoveTowards(_scale, targetScale, t * 0.35f);
            ApplyState();
        }

        private void ApplyState()
        {
            // The sprite is copied on every animated frame, so a change to the button's sprite
            // shows in the overlay the next time it animates.
            EnsureOverlay();
            if (_buttonImage != null)
            {
                _overlay.sprite = _buttonImage.sprite;
            }
            _overlay.color = new Color(1f, 1f, 1f, _alpha);
            if (_rt != null)
            {
                _rt.localScale = new Vector3(_scale, _scale, 1f);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) => _hovered = true;
        /// <summary>
        /// Leaving the button also ends the pressed look, so a press dragged off it does not stay
        /// shrunk; OnDeselect does the same.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) { _hovered = false; _pressed = false; }
        public void OnPointerDown(PointerEventData eventData) => _pressed = true;
        public void OnPointerUp(PointerEventData eventData) => _pressed = false;
        public void OnSelect(BaseEventData eventData) => _focused = true;
        public void OnDeselect(BaseEventData eventData) { _focused = false; _pressed = false; }
    }
}
