/*
 * Plays the pre-match sequence. Play hides the world, switches the camera to a full-screen
 * cinematic orbit and builds an overlay with two team cards, a VS plate and an animated energy
 * diagonal, then starts the Run coroutine. Run waits until the world may be shown and orbits the
 * camera a full turn while thinning the pitch shade. It holds until preparation reports done, then
 * flies the team panels off and fades the overlay. Finally it restores the gameplay viewport, ends
 * the orbit, invokes the completion callback once and destroys its own GameObject. All timing uses
 * unscaled time, so it keeps running with Time.timeScale at zero.
 */
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    public sealed class PreMatchPresentation : MonoBehaviour
    {
        /// <summary>
        /// Seconds for the full 360-degree orbit; the orbit phase lasts longer while preparation is
        /// still pending.
        /// </summary>
        private const float OrbitDuration = 6.0f;
        /// <summary>
        /// Seconds for the panel fly-out and overlay fade.
        /// </summary>
        private const float ExitDuration = 0.72f;
        /// <summary>
        /// Camera zoom scale at the start of the orbit, eased down to 1 by its end.
        /// </summary>
        private const float OpeningZoomScale = 1.08f;
        /// <summary>
        /// Alpha the pitch shade eases to over the orbit, starting fully opaque at 1.
        /// </summary>
        private const float VisiblePitchShadeAlpha = 0.87f;

        private Camera _matchCamera;
        private CameraController _cameraController;
        private float _startingYaw;
        /// <summary>
        /// Saved in Play and put back at the very end of Run.
        /// </summary>
        private Rect _gameplayViewport;
        private RectTransform _leftPanel;
        private RectTransform _rightPanel;
        private CanvasGroup _canvasGroup;
        private RawImage _diagonalEnergy;
        private RawImage _diagonalFilament;
        private Image _diagonalGlow;
        private Image _diagonalCore;
        /// <summary>
        /// Cleared before it is invoked, so the callback fires at most once.
        /// </summary>
        private System.Action _completed;
        /// <summary>
        /// Gates the end of the orbit phase, while _isWorldVisible gates its start.
        /// </summary>
        private System.Func<bool> _isPrepared;
        private System.Func<bool> _isWorldVisible;
        private Image _pitchShade;
        /// <summary>
        /// Saved in Play and restored by Run once the world may be shown.
        /// </summary>
        private int _worldCullingMask;

        public void Play(
            Camera matchCamera,
            CameraController cameraController,
            NationalTeam home,
            NationalTeam away,
            TeamKit homeKit,
            TeamKit awayKit,
            BoardConfig boardConfig,
            bool computerOpponent,
            System.Action completed,
            System.Func<bool> isPrepared = null,
            System.Func<bool> isWorldVisible = null)
        {
            _matchCamera = matchCamera;
            _cameraController = cameraController;
            _completed = completed;
            // Null predicates default to always ready. World visibility falls back to the
            // preparation check, so a caller passing only isPrepared keeps the world hidden until
            // preparation is done.
            _isPrepared = isPrepared ?? (() => true);
            _isWorldVisible = isWorldVisible ?? _isPrepared;
            _worldCullingMask = matchCamera.cullingMask;
            // A mask of 0 makes the camera render no layers, hiding the world until Run restores
            // the saved mask.
            matchCamera.cullingMask = 0;
            _gameplayViewport = matchCamera.rect;
            _startingYaw = cameraController.PlayerFacingIsometricYaw;
            // The full-screen rect and opening orbit are set before BuildOverlay, because
            // BuildPitchDiagonal projects the board through this camera and needs the opening
            // framing.
            matchCamera.rect = new Rect(0f, 0f, 1f, 1f);
            cameraController.BeginCinematicOrbit(_startingYaw, OpeningZoomScale);
            BuildOverlay(home, away, homeKit, awayKit, boardConfig, computerOpponent);
            StartCoroutine(Run());
        }

        private System.Collections.IEnumerator Run()
        {
            // World still hidden: only the diagonal animates.
            while (!_isWorldVisible()) { AnimatePitchDiagonal(Time.unscaledTime, 1f); yield return null; }
            _matchCamera.cullingMask = _worldCullingMask;
            _cameraController.SetCinematicFraming(_startingYaw, OpeningZoomScale);
            // Lets one frame draw at the opening framing before elapsed starts advancing.
            yield return null;
            float elapsed = 0f;
            // Runs for at least OrbitDuration and keeps going while preparation is pending.
            // Elapsed is clamped, so during the wait progress stays 1, yaw stays at start + 360
            // and scale stays 1.
            while (elapsed < OrbitDuration || !_isPrepared())
            {
                elapsed = Mathf.Min(OrbitDuration, elapsed + Time.unscaledDeltaTime);
                float progress = elapsed / OrbitDuration;
                // Once the orbit completes, the camera holds its final framing
                // until preparation has finished.
                float yaw = _startingYaw + 360f * progress;
                // Eases zoom and shade but not yaw, which turns at constant speed. At progress
                // 0.5, yaw is start + 180, eased is 0.5 and scale is 1.04.
                float eased = Mathf.SmoothStep(0f, 1f, progress);
                float scale = Mathf.Lerp(OpeningZoomScale, 1f, eased);
                _cameraController.SetCinematicFraming(yaw, scale);
                Color shadeColor = _pitchShade.color;
                shadeColor.a = Mathf.Lerp(1f, VisiblePitchShadeAlpha, eased);
                _pitchShade.color = shadeColor;
                AnimatePitchDiagonal(Time.unscaledTime, 1f);
                yield return null;
            }
            _matchCamera.cullingMask = _worldCullingMask;
            // Snaps to the exact end framing so the final camera state does not depend on frame
            // timing.
            _cameraController.SetCinematicFraming(_startingYaw + 360f, 1f);
            float exit = 0f;
            // Captured once so every exit frame lerps from the same origin.
            Vector2 leftStart = _leftPanel.anchoredPosition;
            Vector2 rightStart = _rightPanel.anchoredPosition;
            while (exit < ExitDuration)
            {
                exit = Mathf.Min(ExitDuration, exit + Time.unscaledDeltaTime);
                float raw = exit / ExitDuration;
                // EaseInBack dips below zero before reaching 1, so LerpUnclamped is needed. The
                // panels first pull slightly inward, then shoot out diagonally by 1200 by 700
                // units, left panel up-left and right panel down-right.
                float eased = EaseInBack(raw);
                _leftPanel.anchoredPosition = Vector2.LerpUnclamped(
                    leftStart,
                    leftStart + new Vector2(-1200f, 700f),
                    eased);
                _rightPanel.anchoredPosition = Vector2.LerpUnclamped(
                    rightStart,
                    rightStart + new Vector2(1200f, -700f),
                    eased);

                // Overlay alpha holds at 1 for the first 68% of the exit (about 0.49 s of 0.72 s)
                // and then smooth-steps to 0. The diagonal instead fades over the whole exit.
                float vanish = Mathf.InverseLerp(0.68f, 1f, raw);
                _canvasGroup.alpha = 1f - Mathf.SmoothStep(0f, 1f, vanish);
                AnimatePitchDiagonal(Time.unscaledTime, 1f - Mathf.SmoothStep(0f, 1f, raw));
                yield return null;
            }
            _matchCamera.cullingMask = _worldCullingMask;
            _cameraController.EndCinematicOrbit();
            _matchCamera.rect = _gameplayViewport;
            // Detached before invoking so no second path can call it again; Destroy then removes
            // the overlay, which is parented under this GameObject.
            System.Action cont = _completed;
            _completed = null;
            cont?.Invoke();
            Destroy(gameObject);
        }

        private void BuildOverlay(
            NationalTeam home,
            NationalTeam away,
            TeamKit homeKit,
            TeamKit awayKit,
            BoardConfig boardConfig,
            bool computerOpponent)
        {
            // Children are added in drawing order: shade, grid, both team halves, the diagonal,
            // the VS plate and then scanlines, so later ones draw on top.
            UiSupport.EnsureEventSystem();
            var canvas = UiSupport.CreateCanvas("PreMatchPresentation", CanvasScaleProfile.MainMenu);
            canvas.transform.SetParent(transform, false);
            _canvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();

            var shade = CreateImage(canvas.transform, "PitchShade", new Color(0.005f, 0.010f, 0.030f, 1f), Vector2.zero, Vector2.zero);
            _pitchShade = shade;
            Stretch(shade.rectTransform);
            // The full-screen shade takes raycasts, so pointer events stop at the overlay instead
            // of reaching UI beneath it.
            shade.raycastTarget = true;
            BuildTacticalGrid(canvas.transform);

            _leftPanel = BuildTeamHalf(
                canvas.transform,
                "YourTeam",
                home,
                homeKit,
                new Vector2(-360f, 0f),
                "TWOJA DRUŻYNA",
                true);
            _rightPanel = BuildTeamHalf(
                canvas.transform,
                "Opponent",
                away,
                awayKit,
                new Vector2(360f, 0f),
                computerOpponent ? "RYWAL • KOMPUTER" : "RYWAL • GRACZ",
                false);
            BuildPitchDiagonal(canvas.transform, boardConfig);

            var versus = UiSupport.CreateRetroPanel(
                canvas.transform,
                "VersusPlate",
                new Vector2(0f, 30f),
                new Vector2(164f, 132f),
                new Color(0.018f, 0.025f, 0.060f, 0.96f));
            // Moved last so the VS plate draws above the diagonal built just before it.
            versus.transform.SetAsLastSibling();
            var versusOutline = versus.gameObject.AddComponent<Outline>();
            versusOutline.effectColor = UiSupport.Gold;
            versusOutline.effectDistance = new Vector2(3f, -3f);
            var versusText = UiSupport.CreateText(
                versus.transform,
                "VS",
                72,
                TextAnchor.MiddleCenter,
                Vector2.zero,
                Vector2.one,
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                Vector2.zero,
                UiSupport.Gold);
            UiSupport.ApplyDisplayFont(versusText);
            versusText.fontStyle = FontStyle.Bold;
            versusText.raycastTarget = false;

            UiSupport.AddScanlineOverlay(canvas.transform, 9);
        }

        private void BuildPitchDiagonal(Transform parent, BoardConfig boardConfig)
        {
            // An energy diagonal anchored to the camera view, running from one
            // corner of the playing area to the opposite corner.
            Canvas.ForceUpdateCanvases();
            // The canvas was just created, and the forced canvas update before this makes
            // root.rect reflect its laid-out size.
            var root = (RectTransform)parent;
            Rect rootRect = root.rect;
            // Projects the world origin and the far board corner (Width, 0, Height) to viewport
            // space, then maps both to root-centred canvas units. For example, viewport (0.75,
            // 0.5) on a 1920 by 1080 root gives (480, 0).
            Vector3 origin = _matchCamera.WorldToViewportPoint(Vector3.zero);
            Vector3 far = _matchCamera.WorldToViewportPoint(
                new Vector3(boardConfig.Width, 0f, boardConfig.Height));
            var a = new Vector2(
                (origin.x - 0.5f) * rootRect.width,
                (origin.y - 0.5f) * rootRect.height);
            var b = new Vector2(
                (far.x - 0.5f) * rootRect.width,
                (far.y - 0.5f) * rootRect.height);
            Vector2 direction = b - a;
            // Every layer is centred on the midpoint and rotated to the corner-to-corner angle;
            // only thickness differs between them.
            Vector2 position = (a + b) * 0.5f;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Uses 1.3 times the root's own diagonal rather than the corner distance, so the strip
            // overruns the screen edges. A 1920 by 1080 root gives about 2203 × 1.3, roughly 2864
            // units.
            float length = Mathf.Sqrt(rootRect.width * rootRect.width + rootRect.height * rootRect.height) * 1.30f;

            _diagonalGlow = CreateImage(
                parent,
                "DiagonalEnergyGlow",
                new Color(0.030f, 0.380f, 1.000f, 0.38f),
                position,
                new Vector2(length, 34f));
            _diagonalGlow.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            _diagonalGlow.raycastTarget = false;

            var energy = Resources.Load<Texture2D>("Textures/VFX/ShotEnergyTrail");
            if (energy != null)
            {
                // Repeat wrap lets uvRect widths above 1 tile the texture along the strip.
                energy.wrapMode = TextureWrapMode.Repeat;
                // About one tile per 190 units, never fewer than 5; the 2864-unit example gives
                // about 15 tiles.
                float tiling = Mathf.Max(5f, length / 190f);
                _diagonalEnergy = CreateRawImage(
                    parent,
                    "DiagonalEnergy",
                    position,
                    new Vector2(length, 112f));
                _diagonalEnergy.texture = energy;
                _diagonalEnergy.color = new Color(0.12f, 0.58f, 1f, 0.96f);
                // Both strips sample a thin horizontal band of the texture. The filament uses a
                // narrower band and starts half a tile offset.
                _diagonalEnergy.uvRect = new Rect(0f, 0.37f, tiling, 0.26f);
                _diagonalEnergy.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
                _diagonalEnergy.raycastTarget = false;

                _diagonalFilament = CreateRawImage(
                    parent,
                    "DiagonalFilament",
                    position,
                    new Vector2(length, 62f));
                _diagonalFilament.texture = energy;
                _diagonalFilament.color = new Color(0.72f, 0.92f, 1f, 1f);
                _diagonalFilament.uvRect = new Rect(0.5f, 0.425f, tiling, 0.15f);
                _diagonalFilament.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
                _diagonalFilament.raycastTarget = false;
            }

            _diagonalCore = CreateImage(
                parent,
                "DiagonalCore",
                new Color(0.62f, 0.86f, 1f, 0.96f),
                position,
                new Vector2(length, 5f));
            _diagonalCore.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            _diagonalCore.raycastTarget = false;
        }

        private void AnimatePitchDiagonal(float time, float visibility)
        {
            // Without the trail texture the strips don't exist, so this returns before touching
            // any layer, and glow and core keep the colours they were built with.
            if (_diagonalEnergy == null || _diagonalFilament == null) return;
            Rect energy = _diagonalEnergy.uvRect;
            // Energy scrolls one way and the filament the other, faster, by shifting uvRect.x with
            // time.
            energy.x = -time * 1.15f;
            _diagonalEnergy.uvRect = energy;
            Rect filament = _diagonalFilament.uvRect;
            filament.x = 0.5f + time * 1.85f;
            _diagonalFilament.uvRect = filament;
            // Two sines at different rates and phases keep the layers from pulsing in step; each
            // is mapped to 0..1.
            float pulse = 0.5f + 0.5f * Mathf.Sin(time * 7.2f);
            float rapid = 0.5f + 0.5f * Mathf.Sin(time * 9.4f + 1.1f);
            // visibility multiplies every alpha, so 0 hides all four layers. Run passes 1 until
            // the exit, then eases it to 0.
            _diagonalEnergy.color = new Color(
                0.12f,
                0.58f,
                1f,
                Mathf.Lerp(0.72f, 1f, pulse) * visibility);
            _diagonalFilament.color = new Color(
                0.72f,
                0.92f,
                1f,
                Mathf.Lerp(0.78f, 1f, rapid) * visibility);
            _diagonalGlow.color = new Color(
                0.030f,
                0.380f,
                1f,
                Mathf.Lerp(0.24f, 0.46f, pulse) * visibility);
            _diagonalCore.color = new Color(
                0.62f,
                0.86f,
                1f,
                0.96f * visibility);
            // Only height scales, so the strips throb in thickness while their length stays fixed.
            _diagonalEnergy.rectTransform.localScale = new Vector3(1f, Mathf.Lerp(0.88f, 1.16f, pulse), 1f);
            _diagonalFilament.rectTransform.localScale = new Vector3(1f, Mathf.Lerp(0.84f, 1.20f, rapid), 1f);
        }

        /// <summary>
        /// Builds one side's card and returns its transparent 640 by 720 root, which Run slides
        /// away. isHome mirrors flag and name so names sit toward the centre and flags outward.
        /// </summary>
        private static RectTransform BuildTeamHalf(
            Transform parent,
            string name,
            NationalTeam team,
            TeamKit kit,
            Vector2 position,
            string heading,
            bool isHome)
        {
            var half = CreateImage(parent, name, Color.clear, position, new Vector2(640f, 720f)).rectTransform;
            var definition = NationalTeams.Definition(team);
            // The kit's notification colour tints the heading, outlines and, faintly, the name
            // bar.
            var accent = kit.NotificationColor;

            var headingText = UiSupport.CreateText(
                half,
                heading,
                24,
                TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0f, 315f),
                new Vector2(540f, 34f),
                Color.Lerp(accent, Color.white, 0.28f));
            UiSupport.ApplyDisplayFont(headingText);
            headingText.fontStyle = FontStyle.Bold;
            UiSupport.ApplyContrastOutline(headingText, 0.90f);

            var card = CreateImage(
                half,
                "TeamGlassCard",
                new Color(0.012f, 0.018f, 0.038f, 0.90f),
                new Vector2(0f, -8f),
                new Vector2(410f, 520f));
            card.raycastTarget = false;
            var cardOutline = card.gameObject.AddComponent<Outline>();
            cardOutline.effectColor = new Color(accent.r, accent.g, accent.b, 0.58f);
            cardOutline.effectDistance = new Vector2(1f, -1f);

            // Clipping window for the star portrait.
            var portraitWindow = CreateImage(
                card.transform,
                "PortraitWindow",
                new Color(0.014f, 0.022f, 0.046f, 0.66f),
                new Vector2(0f, 135f),
                new Vector2(390f, 220f));
            portraitWindow.raycastTarget = false;
            // Clips the portrait to this 390 by 220 window.
            portraitWindow.gameObject.AddComponent<RectMask2D>();
            var portrait = CreateRawImage(
                portraitWindow.transform,
                "StarPortrait",
                new Vector2(0f, 110f),
                new Vector2(390f, 458.82f));
            // With a top pivot at y 110, the portrait's top edge meets the window's top edge. Only
            // its upper 220 units show; the remaining 238.82 are clipped.
            portrait.rectTransform.pivot = new Vector2(0.5f, 1f);
            portrait.texture = Resources.Load<Texture2D>(TeamPlayerResource(team));
            portrait.uvRect = new Rect(0f, 0f, 1f, 1f);
            portrait.raycastTarget = false;

            var plate = CreateImage(
                card.transform,
                "TeamBar",
                Color.Lerp(
                    new Color(0.012f, 0.021f, 0.052f, 0.90f),
                    new Color(accent.r, accent.g, accent.b, 0.90f),
                    0.035f),
                new Vector2(0f, -7f),
                new Vector2(390f, 64f));
            plate.raycastTarget = false;
            var plateOutline = plate.gameObject.AddComponent<Outline>();
            plateOutline.effectColor = new Color(accent.r, accent.g, accent.b, 0.64f);
            plateOutline.effectDistance = new Vector2(1f, -1f);

            float flagX = isHome ? -145f : 145f;
            float nameX = isHome ? 30f : -30f;
            GameHud.AddTeamFlag(
                plate.transform,
                team,
                new Vector2(0.5f, 0.5f),
                new Vector2(flagX, 0f));
            var nameText = UiSupport.CreateText(
                plate.transform,
                kit.Name.ToUpperInvariant(),
                24,
                TextAnchor.MiddleCenter,
                Vector2.zero,
                Vector2.one,
                new Vector2(0.5f, 0.5f),
                new Vector2(nameX, 0f),
                new Vector2(270f, 50f),
                Color.white);
            UiSupport.ApplyDisplayFont(nameText);
            nameText.fontStyle = FontStyle.Bold;

            // Ratings come from the team definition, not the kit; BuildRating turns each into a
            // 1..10 bar.
            BuildRating(card.transform, "PODANIA", definition.PassingRating, new Vector2(0f, -82f), accent);
            BuildRating(card.transform, "STRZAŁY", definition.ShootingRating, new Vector2(0f, -158f), accent);
            BuildRating(card.transform, "OBRONA", definition.DefenseRating, new Vector2(0f, -234f), accent);
            return half;
        }

        private static void BuildRating(Transform parent, string label, double rating, Vector2 position, Color accent)
        {
            // Treats the rating as a 0..1 fraction: 0.74 gives 7.4, rounds to 7 and shows 7/10.
            // Anything rounding below 1 still shows one segment, and values above 10 are capped.
            int displayedRating = Mathf.Clamp(Mathf.RoundToInt((float)rating * 10f), 1, 10);
            var heading = UiSupport.CreateText(
                parent,
                label,
                14,
                TextAnchor.MiddleLeft,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                position + new Vector2(0f, 25f),
                new Vector2(350f, 20f),
                UiSupport.Ink);
            // Label and score share one rect above the bar, left- and right-aligned.
            heading.font = UiSupport.MonoFont;
            heading.fontStyle = FontStyle.Bold;
            var score = UiSupport.CreateText(
                parent,
                $"{displayedRating}/10",
                14,
                TextAnchor.MiddleRight,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                position + new Vector2(0f, 25f),
                new Vector2(350f, 20f),
                UiSupport.Gold);
            score.font = UiSupport.MonoFont;
            score.fontStyle = FontStyle.Bold;

            var track = CreateImage(
                parent,
                label + "Bar",
                new Color(0.008f, 0.014f, 0.030f, 0.98f),
                position,
                new Vector2(350f, 26f));
            track.raycastTarget = false;
            var trackOutline = track.gameObject.AddComponent<Outline>();
            trackOutline.effectColor = new Color(accent.r, accent.g, accent.b, 0.48f);
            trackOutline.effectDistance = new Vector2(1f, -1f);
            const float segmentWidth = 32.30f;
            const float segmentPitch = segmentWidth + 3f;
            // Ten 32.3-wide segments with 3-unit gaps span the 350 track. Their centres run from
            // -158.85 to 158.85, symmetric about the middle.
            const float firstSegmentX = -175f + segmentWidth * 0.5f;
            for (int i = 0; i < 10; i++)
            {
                bool filled = i < displayedRating;
                // A filled segment's colour depends on its position, not on the rating, so filled
                // segment 1 is always red and segment 10 teal.
                Color color = filled ? PowerGradient(i / 9f) : new Color(0.055f, 0.075f, 0.110f, 1f);
                var segment = CreateImage(
                    track.transform,
                    $"Segment{i + 1}",
                    color,
                    new Vector2(firstSegmentX + i * segmentPitch, 0f),
                    new Vector2(segmentWidth, 18f));
                segment.raycastTarget = false;
            }
        }

        /// <summary>
        /// Three linear pieces through red, orange, yellow-green and teal, split at 0.34 and 0.68.
        /// For example, 0.5 lands about 47% of the way from orange to yellow-green.
        /// </summary>
        private static Color PowerGradient(float value)
        {
            float t = Mathf.Clamp01(value);
            if (t < 0.34f)
            {
                return Color.Lerp(new Color(0.95f, 0.20f, 0.14f), new Color(1f, 0.62f, 0.10f), t / 0.34f);
            }
            if (t < 0.68f)
            {
                return Color.Lerp(new Color(1f, 0.62f, 0.10f), new Color(0.72f, 0.90f, 0.22f), (t - 0.34f) / 0.34f);
            }
            return Color.Lerp(new Color(0.72f, 0.90f, 0.22f), new Color(0.16f, 0.86f, 0.78f), (t - 0.68f) / 0.32f);
        }

        /// <summary>
        /// Back-easing with overshoot 1.70158. It gives f(0)=0 and f(1)=1, and is negative up to
        /// about 0.63; f(0.3) is about -0.08.
        /// </summary>
        private static float EaseInBack(float value)
        {
            const float overshoot = 1.70158f;
            float term = overshoot + 1f;
            return value * value * (term * value - overshoot);
        }

        /// <summary>
        /// Faint lines every 80 units: 41 vertical ones from -1600 to 1600 and 23 horizontal ones
        /// from -900 to 900. Each spans the whole canvas on one axis through stretched anchors with
        /// zero size on that axis.
        /// </summary>
        private static void BuildTacticalGrid(Transform parent)
        {
            var spacing = 80f;
            var color = new Color(0.24f, 0.52f, 0.78f, 0.045f);
            for (float x = -1600f; x <= 1600f; x += spacing)
            {
                var line = CreateImage(parent, "GridVertical", color, new Vector2(x, 0f), new Vector2(1f, 0f));
                line.rectTransform.anchorMin = new Vector2(0.5f, 0f);
                line.rectTransform.anchorMax = new Vector2(0.5f, 1f);
                line.raycastTarget = false;
            }
            for (float y = -900f; y <= 900f; y += spacing)
            {
                var line = CreateImage(parent, "GridHorizontal", color, new Vector2(0f, y), new Vector2(0f, 1f));
                line.rectTransform.anchorMin = new Vector2(0f, 0.5f);
                line.rectTransform.anchorMax = new Vector2(1f, 0.5f);
                line.raycastTarget = false;
            }
        }

        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Builds a centre-anchored, centre-pivoted element, so positions are offsets from the
        /// parent's centre, which is the space BuildPitchDiagonal computes in.
        /// </summary>
        private static Image CreateImage(Transform parent, string name, Color color, Vector2 position, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.color = color;
            var rect = image.rectTransform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return image;
        }

        private static RawImage CreateRawImage(Transform parent, string name, Vector2 position, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<RawImage>();
            var rect = image.rectTransform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return image;
        }

        /// <summary>
        /// Any team not listed, Mexico included, maps to the Mexico portrait path; if a resource is
        /// absent, Resources.Load returns null for the portrait texture.
        /// </summary>
        private static string TeamPlayerResource(NationalTeam team) => team switch
        {
            NationalTeam.Italy => "UI/TeamPlayers/ItalyPlayer",
            NationalTeam.England => "UI/TeamPlayers/EnglandPlayer",
            NationalTeam.Norway => "UI/TeamPlayers/NorwayPlayer",
            NationalTeam.Spain => "UI/TeamPlayers/SpainPlayer",
            NationalTeam.Poland => "UI/TeamPlayers/PolandPlayer",
            NationalTeam.Argentina => "UI/TeamPlayers/ArgentinaPlayer",
            NationalTeam.France => "UI/TeamPlayers/FrancePlayer",
            NationalTeam.Morocco => "UI/TeamPlayers/MoroccoPlayer",
            NationalTeam.Belgium => "UI/TeamPlayers/BelgiumPlayer",
            NationalTeam.Switzerland => "UI/TeamPlayers/SwitzerlandPlayer",
            NationalTeam.Brazil => "UI/TeamPlayers/BrazilPlayer",
            NationalTeam.Portugal => "UI/TeamPlayers/PortugalPlayer",
            NationalTeam.Netherlands => "UI/TeamPlayers/NetherlandsPlayer",
            _ => "UI/TeamPlayers/MexicoPlayer"
        };
    }
}
