/*
 * Creates a UI prompt image from Resources textures and, when animated, swaps it between a
 * released and a pressed frame on a fixed cycle, shrinking it while pressed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>Cycles a foreground prompt between exact released and face-pressed frames; no media files are runtime-streamed.</summary>
    [RequireComponent(typeof(RawImage))]
    public sealed class DualSensePromptAnimator : MonoBehaviour
    {
        /// <summary>
        /// Pressed for the 0.78..0.91 part of each 1.35 s cycle, about 0.18 s.
        /// </summary>
        const float CycleSeconds = 1.35f, PressStart = 0.78f, PressEnd = 0.91f;
        public static RawImage Create(Transform parent, string name, string releasedResource, string pressedResource,
                                      Vector2 position, Vector2 size, float phase = 0f, bool animate = true,
                                      bool anchorToParentLeft = true)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(RawImage));
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            // Anchored at the parent's left middle or its centre; position is an offset from that
            // anchor.
            rect.anchorMin = rect.anchorMax = anchorToParentLeft ? new Vector2(0, .5f) : new Vector2(.5f, .5f); rect.pivot = new Vector2(.5f, .5f);
            rect.anchoredPosition = position; rect.sizeDelta = size;
            var image = go.GetComponent<RawImage>();
            image.texture = Load(releasedResource); image.color = Color.white; image.raycastTarget = false;
            // phase shifts this prompt's cycle so several prompts need not press together; the
            // released texture already on the image becomes the released frame.
            if (animate) go.AddComponent<DualSensePromptAnimator>().Configure(image.texture, Load(pressedResource), phase);
            return image;
        }
        /// <summary>
        /// Returns null when no Texture2D exists at the path; otherwise sets bilinear filtering and
        /// clamp wrap on the loaded asset itself.
        /// </summary>
        public static Texture2D Load(string resourcePath)
        {
            var texture = Resources.Load<Texture2D>(resourcePath);
            if (texture != null) { texture.filterMode = FilterMode.Bilinear; texture.wrapMode = TextureWrapMode.Clamp; }
            return texture;
        }
        private RawImage _image; private Texture _released, _pressed; private float _phase; private bool _showingPressed;
        private void Awake() { _image = GetComponent<RawImage>(); }
        private void Configure(Texture released, Texture pressed, float phase)
        {
            // Falls back to the released frame when no pressed texture loaded, so the image never
            // goes blank.
            _released = released; _pressed = pressed != null ? pressed : released; _phase = phase; ShowPressed(false);
        }
        private void OnEnable() { ShowPressed(false); }
        private void OnDisable() { ShowPressed(false); }
        private void Update()
        {
            // Unscaled time keeps the cycle running when Time.timeScale is 0.
            var t = Mathf.Repeat(Time.unscaledTime / CycleSeconds + _phase, 1f);
            ShowPressed(t >= PressStart && t < PressEnd);
        }
        private void ShowPressed(bool pressed)
        {
            if (_image == null) _image = GetComponent<RawImage>();
            // OnEnable runs during AddComponent, before Configure, and returns here because Create
            // has already set the released texture; an image with no texture gets the current
            // frame reapplied.
            if (_showingPressed == pressed && _image.texture != null) return;
            _showingPressed = pressed;
            _image.texture = pressed ? _pressed : _released;
            // Shrinks to 86% while pressed.
            transform.localScale = pressed ? new Vector3(.86f, .86f, 1f) : Vector3.one;
        }
    }
}
