/*
 * Builds the 3D pitch for a grid board and drives its runtime overlays. BuildAsync, or the
 * synchronous Build wrapper, creates the ground, markings, goals with deformable nets, and pools
 * of highlight tiles, pass targets, goal aim bars, preview lines and decals, mostly left inactive
 * under this component. Every placement goes through GridToWorld, which maps cell (x, y) to the
 * world point (x+0.5, z=y+0.5), and through the BoardConfig saved by the build. Controllers then
 * call the Show and Hide methods, which reuse the pooled objects and recolour their materials from
 * chance values. ResetForPreparedMatch and RestylePreparedMatch let a board that is already built
 * be cleared and re-skinned instead of rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Renders the match pitch: grass pattern, optional cell grid, boundary lines, center circle,
    /// penalty boxes, corner flags and goals. Also hosts reusable highlight tiles
    /// (movement range, pass preview) that the controllers toggle at runtime.
    /// </summary>
    public sealed class BoardView : MonoBehaviour
    {
        // Pitch palette.
        private static readonly Color GrassColor = new Color(0.20f, 0.52f, 0.24f);
        /// <summary>
        /// Markings and penalty box lines share this colour through an unlit material, so it is not
        /// shaded by scene lighting.
        /// </summary>
        private static readonly Color LineColor = new Color(0.90f, 0.94f, 0.90f);
        /// <summary>
        /// The alpha of 0.54 keeps the optional grid faint over the grass. The grid root starts
        /// hidden and is switched off again whenever highlights are shown or cleared.
        /// </summary>
        private static readonly Color GridColor = new Color(0.40f, 0.55f, 0.86f, 0.54f);
        /// <summary>
        /// This lit material is shared by every goal frame renderer, whether the frame comes from
        /// the imported model or the procedural tubes.
        /// </summary>
        private static readonly Color GoalColor = new Color(0.85f, 0.85f, 0.88f);
        /// <summary>
        /// Used when no band colour is given, and as the replacement whenever EnsureVisibleGoalBand
        /// judges a requested colour too bright.
        /// </summary>
        private static readonly Color DefaultGoalBandColor = new Color(0.06f, 0.14f, 0.30f);
        /// <summary>
        /// The glyph and fill colours below are internal so other game classes can read them.
        /// Components above 1, such as the blue 2.20 here, are HDR values, so the glyph can glow
        /// brighter than plain white.
        /// </summary>
        internal static readonly Color MoveGlyphColor = new Color(0.12f, 0.82f, 2.20f, 0.92f);
        internal static readonly Color MoveFillColor = new Color(0.04f, 0.28f, 0.95f, 0.28f);
        /// <summary>
        /// Opponent tiles mirror the movement pair in red and orange: a glyph with HDR intensity
        /// over a translucent ground fill.
        /// </summary>
        internal static readonly Color OpponentGlyphColor = new Color(2.20f, 0.42f, 0.10f, 0.96f);
        internal static readonly Color OpponentFillColor = new Color(0.92f, 0.10f, 0.035f, 0.25f);
        /// <summary>
        /// Loose-ball tiles use a green glyph and a slightly more opaque fill (alpha 0.36), so the
        /// ball cell stands out among the ordinary move tiles.
        /// </summary>
        internal static readonly Color LooseBallGlyphColor = new Color(0.10f, 2.15f, 0.58f, 0.98f);
        internal static readonly Color LooseBallFillColor = new Color(0.03f, 0.82f, 0.24f, 0.36f);
        /// <summary>
        /// Selection and pass-target tints. SetPassTargetColor multiplies PassTargetGlyphColor by
        /// PassTargetGlow, then restores this constant's alpha.
        /// </summary>
        private static readonly Color SelectionColor = new Color(1.0f, 0.85f, 0.2f);
        private static readonly Color PassTargetColor = new Color(1.0f, 0.55f, 0.15f);
        private static readonly Color PassTargetGlyphColor = new Color(1.0f, 0.58f, 0.06f, 0.98f);
        /// <summary>
        /// The pass line colour is given no use among the members shown here.
        /// </summary>
        private static readonly Color PassLineColor = new Color(1.0f, 0.68f, 0.16f, 0.72f);

        /// <summary>
        /// Set at the start of BuildAsync. Almost every other member reads the width and height
        /// from it, so none of them may run before a build has started.
        /// </summary>
        private BoardConfig _config;
        /// <summary>
        /// One pooled tile per board cell, created in BuildHighlightPool. ShowReachable fills the
        /// pool in order from index 0, so later cells are dropped once the pool is exhausted.
        /// </summary>
        private readonly List<GameObject> _highlightPool = new List<GameObject>();
        /// <summary>
        /// The next three lists are filled in the same loop, so index i in each refers to the same
        /// pass target: its GameObject, its glyph material and its chance label.
        /// </summary>
        private readonly List<GameObject> _passTargetPool = new List<GameObject>();
        private readonly List<Material> _passTargetMaterials = new List<Material>();
        private readonly List<ChanceBillboard> _shotChanceLabels = new List<ChanceBillboard>();
        /// <summary>
        /// One aim bar per goal lane, created in BuildGoalAimBars. ShowGoalAimBars uses them by
        /// index, and SetNetPhysicsActive flips their colliders.
        /// </summary>
        private readonly List<GoalAimBar> _goalAimBars = new List<GoalAimBar>();
        private readonly List<Transform> _movementTrailSteps = new List<Transform>();
        /// <summary>
        /// Decal materials sorted in BuildTackleScars by texture name: plain scars, ball-winning
        /// ("Ketchup") scars, and extra rear-tackle splashes ("KetchupExtra").
        /// </summary>
        private readonly List<Material> _tackleScarMaterials = new List<Material>();
        private readonly List<Material> _tackleWinScarMaterials = new List<Material>();
        private readonly List<Material> _rearTackleKetchupMaterials = new List<Material>();
        /// <summary>
        /// Band colours after EnsureVisibleGoalBand has filtered them. They also tint the board
        /// cursor and the movement trail: TeamA uses the left colour and every other team the right
        /// colour.
        /// </summary>
        private Color _leftGoalBandColor = DefaultGoalBandColor;
        private Color _rightGoalBandColor = DefaultGoalBandColor;
        /// <summary>
        /// Every net panel box and floor guard. They are created disabled and switched only through
        /// SetNetPhysicsActive.
        /// </summary>
        private readonly List<Collider> _netColliders = new List<Collider>();
        /// <summary>
        /// One deformer per goal. AnimateGoalNetImpact picks the one nearest to the impact point.
        /// </summary>
        private readonly List<GoalNetDeformer> _goalNetDeformers = new List<GoalNetDeformer>();

        /// <summary>
        /// Exposes the config saved by the last build. It is null until BuildAsync has started.
        /// </summary>
        public BoardConfig Config => _config;
        /// <summary>
        /// The pitch pattern picked by BuildGround or RestylePreparedMatch. PrebuildPitchPatterns
        /// changes it for a while and then restores it, because BuildPitchPattern reads this
        /// property to decide what to build.
        /// </summary>
        internal PitchPattern Pattern { get; private set; }

        /// <summary>Synchronous convenience wrapper. The production match scene runs BuildAsync().</summary>
        public void Build(
            BoardConfig config,
            Color? leftGoalBandColor = null,
            Color? rightGoalBandColor = null,
            NationalTeam? leftNation = null,
            NationalTeam? rightNation = null,
            int? pitchPattern = null)
        {
            // Creating the iterator runs nothing yet; the body runs step by step as MoveNext is
            // called.
            var routine = BuildAsync(
                config,
                leftGoalBandColor,
                rightGoalBandColor,
                leftNation,
                rightNation,
                pitchPattern);
            // Each yield returns null and nothing here waits on a frame, so draining MoveNext runs
            // every build stage within this call.
            while (routine.MoveNext()) { }
        }

        /// <summary>
        /// Stage order matters. Ground and markings come first. The pools need _config for their
        /// sizes. BuildPassLine also builds the shot line and the tackle marker. Lane bounds are
        /// pushed to BallView last. Run as a coroutine, each `yield return null` spreads the work
        /// over later frames.
        /// </summary>
        public System.Collections.IEnumerator BuildAsync(
            BoardConfig config,
            Color? leftGoalBandColor = null,
            Color? rightGoalBandColor = null,
            NationalTeam? leftNation = null,
            NationalTeam? rightNation = null,
            int? pitchPattern = null)
        {
            // Saved before any stage runs, because every Build* step below reads the board size
            // from _config.
            _config = config;
            // BuildGround reads this a few lines later to pick the pattern. Null means a random
            // pattern.
            _forcedPitchPattern = pitchPattern;
            // The optional colours fall back to the default band and are then run through the
            // brightness check.
            _leftGoalBandColor = EnsureVisibleGoalBand(leftGoalBandColor ?? DefaultGoalBandColor);
            _rightGoalBandColor = EnsureVisibleGoalBand(rightGoalBandColor ?? DefaultGoalBandColor);
            // Corner flags are built only when both nations are given. Otherwise no CornerFlags
            // root exists until RestylePreparedMatch creates one.
            BuildGround();
            // Large match-local meshes are generated in stages so no single frame has to
            // instantiate every surface and prop.
            yield return null;
            BuildGridLines();
            yield return null;
            BuildBoundaryAndCenterLines();
            if (leftNation.HasValue && rightNation.HasValue)
                BuildCornerFlags(leftNation.Value, rightNation.Value);
            BuildPenaltyBoxes();
            yield return null;
            BuildGoals();
            yield return null;
            BuildHighlightPool();
            yield return null;
            BuildPassTargetPool();
            yield return null;
            BuildGoalAimBars();
            yield return null;
            BuildSelectionMarker();
            BuildBoardCursor();
            BuildMovementTrail();
            BuildTackleScars();
            yield return null;
            BuildPassLine();
            // Pushes the playable lane rectangle, inset by ShotLaneMargin (0.35) on every side, to
            // BallView. For a 20 by 12 board that is x from 0.35 to 19.65 and z from 0.35 to
            // 11.65.
            BallView.SetPitchLaneBounds(
                ShotLaneMargin,
                _config.Width - ShotLaneMargin,
                ShotLaneMargin,
                _config.Height - ShotLaneMargin);
        }

        /// <summary>
        /// Perceived brightness uses the 0.299/0.587/0.114 luma weights. White gives 1.0 and yellow
        /// (1,1,0) gives 0.886; both exceed 0.80 and are swapped for the default. Pure red gives
        /// 0.299 and is kept.
        /// </summary>
        private static Color EnsureVisibleGoalBand(Color color)
        {
            // A very bright band colour washes out against the light goal net, so fall back to
            // the readable default band.
            bool brightSecondary = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f > 0.80f;
            return brightSecondary ? DefaultGoalBandColor : color;
        }

        /// <summary>Convert a board grid coordinate to a world position (cell center).</summary>
        public Vector3 GridToWorld(GridCoord coord, float y = 0f)
        {
            // Cells are one world unit square with their origin at the board corner, so cell (3,
            // 2) maps to (3.5, y, 2.5). The y argument lets callers lift markers above the grass.
            return new Vector3(coord.X + 0.5f, y, coord.Y + 0.5f);
        }

        /// <summary>Convert a world position back to a board grid coordinate.</summary>
        public bool TryWorldToGrid(Vector3 world, out GridCoord coord)
        {
            // FloorToInt, not a cast, so negative positions such as x = -0.3 map to -1 rather than
            // 0. Whether that cell counts as on the board is left to IsInside.
            int x = Mathf.FloorToInt(world.x);
            int z = Mathf.FloorToInt(world.z);
            coord = new GridCoord(x, z);
            // The out coord is filled in even when the method returns false, so callers must check
            // the return value.
            return _config.IsInside(coord);
        }

        /// <summary>Player height used by the model import: 1.8 m = 1.4 board units.</summary>
        private const float PlayerHeightUnits = 1.4f;
        /// <summary>
        /// With 1.4 board units for a 1.8 m player, one metre is about 0.778 units. The derived
        /// goal height is then about 1.898 units and the mouth about 5.693 units wide.
        /// </summary>
        private const float PersonHeightMeters = 1.8f;

        /// <summary>
        /// Board units per real-world metre, derived from the player height.
        /// </summary>
        internal const float WorldUnitsPerMeter = PlayerHeightUnits / PersonHeightMeters;
        /// <summary>
        /// Private alias of WorldUnitsPerMeter, used by the goal size constants below.
        /// </summary>
        private const float UnitsPerMeter = WorldUnitsPerMeter;
        /// <summary>
        /// Regulation crossbar height, 2.44m.
        /// </summary>
        private const float GoalHeight = 2.44f * UnitsPerMeter;
        /// <summary>
        /// FIFA goal mouth is 7.32m wide.
        /// </summary>
        private const float GoalMouthWidth = 7.32f * UnitsPerMeter;
        // Straight shots are still clamped inside the mouth plus the goal-side ball radius/post
        // visual half. Upper-corner goals deliberately bypass this clamp below the crossbar.
        private const float DirectShotFrameClearance = 0.55f;
        /// <summary>
        /// Upper-corner shots aim GoalHeight minus 0.36 high, about 1.538 units, just under the
        /// bar. Direct shots are clamped 0.55 inside each post: half the mouth (about 2.847) minus
        /// 0.55 leaves about 2.297 either side of the centre.
        /// </summary>
        private const float UpperCornerFrameClearance = 0.36f;
        // Height of the chance label and hitbox centre on a goal aim bar.
        private const float GoalAimLabelHeight = 1.22f * UnitsPerMeter;
        /// <summary>
        /// 1.22 m is exactly half of 2.44 m, so the label and the aim bar collider centre sit at
        /// mid goal height, about 0.949 units. A box of full goal height centred there spans from
        /// the ground to the crossbar.
        /// </summary>
        private const float GoalAimLabelScale = 1.15f;
        /// <summary>
        /// Static texture caches, here and below, are shared by every BoardView instance and built
        /// or loaded once on first use.
        /// </summary>
        private static Texture2D _crosshairTexture;
        // Two stacked sight boards per goal lane, separated by a fractional gap.
        private const int GoalAimRows = 2;
        /// <summary>
        /// With two rows and a gap factor of 0.14, each plate gets 1/2.14 of the aim height, and
        /// the single gap between the rows is 0.14 of a plate.
        /// </summary>
        private const float GoalAimGap = 0.14f;

        // ---------------- Ground & grid ----------------

        private GameObject _selectionMarker;
        /// <summary>
        /// The cursor, trail, scar and preview objects below are created once during the build and
        /// then repositioned and toggled, never recreated per use.
        /// </summary>
        private GameObject _boardCursor;
        private GameObject _movementTrail;
        private LineRenderer _movementTrailLine;
        private Material _movementTrailLineMaterial;
        private Material _movementTrailLeftStepMaterial;
        private Material _movementTrailRightStepMaterial;
        private Transform _tackleScarRoot;
        /// <summary>
        /// The last material used for a scar or splash, so ChooseDifferentMaterial can avoid
        /// repeating it twice in a row.
        /// </summary>
        private Material _lastTackleScarMaterial;
        private Material _lastRearTackleKetchupMaterial;
        /// <summary>
        /// Grows by one per decal, including rear splashes. It numbers decal names and raises each
        /// new decal slightly. ResetForPreparedMatch sets it back to zero.
        /// </summary>
        private int _tackleScarCount;
        // Pass preview: aura, filament, arrowhead, ground shadow, rings, helix orbits and tubes.
        private GameObject _passLine;
        /// <summary>
        /// The pass preview parts below are handed to PassPreviewPulse in BuildPassLine.
        /// ShowPassLine only writes their positions; the animation is left to the pulse component.
        /// </summary>
        private LineRenderer _passPath;
        private LineRenderer _passCore;
        private LineRenderer _passArrow;
        private LineRenderer _passShadow;
        private LineRenderer _passStartRing;
        private LineRenderer _passEndRing;
        private LineRenderer _passHelixA;
        private LineRenderer _passHelixB;
        private MeshFilter _passOuterTube;
        private MeshFilter _passInnerTube;
        private Transform _passImpactOrb;
        private Light _passImpactLight;
        private PassPreviewPulse _passPulse;
        /// <summary>
        /// The shot preview mirrors the pass set, without start and end rings, and with a ring
        /// drawn on the goal plane.
        /// </summary>
        private GameObject _shotLine;
        private LineRenderer _shotShadow;
        private LineRenderer _shotGlow;
        private LineRenderer _shotCore;
        private LineRenderer _shotArrow;
        private LineRenderer _shotImpactRing;
        private LineRenderer _shotHelixA;
        private LineRenderer _shotHelixB;
        private MeshFilter _shotOuterTube;
        private MeshFilter _shotInnerTube;
        private Transform _shotImpactOrb;
        private Light _shotImpactLight;
        private ShotPreviewPulse _shotPulse;

        // Persistent ground marker shown while the human player targets an opponent for a direct tackle.
        private GameObject _tackleMarker;
        /// <summary>
        /// Shares MovementTileShimmer with the highlight tiles, so a tackle target looks like a
        /// tackle tile.
        /// </summary>
        private MovementTileShimmer _tackleMarkerShimmer;
        // Imported goal frame model, loaded from Resources.
        private const string GoalFrameResourcePath = "Models/GoalFrame";
        /// <summary>
        /// The factor of 80 is applied only after the imported model's bounds have been checked.
        /// </summary>
        private const float GoalFrameScale = 80f;
        // The imported frame sits slightly behind the goal line; the net panels are pulled
        // a little toward the pitch so they embrace the frame.
        private const float GoalFrameLineInset = 0.14f;
        /// <summary>
        /// The frame is set 0.14 back from the goal line, and the net panels are moved 0.07 toward
        /// the pitch.
        /// </summary>
        private const float GoalNetFrameEmbed = 0.07f;
        // Thickness of the net collision boxes.
        private const float NetCollisionThickness = 0.18f;
        /// <summary>
        /// Cached across instances. A failed load leaves the field null, so the next build tries
        /// Resources.Load again.
        /// </summary>
        private static GameObject _goalFramePrefab;
        private static Texture2D _netTexture;

        private static Texture2D _tackleFightGlyph;

        /// <summary>
        /// Created once by NetPhysicsMaterial and shared by every net collider.
        /// </summary>
        private static PhysicsMaterial _netPhysics;

        // ---------------- Spotlighted target tiles ----------------

        private Transform _highlightRoot;
        /// <summary>
        /// The GridLines parent. It is switched off after building and again on every highlight
        /// change.
        /// </summary>
        private Transform _gridRoot;

        /// <summary>
        /// The multiplier applied to pass-target glyph colours and to SetPassTargetColor tints, so
        /// a recoloured target keeps the same glow as a fresh one.
        /// </summary>
        private const float PassTargetGlow = 2.15f;
        /// <summary>
        /// One grass texture repeat covers 6 world units; CreateGrassMaterial sets tiling from
        /// this.
        /// </summary>
        private const float GrassTextureWorldSize = 6f;
        /// <summary>
        /// Mowing stripes are two cells wide. The last stripe is cut short when the pitch size is
        /// not a multiple of 2.
        /// </summary>
        private const int MowingBandWidth = 2;
        private Material _boardCursorMaterial;
        private Team? _boardCursorTeam;
        private int? _forcedPitchPattern;
        /// <summary>
        /// The apron in BuildGround is Width + 3 by Height + 2, which adds 1.5 beyond each goal end
        /// and 1 beyond each touchline, the same values as these two constants.
        /// </summary>
        private const float GoalEndApronDepth = 1.5f;
        private const float TouchlineApronDepth = 1f;

        /// <summary>
        /// The Pitch cube is 0.1 thick and centred at y -0.05, so its top face is the y = 0 plane.
        /// Its renderer is turned off, so the grass patches and apron draw the surface, while the
        /// cube keeps the collider that CreatePrimitive adds.
        /// </summary>
        private void BuildGround()
        {
            GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ground.name = "Pitch";
            ground.transform.SetParent(transform, false);
            ground.transform.localScale = new Vector3(_config.Width, 0.10f, _config.Height);
            ground.transform.localPosition = new Vector3(_config.Width / 2f, -0.05f, _config.Height / 2f);

            var renderer = ground.GetComponent<Renderer>();
            renderer.enabled = false;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = true;

            // Missing textures come back as null. CreateGrassMaterial then falls back to the flat
            // GrassColor.
            Texture2D[] grassTextures =
            {
                LoadGrassTexture("PitchGrassLight"),
                LoadGrassTexture("PitchGrassMedium"),
                LoadGrassTexture("PitchGrassDark")
            };
            int patternCount = System.Enum.GetValues(typeof(PitchPattern)).Length;
            // A forced pattern wins over the random pick. Random.Range with integers excludes the
            // upper bound, so the pick is always a valid index.
            int patternIndex = _forcedPitchPattern ?? Random.Range(0, patternCount);
            // A double modulo wraps any integer, including negative ones, into range. With n
            // patterns, -1 becomes n-1 and n+1 becomes 1.
            Pattern = (PitchPattern)(((patternIndex % patternCount) + patternCount) % patternCount);
            BuildPitchPattern(grassTextures);

            // A cheap grass apron prevents an empty flat plane from showing beyond the touchlines.
            GameObject apron = RuntimePrimitive.CreateVisual(PrimitiveType.Cube);
            apron.name = "PitchApron";
            apron.transform.SetParent(transform, false);
            // The apron sits lower than the grass patches: its top is at -0.012, and the patches
            // span roughly -0.009 to 0.001. The patches therefore draw on top wherever both exist.
            apron.transform.localScale = new Vector3(_config.Width + 3f, 0.10f, _config.Height + 2f);
            apron.transform.localPosition = new Vector3(_config.Width / 2f, -0.062f, _config.Height / 2f);
            Renderer apronRenderer = apron.GetComponent<Renderer>();
            apronRenderer.sharedMaterial = MaterialFactory.Lit(new Color(0.30f, 0.51f, 0.27f));
            if (apronRenderer.sharedMaterial.HasProperty("_Smoothness"))
                apronRenderer.sharedMaterial.SetFloat("_Smoothness", 0.04f);
            apronRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            apronRenderer.receiveShadows = true;
        }

        private static Texture2D LoadGrassTexture(string name)
        {
            // Textures are loaded from Resources/Textures/Pitch by name. The wrap, filter and
            // aniso settings below change the shared asset, not a copy.
            Texture2D texture = Resources.Load<Texture2D>("Textures/Pitch/" + name);
            if (texture == null) return null;
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 8;
            return texture;
        }

        /// <summary>
        /// Builds every missing pitch pattern, one per frame, and leaves only the selected one active.
        /// </summary>
        public System.Collections.IEnumerator PrebuildPitchPatterns()
        {
            // The current pattern is remembered because BuildPitchPattern builds whatever Pattern
            // holds, so Pattern is switched for each build and restored at the end.
            PitchPattern selected = Pattern;
            Texture2D[] grass =
            {
                LoadGrassTexture("PitchGrassLight"),
                LoadGrassTexture("PitchGrassMedium"),
                LoadGrassTexture("PitchGrassDark")
            };
            foreach (PitchPattern pattern in System.Enum.GetValues(typeof(PitchPattern)))
            {
                string rootName = $"PitchPattern_{pattern}";
                // The lookup name must match the root name built in BuildPitchPattern. Otherwise
                // every call would build duplicate pattern roots.
                Transform existing = transform.Find(rootName);
                if (existing == null)
                {
                    // Only missing patterns are built, and each build is followed by one yield, so
                    // prebuilding all patterns costs one pattern per frame.
                    Pattern = pattern;
                    BuildPitchPattern(grass);
                    existing = transform.Find(rootName);
                    yield return null;
                }
                // Every pattern root found, new or existing, is turned off except the one that was
                // active when the call began.
                if (existing != null) existing.gameObject.SetActive(pattern == selected);
            }
            Pattern = selected;
        }

        /// <summary>
        /// Replaces only team-dependent surface details on a match board already built by an
        /// earlier loading screen: goal band colours, corner flags and the active pitch pattern.
        /// </summary>
        public System.Collections.IEnumerator RestylePreparedMatch(
            Color leftGoalBandColor,
            Color rightGoalBandColor,
            NationalTeam leftNation,
            NationalTeam rightNation,
            int pitchPattern)
        {
            // Band colours pass the same brightness check as a fresh build, so a restyled board
            // and a new board agree.
            _leftGoalBandColor = EnsureVisibleGoalBand(leftGoalBandColor);
            _rightGoalBandColor = EnsureVisibleGoalBand(rightGoalBandColor);

            Transform previousFlags = transform.Find("CornerFlags");
            // Destroy is deferred until the end of the frame. Yielding once lets the old
            // CornerFlags root disappear before a new root with the same name is created.
            if (previousFlags != null) Destroy(previousFlags.gameObject);
            yield return null;

            int patternCount = System.Enum.GetValues(typeof(PitchPattern)).Length;
            // The wrapped index picks the active pattern. Roots are only activated or deactivated
            // here, so any pattern that was never built stays missing and nothing appears for it.
            Pattern = (PitchPattern)(((pitchPattern % patternCount) + patternCount) % patternCount);
            foreach (PitchPattern pattern in System.Enum.GetValues(typeof(PitchPattern)))
            {
                Transform root = transform.Find($"PitchPattern_{pattern}");
                if (root != null) root.gameObject.SetActive(pattern == Pattern);
            }

            BuildCornerFlags(leftNation, rightNation);

            // This runs after the band fields are updated, since it reads them to recolour the
            // existing nets.
            ApplyPreparedGoalBandColors();
        }

        private void ApplyPreparedGoalBandColors()
        {
            // Works only on a board whose Goals root already exists. Before BuildGoals has run it
            // does nothing.
            Transform goals = transform.Find("Goals");
            if (goals == null) return;

            foreach (Transform goal in goals)
            {
                // Children are told apart by the names BuildGoalFrame gives them. Any child not
                // named "LeftGoal" gets the right band colour.
                Color bandColor = goal.name == "LeftGoal" ? _leftGoalBandColor : _rightGoalBandColor;

                // Renderers with a second material slot carry the band colour there.
                foreach (Renderer renderer in goal.GetComponentsInChildren<Renderer>(true))
                {
                    Material[] slots = renderer.sharedMaterials;
                    // Single-material renderers, such as the frame model or the procedural tubes,
                    // are skipped; only renderers with a second slot are recoloured.
                    if (slots.Length < 2 || slots[1] == null) continue;
                    Material material = slots[1];
                    // The band is always opaque, whatever alpha the stored colour holds.
                    Color tint = new Color(bandColor.r, bandColor.g, bandColor.b, 1f);
                    // _BaseColor is tried before _Color, so either shader naming is covered and
                    // the first property found wins.
                    if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", tint);
                    else if (material.HasProperty("_Color")) material.SetColor("_Color", tint);
                }
            }
        }

        /// <summary>
        /// Each pattern gets its own root named after it, so PrebuildPitchPatterns and
        /// RestylePreparedMatch can find it and switch it. grass must hold three entries, though
        /// any of them may be null.
        /// </summary>
        private void BuildPitchPattern(Texture2D[] grass)
        {
            Transform root = new GameObject($"PitchPattern_{Pattern}").transform;
            root.SetParent(transform, false);
            switch (Pattern)
            {
                case PitchPattern.LongitudinalStripes:
                {
                    // Both stripe materials are tiled for a full-width, 2-deep strip, so grass
                    // scale stays the same across stripes.
                    var materials = new[]
                    {
                        CreateGrassMaterial(grass[0], _config.Width, 2f),
                        CreateGrassMaterial(grass[1], _config.Width, 2f)
                    };
                    int cursor = 0;
                    int band = 0;
                    while (cursor < _config.Height)
                    {
                        // On an 11-deep board the stripes start at z 0, 2, 4, 6, 8 and 10; the
                        // last one is only 1 deep.
                        float depth = Mathf.Min(MowingBandWidth, _config.Height - cursor);
                        // Stripes alternate light and medium through band % 2.
                        AddGrassPatch(root, $"LongitudinalBand_{band + 1}", materials[band % 2], 0f, cursor, _config.Width, depth);
                        cursor += MowingBandWidth;
                        band++;
                    }
                    break;
                }
                case PitchPattern.TransverseStripes:
                {
                    // Transverse stripes are the same loop turned by 90 degrees: 2-wide columns
                    // across x, each spanning the full height.
                    var materials = new[]
                    {
                        CreateGrassMaterial(grass[0], 2f, _config.Height),
                        CreateGrassMaterial(grass[1], 2f, _config.Height)
                    };
                    int cursor = 0;
                    int band = 0;
                    while (cursor < _config.Width)
                    {
                        float width = Mathf.Min(MowingBandWidth, _config.Width - cursor);
                        AddGrassPatch(root, $"TransverseBand_{band + 1}", materials[band % 2], cursor, 0f, width, _config.Height);
                        cursor += MowingBandWidth;
                        band++;
                    }
                    break;
                }
                case PitchPattern.ThreeToneChecker:
                {
                    var materials = new[]
                    {
                        CreateGrassMaterial(grass[0], 1f, 1f),
                        CreateGrassMaterial(grass[1], 1f, 1f),
                        CreateGrassMaterial(grass[2], 1f, 1f)
                    };
                    // This builds one patch per cell, Width × Height small cubes, far more objects
                    // than the stripe patterns create.
                    for (int y = 0; y < _config.Height; y++)
                    {
                        for (int x = 0; x < _config.Width; x++)
                        {
                            bool evenY = y % 2 == 0;
                            bool evenX = x % 2 == 0;
                            // Cells with both indices even are light (tone 0), cells with both odd
                            // are dark (tone 2), and mixed cells are medium (tone 1). So (0,0) is
                            // light, (1,1) is dark and (1,0) is medium.
                            int tone = evenY == evenX ? (evenY ? 0 : 2) : 1;
                            AddGrassPatch(root, $"Check_{x + 1}_{y + 1}", materials[tone], x, y, 1f, 1f);
                        }
                    }
                    break;
                }
                default:
                    // Any other pattern value gets one light patch over the whole pitch.
                    AddGrassPatch(root, "PlainLight", CreateGrassMaterial(grass[0], _config.Width, _config.Height), 0, 0, _config.Width, _config.Height);
                    break;
            }
        }

        /// <summary>
        /// Tiling is footprint divided by 6, with a minimum of one repeat per axis. A 20 by 2
        /// stripe gets (3.33, 1): the narrow side keeps a full repeat instead of 0.33.
        /// </summary>
        private static Material CreateGrassMaterial(Texture2D texture, float width, float depth)
        {
            // Preserve one physical grass-tuft scale across all patch footprints.
            Vector2 tiling = new Vector2(Mathf.Max(1f, width / GrassTextureWorldSize), Mathf.Max(1f, depth / GrassTextureWorldSize));
            // With a texture the tint is white so the texture colours show unchanged; without one
            // the material is the plain grass colour.
            Material material = MaterialFactory.TexturedLit(texture != null ? Color.white : GrassColor, texture, tiling);
            // Grass should stay matte instead of reflecting like a mirror.
            if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", 0.04f);
            return material;
        }

        /// <summary>
        /// x and z give the patch's low corner; the cube is centred by adding half its size. At
        /// 0.01 thick and centred at -0.004, its top face is at y 0.001.
        /// </summary>
        private static void AddGrassPatch(Transform root, string name, Material material, float x, float z, float width, float depth)
        {
            GameObject patch = RuntimePrimitive.CreateVisual(PrimitiveType.Cube);
            patch.name = name;
            patch.transform.SetParent(root, false);
            patch.transform.localScale = new Vector3(width, 0.01f, depth);
            patch.transform.localPosition = new Vector3(x + width * 0.5f, -0.004f, z + depth * 0.5f);
            Renderer renderer = patch.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = true;
        }

        /// <summary>
        /// Lines lie on integer coordinates, so they trace cell borders. A board W wide gets W+1
        /// vertical lines and H+1 horizontal lines.
        /// </summary>
        private void BuildGridLines()
        {
            _gridRoot = new GameObject("GridLines").transform;
            _gridRoot.SetParent(transform, false);
            Material mat = MaterialFactory.Unlit(GridColor);

            // Vertical grid lines (along z).
            for (int x = 0; x <= _config.Width; x++)
            {
                GameObject line = CreateThinBar(_gridRoot, mat);
                line.name = $"GridV{x}";
                line.transform.localScale = new Vector3(0.03f, 0.01f, _config.Height);
                // Lines are raised to 0.011, above the grass patch tops at 0.001, so they do not
                // fight with the ground.
                line.transform.localPosition = new Vector3(x, 0.011f, _config.Height / 2f);
            }

            // Horizontal grid lines (along x).
            for (int z = 0; z <= _config.Height; z++)
            {
                GameObject line = CreateThinBar(_gridRoot, mat);
                line.name = $"GridH{z}";
                line.transform.localScale = new Vector3(_config.Width, 0.01f, 0.03f);
                line.transform.localPosition = new Vector3(_config.Width / 2f, 0.011f, z);
            }

            // Start hidden.
            _gridRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shared by AddLineX, AddLineZ and the arcs, so every marking has the same width.
        /// </summary>
        private const float LineThickness = 0.12f;
        private const float LineY = 0.02f;

        /// <summary>
        /// Thin line along X at height LineY. The length is extended by the line thickness so
        /// consecutive lines meet their neighbours at the corners.
        /// </summary>
        private void AddLineX(Transform root, Material mat, float x0, float x1, float z)
        {
            // The extra LineThickness adds half a thickness at each end. A line from 0.06 to
            // W-0.06 then covers 0 to W, and its end overlaps the square corner of the line
            // meeting it.
            float len = Mathf.Abs(x1 - x0) + LineThickness;
            AddBar(root, mat, new Vector3((x0 + x1) * 0.5f, LineY, z), new Vector3(len, 0.01f, LineThickness));
        }

        /// <summary>Thin line along Z at height LineY, extended so it meets the closing lines.</summary>
        private void AddLineZ(Transform root, Material mat, float x, float z0, float z1)
        {
            // Works like AddLineX along z: the bar is centred between z0 and z1 and extended by
            // one thickness.
            float len = Mathf.Abs(z1 - z0) + LineThickness;
            AddBar(root, mat, new Vector3(x, LineY, (z0 + z1) * 0.5f), new Vector3(LineThickness, 0.01f, len));
        }

        private void BuildBoundaryAndCenterLines()
        {
            Transform root = new GameObject("Markings").transform;
            root.SetParent(transform, false);
            Material mat = MaterialFactory.Unlit(LineColor);

            // Every outer line is inset 0.06, half of LineThickness, so its outer edge lies
            // exactly on the pitch border.
            float W = _config.Width, H = _config.Height;
            // Touchlines / goal lines — closing (extended) so corners form a continuous box.
            AddLineX(root, mat, 0.06f, W - 0.06f, 0.06f);            // bottom
            AddLineX(root, mat, 0.06f, W - 0.06f, H - 0.06f);        // top
            AddLineZ(root, mat, 0.06f, 0.06f, H - 0.06f);            // left
            AddLineZ(root, mat, W - 0.06f, 0.06f, H - 0.06f);        // right
            // Halfway line.
            AddLineZ(root, mat, W / 2f, 0.06f, H - 0.06f);

            // Centre spot and centre circle. The circle has radius 2 and uses 48 segments of 7.5
            // degrees each.
            AddSpot(root, mat, new Vector3(W / 2f, LineY, H / 2f), 0.24f);
            AddArc(root, mat, new Vector3(W / 2f, LineY, H / 2f), 2f, 0f, 360f, 48, LineThickness);
            // Corner arcs are quarter circles of radius 0.45, each drawn over the quarter that
            // points into the pitch. The bottom-left corner uses 0 to 90 degrees, towards +x and
            // +z.
            AddArc(root, mat, new Vector3(0.06f,     LineY, 0.06f),     0.45f, 0f,   90f, 8, LineThickness);
            AddArc(root, mat, new Vector3(W - 0.06f, LineY, 0.06f),     0.45f, 90f, 180f, 8, LineThickness);
            AddArc(root, mat, new Vector3(W - 0.06f, LineY, H - 0.06f), 0.45f, 180f, 270f, 8, LineThickness);
            AddArc(root, mat, new Vector3(0.06f,     LineY, H - 0.06f), 0.45f, 270f, 360f, 8, LineThickness);
        }

        /// <summary>
        /// Creates a new CornerFlags root on every call. RestylePreparedMatch destroys the old root
        /// before calling this again.
        /// </summary>
        private void BuildCornerFlags(NationalTeam leftNation, NationalTeam rightNation)
        {
            Transform root = new GameObject("CornerFlags").transform;
            root.SetParent(transform, false);
            float width = _config.Width, height = _config.Height;
            Vector3 centre = new Vector3(width * 0.5f, 0f, height * 0.5f);
            Vector3[] positions =
            {
                new(0.06f, 0f, 0.06f), new(0.06f, 0f, height - 0.06f),
                new(width - 0.06f, 0f, 0.06f), new(width - 0.06f, 0f, height - 0.06f)
            };
            for (int i = 0; i < positions.Length; i++)
            {
                // The first two positions are at x = 0.06, the left end, and use the left nation;
                // the last two are at the right end.
                NationalTeam nation = i < 2 ? leftNation : rightNation;
                // The second argument points from the pitch centre to the flag, a direction away
                // from the middle.
                CornerFlagView.Create(root, positions[i], positions[i] - centre, nation, i * 1.37f);
            }
        }

        /// <summary>
        /// A Unity cylinder has diameter 1 at scale 1, so x and z scale equal the spot diameter,
        /// and a y scale of 0.005 makes a flat disc.
        /// </summary>
        private void AddSpot(Transform root, Material mat, Vector3 position, float diameter)
        {
            GameObject spot = RuntimePrimitive.CreateVisual(PrimitiveType.Cylinder);
            spot.name = "Spot";
            spot.transform.SetParent(root, false);
            spot.transform.localScale = new Vector3(diameter, 0.005f, diameter);
            spot.transform.localPosition = position;
            Renderer renderer = spot.GetComponent<Renderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Builds an arc from straight bars, one per segment. The default direction is +x, and
        /// angles count toward +z.
        /// </summary>
        private void AddArc(Transform root, Material mat, Vector3 center, float radius,
                            float fromDeg, float toDeg, int segments, float thickness)
        {
            // For the centre circle, step is 360/48 = 7.5 degrees.
            float step = (toDeg - fromDeg) / segments;
            for (int i = 0; i < segments; i++)
            {
                float a0 = (fromDeg + step * i) * Mathf.Deg2Rad;
                float a1 = (fromDeg + step * (i + 1)) * Mathf.Deg2Rad;
                Vector3 p0 = center + new Vector3(Mathf.Cos(a0) * radius, 0f, Mathf.Sin(a0) * radius);
                Vector3 p1 = center + new Vector3(Mathf.Cos(a1) * radius, 0f, Mathf.Sin(a1) * radius);
                Vector3 mid = (p0 + p1) * 0.5f;
                // Each bar is stretched by 40% of the thickness so neighbouring bars overlap and
                // the curve shows no gaps at its joints.
                float len = Vector3.Distance(p0, p1) + thickness * 0.4f;
                // The z difference is negated because a positive yaw in Unity turns +x toward -z.
                // Without the sign, bars would tilt the wrong way on a curve.
                float angle = Mathf.Atan2(-(p1.z - p0.z), p1.x - p0.x) * Mathf.Rad2Deg;
                GameObject seg = CreateThinBar(root, mat);
                seg.name = "ArcSegment";
                seg.transform.localPosition = mid;
                seg.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
                seg.transform.localScale = new Vector3(len, 0.01f, thickness);
            }
        }

        /// <summary>
        /// Penalty boxes on both goals: a box up to 4u deep and 8u wide centered on the goal,
        /// a smaller inner box, a spot on each side and the penalty arc (the portion of the
        /// arc around the spot that lies outside the box).
        /// </summary>
        private void BuildPenaltyBoxes()
        {
            // All penalty marks go under one PenaltyBoxes root and use one unlit material.
            Transform root = new GameObject("PenaltyBoxes").transform;
            root.SetParent(transform, false);
            Material mat = MaterialFactory.Unlit(LineColor);

            float H = _config.Height;
            float W = _config.Width;
            // Box depth is capped at a quarter of the width and box width at 60% of the height. On
            // a 20 by 12 board that gives depth 4 and width 7.2, centred on z = 6.
            float boxDepth = Mathf.Min(4f, W / 4f);
            float boxWidth = Mathf.Min(8f, H * 0.6f);
            float boxTopZ    = H / 2f - boxWidth / 2f;
            float boxBottomZ = H / 2f + boxWidth / 2f;
            // The same 0.06 inset as the boundary lines, so the box side lines start on the goal
            // line.
            const float t = 0.06f;

            // Closing each rectangle (3 lines + 1 going to corner) so corners are connected.
            AddLineZ(root, mat, boxDepth, boxTopZ, boxBottomZ);
            AddLineX(root, mat, t, boxDepth, boxTopZ);
            AddLineX(root, mat, t, boxDepth, boxBottomZ);
            AddLineZ(root, mat, W - boxDepth, boxTopZ, boxBottomZ);
            AddLineX(root, mat, W - boxDepth, W - t, boxTopZ);
            AddLineX(root, mat, W - boxDepth, W - t, boxBottomZ);

            // The small box is 40% as deep and half as wide as the large box: 1.6 by 3.6 on a 20
            // by 12 board.
            float smallBoxDepth = boxDepth * 0.4f;
            float smallBoxWidth = boxWidth * 0.5f;
            float smallTopZ    = H / 2f - smallBoxWidth / 2f;
            float smallBottomZ = H / 2f + smallBoxWidth / 2f;
            AddLineZ(root, mat, smallBoxDepth, smallTopZ, smallBottomZ);
            AddLineX(root, mat, t, smallBoxDepth, smallTopZ);
            AddLineX(root, mat, t, smallBoxDepth, smallBottomZ);
            AddLineZ(root, mat, W - smallBoxDepth, smallTopZ, smallBottomZ);
            AddLineX(root, mat, W - smallBoxDepth, W - t, smallTopZ);
            AddLineX(root, mat, W - smallBoxDepth, W - t, smallBottomZ);

            // Penalty spots.
            float spotX = boxDepth * 0.7f;
            float arcR  = boxDepth * 0.5f;
            AddSpot(root, mat, new Vector3(spotX, LineY, H / 2f), 0.20f);
            AddSpot(root, mat, new Vector3(W - spotX, LineY, H / 2f), 0.20f);

            // Penalty arc — visible portion of the ring outside the box. Compute the
            // intersection angle with the vertical line x = boxDepth and sweep the rest.
            float cosT = Mathf.Clamp01((boxDepth - spotX) / arcR);
            float alpha = Mathf.Acos(cosT) * Mathf.Rad2Deg;
            AddArc(root, mat, new Vector3(spotX, LineY, H / 2f), arcR, -alpha, alpha, 12, LineThickness);
            // The right arc is the same sweep turned by 180 degrees, so it bulges toward -x, into
            // the field from the right box.
            AddArc(root, mat, new Vector3(W - spotX, LineY, H / 2f), arcR, 180 - alpha, 180 + alpha, 12, LineThickness);
        }

        // ---------------- Goals ----------------

        /// <summary>
        /// World position on the goal post of the targeted goal, on the given side of the mouth.
        /// </summary>
        public Vector3 GoalPostWorld(GridCoord target, int side, float height = 0.52f)
        {
            // A side of 0 counts as +1, so every call returns a post. Only the sign of side
            // matters, not its size.
            float centerZ = _config.Height / 2f;
            // Posts stand half the goal mouth from the goal centre.
            float postZ = centerZ + Mathf.Sign(side == 0 ? 1f : side) * (GoalMouthWidth * 0.5f);
            // Height is kept between 0.20 and 0.1 below the bar, about 1.798. Only the target's
            // column picks the goal: X == 0 means the left goal, and any other value means the
            // right goal.
            float clampedHeight = Mathf.Clamp(height, 0.20f, GoalHeight - 0.1f);
            return new Vector3(target.X == 0 ? 0f : _config.Width, clampedHeight, postZ);
        }

        public Vector3 CrossbarWorld(GridCoord target)
        {
            // The result stays on the crossbar line at height GoalHeight - 0.05, about 1.848. Only
            // z follows the target cell.
            float centerZ = _config.Height / 2f;
            // Keep the crossbar impact clear of the posts.
            float bar = (GoalMouthWidth * 0.5f) - 0.35f;
            Vector3 point = GridToWorld(target, GoalHeight - 0.05f);
            point.x = target.X == 0 ? 0f : _config.Width;
            point.z = Mathf.Clamp(point.z, centerZ - bar, centerZ + bar);
            return point;
        }

        public Vector3 WideMissWorld(GridCoord landing)
        {
            float centerZ = _config.Height / 2f;
            Vector3 world = GridToWorld(landing, 0f);
            world.x = landing.X == 0 ? 0f : _config.Width;
            // The lateral distance beyond the near post, or zero inside the mouth. Height rises
            // 0.45 per unit of distance, from 0.85 up to 2.562. A landing 1 unit past the post
            // gives a height of 1.3.
            float fromMouth = Mathf.Max(0f, Mathf.Abs(world.z - centerZ) - (GoalMouthWidth * 0.5f));
            world.y = Mathf.Min(2.562f, 0.85f + fromMouth * 0.45f);
            return world;
        }

        /// <summary>
        /// The point is moved 0.34 behind the goal line, clamped to the direct-shot lateral range,
        /// and lifted above the bar. heightVariant 2 gives about 1.898 + 0.72 + 0.22 = 2.838. The
        /// variant's sign has no effect.
        /// </summary>
        public Vector3 HighMissWorld(GridCoord target, int heightVariant)
        {
            Vector3 world = GridToWorld(target, 0f);
            bool left = target.X == 0;
            world.x = left ? -0.34f : _config.Width + 0.34f;
            ClampDirectShotInsideFrame(ref world);
            world.y = GoalHeight + 0.72f + Mathf.Abs(heightVariant) * 0.11f;
            return world;
        }

        private void BuildGoals()
        {
            Transform root = new GameObject("Goals").transform;
            root.SetParent(transform, false);
            // One lit material is created per build and shared by both frames.
            Material mat = MaterialFactory.Lit(GoalColor);

            float centerZ = _config.Height / 2f;
            float goalWidth = GoalMouthWidth;
            float goalHeight = GoalHeight;
            // 1.7 m deep is about 1.322 units. The post thickness is 0.12 m (about 0.093), with
            // 0.09 as the lower limit.
            float goalDepth = 1.7f * UnitsPerMeter;
            float post = Mathf.Max(0.09f, 0.12f * UnitsPerMeter);

            // The goals stand on the two backlines, extending outward by the goal depth.
            BuildGoalFrame(root, mat, 0f, centerZ, goalWidth, goalHeight, goalDepth,
                          post, -1f, _leftGoalBandColor);
            BuildGoalFrame(root, mat, _config.Width, centerZ, goalWidth, goalHeight, goalDepth,
                          post, +1f, _rightGoalBandColor);
        }

        private void BuildGoalFrame(Transform root, Material mat,
                                    float xLine, float zc,
                                    float goalWidth, float goalHeight, float goalDepth,
                                    float post, float outwardDirection,
                                    Color netBandColor)
        {
            // Each goal gets its own root with a GoalNetDeformer. The net panels built below
            // register with that deformer.
            Transform side = new GameObject(outwardDirection < 0f ? "LeftGoal" : "RightGoal").transform;
            side.SetParent(root, false);
            var deformer = side.gameObject.AddComponent<GoalNetDeformer>();
            _goalNetDeformers.Add(deformer);

            // The brace thickness and floor height come from the post thickness: braces are 60% of
            // it, and the floor tubes sit half a brace above the ground.
            float frameOffset = post * 0.6f;
            float zLeft  = zc - goalWidth / 2f;
            float zRight = zc + goalWidth / 2f;
            // The back of the net floor is a full goal depth behind the line, and the roof reaches
            // only 42% of that depth. The net therefore slopes from the crossbar down to the floor
            // brace.
            float backX = xLine + outwardDirection * goalDepth;
            float roofBackX = xLine + outwardDirection * (goalDepth * 0.42f);
            float floorY = frameOffset * 0.5f;

            // The net is built in both cases, from the same measurements, so its panels do not
            // depend on which frame was used.
            if (!BuildImportedGoalFrame(side, mat, xLine, zc, outwardDirection))
            {
                // A clear fallback rather than a silently absent goal if the asset resource is moved.
                BuildProceduralGoalFrame(side, mat, xLine, backX, roofBackX, zLeft, zRight,
                                         goalHeight, floorY, post, frameOffset);
            }
            BuildGoalNet(side, deformer, xLine, backX, roofBackX, zLeft, zRight,
                         goalHeight, floorY, outwardDirection, netBandColor);
        }

        /// <summary>
        /// Instantiates the imported goal frame model at goal scale. The model is rotated upright
        /// and then yawed to face the pitch from its goal line.
        /// </summary>
        private static bool BuildImportedGoalFrame(Transform root, Material mat,
                                                   float xLine, float zc, float outwardDirection)
        {
            // Resources.Load runs only while the cached reference is null. A successful load is
            // reused by every later goal and board.
            if (_goalFramePrefab is null)
                _goalFramePrefab = Resources.Load<GameObject>(GoalFrameResourcePath);
            if (_goalFramePrefab == null)
            {
                Debug.LogWarning("Goal frame model not found at Resources/Models/GoalFrame; using the procedural fallback.");
                return false;
            }

            GameObject instance = Object.Instantiate(_goalFramePrefab, root, false);
            instance.name = "GoalFrameModel";
            // The model is placed 0.14 behind the goal line, on the outward side, centred on the
            // goal.
            instance.transform.localPosition = new Vector3(xLine - outwardDirection * GoalFrameLineInset, 0f, zc);
            // Rotate -90 around X to stand the model up, then yaw +90 (left goal) or -90
            // (right goal) so it faces the pitch.
            Quaternion upright = Quaternion.Euler(-90f, 0f, 0f);
            Quaternion yaw = Quaternion.Euler(0f, outwardDirection < 0f ? 90f : -90f, 0f);
            // The rotations combine right to left: the model is stood upright first, then yawed.
            instance.transform.localRotation = yaw * upright;

            // The `true` argument includes inactive children, so an inactive mesh still counts as
            // a renderer.
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                Debug.LogWarning("The imported goal frame contains no renderers; using the procedural fallback.");
                Object.Destroy(instance);
                return false;
            }
            // Any materials that came with the model are replaced by the shared goal colour.
            foreach (Renderer renderer in renderers)
                renderer.sharedMaterial = mat;

            // Bounds are checked before the scale of 80 is applied. A model that is flat along any
            // axis is destroyed and the procedural frame is used instead.
            Bounds bounds = RendererBounds(renderers);
            if (bounds.size.x < 0.0001f || bounds.size.y < 0.0001f || bounds.size.z < 0.0001f)
            {
                Debug.LogWarning("The imported goal frame has invalid bounds; using the procedural fallback.");
                Object.Destroy(instance);
                return false;
            }

            instance.transform.localScale = Vector3.one * GoalFrameScale;
            return true;
        }

        /// <summary>
        /// Needs at least one renderer, since it starts from index 0. BuildImportedGoalFrame only
        /// calls it after checking the count.
        /// </summary>
        private static Bounds RendererBounds(System.Collections.Generic.IReadOnlyList<Renderer> renderers)
        {
            Bounds result = renderers[0].bounds;
            for (int i = 1; i < renderers.Count; i++)
                result.Encapsulate(renderers[i].bounds);
            return result;
        }

        /// <summary>
        /// Posts and crossbar use the post thickness. Braces and side tubes use the thinner brace
        /// value, which BuildGoalFrame passes as frameOffset.
        /// </summary>
        private static void BuildProceduralGoalFrame(Transform root, Material mat,
                                                     float xLine, float floorBackX, float roofBackX,
                                                     float zLeft, float zRight,
                                                     float goalHeight, float floorY,
                                                     float post, float brace)
        {
            // Posts and crossbar on the goal line, back braces at floor and roof, then both sides.
            AddGoalTube(root, mat, new Vector3(xLine, 0f, zLeft), new Vector3(xLine, goalHeight, zLeft), post);
            AddGoalTube(root, mat, new Vector3(xLine, 0f, zRight), new Vector3(xLine, goalHeight, zRight), post);
            AddGoalTube(root, mat, new Vector3(xLine, goalHeight, zLeft), new Vector3(xLine, goalHeight, zRight), post);
            AddGoalTube(root, mat, new Vector3(floorBackX, floorY, zLeft), new Vector3(floorBackX, floorY, zRight), brace);
            AddGoalTube(root, mat, new Vector3(roofBackX, goalHeight, zLeft), new Vector3(roofBackX, goalHeight, zRight), brace);
            BuildGoalSide(root, mat, xLine, floorBackX, roofBackX, zLeft,
                          goalHeight, floorY, brace);
            BuildGoalSide(root, mat, xLine, floorBackX, roofBackX, zRight,
                          goalHeight, floorY, brace);
        }

        /// <summary>
        /// Each side is a triangle: a floor tube and a roof tube running back from the goal line,
        /// and a sloped tube joining the roof's back end to the floor's back end.
        /// </summary>
        private static void BuildGoalSide(Transform root, Material mat,
                                          float xLine, float floorBackX, float roofBackX,
                                          float z,
                                          float goalHeight, float floorY, float post)
        {
            AddGoalTube(root, mat, new Vector3(xLine, floorY, z), new Vector3(floorBackX, floorY, z), post);
            AddGoalTube(root, mat, new Vector3(xLine, goalHeight, z), new Vector3(roofBackX, goalHeight, z), post);
            AddGoalTube(root, mat, new Vector3(roofBackX, goalHeight, z), new Vector3(floorBackX, floorY, z), post);
        }

        /// <summary>
        /// Built once and shared. Apply(true) creates the mip chain that the texture was allocated
        /// with.
        /// </summary>
        private static Texture2D NetTexture()
        {
            if (_netTexture != null) return _netTexture;

            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, true);
            texture.name = "GoalNet";
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Bilinear;
            texture.anisoLevel = 4;

            // Transparent inside each mesh square and rope-white on two of its edges.
            Color32[] pixels = new Color32[32 * 32];
            Color32 transparent = new Color32(255, 255, 255, 0);
            Color32 rope = new Color32(255, 255, 255, 235);
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    pixels[y * 32 + x] = x < 2 || y < 2 ? rope : transparent;
            texture.SetPixels32(pixels);
            texture.Apply(true);
            _netTexture = texture;
            return texture;
        }

        /// <summary>
        /// A 32×32 alpha mask, built once and shared by the highlight tiles and the tackle marker.
        /// </summary>
        private static Texture2D TackleFightGlyph()
        {
            if (_tackleFightGlyph != null) return _tackleFightGlyph;

            Color32[] pixels = new Color32[32 * 32];
            Color32 empty = new Color32(255, 255, 255, 0);
            Color32 solid = new Color32(255, 255, 255, 255);
            // Writes outside the 32×32 image are ignored, so ThickPixel can run past the edge
            // without an index error.
            void Pixel(int x, int y) { if (x >= 0 && x < 32 && y >= 0 && y < 32) pixels[y * 32 + x] = solid; }
            void ThickPixel(int x, int y)
            {
                Pixel(x, y);
                Pixel(x + 1, y);
                Pixel(x, y + 1);
                Pixel(x + 1, y + 1);
            }

            // Every pixel starts transparent white; the strokes below only set alpha to solid.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = empty;

            // A minimal crossed-swords tactical glyph, generated in memory and alpha-only so any
            // tint remains legible.
            for (int i = 5; i <= 25; i++)
            {
                ThickPixel(i, i);
                ThickPixel(31 - i, i);
            }
            // Two short strokes centred at (9,12) and (21,12), across the blades.
            for (int offset = -4; offset <= 4; offset++)
            {
                ThickPixel(9 + offset, 12 - offset);
                ThickPixel(21 + offset, 12 + offset);
            }
            // A small plus at the centre, drawn with single pixels.
            for (int offset = -2; offset <= 3; offset++)
            {
                Pixel(16 + offset, 16);
                Pixel(16, 16 + offset);
            }

            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            texture.name = "TackleFightGlyph";
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            texture.SetPixels32(pixels);
            // Apply(false, true) skips mipmaps and frees the CPU copy of the pixels, so the
            // texture can no longer be read or changed from script.
            texture.Apply(false, true);
            _tackleFightGlyph = texture;
            return texture;
        }

        /// <summary>
        /// Each call creates a new material around the shared net texture, so the white and band
        /// materials can be tinted separately.
        /// </summary>
        private static Material NetMaterial(Color tint)
        {
            Material material = MaterialFactory.TexturedUnlitTransparent(NetTexture());
            NetTexture().wrapMode = TextureWrapMode.Repeat;
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", tint);
            else if (material.HasProperty("_Color")) material.SetColor("_Color", tint);
            return material;
        }

        private void BuildGoalNet(Transform root, GoalNetDeformer deformer,
                                  float xLine, float floorBackX, float roofBackX,
                                  float zLeft, float zRight,
                                  float goalHeight, float floorY,
                                  float outwardDirection,
                                  Color bandColor)
        {
            // Each goal gets its own white and band materials, so the two goals can carry
            // different band colours.
            var white = NetMaterial(Color.white);
            var band = NetMaterial(new Color(bandColor.r, bandColor.g, bandColor.b, 1f));
            // Pull the panels slightly toward the pitch so they embrace the frame.
            var visualOffset = new Vector3(-outwardDirection * GoalNetFrameEmbed, 0f, 0f);
            float bandCenterZ = (zLeft + zRight) * 0.5f;
            // The density value is handed to GoalNetPanel.Build along with the band range.
            float density = 6f;
            // The band covers the middle quarter of the mouth: 1/8 of the width either side of the
            // centre. For a mouth of about 5.693 that is about 1.42 wide.
            float bandHalfWidth = (zRight - zLeft) * 0.125f;
            float bandMinZ = bandCenterZ - bandHalfWidth;
            float bandMaxZ = bandCenterZ + bandHalfWidth;

            // Roof, back face and two side panels. The pitch itself forms the floor.
            AddNetPanel(root, deformer, white, band, density, visualOffset, bandMinZ, bandMaxZ,
                        new Vector3(xLine, goalHeight, zLeft),
                        new Vector3(roofBackX, goalHeight, zLeft),
                        new Vector3(roofBackX, goalHeight, zRight),
                        new Vector3(xLine, goalHeight, zRight));
            AddNetPanel(root, deformer, white, band, density, visualOffset, bandMinZ, bandMaxZ,
                        new Vector3(roofBackX, goalHeight, zLeft),
                        new Vector3(floorBackX, floorY, zLeft),
                        new Vector3(floorBackX, floorY, zRight),
                        new Vector3(roofBackX, goalHeight, zRight));

            // The two side panels share one corner set at each post's z.
            foreach (float z in new[] { zLeft, zRight })
            {
                AddNetPanel(root, deformer, white, band, density, visualOffset, bandMinZ, bandMaxZ,
                            new Vector3(xLine, floorY, z),
                            new Vector3(xLine, goalHeight, z),
                            new Vector3(roofBackX, goalHeight, z),
                            new Vector3(floorBackX, floorY, z));
            }

            // A floor collider under the net keeps the ball from passing below the panels once net
            // physics is on.
            AddNetFloorGuard(root, xLine, floorBackX, zLeft, zRight);
        }

        /// <summary>
        /// Makes the goal net nearest to the impact point visibly yield to the ball.
        /// </summary>
        public void AnimateGoalNetImpact(Vector3 worldPoint, Vector3 worldVelocity,
                                         float playbackSpeed = 1f)
        {
            // The deformer with the smallest squared distance wins. Destroyed or null entries are
            // skipped, and if none is left nothing is animated.
            GoalNetDeformer nearest = null;
            float nearestDistance = float.PositiveInfinity;
            for (int i = 0; i < _goalNetDeformers.Count; i++)
            {
                GoalNetDeformer deformer = _goalNetDeformers[i];
                if (deformer == null) continue;
                float distance = deformer.DistanceSquared(worldPoint);
                if (distance >= nearestDistance) continue;
                nearest = deformer;
                nearestDistance = distance;
            }
            nearest?.ApplyImpact(worldPoint, worldVelocity, playbackSpeed);
        }

        /// <summary>
        /// Null entries are skipped with ?. so a destroyed deformer does not stop the reset of the
        /// others.
        /// </summary>
        public void ResetGoalNetAnimation()
        {
            for (int i = 0; i < _goalNetDeformers.Count; i++)
                _goalNetDeformers[i]?.ResetNow();
        }

        /// <summary>Enables or disables the goal net colliders; the aim bar hitboxes take the opposite state.</summary>
        public void SetNetPhysicsActive(bool active)
        {
            // The caller sets the state each time. Nothing here remembers it, and a new board
            // starts with the net colliders off and the aim bar colliders as created.
            foreach (Collider collider in _netColliders)
            {
                if (collider != null) collider.enabled = active;
            }
            // The invisible aim bar boxes must not intercept a ball that is about to enter the goal.
            foreach (GoalAimBar bar in _goalAimBars)
            {
                if (bar == null) continue;
                // Inactive aim bars are switched as well, so a bar shown later already has the
                // right collider state.
                var collider = bar.GetComponent<BoxCollider>();
                if (collider != null) collider.enabled = !active;
            }
        }

        private void AddNetPanel(Transform parent, GoalNetDeformer deformer,
                                 Material white, Material band, float density,
                                 Vector3 visualOffset,
                                 float bandMinZ, float bandMaxZ,
                                 Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            // The panel mesh and its collider are separate objects. Only the mesh is moved by
            // visualOffset, so the collider stays on the frame measurements.
            GameObject panel = new GameObject("NetPanel");
            panel.transform.SetParent(parent, false);
            panel.transform.localPosition = visualOffset;
            var net = panel.AddComponent<GoalNetPanel>();
            net.Build(a, b, c, d, density, white, band, bandMinZ, bandMaxZ);
            deformer.Register(net);

            // Box collider covering the panel, disabled until SetNetPhysicsActive enables it.
            Vector3 e1 = b - a;
            Vector3 e2 = d - a;
            // The collider faces along the panel normal, and its local y runs along d - a. The box
            // is centred at the midpoint of b and d, which is the panel centre when the four
            // corners form a rectangle.
            Vector3 normal = Vector3.Cross(e1, e2).normalized;
            GameObject guard = new GameObject("NetCollisionGuard");
            guard.transform.SetParent(parent, false);
            guard.transform.localPosition = (b + d) * 0.5f;
            guard.transform.localRotation = Quaternion.LookRotation(normal, e2.normalized);
            var collider = guard.AddComponent<BoxCollider>();
            // Sizes come from the two edge lengths. NetCollisionThickness, 0.18, is the depth
            // along the normal.
            collider.size = new Vector3(e1.magnitude, e2.magnitude, NetCollisionThickness);
            collider.sharedMaterial = NetPhysicsMaterial();
            collider.enabled = false;
            _netColliders.Add(collider);
        }

        /// <summary>
        /// Centred 0.04 below ground, 0.08 thick, and 0.16 wider than the net on every side, so a
        /// ball sliding along the edge still lands on it.
        /// </summary>
        private void AddNetFloorGuard(Transform parent, float xLine, float floorBackX,
                                      float zLeft, float zRight)
        {
            GameObject guard = new GameObject("GoalNetFloorCollision");
            guard.transform.SetParent(parent, false);
            guard.transform.localPosition = new Vector3((xLine + floorBackX) * 0.5f,
                                                    -0.04f,
                                                    (zLeft + zRight) * 0.5f);
            var box = guard.AddComponent<BoxCollider>();
            box.size = new Vector3(Mathf.Abs(floorBackX - xLine) + 0.32f,
                                   0.08f,
                                   zRight - zLeft + 0.32f);
            box.sharedMaterial = NetPhysicsMaterial();
            box.enabled = false;
            _netColliders.Add(box);
        }

        /// <summary>
        /// Zero bounce with Minimum combine means any contact with the net bounces not at all,
        /// whatever the ball's own material says. Friction 0.75 with Maximum combine uses at least
        /// 0.75.
        /// </summary>
        private static PhysicsMaterial NetPhysicsMaterial()
        {
            if (_netPhysics != null) return _netPhysics;
            _netPhysics = new PhysicsMaterial("GoalNet")
            {
                bounciness = 0f,
                dynamicFriction = 0.75f,
                staticFriction = 0.75f,
                bounceCombine = PhysicsMaterialCombine.Minimum,
                frictionCombine = PhysicsMaterialCombine.Maximum
            };
            return _netPhysics;
        }

        // ---------------- Movement highlighting ----------------

        private void BuildHighlightPool()
        {
            // One pooled tile per board cell: a ground fill, a movement glyph, a tackle glyph,
            // sparks and a chance label, all driven by MovementTileShimmer.
            _highlightRoot = new GameObject("Highlights").transform;
            // Pooled tiles go under one Highlights root, and ShowReachable moves them within it.
            _highlightRoot.SetParent(transform, false);
            // The three materials and the spark material are shared by every tile.
            // MovementTileShimmer receives the renderers and is responsible for any per-tile
            // colouring.
            Texture2D glyphTexture = Resources.Load<Texture2D>("Textures/Board/MovementTile");
            Texture2D tackleGlyphTexture = TackleFightGlyph();
            Material glyphMaterial = MaterialFactory.TexturedEmissiveTransparent(glyphTexture, Color.white, 1f);
            Material tackleGlyphMaterial = MaterialFactory.TexturedEmissiveTransparent(tackleGlyphTexture, Color.white, 1.35f);
            Material fillMaterial = MaterialFactory.UnlitTransparent(Color.white);
            Material sparkMaterial = MaterialFactory.TexturedAdditive(null, Color.white);

            // One tile per cell, so the pool can show every cell of the board at once.
            int tileCount = _config.Width * _config.Height;
            for (int i = 0; i < tileCount; i++)
            {
                GameObject tile = new GameObject("Highlight");
                tile.transform.SetParent(_highlightRoot, false);

                // A darker grounded fill carries risk/team colour without washing out the glyph.
                GameObject fill = CreateGroundDecal(tile.transform, "MovementFill", fillMaterial, 0.9f, 0.018f);
                GameObject decal = CreateGroundDecal(tile.transform, "MovementGlyph", glyphMaterial, 0.96f, 0.028f);
                GameObject tackleDecal = CreateGroundDecal(tile.transform, "TackleGlyph", tackleGlyphMaterial, 0.86f, 0.034f);
                ParticleSystem sparks = CreateMovementSparks(tile.transform, sparkMaterial);
                ChanceBillboard chance = CreateChanceLabel(tile.transform);
                var shimmer = tile.AddComponent<MovementTileShimmer>();
                shimmer.Initialize(
                    fill.GetComponent<Renderer>(),
                    decal.GetComponent<Renderer>(),
                    tackleDecal.GetComponent<Renderer>(),
                    sparks,
                    chance);
                // The name is set again after the children are built. The tile starts inactive and
                // waits for ShowReachable.
                tile.name = "Highlight";
                tile.SetActive(false);
                _highlightPool.Add(tile);
            }
        }

        /// <summary>
        /// Used both for highlight tiles and for the tackle marker. The system loops and plays on
        /// awake, so it starts each time its tile becomes active.
        /// </summary>
        private static ParticleSystem CreateMovementSparks(Transform parent, Material material)
        {
            // A few sparse, slow sparks keep every reachable cell visibly active.
            GameObject system = new GameObject("TacticalSparks");
            system.transform.SetParent(parent, false);
            system.transform.localPosition = new Vector3(0f, 0.045f, 0f);
            var particles = system.AddComponent<ParticleSystem>();
            var main = particles.main;
            main.loop = true;
            main.playOnAwake = true;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // With 2.2 particles per second and lives of 0.55 to 0.95 seconds, about two sparks
            // exist at a time. The cap of 8 is a limit that is rarely reached.
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.55f, 0.95f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.03f, 0.10f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.055f);
            // Cells are tightly packed, so each tile keeps only a handful of particles.
            main.maxParticles = 8;
            var emission = particles.emission;
            emission.rateOverTime = 2.2f;
            var shape = particles.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // Sparks start inside a 0.7 by 0.7 square, within the one-unit cell.
            shape.scale = new Vector3(0.70f, 0.01f, 0.70f);
            var renderer = system.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return particles;
        }

        private void BuildPassTargetPool()
        {
            // Loaded once for all 16 targets. Each target still gets its own material so
            // SetPassTargetColor can tint it alone.
            var tactical = Resources.Load<Texture2D>("Textures/Board/PassTargetGlyph");
            Transform poolRoot = new GameObject("PassTargets").transform;
            poolRoot.SetParent(transform, false);

            // One crisp, pulsing tactical reticle per pooled target.
            for (int i = 0; i < 16; i++)
            {
                GameObject go = new GameObject("PassTarget");
                go.transform.SetParent(poolRoot, false);

                GameObject glyph = RuntimePrimitive.CreateVisual(PrimitiveType.Quad);
                glyph.name = "TacticalGlyph";
                glyph.transform.SetParent(go.transform, false);
                glyph.transform.localPosition = new Vector3(0f, 0.025f, 0f);
                // Quad front normal is -Z; +90 X points it up.
                glyph.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                // The reticle occupies a full cell.
                glyph.transform.localScale = new Vector3(1.08f, 1.08f, 1f);
                Renderer renderer = glyph.GetComponent<Renderer>();
                Material material = MaterialFactory.TexturedEmissiveTransparent(
                    tactical, PassTargetGlyphColor, PassTargetGlow);
                renderer.sharedMaterial = material;
                // Materials are added in the same order as the targets, so index i matches
                // _passTargetPool[i].
                _passTargetMaterials.Add(material);
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;

                // Both pass and shot previews animate the actual gameplay cells.
                go.AddComponent<TacticalMarkerPulse>();
                // The chance label list is filled in the same loop, so label i belongs to target
                // i.
                _shotChanceLabels.Add(CreateChanceLabel(go.transform));
                go.name = "PassTarget";
                go.SetActive(false);
                _passTargetPool.Add(go);
            }
        }

        private void BuildGoalAimBars()
        {
            Transform aimBarRoot = new GameObject("GoalAimBars").transform;
            aimBarRoot.SetParent(transform, false);
            // Lane count is the config's goal width in cells, limited to the board height and at
            // least 1. These bars fill the pool; ShowGoalAimBars later places them with its own
            // spacing.
            int cols = Mathf.Max(1, Mathf.Min(_config.GoalWidthCells, _config.Height));
            // Equal lanes across the goal mouth.
            float stride = GoalMouthWidth / cols;
            float baseWidth = stride * 0.86f;
            // The hitbox spans the full goal height; the stacked boards fill most of it.
            const float frameHeight = GoalHeight;
            const float aimHeight = GoalHeight * 0.94f;
            // About 1.898 × 0.94 / 2.14, roughly 0.834 per plate, with a gap of about 0.117. The
            // stack starts about 0.057 above the ground, so both rows fit below the bar with equal
            // margin above and below.
            float plateHeight = aimHeight / (GoalAimRows + GoalAimGap);
            float plateGap = plateHeight * GoalAimGap;
            float fillMargin = plateGap * 0.5f;
            float stackStartY = (frameHeight - aimHeight) * 0.5f;
            Texture2D crosshair = CrosshairTexture();
            for (int i = 0; i < cols; i++)
            {
                GameObject bar = new GameObject("GoalAimBar");
                bar.transform.SetParent(aimBarRoot, false);
                var collider = bar.AddComponent<BoxCollider>();
                // A thin box 0.14 deep, the full goal height tall and one lane wide. Centred at
                // half the goal height, it spans from the ground to the crossbar.
                collider.size = new Vector3(0.14f, frameHeight, stride);
                collider.center = new Vector3(0f, GoalAimLabelHeight, 0f);
                var boards = new GoalAimBoard[GoalAimRows];
                for (int row = 0; row < GoalAimRows; row++)
                {
                    // Rows are counted from the bottom. Row 0 is centred near 0.474 and row 1 near
                    // 1.425.
                    float centreY = stackStartY + plateHeight * 0.5f + row * (plateHeight + plateGap);
                    // Every board gets its own three materials, so GoalAimBar can tint each board
                    // separately.
                    Material rim = MaterialFactory.UnlitTransparent(Color.white);
                    Material face = MaterialFactory.EmissiveTransparent(Color.white, 1.6f);
                    Material mark = MaterialFactory.TexturedEmissiveTransparent(
                        crosshair, Color.white, 1.4f);
                    // The crosshair is square, at 52% of the smaller of the plate's width and
                    // height.
                    float markSize = Mathf.Min(baseWidth, plateHeight) * 0.52f;
                    boards[row] = new GoalAimBoard
                    {
                        Centre = centreY,
                        Rim = CreateGoalAimQuad(bar.transform, "Rim", rim,
                                                baseWidth + fillMargin, plateHeight + fillMargin),
                        Face = CreateGoalAimQuad(bar.transform, "Face", face, baseWidth, plateHeight),
                        Mark = CreateGoalAimQuad(bar.transform, "Crosshair", mark,
                                                 markSize, markSize),
                        RimMaterial = rim,
                        FaceMaterial = face,
                        MarkMaterial = mark
                    };
                }
                ChanceBillboard chance = CreateChanceLabel(bar.transform, GoalAimLabelScale);
                // The label sits at the same height as the collider centre, the middle of the
                // goal.
                chance.transform.localPosition = new Vector3(0f, GoalAimLabelHeight, 0f);
                var aimBar = bar.AddComponent<GoalAimBar>();
                aimBar.Initialize(boards, chance);
                // Bars start hidden. ShowGoalAimBars places and shows them.
                bar.SetActive(false);
                _goalAimBars.Add(aimBar);
            }
        }

        /// <summary>
        /// Rifle-sight reticle: a ring, four arms with a central gap and a centre dot.
        /// </summary>
        private static Texture2D CrosshairTexture()
        {
            // Built once and shared. It is a 128×128 alpha mask in white, so any tint shows
            // through.
            if (_crosshairTexture != null) return _crosshairTexture;

            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.name = "GoalAimCrosshair";
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // u and v are pixel centres mapped to -0.5..0.5, so all the shapes below are
                    // measured from the image centre.
                    float u = (x + 0.5f) / size - 0.5f;
                    float v = (y + 0.5f) / size - 0.5f;
                    float radius = Mathf.Sqrt(u * u + v * v);
                    // The ring lies between radii 0.30 and 0.36 (about 8 pixels wide at 128). The
                    // arms are 0.07 wide and run from 0.10 to 0.46, leaving a gap around the
                    // centre dot of radius 0.045.
                    bool ring = radius >= 0.30f && radius <= 0.36f;
                    const float armInner = 0.10f, armOuter = 0.46f;
                    bool horizontal = Mathf.Abs(v) <= 0.035f &&
                                      Mathf.Abs(u) >= armInner &&
                                      Mathf.Abs(u) <= armOuter;
                    bool vertical = Mathf.Abs(u) <= 0.035f &&
                                    Mathf.Abs(v) >= armInner &&
                                    Mathf.Abs(v) <= armOuter;
                    bool centerDot = radius <= 0.045f;
                    byte alpha = (byte)((ring || horizontal || vertical || centerDot) ? 255 : 0);
                    pixels[y * size + x] = new Color32(255, 255, 255, alpha);
                }
            texture.SetPixels32(pixels);
            texture.Apply();
            _crosshairTexture = texture;
            return texture;
        }

        /// <summary>
        /// The quad stays in its own XY plane, so the aim bar's rotation decides which way it
        /// faces.
        /// </summary>
        private static Transform CreateGoalAimQuad(Transform parent, string name,
                                                   Material material,
                                                   float width, float height)
        {
            GameObject quad = RuntimePrimitive.CreateVisual(PrimitiveType.Quad);
            quad.name = name;
            quad.transform.SetParent(parent, false);
            quad.transform.localScale = new Vector3(width, height, 1f);
            Renderer renderer = quad.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return quad.transform;
        }

        private void HideGoalAimBars()
        {
            for (int i = 0; i < _goalAimBars.Count; i++)
            {
                // Only active bars are touched, so calling this on an already hidden set changes
                // nothing.
                if (_goalAimBars[i].gameObject.activeSelf) _goalAimBars[i].gameObject.SetActive(false);
            }
        }

        private void BuildPassLine()
        {
            _passLine = new GameObject("PassLine");
            _passLine.transform.SetParent(transform, false);
            // The name is set a second time, to the same value the constructor gave.
            _passLine.name = "PassLine";

            // The trail texture is loaded once and shared by the aura, filament and both orbit
            // materials. Each part still gets its own material instance.
            Texture2D VolumeTexture = Resources.Load<Texture2D>("Textures/VFX/ShotEnergyTrail");
            Material passAura = MaterialFactory.TexturedAdditive(VolumeTexture, Color.white);
            Material filament = MaterialFactory.TexturedAdditive(VolumeTexture, Color.white);
            Material arrow = MaterialFactory.TexturedAdditive(null, Color.white);
            Material helix = MaterialFactory.TexturedAdditive(VolumeTexture, Color.white);
            Material helixB = MaterialFactory.TexturedAdditive(VolumeTexture, Color.white);
            Material outerTube = MaterialFactory.TexturedAdditive(null, Color.white);
            Material innerTube = MaterialFactory.TexturedAdditive(null, Color.white);
            Material impact = MaterialFactory.TexturedAdditive(null, Color.white);

            _passPath = CreatePreviewLine(_passLine.transform, "EnergyAura", passAura, 0.13f);
            _passCore = CreatePreviewLine(_passLine.transform, "LightFilament", filament, 0.014f);
            _passPath.textureMode = LineTextureMode.Tile;
            _passCore.textureMode = LineTextureMode.Tile;
            // Width curves widen the line just after the start and taper it to almost nothing at
            // the receiver, so the line appears to fade into the target.
            _passPath.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.10f), new Keyframe(0.12f, 0.92f),
                new Keyframe(0.80f, 0.62f), new Keyframe(1f, 0.02f));
            _passCore.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.08f), new Keyframe(0.10f, 1f),
                new Keyframe(0.86f, 0.74f), new Keyframe(1f, 0.01f));
            _passArrow = CreatePreviewLine(_passLine.transform, "Arrow", arrow, 0.075f);
            _passArrow.widthMultiplier = 1f;
            _passArrow.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.28f), new Keyframe(0.72f, 0.18f), new Keyframe(1f, 0.025f));
            _passShadow = CreatePreviewLine(_passLine.transform, "GroundShadow",
                MaterialFactory.UnlitTransparent(new Color(0.12f, 0.08f, 0.02f, 0.30f)), 0.17f);
            // Only the end ring is enabled. The start ring is still positioned on every
            // ShowPassLine call but stays hidden.
            _passStartRing = CreatePreviewRing(_passLine.transform, "StartRing", passAura, 0.30f);
            _passEndRing = CreatePreviewRing(_passLine.transform, "EndRing", filament, 0.36f);
            _passStartRing.enabled = false;
            _passEndRing.enabled = true;
            _passHelixA = CreatePreviewLine(_passLine.transform, "OrbitA", helix, 0.027f);
            _passHelixB = CreatePreviewLine(_passLine.transform, "OrbitB", helixB, 0.020f);
            // Assignment is right to left, so both orbit lines get Tile mode.
            _passHelixA.textureMode = _passHelixB.textureMode = LineTextureMode.Tile;
            _passOuterTube = CreateShotTube(_passLine.transform, "EnergyVolume", outerTube);
            _passInnerTube = CreateShotTube(_passLine.transform, "EnergyCore", innerTube);

            GameObject orb = RuntimePrimitive.CreateVisual(PrimitiveType.Sphere);
            orb.name = "PassImpactOrb";
            orb.transform.SetParent(_passLine.transform, false);
            Renderer orbRenderer = orb.GetComponent<Renderer>();
            orbRenderer.sharedMaterial = impact;
            orbRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            orbRenderer.receiveShadows = false;
            _passImpactOrb = orb.transform;
            // The orb carries a point light. ShowPassLine moves it to the receiver cell, so the
            // light follows the pass end.
            _passImpactLight = orb.AddComponent<Light>();
            _passImpactLight.type = LightType.Point;
            _passImpactLight.range = 1.45f;
            _passImpactLight.intensity = 1.2f;
            _passPulse = _passLine.AddComponent<PassPreviewPulse>();
            // The pulse receives every preview part here. ShowPassLine later supplies only the
            // chance and the path points.
            _passPulse.Initialize(_passPath, _passCore, _passArrow, _passStartRing, _passEndRing,
                _passHelixA, _passHelixB, _passOuterTube, _passInnerTube, _passImpactOrb, _passImpactLight);
            // The pass line starts hidden; ShowPassLine activates it.
            _passLine.SetActive(false);

            // Shot line and tackle marker are built from here, so they exist only once BuildAsync
            // has reached its last stage.
            BuildShotLine();
            BuildTackleMarker();
        }

        private void BuildTackleMarker()
        {
            // A single marker object, moved by ShowTackleTarget. It is separate from the highlight
            // pool, so it can stay visible while highlights are cleared.
            _tackleMarker = new GameObject("TackleMarker");
            _tackleMarker.transform.SetParent(transform, false);
            Texture2D glyphTex = TackleFightGlyph();
            Material stencil = MaterialFactory.UnlitTransparent(Color.white);
            Material glyph = MaterialFactory.TexturedEmissiveTransparent(glyphTex, Color.white, 1.35f);
            Material sparks = MaterialFactory.TexturedAdditive(null, Color.white);
            GameObject fill = CreateGroundDecal(_tackleMarker.transform, "TackleFill", stencil, 0.86f, LineY);
            GameObject decal = CreateGroundDecal(_tackleMarker.transform, "TackleGlyph", glyph, 0.95f, 0.030f);
            ParticleSystem sparkFx = CreateMovementSparks(_tackleMarker.transform, sparks);
            _tackleMarkerShimmer = _tackleMarker.AddComponent<MovementTileShimmer>();
            ChanceBillboard chance = CreateChanceLabel(_tackleMarker.transform);
            // No movement glyph is given (the second argument is null). The tackle glyph goes in
            // the third argument, the same slot highlight tiles use for their tackle decal.
            _tackleMarkerShimmer.Initialize(fill.GetComponent<Renderer>(), null,
                decal.GetComponent<Renderer>(), sparkFx, chance);
            _tackleMarker.SetActive(false);
        }

        /// <summary>
        /// The label sits 0.17 above its parent. The scale factor enlarges both the text and the
        /// outline offset, and the whole label starts hidden.
        /// </summary>
        private static ChanceBillboard CreateChanceLabel(Transform parent, float scale = 1f)
        {
            GameObject label = new GameObject("ChanceLabel");
            label.transform.SetParent(parent, false);
            label.transform.localPosition = new Vector3(0f, 0.17f, 0f);
            // Four dark offset copies outline the value text, which is drawn after them.
            float offset = 0.019f * scale;
            // Diagonal offsets of ±0.019 × scale. All four copies are shifted 0.006 in local z,
            // apart from the value text.
            Vector3[] offsets =
            {
                new Vector3(offset, offset, 0.006f), new Vector3(-offset, offset, 0.006f),
                new Vector3(offset, -offset, 0.006f), new Vector3(-offset, -offset, 0.006f)
            };
            var outline = new TextMesh[offsets.Length];
            for (int i = 0; i < offsets.Length; i++)
            {
                TextMesh shadow = CreateChanceText(label.transform, "Outline", scale, 0);
                shadow.transform.localPosition = offsets[i];
                shadow.color = new Color(0.005f, 0.008f, 0.012f, 0.96f);
                outline[i] = shadow;
            }
            // The value text gets sorting order 1 and the outline copies get 0, so the value is
            // drawn over its outline.
            TextMesh text = CreateChanceText(label.transform, "Value", scale, 1);
            var chance = label.AddComponent<ChanceBillboard>();
            chance.Initialize(text, outline);
            label.SetActive(false);
            return chance;
        }

        /// <summary>
        /// Probes, lighting and shadows are turned off, so labels look the same wherever they stand
        /// on the pitch.
        /// </summary>
        private static TextMesh CreateChanceText(Transform parent, string name, float scale,
                                                 int sortingOrder)
        {
            GameObject textObject = new GameObject(name);
            textObject.transform.SetParent(parent, false);
            TextMesh text = textObject.AddComponent<TextMesh>();
            text.font = UiSupport.MonoFont;
            Renderer renderer = textObject.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = UiSupport.MonoFont.material;
            renderer.sortingOrder = sortingOrder;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            text.anchor = TextAnchor.MiddleCenter;
            text.alignment = TextAlignment.Center;
            text.fontSize = 64;
            // A large font size with a small character size gives sharp glyphs at a small world
            // size: 0.052 × scale units per character unit.
            text.characterSize = 0.052f * scale;
            text.fontStyle = FontStyle.Bold;
            text.richText = false;
            return text;
        }

        private void BuildShotLine()
        {
            // Components above 1 in these colours make an HDR orange-to-white gradient: glow,
            // outer and inner, from dimmest to brightest.
            _shotLine = new GameObject("ShotLine");
            _shotLine.transform.SetParent(transform, false);
            Texture2D energyTexture = Resources.Load<Texture2D>("Textures/VFX/ShotEnergyTrail");
            Material glow = MaterialFactory.TexturedAdditive(
                energyTexture, new Color(2.4f, 0.12f, 0.015f, 0.42f));
            Material outer = MaterialFactory.TexturedAdditive(
                energyTexture, new Color(2.8f, 0.82f, 0.08f, 0.62f));
            Material inner = MaterialFactory.TexturedAdditive(
                energyTexture, new Color(3.2f, 2.2f, 0.75f, 0.86f));
            Material outerTube = MaterialFactory.TexturedAdditive(
                null, new Color(2.4f, 0.12f, 0.015f, 0.30f));
            Material innerTube = MaterialFactory.TexturedAdditive(
                null, new Color(2.8f, 0.82f, 0.08f, 0.72f));
            Material coreTube = MaterialFactory.TexturedAdditive(
                null, new Color(3.2f, 2.2f, 0.75f, 0.72f));
            // Unlike the pass shadow, the shot shadow follows every sample of the path on the
            // ground, as set in ShowShotLine.
            _shotShadow = CreatePreviewLine(_shotLine.transform, "GroundShadow",
                MaterialFactory.UnlitTransparent(new Color(0.16f, 0.01f, 0f, 0.22f)), 0.16f);
            _shotGlow = CreatePreviewLine(_shotLine.transform, "VolumetricAura", glow, 0.18f);
            _shotCore = CreatePreviewLine(_shotLine.transform, "EnergyFilament", inner, 0.035f);
            _shotGlow.textureMode = LineTextureMode.Tile;
            _shotCore.textureMode = LineTextureMode.Tile;
            // The spear reuses the inner tube material. Its width curve peaks at 68% along and
            // narrows to a point at the target.
            _shotArrow = CreatePreviewLine(_shotLine.transform, "ImpactSpear", innerTube, 0.11f);
            _shotArrow.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.04f), new Keyframe(0.68f, 1f), new Keyframe(1f, 0.01f));
            // CreatePreviewRing fixes the width at 0.045; the next line widens this ring to 0.07.
            _shotImpactRing = CreatePreviewRing(_shotLine.transform, "ImpactRing", innerTube, 0.36f);
            _shotImpactRing.startWidth = _shotImpactRing.endWidth = 0.07f;
            _shotHelixA = CreatePreviewLine(_shotLine.transform, "OrbitA", outer, 0.024f);
            _shotHelixB = CreatePreviewLine(_shotLine.transform, "OrbitB", glow, 0.018f);
            _shotHelixA.textureMode = _shotHelixB.textureMode = LineTextureMode.Tile;
            _shotOuterTube = CreateShotTube(_shotLine.transform, "OuterEnergyVolume", outerTube);
            _shotInnerTube = CreateShotTube(_shotLine.transform, "InnerEnergyCore", coreTube);

            GameObject orb = RuntimePrimitive.CreateVisual(PrimitiveType.Sphere);
            orb.name = "ImpactOrb";
            orb.transform.SetParent(_shotLine.transform, false);
            Renderer orbRenderer = orb.GetComponent<Renderer>();
            orbRenderer.sharedMaterial = innerTube;
            orbRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            orbRenderer.receiveShadows = false;
            _shotImpactOrb = orb.transform;
            _shotImpactLight = orb.AddComponent<Light>();
            _shotImpactLight.type = LightType.Point;
            _shotImpactLight.color = new Color(1f, 0.24f, 0.025f);
            _shotImpactLight.range = 2.2f;
            _shotImpactLight.intensity = 2.4f;
            // The width curves are set after the orb is built. They are independent of it and only
            // need to be in place before the line is shown.
            _shotGlow.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.08f), new Keyframe(0.12f, 0.8f),
                new Keyframe(0.82f, 0.55f), new Keyframe(1f, 0.02f));
            _shotCore.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.05f), new Keyframe(0.10f, 1f),
                new Keyframe(0.86f, 0.72f), new Keyframe(1f, 0.01f));
            // The shot pulse receives the glow, core, arrow, ring, orb and light. The helix lines
            // and tubes are updated only by ShowShotLine.
            _shotPulse = _shotLine.AddComponent<ShotPreviewPulse>();
            _shotPulse.Initialize(_shotGlow, _shotCore, _shotArrow,
                _shotImpactRing, _shotImpactOrb, _shotImpactLight);
            _shotLine.SetActive(false);
        }

        /// <summary>
        /// Returns an empty filter. BuildTubeMesh creates the mesh on first use and rewrites the
        /// same mesh on later calls.
        /// </summary>
        private static MeshFilter CreateShotTube(Transform parent, string name, Material material)
        {
            GameObject tube = new GameObject(name);
            tube.transform.SetParent(parent, false);
            var filter = tube.AddComponent<MeshFilter>();
            Renderer renderer = tube.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return filter;
        }

        private void BuildSelectionMarker()
        {
            // An empty object with no renderer; ShowSelection and HideSelection only move it and
            // toggle it.
            _selectionMarker = new GameObject("SelectionMarker");
            _selectionMarker.transform.SetParent(transform, false);
            _selectionMarker.SetActive(false);
        }

        private void BuildBoardCursor()
        {
            // Four corner hooks made of ground decals, tinted in the acting team's colour.
            _boardCursor = new GameObject("BoardCursor");
            _boardCursor.transform.SetParent(transform, false);
            // The cursor starts in TeamA's colour, which is the left band colour chosen at build
            // time.
            _boardCursorMaterial = CreateCursorMaterial(Team.TeamA);
            _boardCursorTeam = Team.TeamA;
            Material cursorGlyph = _boardCursorMaterial;
            for (int i = 0; i < 4; i++)
            {
                // Bit 0 of i picks the x side and bit 1 the z side, so i = 0..3 covers (-,-),
                // (+,-), (-,+) and (+,+).
                float xSign = (i & 1) == 0 ? -1f : 1f;
                float zSign = (i & 2) == 0 ? -1f : 1f;
                // Each corner is an L made of two 0.30-long bars: one along x spanning 0.14 to
                // 0.44 and one along z over the same range. They meet at (±0.44, ±0.44), just
                // inside the cell edge.
                CreateCursorBar(cursorGlyph, $"Corner{i}_X", new Vector3(xSign * 0.29f, 0f, zSign * 0.44f), new Vector3(0.30f, 0.055f, 1f));
                CreateCursorBar(cursorGlyph, $"Corner{i}_Z", new Vector3(xSign * 0.44f, 0f, zSign * 0.29f), new Vector3(0.055f, 0.30f, 1f));
            }
            _boardCursor.AddComponent<BoardCursorPulse>();
            _boardCursor.SetActive(false);
        }

        private Material CreateCursorMaterial(Team team)
        {
            // Only TeamA gets the left band colour; every other value gets the right band colour.
            Color color = team == Team.TeamA ? _leftGoalBandColor : _rightGoalBandColor;
            color.a = 0.94f;
            // Each call creates a new material, so callers that replace it must destroy the old
            // one, as SetCursorTeam does.
            return MaterialFactory.EmissiveTransparent(color, 2.2f);
        }

        /// <summary>Tint the keyboard cursor to the colour of the team that is about to act.</summary>
        public void SetCursorTeam(Team team)
        {
            // A repeat call for the same team does nothing, which avoids creating and destroying a
            // material every frame.
            if (_boardCursor == null || _boardCursorTeam == team) return;
            Material previousMaterial = _boardCursorMaterial;
            _boardCursorMaterial = CreateCursorMaterial(team);
            _boardCursorTeam = team;
            // Every cursor renderer, including inactive ones, gets the new material before the old
            // one is destroyed, so no renderer is left pointing at a destroyed material.
            foreach (Renderer renderer in _boardCursor.GetComponentsInChildren<Renderer>(true))
                renderer.sharedMaterial = _boardCursorMaterial;
            if (previousMaterial != null) Destroy(previousMaterial);
        }

        private void CreateCursorBar(Material material, string name, Vector3 offset, Vector3 scale)
        {
            // The position and scale set by CreateGroundDecal are overwritten just after, so the
            // size argument of 1 has no lasting effect.
            GameObject corner = CreateGroundDecal(_boardCursor.transform, name, material, 1f, 0.026f);
            corner.name = name;
            corner.transform.localPosition = new Vector3(offset.x, 0.026f, offset.z);
            corner.transform.localScale = scale;
        }

        /// <summary>Snap the keyboard cursor above the board tile.</summary>
        public void ShowCursor(GridCoord coord)
        {
            // Before the build reaches BuildBoardCursor this returns without doing anything.
            if (_boardCursor == null) return;
            _boardCursor.transform.localPosition = GridToWorld(coord, 0f);
            if (!_boardCursor.activeSelf) _boardCursor.SetActive(true);
        }

        public void HideCursor()
        {
            if (_boardCursor != null && _boardCursor.activeSelf) _boardCursor.SetActive(false);
        }

        private void BuildMovementTrail()
        {
            // A soft path line plus alternating left and right boot prints.
            _movementTrail = new GameObject("CompletedMovementTrail");
            _movementTrail.transform.SetParent(transform, false);
            // Starts cyan. ShowMovementTrail recolours it to the moving team before each display.
            _movementTrailLineMaterial = MaterialFactory.EmissiveTransparent(new Color(0.18f, 0.72f, 1f, 0.20f), 1.15f);
            Texture2D footstep = Resources.Load<Texture2D>("Textures/VFX/FootballBootPrint");
            Color footColor = new Color(0.002f, 0.002f, 0.002f, 0.98f);
            _movementTrailLeftStepMaterial = MaterialFactory.TexturedMarkerTransparent(footstep, footColor);
            _movementTrailRightStepMaterial = MaterialFactory.TexturedMarkerTransparent(footstep, footColor);
            // The left and right print materials are separate instances, so the right one can be
            // mirrored without affecting the left.
            _movementTrailLeftStepMaterial.SetFloat("_AlphaPower", 0.30f);
            _movementTrailRightStepMaterial.SetFloat("_AlphaPower", 0.30f);
            // The right print mirrors the left one horizontally.
            _movementTrailRightStepMaterial.SetTextureScale("_MainTex", new Vector2(-1f, 1f));
            // A u scale of -1 with a u offset of 1 flips the texture horizontally while keeping it
            // in the 0..1 range, turning the left print into a right print.
            _movementTrailRightStepMaterial.SetTextureOffset("_MainTex", new Vector2(1f, 0f));

            _movementTrailLine = CreatePreviewLine(_movementTrail.transform, "SoftPath", _movementTrailLineMaterial, 0.032f);
            // The soft path is always a straight two-point line from start to end.
            _movementTrailLine.positionCount = 2;
            _movementTrailLine.numCapVertices = 4;
            _movementTrailLine.textureMode = LineTextureMode.Stretch;

            // Twenty-four pooled prints, alternating left/right.
            for (int i = 0; i < 24; i++)
            {
                GameObject step = CreateGroundDecal(_movementTrail.transform, $"Footstep_{i:00}",
                    (i & 1) == 0 ? _movementTrailLeftStepMaterial : _movementTrailRightStepMaterial,
                    1f, 0.038f);
                step.name = $"Footstep_{i:00}";
                step.transform.localScale = new Vector3(0.56f, 0.56f, 1f);
                step.SetActive(false);
                _movementTrailSteps.Add(step.transform);
            }

            _movementTrail.SetActive(false);
        }

        /// <summary>
        /// Shows a team-tinted path line and alternating footprints along a completed move.
        /// </summary>
        public void ShowMovementTrail(GridCoord from, GridCoord to, Team team)
        {
            // A zero-length move has no direction, and the division by distance below would give
            // NaN, so it hides the trail instead.
            if (_movementTrail == null || from == to) { HideMovementTrail(); return; }

            Color teamColor = team == Team.TeamA ? _leftGoalBandColor : _rightGoalBandColor;
            // The line keeps its alpha of 0.20, and its colour is multiplied by 1.15 through
            // ApplyMaterialColor.
            ApplyMaterialColor(_movementTrailLineMaterial, new Color(teamColor.r, teamColor.g, teamColor.b, 0.20f), 1.15f);

            Vector3 start = GridToWorld(from, 0.032f);
            Vector3 end = GridToWorld(to, 0.032f);
            Vector3 rawDirection = end - start;
            float distance = rawDirection.magnitude;
            Vector3 direction = rawDirection / distance;
            Vector3 side = Vector3.Cross(Vector3.up, direction).normalized;
            // Each end is trimmed by 18% of the distance, at most 0.22. For a one-cell move, 0.18
            // is cut from each end so the line does not sit under the players.
            Vector3 lineStart = start + direction * Mathf.Min(0.22f, distance * 0.18f);
            Vector3 lineEnd = end - direction * Mathf.Min(0.22f, distance * 0.18f);
            _movementTrailLine.SetPosition(0, lineStart);
            _movementTrailLine.SetPosition(1, lineEnd);

            // About one print per 0.42 units, at least 2 and at most 24. A 3-unit move shows
            // floor(7.14) = 7 prints.
            int shown = Mathf.Clamp(Mathf.FloorToInt(distance / 0.42f), 2, _movementTrailSteps.Count);
            for (int i = 0; i < _movementTrailSteps.Count; i++)
            {
                Transform step = _movementTrailSteps[i];
                bool visible = i < shown;
                step.gameObject.SetActive(visible);
                if (!visible) continue;
                // Prints are spread between the ends. With 7 prints, t runs from 0.65/7.3 ≈ 0.089
                // to 6.65/7.3 ≈ 0.911, so none lies exactly on a cell centre.
                float t = (i + 0.65f) / (shown + 0.30f);
                bool leftFoot = (i & 1) == 0;
                // Left prints sit 0.11 to one side of the path and right prints 0.11 to the other.
                float sideOffset = leftFoot ? -0.11f : 0.11f;
                step.localPosition = Vector3.Lerp(start, end, t) + side * sideOffset;
                Vector3 outward = Quaternion.AngleAxis(leftFoot ? -7f : 7f, Vector3.up) * direction;
                // Forward is straight down, so the quad's front faces upward. The up hint turns
                // the print along the travel direction, angled 7 degrees outward.
                step.localRotation = Quaternion.LookRotation(Vector3.down, outward);
                step.localScale = new Vector3(0.56f, 0.56f, 1f);
            }
            _movementTrail.SetActive(true);
        }

        public void HideMovementTrail()
        {
            if (_movementTrail != null) _movementTrail.SetActive(false);
        }

        /// <summary>
        /// Clears every transient tactical preview before a different kickoff state arrives. A
        /// minigame can be interrupted or replaced while its own coroutine is still yielding, so
        /// the predecessor cannot be trusted to tear down its ordinary path/arc controls.
        /// </summary>
        public void ResetForPreparedMatch()
        {
            // This only stops coroutines started on this component. Those started on other
            // behaviours keep running.
            StopAllCoroutines();
            ClearHighlights();
            ClearPassTargets();
            HideSelection();
            HideCursor();
            HideMovementTrail();
            HidePassLine();
            HideShotLine();
            HideTackleTarget();
            ResetGoalNetAnimation();
            // Net colliders off, which also turns the aim bar hitboxes back on.
            SetNetPhysicsActive(false);

            // Remove tackle marks left over from the previous match.
            if (_tackleScarRoot != null)
            {
                // All scar and splash decals are destroyed. The materials stay in their lists for
                // the next match.
                for (int i = _tackleScarRoot.childCount - 1; i >= 0; i--)
                    Destroy(_tackleScarRoot.GetChild(i).gameObject);
            }
            // The counter is reset so new scars start again at the lowest layer height and with
            // names numbered from 000.
            _tackleScarCount = 0;
            _lastTackleScarMaterial = null;
            _lastRearTackleKetchupMaterial = null;
        }

        private void BuildTackleScars()
        {
            _tackleScarRoot = new GameObject("PersistentTackleScars").transform;
            _tackleScarRoot.SetParent(transform, false);
            // Every texture in the TackleScars folder becomes one material.
            Texture2D[] scars = Resources.LoadAll<Texture2D>("Textures/VFX/TackleScars");
            foreach (Texture2D scar in scars)
            {
                if (scar == null) continue;
                var material = MaterialFactory.TexturedMarkerTransparent(scar,
                    new Color(0.84f, 0.84f, 0.84f, 0.88f));
                material.SetFloat("_AlphaPower", 0.72f);
                // The "KetchupExtra" check comes first because those names also contain "Ketchup"
                // and would otherwise land in the ball-winning list.
                if (scar.name.Contains("KetchupExtra")) _rearTackleKetchupMaterials.Add(material);
                else if (scar.name.Contains("Ketchup")) _tackleWinScarMaterials.Add(material);
                else _tackleScarMaterials.Add(material);
            }
        }

        /// <summary>
        /// Adds a persistent tackle mark in front of the tackler, facing the carrier. Marks remain
        /// until ResetForPreparedMatch clears them.
        /// </summary>
        public void AddTackleScar(GridCoord tackler, GridCoord carrier,
                                  TackleApproach approach, bool carrierLostBall)
        {
            // Nothing is drawn for TackleApproach.None, or before BuildTackleScars has run.
            if (approach == TackleApproach.None || _tackleScarRoot == null) return;
            // Ball-winning tackles use the "Ketchup" set when it has entries; otherwise, and for
            // failed tackles, the plain set is used. The choice avoids repeating the previous
            // material.
            Material material = ChooseDifferentMaterial(
                carrierLostBall && _tackleWinScarMaterials.Count > 0
                    ? _tackleWinScarMaterials : _tackleScarMaterials,
                ref _lastTackleScarMaterial);
            if (material == null) return;

            // Each new mark sits a hair above the previous one to avoid z-fighting.
            const float baseScarY = 0.036f;
            // Each decal is 0.00002 higher than the previous one, up to 100 steps, so layers top
            // out at 0.038. Later scars overlap earlier ones without flicker.
            float depthLayer = baseScarY + Mathf.Min(_tackleScarCount, 100) * 0.00002f;
            Vector3 target = GridToWorld(tackler, depthLayer);
            Vector3 forward = GridToWorld(carrier, depthLayer) - target;
            forward.y = 0f;
            // Tackler and carrier on the same cell give no direction, so no mark is made.
            if (forward.sqrMagnitude < 0.001f) return;
            forward.Normalize();
            // Failed tackles get a slight random angle; ball-winning tackles stay aligned.
            Vector3 angled = Quaternion.AngleAxis(
                carrierLostBall ? 0f : Random.Range(-7f, 7f), Vector3.up) * forward;
            Vector3 side = Vector3.Cross(Vector3.up, angled).normalized;
            // Behind tackles get the widest mark (1.2), side tackles 1.1, and front tackles and
            // any other value 1.0.
            float scale = approach == TackleApproach.Front ? 1.0f :
                          approach == TackleApproach.Side ? 1.1f :
                          approach == TackleApproach.Behind ? 1.2f : 1.0f;
            float visibleWidth = scale;
            float visibleLength = Random.Range(0.58f, 0.72f);
            GameObject scar = CreateGroundDecal(_tackleScarRoot,
                $"TackleScar_{_tackleScarCount++:000}", material, 1f, depthLayer);

            // The mark sits 0.30 from the tackler's cell centre toward the carrier. Its upward
            // texture axis is aligned with -side, across the line of contact.
            scar.transform.localPosition = target + forward * 0.30f;
            scar.transform.localRotation = Quaternion.LookRotation(Vector3.down, -side);
            scar.transform.localScale = new Vector3(visibleWidth, visibleLength, 1f);

            // A successful tackle from behind adds an extra splash further along the contact line.
            if (carrierLostBall && approach == TackleApproach.Behind &&
                _rearTackleKetchupMaterials.Count > 0)
            {
                Material extra = ChooseDifferentMaterial(_rearTackleKetchupMaterials,
                    ref _lastRearTackleKetchupMaterial);
                // The splash sits one layer step above its scar and 0.72 along the contact line,
                // with up to 0.06 of random sideways offset. Its name takes the next counter
                // value, so the counter grows by two here.
                float extraY = depthLayer + 0.00002f;
                GameObject bloodExtra = CreateGroundDecal(_tackleScarRoot,
                    $"TackleKetchupExtra_{_tackleScarCount++:000}", extra, 1f, extraY);
                Vector3 upper = target + forward * 0.72f +
                                side * Random.Range(-0.06f, 0.06f);
                upper.y = extraY;
                bloodExtra.transform.localPosition = upper;
                bloodExtra.transform.localRotation = scar.transform.localRotation;
                bloodExtra.transform.localScale = new Vector3(1.08f, 0.62f, 1f);
            }
        }

        /// <summary>
        /// When the previous pick is in the list and the list has more than one entry, the draw
        /// leaves out the previous index. With 4 materials and previous index 1, Range(0, 3) gives
        /// 0, 1 or 2, and 1 or 2 move up by one, so the result is 0, 2 or 3.
        /// </summary>
        private static Material ChooseDifferentMaterial(
            List<Material> materials, ref Material previous)
        {
            if (materials == null || materials.Count == 0) return null;
            int previousIndex = materials.IndexOf(previous);
            int selected;
            if (materials.Count > 1 && previousIndex >= 0)
            {
                selected = Random.Range(0, materials.Count - 1);
                if (selected >= previousIndex) selected++;
            }
            else selected = Random.Range(0, materials.Count);
            // The choice is written back through ref, so the caller's memory of the last pick is
            // updated.
            previous = materials[selected];
            return previous;
        }

        private static void ApplyMaterialColor(Material material, Color color, float intensity)
        {
            if (material == null) return;
            // The RGB values are multiplied by the intensity, but the requested alpha is kept.
            Color hue = color * intensity;
            hue.a = color.a;
            // Both properties are set when both exist, unlike the band recolouring, which sets
            // only the first one found.
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", hue);
            if (material.HasProperty("_Color")) material.SetColor("_Color", hue);
        }

        /// <summary>Highlight the given cells with tiles indicating movement.</summary>
        public void ShowReachable(System.Collections.Generic.IEnumerable<GridCoord> cells,
                                  GridCoord? looseBall = null,
                                  System.Collections.Generic.IReadOnlyDictionary<GridCoord, double>
                                      tackleSetupChances = null)
        {
            // The public overloads pass opponentPreview as false or true. The opponent form also
            // drops the loose-ball and tackle chance data.
            ShowReachable(cells, looseBall, tackleSetupChances, false);
        }

        public void ShowOpponentReachable(System.Collections.Generic.IEnumerable<GridCoord> cells)
        {
            ShowReachable(cells, null, null, true);
        }

        private void ShowReachable(System.Collections.Generic.IEnumerable<GridCoord> cells,
                                  GridCoord? looseBall,
                                  System.Collections.Generic.IReadOnlyDictionary<GridCoord, double>
                                      tackleSetupChances,
                                  bool opponentPreview)
        {
            // Every call starts from a cleared pool, so cells from an earlier call never linger.
            ClearHighlights();
            if (_gridRoot != null) _gridRoot.gameObject.SetActive(false);

            // The range of tackle chances is used to turn each chance into a relative 0..1 value.
            double worst = double.PositiveInfinity, best = double.NegativeInfinity;
            if (tackleSetupChances != null)
                foreach (double chance in tackleSetupChances.Values)
                {
                    worst = System.Math.Min(worst, chance);
                    best = System.Math.Max(best, chance);
                }

            int i = 0;
            foreach (var coord in cells)
            {
                if (i >= _highlightPool.Count) break;
                GameObject tile = _highlightPool[i++];
                tile.transform.localPosition = GridToWorld(coord, 0.015f);
                double chanceValue = 0;
                bool hasChance = tackleSetupChances != null &&
                    tackleSetupChances.TryGetValue(coord, out chanceValue);
                // Kind priority: the opponent preview overrides everything, then the loose-ball
                // cell, then any cell with a tackle chance, otherwise a plain move tile.
                var kind = opponentPreview
                    ? MovementHighlightKind.Opponent
                    : looseBall.HasValue && coord == looseBall.Value
                        ? MovementHighlightKind.LooseBall
                        : hasChance
                            ? MovementHighlightKind.Tackle : MovementHighlightKind.Move;
                float relative = 0.5f;
                // When all chances are equal, or only one exists, the relative value stays 0.5.
                // With chances 0.2, 0.5 and 0.8, the 0.5 cell gets 0.5 and the 0.8 cell gets 1.
                if (hasChance && best - worst > 0.0001)
                    relative = Mathf.InverseLerp((float)worst, (float)best, (float)chanceValue);
                tile.GetComponent<MovementTileShimmer>().Configure(kind,
                    hasChance ? relative : (float?)null,
                    hasChance ? (float?)chanceValue : null);
                tile.SetActive(true);
            }
        }

        /// <summary>
        /// Only active tiles are turned off. The grid is turned off as well, so clearing leaves the
        /// board in the same state ShowReachable starts from.
        /// </summary>
        public void ClearHighlights()
        {
            foreach (var go in _highlightPool)
                if (go.activeSelf) go.SetActive(false);
            if (_gridRoot != null) _gridRoot.gameObject.SetActive(false);
        }

        public void ShowSelection(GridCoord coord)
        {
            // This uses _selectionMarker without a null check, so it must not be called before
            // BuildSelectionMarker has run.
            _selectionMarker.transform.localPosition = GridToWorld(coord, 0.012f);
            _selectionMarker.SetActive(true);
        }

        public void HideSelection()
        {
            _selectionMarker.SetActive(false);
        }

        // ---------------- Pass target preview ----------------

        public void ShowPassTargets(System.Collections.Generic.IEnumerable<GridCoord> cells)
        {
            // Clearing first also hides any shot aim bars, so a pass preview never shows aim bars
            // left over from a shot.
            ClearPassTargets();
            int i = 0;
            foreach (var coord in cells)
            {
                if (i >= _passTargetPool.Count) break;
                int slot = i++;
                GameObject tile = _passTargetPool[slot];
                var glyph = tile.transform.Find("TacticalGlyph");
                // The glyph is reset to full cell size because ShowShotTargets shrinks it to 0.68.
                if (glyph != null) glyph.localScale = new Vector3(1.08f, 1.08f, 1f);
                tile.transform.localPosition = GridToWorld(coord, LineY);
                tile.SetActive(true);
                // The default orange tint is restored, replacing any threshold colour an earlier
                // shot preview left on this slot.
                SetPassTargetColor(slot, PassTargetGlyphColor);
                if (slot < _shotChanceLabels.Count && _shotChanceLabels[slot] != null)
                    _shotChanceLabels[slot].gameObject.SetActive(false);
            }
        }

        public void ShowShotTargets(System.Collections.Generic.IEnumerable<GridCoord> cells,
                                    System.Collections.Generic.IReadOnlyDictionary<GridCoord, double>
                                        goalChances = null, bool groundMarkers = true)
        {
            ClearPassTargets();
            // The best value starts at 0, so only positive chances raise it, and the ratios below
            // stay between 0 and 1 for non-negative input.
            double best = 0.0;
            if (goalChances != null)
                foreach (double value in goalChances.Values) best = System.Math.Max(best, value);
            // The goal aim bars carry the labels only when no ground markers are shown.
            ShowGoalAimBars(cells, goalChances, best, !groundMarkers);
            if (!groundMarkers) return;
            int slot = 0;
            foreach (var coord in cells)
            {
                if (slot >= _passTargetPool.Count) break;
                int index = slot++;
                GameObject tile = _passTargetPool[index];
                var glyph = tile.transform.Find("TacticalGlyph");
                if (glyph != null) glyph.localScale = new Vector3(0.68f, 0.68f, 1f);
                tile.transform.localPosition = GridToWorld(coord, LineY);
                tile.SetActive(true);
                var chance = index < _shotChanceLabels.Count ? _shotChanceLabels[index] : null;
                if (chance == null) continue;
                chance.transform.localPosition =
                    new Vector3(0f, 0.62f, 0f);
                bool hasChance = goalChances != null && goalChances.TryGetValue(coord, out double value);
                chance.gameObject.SetActive(hasChance);
                if (hasChance)
                {
                    value = goalChances[coord];
                    // The colour comes from the chance relative to the best lane. With best 0.4, a
                    // cell at 0.2 gets 0.5, which blends orange toward yellow. A cell without a
                    // chance keeps the tint it already had.
                    Color thresholdColor = GoalAimColor(best > 0.0001
                        ? (float)(value / best) : 0.5f);
                    SetPassTargetColor(index, thresholdColor);
                    chance.SetChance((float)value);
                }
            }
        }

        private void ShowGoalAimBars(System.Collections.Generic.IEnumerable<GridCoord> cells,
                                     System.Collections.Generic.IReadOnlyDictionary<GridCoord, double>
                                         goalChances,
                                     double best, bool labels)
        {
            HideGoalAimBars();
            // The sequence is copied to a list, so it is enumerated once here and can be indexed
            // and counted.
            var cellList = new System.Collections.Generic.List<GridCoord>(cells);
            if (cellList.Count == 0) return;

            // Bars are spaced by the number of cells given, not the pool size. Three cells split
            // the mouth into lanes of about 1.898 each.
            float stride = GoalMouthWidth / cellList.Count;
            float centerZ = _config.Height / 2f;
            // Target cells in column 0 belong to the left goal (x = 0), all others to the right
            // goal (x = width). Each bar stands just in front of its goal line.
            bool leftGoal = cellList[0].X == 0;
            // Direction pointing from the goal line into the field.
            float outward = leftGoal ? 1f : -1f;
            // Bars stand 0.05 in front of the goal line, on the pitch side.
            float barX = (leftGoal ? 0f : _config.Width) + outward * 0.05f;
            // The loop stops at the shorter of the cell list and the bar pool, so extra cells get
            // no bar.
            for (int i = 0; i < cellList.Count && i < _goalAimBars.Count; i++)
            {
                GridCoord coord = cellList[i];
                GoalAimBar bar = _goalAimBars[i];
                // Bars are centred on the goal. For three cells the offsets are -1, 0 and +1
                // stride from the centre.
                float z = centerZ + (i - (cellList.Count - 1) / 2f) * stride;
                bar.Place(coord, new Vector3(barX, 0f, z), outward);
                // A cell without a chance entry is placed but given no colour or label.
                if (goalChances != null && goalChances.TryGetValue(coord, out double chance))
                {
                    float relative = best > 0.0001 ? (float)(chance / best) : 0.5f;
                    bar.SetChance((float)chance,
                        GoalAimColor(relative),
                        labels);
                }
            }
        }

        /// <summary>Highlight one exact goal lane only after a shot has been chosen.</summary>
        public void SetShotTargetSelection(GridCoord? cell)
        {
            // Only active bars are updated. A null cell unselects them all.
            for (int i = 0; i < _goalAimBars.Count; i++)
            {
                if (!_goalAimBars[i].gameObject.activeSelf) continue;
                _goalAimBars[i].SetSelected(cell.HasValue && _goalAimBars[i].Cell.Equals(cell.Value));
            }
        }

        private void SetPassTargetColor(int slot, Color color)
        {
            // A slot beyond the material list, or a destroyed material, is ignored.
            if (slot >= _passTargetMaterials.Count) return;
            Material material = _passTargetMaterials[slot];
            if (material == null) return;
            // Keep the glyph's fixed alpha; only the emissive tint changes.
            Color hue = color * PassTargetGlow;
            hue.a = PassTargetGlyphColor.a;
            if (material.HasProperty("_BaseColor"))
                material.SetColor("_BaseColor", hue);
            if (material.HasProperty("_Color"))
                material.SetColor("_Color", hue);
        }

        public void ClearPassTargets()
        {
            // Aim bars are hidden along with the ground targets, so one call clears both kinds of
            // shot preview.
            HideGoalAimBars();
            foreach (var go in _passTargetPool)
                if (go.activeSelf) go.SetActive(false);
        }

        // ---------------- Pass and shot path preview ----------------

        /// <summary>
        /// Draws an arced pass path with helix orbits, a target ring and a receiver-directed
        /// arrowhead, following the same curve BallView uses for the pass.
        /// </summary>
        public void ShowPassLine(GridCoord from, GridCoord to, float chance,
                                 float curveDirection = 0f, float curveAmount = 0f,
                                 float arcScale = 1f)
        {
            // The line is drawn 0.14 above the ground. BallView.EvaluatePassPosition gives the
            // flat curve, and a sine lift is added on top.
            Vector3 a = GridToWorld(from, 0.14f), b = GridToWorld(to, 0.14f);
            float distance = Vector3.Distance(a, b);
            bool longPass = distance > 4f;
            // At least 20 samples, or 4 per unit. An 8-unit pass uses 32.
            int samples = Mathf.Max(20, Mathf.CeilToInt(distance * 4f));
            // Passes over 4 units arc from 1.05 to 1.85 across 4 to 12 units, so an 8-unit pass
            // peaks at 1.45. Shorter passes arc from 0.10 to 0.28 across 1 to 4 units, so 2 units
            // gives about 0.16. Both are multiplied by arcScale.
            float arcHeight = (longPass
                ? Mathf.Lerp(1.05f, 1.85f, Mathf.InverseLerp(4f, 12f, distance))
                : Mathf.Lerp(0.10f, 0.28f, Mathf.InverseLerp(1f, 4f, distance))) * arcScale;
            _passPath.positionCount = samples;
            _passCore.positionCount = samples;
            _passHelixA.positionCount = samples;
            _passHelixB.positionCount = samples;
            var points = new Vector3[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)(samples - 1);
                Vector3 flatPoint = BallView.EvaluatePassPosition(a, b, t, curveDirection, curveAmount);
                // The lift is zero at both ends and largest at the midpoint, so the arc starts and
                // ends at the height of the flat points.
                Vector3 point = flatPoint; point.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
                points[i] = point;
                _passPath.SetPosition(i, point);
                _passCore.SetPosition(i, point + Vector3.up * 0.006f);
                // Direction comes from the flat curve's next sample, except at the last sample,
                // which has no next one and uses the previous lifted point.
                Vector3 dir = i == samples - 1 ? (points[i] - points[i - 1]).normalized
                    : (BallView.EvaluatePassPosition(a, b, (i + 1f) / (samples - 1), curveDirection, curveAmount) - flatPoint).normalized;
                Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
                // Six times pi over the path gives three full turns. The radius follows the same
                // sine envelope, so the orbits close in at both ends.
                float phase = t * Mathf.PI * 6f;
                float radius = Mathf.Sin(t * Mathf.PI) * 0.06f;
                Vector3 offset = side * Mathf.Cos(phase) * radius +
                    Vector3.up * Mathf.Sin(phase) * radius;
                _passHelixA.SetPosition(i, point + offset);
                // Orbit B runs opposite orbit A at 70% of its radius.
                _passHelixB.SetPosition(i, point - offset * 0.7f);
            }
            // Tubes use the same lifted points as the lines, so all layers follow one curve.
            BuildTubeMesh(_passOuterTube, points, 0.045f, 7);
            BuildTubeMesh(_passInnerTube, points, 0.010f, 6);
            _passShadow.positionCount = 2;
            // The shadow is a straight two-point line at 0.065, not the curved path.
            _passShadow.SetPosition(0, new Vector3(a.x, 0.065f, a.z));
            _passShadow.SetPosition(1, new Vector3(b.x, 0.065f, b.z));
            PositionPreviewRing(_passStartRing, a, 0.31f);
            PositionPreviewRing(_passEndRing, b, 0.38f);

            // The arrow is read back from the path's last segment, so its 0.34-long head points
            // along the final travel direction.
            Vector3 arrowTip = _passPath.GetPosition(samples - 1);
            Vector3 travelDir = (arrowTip - _passPath.GetPosition(samples - 2)).normalized;
            Vector3 arrowBase = arrowTip - travelDir * 0.34f;
            _passArrow.positionCount = 2;
            _passArrow.SetPosition(0, arrowBase);
            _passArrow.SetPosition(1, arrowTip);
            _passImpactOrb.localPosition = b;
            _passPulse.SetChance(chance);
            _passPulse.SetPath(points);
            _passLine.SetActive(true);
        }

        public void HidePassLine()
        {
            _passLine.SetActive(false);
        }

        /// <summary>
        /// Inset for BallView's lane bounds, applied on all four sides in BuildAsync.
        /// </summary>
        public const float ShotLaneMargin = 0.35f;

        public Vector3 ShotTargetWorld(GridCoord target, bool upperCorner, bool insideNet = false)
        {
            // Upper-corner shots aim near the bar, at about 1.538; all others aim at 0.46. As
            // elsewhere, X == 0 picks the left goal and any other value the right.
            Vector3 point = GridToWorld(target, upperCorner ? GoalHeight - UpperCornerFrameClearance : 0.46f);
            bool left = target.X == 0;
            point.x = left ? 0f : _config.Width;
            if (upperCorner)
            {
                float centerZ = _config.Height / 2f;
                // The target row decides which post: rows below the centre go to the lower-z post,
                // and all other rows to the upper-z post.
                float direction = target.Y < centerZ ? -1f : 1f;
                // Just inside the post on the target's side.
                point.z = centerZ + direction * 2.4866667f;
            }
            else
            {
                // Non-corner shots are clamped so they stay 0.55 inside the posts.
                ClampDirectShotInsideFrame(ref point);
            }
            if (insideNet)
            {
                const float behindGoalLine = 0.18f;
                // Past the goal line by 0.18 on either side.
                point.x += left ? -behindGoalLine : behindGoalLine;
            }
            return point;
        }

        public Vector3 LobTargetWorld(GridCoord target, bool insideNet = false)
        {
            // Lobs aim low at 0.16 and use the same lateral clamp as direct shots. The lob's
            // height comes from the arc in ShowShotLine.
            Vector3 point = GridToWorld(target, 0.16f);
            bool left = target.X == 0;
            point.x = left ? 0f : _config.Width;
            ClampDirectShotInsideFrame(ref point);
            if (insideNet)
            {
                const float behindGoalLine = 0.18f;
                point.x += left ? -behindGoalLine : behindGoalLine;
            }
            return point;
        }

        /// <summary>
        /// Checks height and width only, not depth. The whole ball, with a 0.16 margin, must fit
        /// between ground and bar and between the posts: y from 0.16 to about 1.738, and z within
        /// about 2.687 of the centre.
        /// </summary>
        public bool IsBallInsideGoalMouth(Vector3 ballCenter)
        {
            float postOffset = GoalMouthWidth / 2f;
            float goalCenterZ = _config.Height / 2f;
            const float overlapMargin = 0.16f;
            return ballCenter.y - overlapMargin >= 0f &&
                   ballCenter.y + overlapMargin <= GoalHeight &&
                   ballCenter.z - overlapMargin >= goalCenterZ - postOffset &&
                   ballCenter.z + overlapMargin <= goalCenterZ + postOffset;
        }

        /// <summary>
        /// Keeps z within about 2.297 either side of the centre. Height and x are not changed.
        /// </summary>
        private void ClampDirectShotInsideFrame(ref Vector3 target)
        {
            float centerZ = _config.Height / 2f;
            float maxLateral = (GoalMouthWidth * 0.5f) - DirectShotFrameClearance;
            target.z = Mathf.Clamp(target.z, centerZ - maxLateral, centerZ + maxLateral);
        }

        /// <summary>
        /// Draws the shot preview along the curved shot path to the target point, with helix
        /// orbits, a ground shadow and a ring on the goal plane. High lobs arc much higher.
        /// </summary>
        public void ShowShotLine(GridCoord from, Vector3 end,
                                 float curveDirection = 0f, float curveAmount = 0f,
                                 bool highLob = false)
        {
            // The line starts 0.22 above the shooter's cell. The end point is used exactly as
            // given, so callers pass a point from ShotTargetWorld or LobTargetWorld.
            Vector3 a = GridToWorld(from, 0.22f);
            float distance = Vector3.Distance(a, end);
            const int samples = 28;
            var points = new Vector3[samples];
            _shotGlow.positionCount = samples; _shotCore.positionCount = samples;
            _shotHelixA.positionCount = samples; _shotHelixB.positionCount = samples;
            // A high lob lifts 3.6 at the midpoint. Other shots lift from 0.38 to 0.72 across 3 to
            // 12 units, so a 7.5-unit shot peaks at 0.55.
            float lift = highLob ? 3.6f
                : Mathf.Lerp(0.38f, 0.72f, Mathf.InverseLerp(3f, 12f, distance));
            for (int i = 0; i < samples; i++)
            {
                // t = i / 27 runs from 0 to 1 over the 28 samples.
                float t = i / 27f;
                points[i] = BallView.EvaluateShotPosition(a, end, t, curveDirection, curveAmount);
                points[i].y += Mathf.Sin(t * Mathf.PI) * lift;
                _shotGlow.SetPosition(i, points[i]);
                _shotCore.SetPosition(i, points[i] + Vector3.up * 0.008f);
                // The tangent uses the previous lifted point, except at the first sample, which
                // uses the flat curve's next sample.
                Vector3 tangent = i > 0 ? (points[i] - points[i - 1]).normalized
                    : (BallView.EvaluateShotPosition(a, end, 1f / 27f, curveDirection, curveAmount) - a).normalized;
                Vector3 side = Vector3.Cross(Vector3.up, tangent).normalized;
                // Seven times pi gives three and a half turns, with a largest radius of 0.075.
                float phase = t * Mathf.PI * 7f;
                float radius = Mathf.Sin(t * Mathf.PI) * 0.075f;
                Vector3 offset = side * Mathf.Cos(phase) * radius +
                    Vector3.up * Mathf.Sin(phase) * radius;
                _shotHelixA.SetPosition(i, points[i] + offset);
                _shotHelixB.SetPosition(i, points[i] - offset * 0.72f);
            }
            // The outer tube is about three times wider than the inner one, 0.105 against 0.032,
            // with more sides.
            BuildTubeMesh(_shotOuterTube, points, 0.105f, 8);
            BuildTubeMesh(_shotInnerTube, points, 0.032f, 7);
            _shotShadow.positionCount = samples;
            for (int i = 0; i < samples; i++)
                _shotShadow.SetPosition(i, new Vector3(points[i].x, 0.052f, points[i].z));

            Vector3 arrowTip = end;
            // The spear is 0.72 long along the final segment, raised 0.012 at both ends.
            Vector3 travelDir = (points[samples - 1] - points[samples - 2]).normalized;
            Vector3 arrowBase = arrowTip - travelDir * 0.72f + Vector3.up * 0.012f;
            _shotArrow.positionCount = 2;
            _shotArrow.SetPosition(0, arrowBase);
            _shotArrow.SetPosition(1, arrowTip + Vector3.up * 0.012f);
            // The ring lies on the goal plane, just past the end point in x, with radius 0.22.
            PositionGoalRing(_shotImpactRing, end, 0.22f);
            _shotImpactOrb.localPosition = end;
            _shotPulse.SetPath(points);
            _shotLine.SetActive(true);
        }

        public void HideShotLine()
        {
            _shotLine.SetActive(false);
        }

        /// <summary>
        /// Needs at least two points, since the last ring reads points[i - 1]. Pass previews use at
        /// least 20 and shot previews 28. Vertices number points × sides; 28 points with 8 sides
        /// give 224 vertices and 27 × 8 × 6 = 1296 triangle indices.
        /// </summary>
        private static void BuildTubeMesh(MeshFilter filter, Vector3[] points,
                                          float radius, int sides)
        {
            int rings = points.Length;
            var vertices = new Vector3[rings * sides];
            var uvs = new Vector2[vertices.Length];
            var colors = new Color[vertices.Length];
            var triangles = new int[(rings - 1) * sides * 6];
            for (int i = 0; i < rings; i++)
            {
                Vector3 direction = i == rings - 1
                    ? (points[i] - points[i - 1]).normalized
                    : (points[i + 1] - points[i]).normalized;
                // A direction close to vertical gives a near-zero cross product with up. The
                // fallback to Vector3.right keeps the ring frame defined.
                Vector3 side = Vector3.Cross(direction, Vector3.up).normalized;
                if (side.sqrMagnitude < 0.01f) side = Vector3.right;
                Vector3 up = Vector3.Cross(side, direction).normalized;
                // The radius follows a sine from 0 through 1 back to 0 along the path, and the
                // Lerp keeps at least 8% at both ends so the tube does not close to a point.
                float taper = Mathf.Sin(i / (float)(rings - 1) * Mathf.PI);
                taper = Mathf.Lerp(0.08f, 1f, taper);
                for (int side_i = 0; side_i < sides; side_i++)
                {
                    float angle = side_i / (float)sides * Mathf.PI * 2f;
                    vertices[i * sides + side_i] = points[i] + (side * Mathf.Cos(angle) +
                        up * Mathf.Sin(angle)) * radius * taper;
                    // u grows by 0.4 per ring, so the texture repeats along the length instead of
                    // stretching. v goes around the tube.
                    uvs[i * sides + side_i] = new Vector2(i / 2.5f, side_i / (float)sides);
                    colors[i * sides + side_i] = Color.white;
                }
            }
            int cursor = 0;
            for (int ring = 0; ring < rings - 1; ring++)
                for (int side_i = 0; side_i < sides; side_i++)
                {
                    // Wraps the last side back to side 0, so each ring closes into a full loop of
                    // quads.
                    int next = (side_i + 1) % sides;
                    int a = ring * sides + side_i, b = ring * sides + next;
                    int c = (ring + 1) * sides + side_i, d = (ring + 1) * sides + next;
                    triangles[cursor++] = a; triangles[cursor++] = c; triangles[cursor++] = b;
                    triangles[cursor++] = b; triangles[cursor++] = c; triangles[cursor++] = d;
                }
            Mesh mesh = filter.sharedMesh;
            // The first call creates a mesh named after the filter. Later calls clear and refill
            // that mesh, so repeated previews do not create new meshes.
            if (mesh == null) { mesh = new Mesh { name = filter.name + "Mesh" }; filter.sharedMesh = mesh; }
            mesh.Clear();
            mesh.vertices = vertices; mesh.uv = uvs; mesh.colors = colors; mesh.triangles = triangles;
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
        }

        /// <summary>Show the persistent tackle target marker on a board cell.</summary>
        public void ShowTackleTarget(GridCoord coord, float chance)
        {
            // Uses _tackleMarker without a null check, so it must not be called before the build
            // has created the marker.
            _tackleMarker.transform.localPosition = GridToWorld(coord, LineY);
            // The same chance is passed both as the relative value and as the shown chance.
            _tackleMarkerShimmer.Configure(MovementHighlightKind.Tackle, chance, chance);
            _tackleMarker.SetActive(true);
        }

        public void HideTackleTarget()
        {
            _tackleMarker.SetActive(false);
        }

        /// <summary>
        /// Converts an absolute [0, 1] chance into the shared board colour scale: red, blending
        /// through orange and yellow to green, with a bright green above 80%.
        /// </summary>
        internal static Color SuccessChanceColor(float chance)
        {
            var red = new Color(0.92f, 0.06f, 0.035f, 1f);
            var orange = new Color(1f, 0.42f, 0.02f, 1f);
            var yellow = new Color(1f, 0.82f, 0.04f, 1f);
            var green = new Color(0.08f, 0.48f, 0.12f, 1f);
            var brightGreen = new Color(0.12f, 0.94f, 0.22f, 1f);

            // Clamped first, so values outside 0..1 get the end colours. 0.30 is halfway between
            // red and orange, 0.50 halfway between orange and yellow, 0.78 plain green and 0.81
            // bright green.
            chance = Mathf.Clamp01(chance);
            if (chance < 0.20f) return red;
            if (chance < 0.40f) return Color.Lerp(red, orange, Mathf.InverseLerp(0.20f, 0.40f, chance));
            if (chance < 0.60f) return Color.Lerp(orange, yellow, Mathf.InverseLerp(0.40f, 0.60f, chance));
            if (chance < 0.75f) return Color.Lerp(yellow, green, Mathf.InverseLerp(0.60f, 0.75f, chance));
            if (chance <= 0.80f) return green;
            return brightGreen;
        }

        /// <summary>
        /// Colour for a goal lane from its chance relative to the best lane.
        /// </summary>
        internal static Color GoalAimColor(float relativeChance)
        {
            // Callers pass a chance relative to the best lane, so the best lane, at 1.0, always
            // shows bright green.
            return SuccessChanceColor(Mathf.Clamp01(relativeChance));
        }

        /// <summary>
        /// Fixed three-step tackle palette: yellow, orange, red by relative chance.
        /// </summary>
        internal static Color TackleChanceColor(float relativeChance)
        {
            // The scale runs the other way from SuccessChanceColor: a higher relative value gives
            // a hotter colour. 0.2 is yellow, 0.5 orange and 0.6 or above red.
            var yellow = new Color(1f, 0.82f, 0.035f, 1f);
            var orange = new Color(1f, 0.36f, 0.015f, 1f);
            var red = new Color(0.98f, 0.045f, 0.025f, 1f);
            relativeChance = Mathf.Clamp01(relativeChance);
            if (relativeChance < 0.25f) return yellow;
            if (relativeChance < 0.6f) return orange;
            return red;
        }

        /// <summary>
        /// Turns an existing bar to run between two cell centres at height y, scales it to that
        /// length, 0.03 high and 0.09 wide, and shows it. The angle uses the same negated z as
        /// AddArc.
        /// </summary>
        private void OrientLine(GameObject line, GridCoord from, GridCoord to, float y)
        {
            Vector3 p0 = GridToWorld(from, y);
            Vector3 p1 = GridToWorld(to, y);
            Vector3 mid = (p0 + p1) / 2f;
            float len = Vector3.Distance(p0, p1);
            float angle = Mathf.Atan2(-(p1.z - p0.z), p1.x - p0.x) * Mathf.Rad2Deg;

            line.transform.localPosition = mid;
            line.transform.localRotation = Quaternion.Euler(0f, angle, 0f);
            line.transform.localScale = new Vector3(len, 0.03f, 0.09f);
            line.SetActive(true);
        }

        // ---------------- Small construction helpers ----------------

        private static GameObject CreateThinBar(Transform parent, Material mat)
        {
            // Collider handling is left to RuntimePrimitive.CreateVisual. Shadows are turned off
            // so markings do not darken themselves.
            GameObject go = RuntimePrimitive.CreateVisual(PrimitiveType.Cube);
            go.transform.SetParent(parent, false);
            var renderer = go.GetComponent<Renderer>();
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }

        /// <summary>
        /// The points are in local space, so the previews follow the board's transform. View
        /// alignment turns the line's width toward the camera.
        /// </summary>
        private static LineRenderer CreatePreviewLine(Transform parent, string name, Material material, float width)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var line = go.AddComponent<LineRenderer>();
            line.useWorldSpace = false;
            line.sharedMaterial = material;
            line.startWidth = width;
            line.endWidth = width;
            line.numCapVertices = 6;
            line.numCornerVertices = 5;
            line.textureMode = LineTextureMode.Stretch;
            line.alignment = LineAlignment.View;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }

        /// <summary>
        /// size scales both quad axes, and y lifts the decal. Callers may later overwrite position,
        /// rotation or scale.
        /// </summary>
        private static GameObject CreateGroundDecal(Transform parent, string name,
                                                    Material material, float size, float y)
        {
            GameObject decal = RuntimePrimitive.CreateVisual(PrimitiveType.Quad);
            decal.name = name;
            decal.transform.SetParent(parent, false);
            decal.transform.localPosition = new Vector3(0f, y, 0f);
            // Quad normal is local -Z. +90 X points that normal upward to face the camera.
            decal.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            decal.transform.localScale = new Vector3(size, size, 1f);
            Renderer renderer = decal.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            return decal;
        }

        /// <summary>
        /// The line is looped with 24 points, enough for PositionPreviewRing and PositionGoalRing
        /// to draw a smooth circle.
        /// </summary>
        private static LineRenderer CreatePreviewRing(Transform parent, string name,
                                                      Material material, float width)
        {
            LineRenderer ring = CreatePreviewLine(parent, name, material, width);
            ring.loop = true;
            // Rings always draw as thin outlines regardless of the requested width.
            ring.startWidth = ring.endWidth = 0.045f;
            ring.positionCount = 24;
            return ring;
        }

        /// <summary>
        /// A flat circle in XZ around the centre, lifted 0.008 above it so it clears the ground it
        /// is drawn on.
        /// </summary>
        private static void PositionPreviewRing(LineRenderer ring, Vector3 center, float radius)
        {
            for (int i = 0; i < ring.positionCount; i++)
            {
                float angle = i / (float)ring.positionCount * Mathf.PI * 2f;
                ring.SetPosition(i, new Vector3(
                    center.x + Mathf.Cos(angle) * radius,
                    center.y + 0.008f,
                    center.z + Mathf.Sin(angle) * radius));
            }
        }

        /// <summary>
        /// The circle lies in the YZ plane, moved 0.008 along x, so it sits on the goal face and
        /// does not clip into it.
        /// </summary>
        private static void PositionGoalRing(LineRenderer ring, Vector3 center, float radius)
        {
            // Keep the ring on the goal's own YZ plane.
            for (int i = 0; i < ring.positionCount; i++)
            {
                float angle = i / (float)ring.positionCount * Mathf.PI * 2f;
                ring.SetPosition(i, new Vector3(
                    center.x + 0.008f,
                    center.y + Mathf.Sin(angle) * radius,
                    center.z + Mathf.Cos(angle) * radius));
            }
        }

        /// <summary>
        /// A square outline centred at the origin. Two bars cover the full size and the other two
        /// are shortened by two bar widths, so the corners do not overlap. With size 1 and bar 0.1,
        /// the short bars are 0.8 long.
        /// </summary>
        private static void AddFrame(Transform parent, Material material, float size, float bar, float y)
        {
            float edge = (size - bar) * 0.5f;
            AddBar(parent, material, new Vector3(0, y,  edge), new Vector3(size, 0.018f, bar));
            AddBar(parent, material, new Vector3(0, y, -edge), new Vector3(size, 0.018f, bar));
            AddBar(parent, material, new Vector3( edge, y, 0), new Vector3(bar, 0.018f, size - bar * 2f));
            AddBar(parent, material, new Vector3(-edge, y, 0), new Vector3(bar, 0.018f, size - bar * 2f));
        }

        /// <summary>
        /// Scale is set before position; neither depends on the other.
        /// </summary>
        private static void AddBar(Transform parent, Material mat, Vector3 pos, Vector3 scale)
        {
            GameObject bar = CreateThinBar(parent, mat);
            bar.transform.localScale = scale;
            bar.transform.localPosition = pos;
        }

        /// <summary>
        /// Like AddBar but shadows are left at their defaults.
        /// </summary>
        private static void AddBox(Transform parent, Material mat, Vector3 pos, Vector3 scale)
        {
            GameObject box = RuntimePrimitive.CreateVisual(PrimitiveType.Cube);
            box.transform.SetParent(parent, false);
            box.transform.localScale = scale;
            box.transform.localPosition = pos;
            box.GetComponent<Renderer>().sharedMaterial = mat;
        }

        /// <summary>
        /// Unity's cylinder is 2 units tall with diameter 1, so a y scale of half the length makes
        /// it span from one end to the other. FromToRotation turns its y axis to point along the
        /// tube.
        /// </summary>
        private static void AddGoalTube(Transform parent, Material mat, Vector3 from, Vector3 to, float thickness)
        {
            Vector3 delta = to - from;
            GameObject tube = RuntimePrimitive.CreateVisual(PrimitiveType.Cylinder);
            tube.name = "GoalTube";
            tube.transform.SetParent(parent, false);
            tube.transform.localPosition = (from + to) * 0.5f;
            tube.transform.localRotation = Quaternion.FromToRotation(Vector3.up, delta.normalized);
            tube.transform.localScale = new Vector3(thickness, delta.magnitude * 0.5f, thickness);
            tube.GetComponent<Renderer>().sharedMaterial = mat;
        }
    }
}
