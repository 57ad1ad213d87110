using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The runtime UI kit every screen is built from: canvases, the event system, texts, retro
    /// buttons and panels, the retro fonts, copper rails and scanlines, and the shared palette.
    /// Everything is created in code, so no scene or prefab holds UI.
    /// </summary>
    public static class UiSupport
    {
        /// <summary>
        /// Design resolution of every screen canvas; the menu and HUD positions are written in
        /// these units.
        /// </summary>
        private static readonly Vector2 ReferenceResolution = new Vector2(1920f, 1080f);
        /// <summary>
        /// Aspect ratio (long side over short) below which a mobile screen counts as a large
        /// tablet: iPads are 1.33 to 1.43, phones 1.78 and wider.
        /// </summary>
        private const float TabletAspectLimit = 1.6f;
        private const string DisplayFontPath = "UI/Fonts/RetroDisplay";
        private const string TitleFontPath = "UI/Fonts/RetroTitle";
        private const string MonoFontPath = "UI/Fonts/RetroMono";
        /// <summary>
        /// The engine's own font; it covers Polish letters and symbols, so it is the body font and
        /// the fallback whenever a retro font is missing or lacks a glyph.
        /// </summary>
        private const string BuiltinFontName = "LegacyRuntime.ttf";
        private const int CopperGradientLength = 64;
        /// <summary>
        /// One scanline every 4 design pixels: a dark row and a clear row of 2 units each, so
        /// 1080 units hold 270 lines.
        /// </summary>
        private const float ScanlinePeriod = 4f;

        public static readonly Color Screen = new Color(0.035f, 0.04f, 0.085f, 1f);
        public static readonly Color Panel = new Color(0.06f, 0.07f, 0.135f, 0.97f);
        public static readonly Color PanelRaised = new Color(0.10f, 0.115f, 0.20f, 1f);
        public static readonly Color PanelLine = new Color(0.27f, 0.39f, 0.55f, 1f);
        public static readonly Color Gold = new Color(1f, 0.79f, 0.22f, 1f);
        public static readonly Color Orange = new Color(1f, 0.53f, 0.14f, 1f);
        public static readonly Color Ink = new Color(0.92f, 0.94f, 0.98f, 1f);
        public static readonly Color MutedInk = new Color(0.52f, 0.57f, 0.68f, 1f);

        /// <summary>Dark label and border colour for the bright button faces.</summary>
        private static readonly Color DarkInk = new Color(0.03f, 0.035f, 0.06f, 1f);

        private static Font _bodyFont;
        private static Font _displayFont;
        private static Font _titleFont;
        private static Font _monoFont;
        private static Texture2D _copperHorizontal;
        private static Texture2D _copperVertical;
        private static Texture2D _scanlines;

        public static Font MonoFont
        {
            get
            {
                if (_monoFont == null) _monoFont = LoadFont(MonoFontPath);
                return _monoFont;
            }
        }

        private static Font BodyFont
        {
            get
            {
                if (_bodyFont == null) _bodyFont = Resources.GetBuiltinResource<Font>(BuiltinFontName);
                return _bodyFont;
            }
        }

        private static Font DisplayFont
        {
            get
            {
                if (_displayFont == null) _displayFont = LoadFont(DisplayFontPath);
                return _displayFont;
            }
        }

        private static Font TitleFont
        {
            get
            {
                if (_titleFont == null) _titleFont = LoadFont(TitleFontPath);
                return _titleFont;
            }
        }

        /// <summary>
        /// Large tablets (iPad-like proportions) get bigger touch targets and leave out the
        /// controller and trackpad vibration options. Desktop and consoles never do.
        /// </summary>
        public static bool UsesLargeTabletLayout()
        {
            if (!Application.isMobilePlatform) return false;
            float longSide = Mathf.Max(UnityEngine.Screen.width, UnityEngine.Screen.height);
            float shortSide = Mathf.Min(UnityEngine.Screen.width, UnityEngine.Screen.height);
            return shortSide > 0f && longSide / shortSide < TabletAspectLimit;
        }

        /// <summary>
        /// Makes sure one event system exists, driven by the Input System's UI module, and that
        /// input device tracking (and with it haptics) lives on it. It survives scene loads, so
        /// focus tracking carries from the menu into the match.
        /// </summary>
        public static void EnsureEventSystem()
        {
            EventSystem eventSystem = UnityEngine.Object.FindAnyObjectByType<EventSystem>();
            if (eventSystem == null)
            {
                var host = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
                UnityEngine.Object.DontDestroyOnLoad(host);
                eventSystem = host.GetComponent<EventSystem>();
            }
            InputDeviceTracker.Ensure(eventSystem.gameObject);
        }

        /// <summary>
        /// A screen overlay canvas scaled from the 1920x1080 design. The menu profile expands so
        /// the whole fixed layout always fits; the match profile balances width and height so
        /// HUD corners stay put. Cancel on a menu canvas goes to the modal stack, while on a match
        /// canvas it is swallowed so it never pauses or closes the live match.
        /// </summary>
        public static Canvas CreateCanvas(string name, CanvasScaleProfile profile)
        {
            var canvasObject = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = ReferenceResolution;
            if (profile == CanvasScaleProfile.MainMenu)
            {
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
                canvasObject.AddComponent<MenuCancelHandler>();
            }
            else
            {
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
                canvasObject.AddComponent<MatchCancelEventSink>();
            }
            return canvas;
        }

        /// <summary>
        /// A label in the body font and Ink, placed by anchors, pivot, position and size. It does
        /// not wrap and does not catch clicks.
        /// </summary>
        public static Text CreateText(Transform parent, string value, int fontSize, TextAnchor alignment,
                                      Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
                                      Vector2 anchoredPosition, Vector2 size)
        {
            return CreateText(parent, value, fontSize, alignment, anchorMin, anchorMax, pivot, anchoredPosition, size, Ink);
        }

        public static Text CreateText(Transform parent, string value, int fontSize, TextAnchor alignment,
                                      Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
                                      Vector2 anchoredPosition, Vector2 size, Color color)
        {
            var textObject = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(Text));
            Place((RectTransform)textObject.transform, parent, anchorMin, anchorMax, pivot, anchoredPosition, size);
            Text text = textObject.GetComponent<Text>();
            text.text = value;
            text.font = BodyFont;
            text.fontSize = fontSize;
            text.alignment = alignment;
            text.color = color;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>
        /// A plain neutral button; see <see cref="CreateRetroButton"/>.
        /// </summary>
        public static Button CreateButton(Transform parent, string label, Vector2 anchorMin, Vector2 anchorMax,
                                          Vector2 pivot, Vector2 anchoredPosition, Vector2 size, Action onClick,
                                          int fontSize)
        {
            return CreateRetroButton(parent, label, anchorMin, anchorMax, pivot, anchoredPosition, size, onClick,
                                     RetroButtonVariant.Neutral, fontSize);
        }

        /// <summary>
        /// A retro button: a flat coloured face with a chunky border, the label as a child Text
        /// (shrunk to fit down to two thirds of fontSize), the hover tint and the gamepad focus
        /// outline.
        /// </summary>
        public static Button CreateRetroButton(Transform parent, string label, Vector2 anchorMin, Vector2 anchorMax,
                                               Vector2 pivot, Vector2 anchoredPosition, Vector2 size, Action onClick,
                                               RetroButtonVariant variant, int fontSize,
                                               RetroButtonDensity density = RetroButtonDensity.Regular,
                                               bool monospace = false)
        {
            var buttonObject = new GameObject(label, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            Place((RectTransform)buttonObject.transform, parent, anchorMin, anchorMax, pivot, anchoredPosition, size);
            Button button = buttonObject.GetComponent<Button>();
            button.targetGraphic = buttonObject.GetComponent<Image>();
            if (onClick != null) button.onClick.AddListener(() => onClick());

            Text text = CreateText(buttonObject.transform, label, fontSize, TextAnchor.MiddleCenter,
                                   Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            // Compact buttons are small squares and toggles, so their label keeps only a 4-unit
            // margin; regular ones keep 12.
            float padding = density == RetroButtonDensity.Compact ? 4f : 12f;
            text.rectTransform.offsetMin = new Vector2(padding, 0f);
            text.rectTransform.offsetMax = new Vector2(-padding, 0f);
            text.resizeTextForBestFit = true;
            text.resizeTextMinSize = Mathf.Max(8, fontSize * 2 / 3);
            text.resizeTextMaxSize = fontSize;

            ApplyButtonStyle(button, variant, density, monospace);
            buttonObject.AddComponent<RetroButtonHover>();
            buttonObject.AddComponent<GamepadFocusOutline>();
            return button;
        }

        /// <summary>
        /// Restyles a button; safe to call again, e.g. when a toggle flips. The face takes the
        /// variant's colour, the border gets thinner from Regular (3) to Compact (2) and vanishes
        /// when Flat, and the label switches between the display and the mono font.
        /// </summary>
        public static void ApplyButtonStyle(Button button, RetroButtonVariant variant, RetroButtonDensity density, bool monospace)
        {
            if (button == null) return;
            Image face = button.GetComponent<Image>();
            if (face != null)
            {
                face.sprite = null;
                face.color = FaceColor(variant);
            }

            Outline border = GetOrAdd<Outline>(button.gameObject);
            border.enabled = density != RetroButtonDensity.Flat;
            border.effectColor = variant == RetroButtonVariant.Neutral ? PanelLine : DarkInk;
            float thickness = density == RetroButtonDensity.Regular ? 3f : 2f;
            border.effectDistance = new Vector2(thickness, -thickness);

            Text label = button.GetComponentInChildren<Text>(true);
            if (label == null) return;
            // Bright faces carry dark labels; the dark neutral face carries light ones.
            label.color = variant == RetroButtonVariant.Neutral ? Ink : DarkInk;
            label.font = monospace ? MonoFont : FontFor(label.text, true);
        }

        /// <summary>
        /// A centred chunky panel (see <see cref="ApplyChunkyPanel"/>) that does not catch clicks.
        /// </summary>
        public static Image CreateRetroPanel(Transform parent, string name, Vector2 position, Vector2 size, Color color)
        {
            var panelObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            Vector2 centre = new Vector2(0.5f, 0.5f);
            Place((RectTransform)panelObject.transform, parent, centre, centre, centre, position, size);
            Image image = panelObject.GetComponent<Image>();
            image.raycastTarget = false;
            ApplyChunkyPanel(image, color);
            return image;
        }

        /// <summary>
        /// Square panel with a 3-unit PanelLine border, a light bevel along the top edge and a dark
        /// one along the bottom. Calling it again recolours the same parts.
        /// </summary>
        public static void ApplyChunkyPanel(Image image, Color color)
        {
            if (image == null) return;
            ApplySquarePanel(image, color);
            Outline border = GetOrAdd<Outline>(image.gameObject);
            border.effectColor = PanelLine;
            border.effectDistance = new Vector2(3f, -3f);
            SetBevel(image.transform, "BevelTop", true, Color.Lerp(color, Color.white, 0.16f));
            SetBevel(image.transform, "BevelBottom", false, Color.Lerp(color, Color.black, 0.45f));
        }

        /// <summary>
        /// A flat, hard-cornered fill: any sprite (and its rounded corners) is dropped.
        /// </summary>
        public static void ApplySquarePanel(Image image, Color color)
        {
            if (image == null) return;
            image.sprite = null;
            image.color = color;
        }

        /// <summary>
        /// A dark 2-unit outline at the given opacity so text stays readable over bright art.
        /// </summary>
        public static void ApplyContrastOutline(Text text, float alpha)
        {
            if (text == null) return;
            Outline outline = GetOrAdd<Outline>(text.gameObject);
            outline.effectColor = new Color(0f, 0f, 0f, alpha);
            outline.effectDistance = new Vector2(2f, -2f);
        }

        /// <summary>
        /// Uses the retro display font when it has every glyph of the current text, otherwise the
        /// body font; call again after changing the text.
        /// </summary>
        public static void ApplyDisplayFont(Text text)
        {
            if (text == null) return;
            text.font = FontFor(text.text, true);
        }

        /// <summary>
        /// The large title face, falling back like <see cref="ApplyDisplayFont"/>.
        /// </summary>
        public static void ApplyTitleFont(Text text)
        {
            if (text == null) return;
            text.font = Covers(TitleFont, text.text) ? TitleFont : FontFor(text.text, true);
        }

        /// <summary>
        /// The font to draw the given text with: the display font if asked for and it has every
        /// glyph (Polish letters and symbols may be missing from it), otherwise the body font.
        /// </summary>
        public static Font FontFor(string text, bool display)
        {
            return display && Covers(DisplayFont, text) ? DisplayFont : BodyFont;
        }

        /// <summary>
        /// A seamless copper bar: dark, copper, bright, copper, dark along its length, which runs
        /// along x for horizontal use and along y for vertical use. It repeats, so scrolling the
        /// UVs moves the shine without a jump. One texture per orientation is shared.
        /// </summary>
        public static Texture2D CopperGradientTexture(bool vertical)
        {
            Texture2D cached = vertical ? _copperVertical : _copperHorizontal;
            if (cached != null) return cached;

            Color dark = new Color(0.34f, 0.12f, 0.04f, 1f);
            Color copper = new Color(0.80f, 0.42f, 0.13f, 1f);
            Color shine = new Color(1f, 0.86f, 0.52f, 1f);
            var pixels = new Color32[CopperGradientLength];
            for (int i = 0; i < pixels.Length; i++)
            {
                // A triangle wave from 0 at both ends to 1 in the middle, so the first and last
                // pixels meet when the texture wraps.
                float peak = 1f - Mathf.Abs(2f * i / (pixels.Length - 1) - 1f);
                Color color = peak < 0.6f
                    ? Color.Lerp(dark, copper, peak / 0.6f)
                    : Color.Lerp(copper, shine, (peak - 0.6f) / 0.4f);
                pixels[i] = ToColor32(color);
            }

            var texture = vertical
                ? new Texture2D(1, CopperGradientLength, TextureFormat.RGBA32, false)
                : new Texture2D(CopperGradientLength, 1, TextureFormat.RGBA32, false);
            texture.name = vertical ? "CopperGradientVertical" : "CopperGradientHorizontal";
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Bilinear;
            texture.SetPixels32(pixels);
            texture.Apply();
            if (vertical) _copperVertical = texture; else _copperHorizontal = texture;
            return texture;
        }

        /// <summary>
        /// The root of a menu screen: hidden until opened, it covers its parent with the screen
        /// colour between copper rails.
        /// </summary>
        public static GameObject CreateScreenRoot(Transform parent, string name)
        {
            var root = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)root.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            root.AddComponent<Image>().color = Screen;
            AddCopperRails(root.transform, 8f);
            return root;
        }

        /// <summary>A text anchored and pivoted on its parent's centre, as the menu screens lay theirs out.</summary>
        public static Text CreateCentredText(Transform parent, string value, int size, TextAnchor alignment,
                                             Vector2 position, Vector2 box, Color color)
        {
            var centre = new Vector2(0.5f, 0.5f);
            return CreateText(parent, value, size, alignment, centre, centre, centre, position, box, color);
        }

        /// <summary>A centred text in the monospaced font.</summary>
        public static Text CreateCentredMonoText(Transform parent, string value, int size, TextAnchor alignment,
                                                 Vector2 position, Vector2 box, Color color)
        {
            Text text = CreateCentredText(parent, value, size, alignment, position, box, color);
            text.font = MonoFont;
            return text;
        }

        /// <summary>A retro button anchored and pivoted on its parent's centre.</summary>
        public static Button CreateCentredButton(Transform parent, string label, Vector2 position, Vector2 size, Action onClick,
                                                 RetroButtonVariant variant, int fontSize,
                                                 RetroButtonDensity density = RetroButtonDensity.Regular, bool monospace = false)
        {
            var centre = new Vector2(0.5f, 0.5f);
            return CreateRetroButton(parent, label, centre, centre, centre, position, size, onClick, variant, fontSize, density, monospace);
        }

        /// <summary>
        /// Copper rails of the given thickness along the top and bottom edges of the parent.
        /// </summary>
        public static void AddCopperRails(Transform parent, float thickness)
        {
            AddRail(parent, "CopperRailTop", true, thickness);
            AddRail(parent, "CopperRailBottom", false, thickness);
        }

        /// <summary>
        /// Full-size CRT scanlines over whatever the parent already holds; strengthPercent is
        /// the opacity of the dark lines (18 means 18%). It never catches clicks.
        /// </summary>
        public static void AddScanlineOverlay(Transform parent, int strengthPercent)
        {
            if (_scanlines == null)
            {
                // Row 0 is the dark line, row 1 the clear gap; point filtering keeps them crisp.
                _scanlines = new Texture2D(1, 2, TextureFormat.RGBA32, false);
                _scanlines.name = "Scanlines";
                _scanlines.wrapMode = TextureWrapMode.Repeat;
                _scanlines.filterMode = FilterMode.Point;
                _scanlines.SetPixels32(new[] { new Color32(0, 0, 0, 255), new Color32(0, 0, 0, 0) });
                _scanlines.Apply();
            }

            var overlay = new GameObject("Scanlines", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            RectTransform rect = (RectTransform)overlay.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            RawImage image = overlay.GetComponent<RawImage>();
            image.texture = _scanlines;
            image.uvRect = new Rect(0f, 0f, 1f, ReferenceResolution.y / ScanlinePeriod);
            image.color = new Color(1f, 1f, 1f, Mathf.Clamp01(strengthPercent / 100f));
            image.raycastTarget = false;
        }

        private static void AddRail(Transform parent, string name, bool top, float thickness)
        {
            var rail = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            float edge = top ? 1f : 0f;
            Place((RectTransform)rail.transform, parent, new Vector2(0f, edge), new Vector2(1f, edge),
                  new Vector2(0.5f, edge), Vector2.zero, new Vector2(0f, thickness));
            RawImage image = rail.GetComponent<RawImage>();
            // The gradient runs across the rail's thickness, so it reads as a rounded metal bar.
            image.texture = CopperGradientTexture(true);
            image.raycastTarget = false;
        }

        private static void SetBevel(Transform panel, string name, bool top, Color color)
        {
            Transform bevel = panel.Find(name);
            if (bevel == null)
            {
                var bevelObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                float edge = top ? 1f : 0f;
                Place((RectTransform)bevelObject.transform, panel, new Vector2(0f, edge), new Vector2(1f, edge),
                      new Vector2(0.5f, edge), Vector2.zero, new Vector2(0f, 4f));
                // Kept behind the panel's content.
                bevelObject.transform.SetAsFirstSibling();
                bevelObject.GetComponent<Image>().raycastTarget = false;
                bevel = bevelObject.transform;
            }
            bevel.GetComponent<Image>().color = color;
        }

        private static void Place(RectTransform rect, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
                                  Vector2 pivot, Vector2 anchoredPosition, Vector2 size)
        {
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = size;
        }

        private static Color FaceColor(RetroButtonVariant variant)
        {
            switch (variant)
            {
                case RetroButtonVariant.Green: return new Color(0.22f, 0.64f, 0.30f, 1f);
                case RetroButtonVariant.Blue: return new Color(0.24f, 0.47f, 0.86f, 1f);
                case RetroButtonVariant.Danger: return new Color(0.82f, 0.22f, 0.17f, 1f);
                case RetroButtonVariant.Gold: return Gold;
                case RetroButtonVariant.Selected: return Orange;
                default: return PanelRaised;
            }
        }

        private static bool Covers(Font font, string text)
        {
            if (font == null) return false;
            if (string.IsNullOrEmpty(text)) return true;
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c) && !font.HasCharacter(c)) return false;
            }
            return true;
        }

        private static Font LoadFont(string resourcePath)
        {
            Font font = Resources.Load<Font>(resourcePath);
            return font != null ? font : BodyFont;
        }

        internal static T GetOrAdd<T>(GameObject target) where T : Component
        {
            T component = target.GetComponent<T>();
            return component != null ? component : target.AddComponent<T>();
        }

        private static Color32 ToColor32(Color color)
        {
            return new Color32((byte)Mathf.RoundToInt(color.r * 255f), (byte)Mathf.RoundToInt(color.g * 255f),
                               (byte)Mathf.RoundToInt(color.b * 255f), (byte)Mathf.RoundToInt(color.a * 255f));
        }
    }
}
