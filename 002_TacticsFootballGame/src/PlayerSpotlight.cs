/*
 * Drives the board's purely visual feedback, and keeps build-identity data for display. The
 * classes here spin, pulse, recolour and billboard objects that other code builds and wires in
 * through each Initialize method. Every animation uses Time.unscaledTime or unscaledDeltaTime,
 * except SlowSpin, so the effects keep moving while Time.timeScale is zero. The pass and shot
 * previews do nothing until SetPath hands them at least two points. They then ease six markers
 * along those points in a loop. BuildIdentity lazily reads a JSON resource once and exposes an
 * identifier and a UTC time, both empty when no manifest is present.
 */
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Turns the object about its Y axis at a steady rate. It uses scaled deltaTime, so it stops
    /// when Time.timeScale is zero, unlike the other effects here.
    /// </summary>
    internal sealed class SlowSpin : MonoBehaviour
    {
        private const float DegreesPerSecond = 30f;
        /// <summary>
        /// At 30 degrees per second a full turn takes 12 seconds.
        /// </summary>
        private void Update() => transform.Rotate(0f, DegreesPerSecond * Time.deltaTime, 0f);
    }

    // Low-amplitude cursor pulse for the highlighted cell.
    internal sealed class BoardCursorPulse : MonoBehaviour
    {
        private void Update()
        {
            // Scale swings between 0.945 and 1.055 with a period of about 1.16 seconds (2π / 5.4).
            // Only X and Z change, so the cursor widens on the board plane and keeps its height.
            float scale = 1f + Mathf.Sin(Time.unscaledTime * 5.4f) * 0.055f;
            transform.localScale = new Vector3(scale, 1f, scale);
        }
    }

    // Gentle asynchronous pulse for movement options.
    internal sealed class TacticalMarkerPulse : MonoBehaviour
    {
        /// <summary>
        /// Captured in Awake, so any scale set after Awake is overwritten by the pulse each frame.
        /// </summary>
        private Vector3 _baseScale;
        private float _phase;
        private Transform _rune;

        private void Awake()
        {
            _baseScale = transform.localScale;
            // A random start phase keeps neighbouring markers from breathing in lockstep.
            _phase = Random.Range(0f, Mathf.PI * 2f);
            // Transform.Find looks only at direct children for a name without a slash. When no
            // child has that name the field stays null and only the breathing runs.
            _rune = transform.Find("TacticalGlyph");
        }

        private void Update()
        {
            // The multiplier stays within 0.955 to 1.045 of the captured scale.
            float breathe = 1f + Mathf.Sin(Time.unscaledTime * 3.2f + _phase) * 0.045f;
            transform.localScale = _baseScale * breathe;
            if (_rune != null)
            {
                // The 90 degrees on X is held fixed while Z advances 18 degrees per second, so the
                // glyph keeps its tilt and turns about its own axis.
                _rune.localRotation = Quaternion.Euler(
                    90f,
                    0f,
                    Time.unscaledTime * 18f);
            }
        }
    }

    /// <summary>
    /// Colours and animates one movement-option tile by highlight kind. Each kind picks fill and
    /// glyph colours, shows either the move or the tackle glyph, and sets particle tint and rate,
    /// pulse strength and the optional chance label. Colours go through MaterialPropertyBlocks, so
    /// tiles sharing a material can still differ.
    /// </summary>
    internal sealed class MovementTileShimmer : MonoBehaviour
    {
        private Vector3 _baseScale;
        private float _phase;
        /// <summary>
        /// Overwritten by every Configure call. This start value matches the Move case.
        /// </summary>
        private float _pulseStrength = 0.018f;
        private Renderer _fill;
        private Renderer _moveGlyph;
        private Renderer _tackleGlyph;
        private ParticleSystem _particles;
        /// <summary>
        /// One block per renderer role. The blocks are cleared and refilled on each
        /// SetRendererColor call.
        /// </summary>
        private MaterialPropertyBlock _fillProperties;
        private MaterialPropertyBlock _glyphProperties;
        private ChanceBillboard _chanceLabel;

        /// <summary>
        /// Any renderer, the particle system or the label may be null; each use below checks first.
        /// The tile ends up configured as a plain Move highlight.
        /// </summary>
        public void Initialize(
            Renderer fill,
            Renderer moveGlyph,
            Renderer tackleGlyph,
            ParticleSystem particles,
            ChanceBillboard chanceLabel = null)
        {
            _fill = fill;
            _moveGlyph = moveGlyph;
            _tackleGlyph = tackleGlyph;
            _particles = particles;
            _chanceLabel = chanceLabel;
            Configure(MovementHighlightKind.Move);
        }

        /// <summary>
        /// tackleChance only picks the Tackle colour and defaults to 0.5. absoluteTackleChance only
        /// feeds the label text. Other kinds ignore both.
        /// </summary>
        public void Configure(
            MovementHighlightKind kind,
            float? tackleChance = null,
            float? absoluteTackleChance = null)
        {
            // Configure can run before Awake, for example on an inactive object, so the blocks are
            // created here as well.
            EnsurePropertyBlocks();
            Color fill;
            Color glyph;
            switch (kind)
            {
                case MovementHighlightKind.Opponent:
                    fill = BoardView.OpponentFillColor;
                    glyph = BoardView.OpponentGlyphColor;
                    _pulseStrength = 0.026f;
                    break;
                case MovementHighlightKind.LooseBall:
                    fill = BoardView.LooseBallFillColor;
                    glyph = BoardView.LooseBallGlyphColor;
                    _pulseStrength = 0.035f;
                    break;
                case MovementHighlightKind.Tackle:
                    // The shared contest colour gives a translucent fill at alpha 0.27.
                    Color contestColor = BoardView.TackleChanceColor(tackleChance ?? 0.5f);
                    fill = contestColor;
                    fill.a = 0.27f;
                    // Multiplying a Color scales alpha too, so alpha is reset to 1 afterwards. The
                    // RGB channels can go above 1, which makes the glyph brighter than the fill.
                    glyph = contestColor * 2.25f;
                    glyph.a = 1f;
                    _pulseStrength = 0.052f;
                    break;
                default:
                    fill = BoardView.MoveFillColor;
                    glyph = BoardView.MoveGlyphColor;
                    _pulseStrength = 0.018f;
                    break;
            }
            // The fill is coloured before the glyph swap, and a null fill renderer is simply
            // skipped.
            SetRendererColor(_fill, _fillProperties, fill);
            // Exactly one glyph is enabled, and only that one receives the glyph colour below. The
            // other keeps whatever block it last had.
            bool isTackle = kind == MovementHighlightKind.Tackle;
            if (_moveGlyph != null)
            {
                _moveGlyph.enabled = !isTackle;
            }
            if (_tackleGlyph != null)
            {
                _tackleGlyph.enabled = isTackle;
            }
            SetRendererColor(isTackle ? _tackleGlyph : _moveGlyph, _glyphProperties, glyph);
            if (_particles != null)
            {
                var main = _particles.main;
                Color particle = glyph;
                // Opponent 0.7, Move 0.58. LooseBall and Tackle fall through to 0.82.
                particle.a = kind == MovementHighlightKind.Opponent ? 0.7f :
                    kind == MovementHighlightKind.Move ? 0.58f : 0.82f;
                main.startColor = particle;
                var emission = _particles.emission;
                // Emission runs from a sparse 1.35 per second for Move up to 5.2 for Tackle.
                // LooseBall takes the last branch at 3.4.
                emission.rateOverTime = kind == MovementHighlightKind.Tackle ? 5.2f :
                    kind == MovementHighlightKind.Opponent ? 2.2f :
                    kind == MovementHighlightKind.Move ? 1.35f : 3.4f;
            }
            if (_chanceLabel != null)
            {
                // The label is hidden for every non-tackle kind, and for a tackle with no absolute
                // chance, so stale text is never left showing.
                bool visible = kind == MovementHighlightKind.Tackle && absoluteTackleChance.HasValue;
                _chanceLabel.gameObject.SetActive(visible);
                if (visible)
                {
                    _chanceLabel.SetChance(absoluteTackleChance.Value);
                }
            }
        }

        /// <summary>
        /// Clear first so the block carries only _Color and nothing set for the other renderer.
        /// </summary>
        private static void SetRendererColor(
            Renderer renderer,
            MaterialPropertyBlock properties,
            Color color)
        {
            if (renderer == null)
            {
                return;
            }
            properties.Clear();
            properties.SetColor("_Color", color);
            renderer.SetPropertyBlock(properties);
        }

        /// <summary>
        /// EnsurePropertyBlocks is idempotent, so calling it here as well as from Configure is
        /// harmless.
        /// </summary>
        private void Awake()
        {
            EnsurePropertyBlocks();
            _baseScale = transform.localScale;
            _phase = Random.Range(0f, Mathf.PI * 2f);
        }

        private void EnsurePropertyBlocks()
        {
            if (_fillProperties == null)
            {
                _fillProperties = new MaterialPropertyBlock();
            }
            if (_glyphProperties == null)
            {
                _glyphProperties = new MaterialPropertyBlock();
            }
        }

        /// <summary>
        /// Time.unscaledTime keeps the shimmer going during a pause.
        /// </summary>
        private void Update()
        {
            // With the Move strength of 0.018 the scale stays within 0.982 to 1.018 of base. The
            // Tackle strength of 0.052 gives 0.948 to 1.052.
            float pulse = 1f + Mathf.Sin(Time.unscaledTime * 2.4f + _phase) * _pulseStrength;
            transform.localScale = _baseScale * pulse;
            if (_tackleGlyph != null && _tackleGlyph.enabled)
            {
                // The negative angle turns the tackle glyph clockwise at 22 degrees per second.
                // The check on enabled keeps it idle on non-tackle tiles.
                _tackleGlyph.transform.localRotation = Quaternion.Euler(
                    90f,
                    0f,
                    -Time.unscaledTime * 22f);
            }
        }
    }

    // Small billboarded contest-percentage label for the focused tackle tile.
    internal sealed class ChanceBillboard : MonoBehaviour
    {
        /// <summary>
        /// The outline meshes get the same text as the value mesh, but their colour is never
        /// touched here.
        /// </summary>
        private TextMesh _value;
        private TextMesh[] _outline;

        public void Initialize(TextMesh value, TextMesh[] outline)
        {
            _value = value;
            _outline = outline;
        }

        /// <summary>
        /// Both the value and the outline array may be null; whichever is set is updated.
        /// </summary>
        public void SetChance(float chance)
        {
            // The input is clamped and then rounded. 0.666 gives "67%", 1.4 gives "100%" and -0.2
            // gives "0%".
            string text = $"{Mathf.RoundToInt(Mathf.Clamp01(chance) * 100f)}%";
            if (_value != null)
            {
                _value.text = text;
                _value.color = Color.white;
            }
            if (_outline == null)
            {
                return;
            }
            foreach (TextMesh mesh in _outline)
            {
                if (mesh != null)
                {
                    mesh.text = text;
                }
            }
        }

        /// <summary>
        /// Runs after all Update calls, so a camera moved in Update this frame is already in place.
        /// </summary>
        private void LateUpdate()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                // Copying the camera's rotation keeps the text parallel to the view plane. When no
                // main camera exists, the last rotation stays.
                transform.rotation = camera.transform.rotation;
            }
        }
    }

    // One square in the odds bar.
    internal sealed class GoalAimBoard
    {
        /// <summary>
        /// Used as the local Y position of this square's rim, face and mark in Place.
        /// </summary>
        public float Centre;
        public Transform Rim;
        public Transform Face;
        public Transform Mark;
        public Material RimMaterial;
        public Material FaceMaterial;
        public Material MarkMaterial;
    }

    // A compact targeting display that grows out of the goal mouth.
    internal sealed class GoalAimBar : MonoBehaviour
    {
        private const float LabelDepth = 0.22f;

        /// <summary>
        /// Every entry needs non-null Rim, Face and Mark, because Place dereferences all three.
        /// </summary>
        private GoalAimBoard[] _boards;
        private ChanceBillboard _label;
        /// <summary>
        /// Always -1 or +1 after Place. It sets the direction in which the layers and the label are
        /// offset.
        /// </summary>
        private float _inward = -1f;
        private Color _color = Color.white;
        private bool _selected;

        public GridCoord Cell { get; private set; }

        public void Initialize(GoalAimBoard[] boards, ChanceBillboard label)
        {
            _boards = boards;
            _label = label;
        }

        /// <summary>
        /// Must follow Initialize, since it walks _boards. position is local to the parent.
        /// </summary>
        public void Place(GridCoord cell, Vector3 position, float inward)
        {
            Cell = cell;
            // Only the sign is kept: -3.2 becomes -1, and 0 or any positive value becomes +1.
            _inward = inward < 0f ? -1f : 1f;
            transform.localPosition = position;
            Quaternion squareRotation = Quaternion.Euler(
                0f,
                _inward < 0f ? -90f : 90f,
                0f);
            // Each square is turned to face along the inward axis, then layered along it. The rim
            // sits at 0, the face at 0.03 and the mark at 0.06.
            foreach (GoalAimBoard board in _boards)
            {
                board.Rim.localRotation = squareRotation;
                board.Face.localRotation = squareRotation;
                board.Mark.localRotation = squareRotation;
                board.Rim.localPosition = new Vector3(0f, board.Centre, 0f);
                board.Face.localPosition = new Vector3(_inward * 0.03f, board.Centre, 0f);
                board.Mark.localPosition = new Vector3(_inward * 0.06f, board.Centre, 0f);
            }
            if (_label != null)
            {
                Vector3 labelPosition = _label.transform.localPosition;
                // Only X moves to ±0.22. The label's Y and Z set elsewhere are kept.
                labelPosition.x = _inward * LabelDepth;
                _label.transform.localPosition = labelPosition;
            }
        }

        /// <summary>
        /// The equality check skips redundant recolouring. Update keeps animating while selected.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if (_selected == selected)
            {
                return;
            }
            _selected = selected;
            ApplyColors();
        }

        /// <summary>
        /// Activates the bar itself. The label is dereferenced without a null check, so Initialize
        /// must have supplied one.
        /// </summary>
        public void SetChance(
            float chance,
            Color color,
            bool withLabel)
        {
            gameObject.SetActive(true);
            _color = color;
            ApplyColors();
            _label.gameObject.SetActive(withLabel);
            if (withLabel)
            {
                _label.SetChance(chance);
            }
        }

        /// <summary>
        /// Unselected colours do not change over time, so they are written once. Only the selected
        /// pulse needs a per-frame refresh.
        /// </summary>
        private void Update()
        {
            if (_selected)
            {
                ApplyColors();
            }
        }

        /// <summary>
        /// Resets the flag so that a later SetSelected(true) is not swallowed by the equality
        /// check. SetChance reapplies the colours when the bar is shown again.
        /// </summary>
        private void OnDisable()
        {
            _selected = false;
        }

        /// <summary>
        /// Unselected, pulse is 0: rim alpha 0.26, face at 1.7× colour with alpha 0.78, mark at
        /// 1.5× with alpha 0.85. Selected, pulse runs 0 to 1 at 3.1 rad/s and pushes these toward
        /// 0.4, 2.6×/0.94 and 2.1×/1.
        /// </summary>
        private void ApplyColors()
        {
            float pulse = _selected
                ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3.1f)
                : 0f;
            Color rim = _color;
            rim.a = Mathf.Lerp(0.26f, 0.4f, pulse);
            Color face = _color * Mathf.Lerp(1.7f, 2.6f, pulse);
            face.a = Mathf.Lerp(0.78f, 0.94f, pulse);
            // The mark is 82% white and 18% bar colour, so it stays light whatever the odds
            // colour.
            Color mark = Color.Lerp(Color.white, _color, 0.18f) * Mathf.Lerp(1.5f, 2.1f, pulse);
            mark.a = Mathf.Lerp(0.85f, 1f, pulse);
            foreach (GoalAimBoard board in _boards)
            {
                SetMaterialColor(board.RimMaterial, rim);
                SetMaterialColor(board.FaceMaterial, face);
                SetMaterialColor(board.MarkMaterial, mark);
            }
        }

        /// <summary>
        /// Writes whichever of _BaseColor (URP-style shaders) and _Color the shader exposes.
        /// Changing the Material affects every renderer that uses it.
        /// </summary>
        private static void SetMaterialColor(Material material, Color color)
        {
            if (material == null)
            {
                return;
            }
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }
            if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", color);
            }
        }
    }

    // A slow, presentation-only aura for the pass preview.
    internal sealed class PassPreviewPulse : MonoBehaviour
    {
        /// <summary>
        /// Sized from the constant declared just below; a const is usable here whatever its
        /// position.
        /// </summary>
        private readonly Transform[] _glints = new Transform[GlintCount];
        private const int GlintCount = 6;
        private LineRenderer _path;
        private LineRenderer _core;
        private LineRenderer _arrow;
        private LineRenderer _startRing;
        private LineRenderer _endRing;
        private LineRenderer _helixA;
        private LineRenderer _helixB;
        private Transform _impactOrb;
        private Light _impactLight;
        private Material _pathMaterial;
        private Material _coreMaterial;
        private Material _arrowMaterial;
        private Material _helixAMaterial;
        private Material _helixBMaterial;
        private Material _outerTubeMaterial;
        private Material _innerTubeMaterial;
        private Material _impactOrbMaterial;
        /// <summary>
        /// Set by SetPath. Update draws nothing until it holds at least two points.
        /// </summary>
        private Vector3[] _points;
        // Success chance of the pass, mapped to colour.
        private float _chance = 1f;

        /// <summary>
        /// All arguments except startRing, endRing and impactLight are dereferenced here, so they
        /// must be non-null. Those three are used every frame in Update.
        /// </summary>
        public void Initialize(
            LineRenderer path,
            LineRenderer core,
            LineRenderer arrow,
            LineRenderer startRing,
            LineRenderer endRing,
            LineRenderer helixA,
            LineRenderer helixB,
            MeshFilter outerTube,
            MeshFilter innerTube,
            Transform impactOrb,
            Light impactLight)
        {
            _path = path;
            _core = core;
            _arrow = arrow;
            _startRing = startRing;
            _endRing = endRing;
            _helixA = helixA;
            _helixB = helixB;
            _impactOrb = impactOrb;
            _impactLight = impactLight;
            // These are the shared materials, so the per-frame colour and offset writes reach
            // every renderer that uses them.
            _pathMaterial = path.sharedMaterial;
            _coreMaterial = core.sharedMaterial;
            _arrowMaterial = arrow.sharedMaterial;
            _helixAMaterial = helixA.sharedMaterial;
            _helixBMaterial = helixB.sharedMaterial;
            _outerTubeMaterial = outerTube.GetComponent<Renderer>().sharedMaterial;
            _innerTubeMaterial = innerTube.GetComponent<Renderer>().sharedMaterial;
            _impactOrbMaterial = impactOrb.GetComponent<Renderer>().sharedMaterial;
            // Builds six ball objects as children. Their trails and shadows are turned off, since
            // Update moves them continuously.
            for (int glint = 0; glint < GlintCount; glint++)
            {
                GameObject ball = new GameObject($"PassBall{glint}");
                ball.transform.SetParent(transform, false);
                BallView view = ball.AddComponent<BallView>();
                view.Init();
                ball.transform.localScale = Vector3.one * 0.08f;
                // A missing TrailRenderer is allowed; the null check skips it.
                TrailRenderer trail = ball.GetComponent<TrailRenderer>();
                if (trail != null)
                {
                    trail.enabled = false;
                }
                foreach (Renderer renderer in ball.GetComponentsInChildren<Renderer>())
                {
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    renderer.receiveShadows = false;
                }
                _glints[glint] = ball.transform;
            }
        }

        /// <summary>
        /// The array is kept by reference, not copied.
        /// </summary>
        public void SetPath(Vector3[] points)
        {
            _points = points;
        }

        public void SetChance(float chance)
        {
            _chance = Mathf.Clamp01(chance);
        }

        private void Update()
        {
            // Nothing is animated, and the last frame's state stays, until at least one segment
            // exists.
            if (_points == null || _points.Length < 2)
            {
                return;
            }
            float time = Time.unscaledTime;
            // breathe runs from 0.54 to 0.9, and pulse from 0.5 to 0.94, a little out of phase.
            float breathe = 0.72f + Mathf.Sin(time * 4.8f) * 0.18f;
            float pulse = 0.72f + Mathf.Sin(time * 6.6f + 0.7f) * 0.22f;
            // Every colour below derives from this one success-chance colour, so a new SetChance
            // value shows on the next frame.
            Color chanceColor = BoardView.SuccessChanceColor(_chance);
            Color outerGlow = chanceColor * 1.55f;
            outerGlow.a = 0.13f + breathe * 0.07f;
            Color chanceCore = chanceColor * 2.35f;
            chanceCore.a = 0.4f;
            Color chanceRibbon = Color.Lerp(chanceColor, Color.white, 0.28f) * 1.85f;
            chanceRibbon.a = 0.54f;
            Color chanceTwist = Color.Lerp(chanceColor, new Color(0.58f, 0.16f, 1f, 1f), 0.22f) * 1.75f;
            chanceTwist.a = 0.48f;
            SetMaterialColor(_pathMaterial, chanceCore);
            // Vertex colours are set to white so that the material colour alone tints each line.
            _path.startColor = _path.endColor = Color.white;
            Color innerCore = Color.Lerp(chanceColor, Color.white, 0.62f) * 1.2f;
            innerCore.a = 0.18f + pulse * 0.12f;
            SetMaterialColor(_coreMaterial, innerCore);
            _core.startColor = _core.endColor = Color.white;
            Color arrowColor = Color.Lerp(chanceColor, Color.white, 0.2f) * 1.75f;
            arrowColor.a = 0.76f;
            SetMaterialColor(_arrowMaterial, arrowColor);
            _arrow.startColor = _arrow.endColor = Color.white;
            SetMaterialColor(_helixAMaterial, chanceRibbon);
            SetMaterialColor(_helixBMaterial, chanceTwist);
            SetMaterialColor(_outerTubeMaterial, outerGlow);
            SetMaterialColor(_innerTubeMaterial, innerCore);
            Color impactColor = Color.Lerp(chanceColor, Color.white, 0.42f) * 1.55f;
            impactColor.a = 0.8f;
            SetMaterialColor(_impactOrbMaterial, impactColor);
            _helixA.startColor = _helixA.endColor = Color.white;
            _helixB.startColor = _helixB.endColor = Color.white;
            _path.widthMultiplier = 0.9f + Mathf.Sin(time * 4.8f) * 0.1f;
            _core.widthMultiplier = 0.66f + Mathf.Sin(time * 6.6f + 0.7f) * 0.1f;
            // Each layer scrolls at its own speed. helixB's offset grows positive, so its texture
            // moves against the other three.
            ScrollTexture(_pathMaterial, -time * 1.15f);
            ScrollTexture(_coreMaterial, -time * 1.85f);
            ScrollTexture(_helixAMaterial, -time * 1.45f);
            ScrollTexture(_helixBMaterial, time * 1.1f);
            float ringAlpha = 0.68f + Mathf.Sin(time * 5.2f) * 0.24f;
            // The start ring keeps a fixed orange whatever the chance. Only its alpha breathes,
            // between 0.44 and 0.92.
            _startRing.startColor = _startRing.endColor =
                new Color(1f, 0.65f, 0.12f, ringAlpha);
            Color endRingColor = impactColor;
            endRingColor.a = ringAlpha;
            _endRing.startColor = _endRing.endColor = endRingColor;
            // The sine is remapped to 0 to 1, so the orb's scale swings between 0.075 and 0.14.
            float impactScale = Mathf.Lerp(0.075f, 0.14f, 0.5f + Mathf.Sin(time * 6.6f) * 0.5f);
            _impactOrb.localScale = Vector3.one * impactScale;
            _impactLight.color = Color.Lerp(chanceColor, Color.white, 0.28f);
            _impactLight.intensity = Mathf.Lerp(0.5f, 1.35f, breathe);
            // Six glints are spread evenly along the path. Each loops every 1 / 0.42 ≈ 2.38
            // seconds.
            for (int glint = 0; glint < GlintCount; glint++)
            {
                // The offset glint/6 staggers them. Squaring the remainder eases each glint out,
                // so it slows as it nears the end.
                float t = Mathf.Repeat(time * 0.42f + glint / (float)GlintCount, 1f);
                t = 1f - (1f - t) * (1f - t);
                float scaled = t * (_points.Length - 1);
                // Example with 5 points: an eased t of 0.75 gives scaled 3.0 and segment 3, at
                // points[3]. A t just under 1 gives scaled near 4; the Min caps the segment at 3
                // and the fraction near 1 lands on points[4].
                int segment = Mathf.Min(Mathf.FloorToInt(scaled), _points.Length - 2);
                _glints[glint].localPosition = Vector3.Lerp(
                    _points[segment],
                    _points[segment + 1],
                    scaled - segment);
                // sparkle ranges 0.44 to 1, so after Lerp the scale stays within about 0.083 to
                // 0.105.
                float sparkle = 0.72f + Mathf.Sin((time + glint) * 8.5f) * 0.28f;
                _glints[glint].localScale = Vector3.one * Mathf.Lerp(0.065f, 0.105f, sparkle);
                _glints[glint].Rotate(
                    310f * Time.unscaledDeltaTime,
                    225f * Time.unscaledDeltaTime,
                    90f * Time.unscaledDeltaTime,
                    Space.Self);
            }
        }

        /// <summary>
        /// Only shaders with _MainTex scroll. Only the X offset moves, along the texture's U
        /// direction.
        /// </summary>
        private static void ScrollTexture(Material material, float offset)
        {
            if (material != null && material.HasProperty("_MainTex"))
            {
                material.SetTextureOffset("_MainTex", new Vector2(offset, 0f));
            }
        }

        private static void SetMaterialColor(Material material, Color color)
        {
            if (material == null)
            {
                return;
            }
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }
            if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", color);
            }
        }
    }

    // A deliberately continuous destination aura for the shot preview.
    internal sealed class ShotPreviewPulse : MonoBehaviour
    {
        /// <summary>
        /// Each spark's rest scale is stored, so Update can multiply from it each frame without
        /// compounding.
        /// </summary>
        private readonly Transform[] _sparks = new Transform[SparkCount];
        private readonly Vector3[] _sparkScales = new Vector3[SparkCount];
        private const int SparkCount = 6;
        private LineRenderer _glow;
        private LineRenderer _core;
        private LineRenderer _arrow;
        private LineRenderer _impactRing;
        private Transform _impactOrb;
        private Light _impactLight;
        private Vector3[] _points;

        /// <summary>
        /// Creates one spark material and shares it among all six sparks. Spark 0 is a sphere; the
        /// rest are quads laid flat and turned 45 degrees.
        /// </summary>
        public void Initialize(
            LineRenderer glow,
            LineRenderer core,
            LineRenderer arrow,
            LineRenderer impactRing,
            Transform impactOrb,
            Light impactLight)
        {
            _glow = glow;
            _core = core;
            _arrow = arrow;
            _impactRing = impactRing;
            _impactOrb = impactOrb;
            _impactLight = impactLight;
            Material sparkMaterial = MaterialFactory.UnlitTransparent(new Color(1f, 0.78f, 0.18f, 0.95f));
            for (int spark = 0; spark < SparkCount; spark++)
            {
                GameObject sparkObject = RuntimePrimitive.CreateVisual(
                    spark == 0 ? PrimitiveType.Sphere : PrimitiveType.Quad);
                sparkObject.name = $"ShotSpark{spark}";
                sparkObject.transform.SetParent(transform, false);
                sparkObject.transform.localRotation = Quaternion.Euler(90f, 0f, 45f);
                // The quads keep Z at 1, and all pulsing multiplies these stored base scales.
                _sparkScales[spark] = spark == 0 ? Vector3.one * 0.13f : new Vector3(0.11f, 0.11f, 1f);
                sparkObject.transform.localScale = _sparkScales[spark];
                Renderer renderer = sparkObject.GetComponent<Renderer>();
                renderer.sharedMaterial = sparkMaterial;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                _sparks[spark] = sparkObject.transform;
            }
        }

        public void SetPath(Vector3[] points)
        {
            _points = points;
        }

        /// <summary>
        /// Unlike the pass preview, all colours here are fixed warm tones; only widths, alpha and
        /// sizes animate.
        /// </summary>
        private void Update()
        {
            if (_points == null || _points.Length < 2)
            {
                return;
            }
            float time = Time.unscaledTime;
            // energy runs 0 to 1 at 7.2 rad/s and drives the ring width, orb size and light
            // intensity.
            float energy = 0.5f + 0.5f * Mathf.Sin(time * 7.2f);
            _glow.widthMultiplier = Mathf.Lerp(0.88f, 1.16f, energy);
            // The core uses 1 - energy, so it swells while the glow narrows.
            _core.widthMultiplier = Mathf.Lerp(0.72f, 1.22f, 1f - energy);
            _glow.startColor = new Color(1f, 0.18f, 0.04f, 0.32f);
            _glow.endColor = new Color(1f, 0.62f, 0.12f, 0.52f);
            _core.startColor = new Color(1f, 0.58f, 0.14f, 0.55f);
            _core.endColor = new Color(1f, 1f, 0.76f, 0.88f);
            _arrow.startColor = new Color(1f, 0.34f, 0.04f, 0.54f);
            _arrow.endColor = new Color(1f, 0.95f, 0.46f, 0.82f);
            float ringAlpha = 0.72f + Mathf.Sin(time * 6.4f) * 0.2f;
            _impactRing.startColor = _impactRing.endColor =
                new Color(1f, 0.52f, 0.035f, ringAlpha);
            _impactRing.widthMultiplier = 0.86f + energy * 0.32f;
            float orbScale = Mathf.Lerp(0.11f, 0.19f, energy);
            _impactOrb.localScale = Vector3.one * orbScale;
            _impactLight.intensity = Mathf.Lerp(1.2f, 3.4f, energy);
            // Uses the same eased loop as the pass glints, but faster. At 0.52 per second each
            // spark takes about 1.92 seconds.
            for (int spark = 0; spark < SparkCount; spark++)
            {
                float t = Mathf.Repeat(time * 0.52f + spark / (float)SparkCount, 1f);
                t = 1f - (1f - t) * (1f - t);
                float scaled = t * (_points.Length - 1);
                int segment = Mathf.Min(Mathf.FloorToInt(scaled), _points.Length - 2);
                _sparks[spark].localPosition = Vector3.Lerp(
                    _points[segment],
                    _points[segment + 1],
                    scaled - segment)
                    + Vector3.up * 0.025f;
                // The factor swings from 0.34 to 0.9, each spark offset by 1.7 radians.
                float scale = 0.62f + Mathf.Sin(time * 10 + spark * 1.7f) * 0.28f;
                _sparks[spark].localScale = _sparkScales[spark] * scale;
            }
        }
    }

    // Bounded identity supplied only by a built/hosted player. Editor and
    // manual scene runs have no manifest and deliberately display nothing.
    public static class BuildIdentity
    {
        /// <summary>
        /// Stays empty when there is no manifest, a blank or unreadable one, or a blank uuid.
        /// IsStamped then reports false.
        /// </summary>
        private static string _uuid = string.Empty;
        private static System.DateTime _buildTimeUtc = System.DateTime.MinValue;
        private static bool _loaded;

        /// <summary>
        /// Each getter triggers the one-time Load, so no setup call is needed first.
        /// </summary>
        public static string Uuid
        {
            get { Load(); return _uuid; }
        }

        public static System.DateTime BuildTimeUtc
        {
            get { Load(); return _buildTimeUtc; }
        }

        public static bool IsStamped => !string.IsNullOrEmpty(Uuid);

        /// <summary>
        /// The invariant culture makes parsing independent of device locale. AssumeUniversal treats
        /// offset-free strings as UTC, and AdjustToUniversal converts strings that carry an offset
        /// to UTC.
        /// </summary>
        public static bool TryParseTimestamp(string value, out System.DateTime utc)
        {
            return System.DateTime.TryParse(
                value,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal
                | System.Globalization.DateTimeStyles.AssumeUniversal,
                out utc);
        }

        /// <summary>
        /// Load needs the "build-id" TextAsset under a Resources folder. Both fields keep their
        /// defaults on any failure.
        /// </summary>
        private static void Load()
        {
            if (_loaded)
            {
                return;
            }
            // The flag is set before any reading, so a missing or malformed manifest is tried only
            // once per run.
            _loaded = true;
            TextAsset asset = Resources.Load<TextAsset>("build-id");
            if (asset == null || string.IsNullOrWhiteSpace(asset.text))
            {
                return;
            }
            // Malformed JSON throws inside FromJson. The exception is swallowed, leaving the
            // identity unstamped.
            Payload payload;
            try { payload = JsonUtility.FromJson<Payload>(asset.text); }
            catch (System.Exception) { return; }
            if (payload == null || string.IsNullOrWhiteSpace(payload.uuid))
            {
                return;
            }
            // Surrounding whitespace is trimmed, and the time is read only once a uuid exists.
            _uuid = payload.uuid.Trim();
            System.DateTime parsed;
            // If the time does not parse, it stays DateTime.MinValue while the uuid is still
            // reported.
            if (TryParseTimestamp(payload.buildTime, out parsed))
            {
                _buildTimeUtc = parsed;
            }
        }

        /// <summary>
        /// JsonUtility matches JSON keys to these field names exactly.
        /// </summary>
        [System.Serializable]
        private sealed class Payload
        {
            // JsonUtility leaves these empty when older/newer resources omit a
            // field, so manifest evolution never leaks null into the HUD.
            public string uuid = string.Empty;
            public string buildTime = string.Empty;
        }
    }
}
