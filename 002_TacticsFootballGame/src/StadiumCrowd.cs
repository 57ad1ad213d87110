/*
 * Generates an animated crowd on the stadium terraces, restyles it for the two nations of a match,
 * and converts it to and from a baked, prefab-stored form. A rebuild finds seat lines from the
 * stand's named terrace, bench and corner renderers and their mesh triangles. It fills each stand
 * with a planned number of spectators and places each one in a free gap on a horizontal face.
 * Every random choice comes from a string-and-index seed, so the same stands and plan always give
 * the same crowd. Tinted textures and materials are tracked so a later rebuild, restyle or destroy
 * can release them. Spectators register with a shared LOD controller and receive a
 * CrowdSpectatorMotion that later takes the match-event reactions broadcast from here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using TacticsFootball.Core;
using Team = TacticsFootball.Core.Team;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Builds deterministic animated spectators on the stadium terraces and restyles them for the
    /// teams of a match.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StadiumCrowd : MonoBehaviour
    {
        /// <summary>
        /// Drawn once per supporter from a seeded stream, so changing it only changes which seats
        /// hold scarves after the next rebuild. At 0 no scarf material is built at all, and at 1
        /// every home or guest supporter gets one.
        /// </summary>
        [Header("Supporter scarves")]
        [Tooltip("Chance of a home/guest supporter holding a scarf (0–1). Applied when the crowd is rebuilt; neutral spectators never receive one.")]
        [SerializeField, Range(0f, 1f)] private float _scarfProbability = 0.28f;

        /// <summary>
        /// Every material and texture this component creates is listed here so ClearGenerated, or
        /// the swap in RestyleAsync, can destroy it; a generated asset that is not added here is
        /// never released.
        /// </summary>
        private readonly List<Material> _generatedMaterials = new List<Material>();
        private readonly List<Texture2D> _generatedTextures = new List<Texture2D>();
        /// <summary>
        /// Keyed by the source prefab and stored relative to the model's position, so the costly
        /// pose bake in TryGeometryBounds runs once per prefab per rebuild rather than once per
        /// spectator.
        /// </summary>
        private readonly Dictionary<GameObject, Bounds> _modelGeometryBounds = new Dictionary<GameObject, Bounds>();
        /// <summary>
        /// Per-prefab LOD mesh arrays, indexed first by renderer and then by LOD level. They are
        /// cached for the same reason as the bounds, and both caches are dropped by ClearGenerated.
        /// </summary>
        private readonly Dictionary<GameObject, Mesh[][]> _lodVariants = new Dictionary<GameObject, Mesh[][]>();
        /// <summary>
        /// Static so an installed texture outlives any single stadium instance. When set,
        /// RebuildAsync uses these instead of loading the albedos from Resources.
        /// </summary>
        private static Texture2D _bakedMaleAlbedo;
        private static Texture2D _bakedFemaleAlbedo;
        private Mesh _scarfMesh;
        private Material _homeScarfMaterial;
        private Material _guestScarfMaterial;
        private Transform _crowdRoot;
        private CrowdLodController _lod;
        /// <summary>
        /// The most recent nations passed to RestyleAsync or LoadPreparedCrowdAsync. They are kept
        /// so a load that is still in flight restyles with the latest request rather than the one
        /// it started with.
        /// </summary>
        private NationalTeam? _requestedHome;
        private NationalTeam? _requestedAway;
        private const string CrowdRootName = "Crowd";
        private const string ModelResourcePath = "Characters/CrowdSpectator/CrowdSpectator";
        private const string AlbedoResourcePath = "Characters/CrowdSpectator/Albedo";
        private const string NormalResourcePath = "Characters/CrowdSpectator/Normal";
        private const string FemaleModelResourcePath = "Characters/CrowdSpectator/CrowdSpectatorFemale";
        private const string FemaleAlbedoResourcePath = "Characters/CrowdSpectator/FemaleAlbedo";
        private const string FemaleNormalResourcePath = "Characters/CrowdSpectator/FemaleNormal";
        private const string TerracePrefix = "Main_Terrace_";
        /// <summary>
        /// Corner terrace pieces are matched by these prefixes plus a two-digit row number, as in a
        /// prefix followed by "03". Each matching piece becomes one seat span for that row.
        /// </summary>
        private static readonly string[] CornerTerracePrefixes =
        {
            "Left_Arm_Terrace_", "Left_Curve_Terrace_", "Right_Curve_Terrace_", "Right_Arm_Terrace_"
        };
        /// <summary>
        /// Rows 1 to RowsPerStand are scanned, and rows at or below FrontRowCount are flagged as
        /// front rows for LOD and motion. Each main terrace row is split into SectionsPerRow spans.
        /// </summary>
        private const int RowsPerStand = 6;
        private const int FrontRowCount = 2;
        private const int SectionsPerRow = 3;
        private const int CasualColorCount = 8;

        /// <summary>Forces the reduced crowd profile when set; null chooses per platform.</summary>
        public static bool? BakeReducedProfile { get; set; }
        /// <summary>Suppresses the per-seat error log, e.g. while baking.</summary>
        public static bool SuppressBakeSeatErrors { get; set; }

        /// <summary>
        /// SubsystemRegistration runs before a scene loads on play start, so installed textures do
        /// not carry over into a new play session when domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetBakedAlbedos()
        {
            _bakedMaleAlbedo = null;
            _bakedFemaleAlbedo = null;
        }

        /// <summary>
        /// A null argument leaves the previously installed texture in place, so either gender can
        /// be replaced on its own.
        /// </summary>
        public static void InstallBakedAlbedos(Texture2D male, Texture2D female)
        {
            if (male != null)
                _bakedMaleAlbedo = male;
            if (female != null)
                _bakedFemaleAlbedo = female;
        }

        /// <summary>
        /// Runs the whole asynchronous build within this call by draining the enumerator. Its frame
        /// yields become plain loop steps, so the entire crowd is built before the method returns.
        /// </summary>
        public void Rebuild(Transform farStand, Transform nearStand, Bounds board, float cellSize,
                            NationalTeam? nationA = null, NationalTeam? nationB = null)
        {
            IEnumerator build = RebuildAsync(farStand, nearStand, board, cellSize, nationA, nationB);
            while (build.MoveNext())
            {
            }
        }

        public IEnumerator RebuildAsync(Transform farStand, Transform nearStand, Bounds board, float cellSize,
                                        NationalTeam? nationA = null, NationalTeam? nationB = null)
        {
            // A zero cell size would make every seat width, height and tolerance zero, so nothing
            // is built and the existing crowd is left untouched.
            if (farStand == null || nearStand == null || cellSize <= Mathf.Epsilon)
                yield break;

            GameObject maleModel = Resources.Load<GameObject>(ModelResourcePath);
            Texture2D albedo = _bakedMaleAlbedo != null ? _bakedMaleAlbedo :
                Resources.Load<Texture2D>(AlbedoResourcePath);
            Texture2D normal = Resources.Load<Texture2D>(NormalResourcePath);
            GameObject femaleModel = Resources.Load<GameObject>(FemaleModelResourcePath);
            Texture2D femaleAlbedo = _bakedFemaleAlbedo != null ? _bakedFemaleAlbedo :
                Resources.Load<Texture2D>(FemaleAlbedoResourcePath);
            Texture2D femaleNormal = Resources.Load<Texture2D>(FemaleNormalResourcePath);
            CrowdAnimationSet animations = CrowdAnimationSet.Load(ModelResourcePath);
            // All assets are checked before ClearGenerated runs, so missing resources leave the
            // current crowd in place rather than an empty stand.
            if (maleModel == null || albedo == null || normal == null ||
                femaleModel == null || femaleAlbedo == null || femaleNormal == null ||
                animations == null)
            {
                Debug.LogError($"[StadiumCrowd] Missing spectator assets at Resources/{ModelResourcePath} Resources/{AlbedoResourcePath}, Resources/{NormalResourcePath} Resources/{FemaleModelResourcePath}, Resources/{FemaleAlbedoResourcePath}, Resources/{FemaleNormalResourcePath} or one of the required animation clips.", this);
                yield break;
            }

            // The order matters: the old crowd and its materials are released first, then the root
            // and LOD controller are found or created. Scarf resources must exist before
            // BuildStand, because CreateSpectator reads the scarf mesh and materials.
            ClearGenerated();
            EnsureCrowdRoot();
            EnsureLodController();
            BuildScarfResources(nationA, nationB);
            CrowdMaterialSet materials = BuildMaterials(albedo, normal, nationA, nationB, "Male");
            // The yields between the male and female material sets spread the pixel tinting of
            // several full albedo copies over separate frames.
            yield return null;
            CrowdMaterialSet femaleMaterials = BuildMaterials(
                femaleAlbedo, femaleNormal, nationA, nationB, "Female");
            yield return null;
            CrowdPlatformProfile profile = ResolvePlatformProfile(Application.platform);
            Vector3 fallbackFocus = board.center;
            // One collision helper is built from both stands and shared by the far and near
            // passes, then disposed when both passes finish. The far stand is always filled before
            // the near one.
            using (CrowdSeatCollision collision = new CrowdSeatCollision(new[] { farStand, nearStand }))
            {
                IEnumerator far = BuildStand(farStand, maleModel, materials, femaleModel, femaleMaterials,
                    animations, fallbackFocus, cellSize, "Far", profile.Far, profile.PoseRate, collision);
                // The stand builder yields on its own time budget, and each of its steps is passed
                // on as a frame yield to the caller.
                while (far.MoveNext())
                    yield return null;
                IEnumerator near = BuildStand(nearStand, maleModel, materials, femaleModel, femaleMaterials,
                    animations, fallbackFocus, cellSize, "Near", profile.Near, profile.PoseRate, collision);
                while (near.MoveNext())
                    yield return null;
            }
        }

        /// <summary>
        /// Distributes plan.Total spectators over the stand's seat spans in span order. Each seat
        /// gets a precomputed affiliation and gender, a seeded height and a collision-checked foot
        /// position. Seat indices advance even for omitted seats, so the rosters stay aligned with
        /// spectatorIndex.
        /// </summary>
        private IEnumerator BuildStand(Transform stand, GameObject prefab,
                                       CrowdMaterialSet materials,
                                       GameObject femalePrefab, CrowdMaterialSet femaleMaterials,
                                       CrowdAnimationSet animations, Vector3 fallbackFocus,
                                       float cellSize, string sideName,
                                       CrowdStandPlan plan, float poseRate,
                                       CrowdSeatCollision collision)
        {
            // The seat spans give the lines along which spectators stand. The standing surfaces
            // are the near-flat triangles of the whole stand that ResolveSeatPosition uses to pick
            // a floor gap on each line.
            List<CrowdSeatSpan> spans = CollectSeatSpans(stand, cellSize);
            List<CrowdSurfaceTriangle> surfaces = CollectStandingSurfaces(stand);
            if (spans.Count == 0)
            {
                Debug.LogError($"[StadiumCrowd] {stand.name} has no usable seat spans.", this);
                yield break;
            }
            CrowdAffiliation[] affiliations = BuildAffiliationRoster(
                sideName, plan.Home, plan.Guest, plan.Neutral);
            bool[] femaleRoster = BuildFemaleRoster(sideName, plan.Total, plan.Female);
            int spectatorIndex = 0;
            int neutralIndex = 0;
            int casualIndex = 0;
            // Seats are split as evenly as possible, with the remainder going to the earliest
            // spans, which are the lower rows. Example: 333 spectators over 42 spans gives 7 each
            // with 39 left over, so spans 0 to 38 hold 8 and spans 39 to 41 hold 7 (312 + 21 =
            // 333).
            int baseSeats = plan.Total / spans.Count;
            int extraSeats = plan.Total % spans.Count;
            double frameStarted = Time.realtimeSinceStartupAsDouble;

            for (int spanIndex = 0; spanIndex < spans.Count; spanIndex++)
            {
                CrowdSeatSpan span = spans[spanIndex];
                bool frontRow = span.Row <= FrontRowCount;
                int seatCount = baseSeats + (spanIndex < extraSeats ? 1 : 0);
                // The usable line is shortened by 0.22 cells at each end so the outermost
                // spectators stay off the span's edges. A span shorter than 0.44 cells collapses
                // to its centre.
                float halfLength = Mathf.Max(0f, span.Length * 0.5f - cellSize * 0.22f);

                for (int seat = 0; seat < seatCount; seat++)
                {
                    // Yields once at least 3 ms of real time have passed in this frame, so a full
                    // stand is built over several frames. A yield happens only between seats.
                    if (Time.realtimeSinceStartupAsDouble - frameStarted >= 0.003d)
                    {
                        yield return null;
                        frameStarted = Time.realtimeSinceStartupAsDouble;
                    }

                    CrowdAffiliation affiliation = affiliations[spectatorIndex];
                    bool casual = false;
                    if (affiliation == CrowdAffiliation.Neutral)
                    {
                        // Only neutrals can be casual. neutralIndex counts neutrals alone, so the
                        // casual spread follows neutral order whatever the block shuffle did.
                        casual = IsCasualNeutral(neutralIndex, plan.Neutral, plan.Casual);
                        neutralIndex++;
                    }

                    // Spreads the seats evenly from one shortened end to the other; a single seat
                    // sits at the span centre. Example: 4 seats over a half length of 1.5 lie at
                    // -1.5, -0.5, 0.5 and 1.5.
                    float along = seatCount <= 1
                        ? 0f
                        : Mathf.Lerp(-halfLength, halfLength, seat / (float)(seatCount - 1));
                    Vector3 preferredFeet = ResolveSeatPosition(
                        span.Center + span.Direction * along, span.Direction, cellSize, surfaces);
                    // The seed depends on the side, the running spectator index and the seat
                    // number, so each spectator gets a stable stream. Its first draw sets the
                    // height, and the same state is then passed on for the scarf and motion draws.
                    uint jitter = Seed(sideName, spectatorIndex, seat);
                    float heightScale = Mathf.Lerp(0.86f, 1.06f, NextFloat(ref jitter));
                    // The height scale runs from 0.86 to 1.06 of 0.88 cells. With a cell size of 1
                    // that is 0.757 to 0.933 units.
                    float height = cellSize * 0.88f * heightScale;
                    // ResolveSeatPosition can change the height in its fallback, but the collision
                    // check always starts from the span's own height.
                    preferredFeet.y = span.Center.y;
                    if (!collision.TryResolve(preferredFeet, span.Direction, cellSize, height, out Vector3 feet))
                    {
                        if (!SuppressBakeSeatErrors)
                        {
                            Debug.LogError(
                                $"[StadiumCrowd] No collision-free support for {sideName}/{span.Name}/{seat + 1}; seat omitted.",
                                this);
                        }
                        // The omitted seat still uses up its roster entries. Without this
                        // increment every later spectator would take the previous seat's
                        // affiliation and gender.
                        spectatorIndex++;
                        continue;
                    }
                    // Casual neutrals take consecutive indices 0, 1, 2 and so on, which
                    // CrowdMaterialSet.For reduces modulo the casual palette size. Adjacent casual
                    // spectators therefore cycle through the colours in turn. Everyone else uses
                    // seed 0.
                    uint appearanceSeed = casual
                        ? (uint)casualIndex++
                        : 0;
                    bool female = femaleRoster[spectatorIndex];
                    GameObject activePrefab = female ? femalePrefab : prefab;
                    CrowdMaterialSet activeMaterials = female ? femaleMaterials : materials;
                    CreateSpectator(
                        activePrefab, activeMaterials.For(affiliation, casual, appearanceSeed),
                        animations, feet, fallbackFocus, height,
                        $"Spectator_{sideName}_{span.Name}_{seat + 1:D2}_{(female ? "Female" : "Male")}_{affiliation}",
                        affiliation, casual, appearanceSeed, female, poseRate,
                        jitter, frontRow);
                    spectatorIndex++;
                }
            }

            if (spectatorIndex != plan.Total)
            {
                Debug.LogError($"[StadiumCrowd] {stand.name} generated {spectatorIndex} spectators " +
                               $"instead of {plan.Total}.", this);
            }
        }

        /// <summary>
        /// Builds one spectator: an empty parent at the feet position holding a cleaned clone of
        /// the prefab. The model is scaled to the target height and lowered so its lowest point
        /// sits on the feet. The method then optionally adds a scarf, registers the renderers with
        /// the LOD controller and adds the motion component.
        /// </summary>
        private void CreateSpectator(GameObject prefab, Material material,
                                     CrowdAnimationSet animations, Vector3 feet, Vector3 fallbackFocus,
                                     float targetHeight, string spectatorName,
                                     CrowdAffiliation affiliation, bool casual,
                                     uint appearanceSeed, bool female, float poseRate,
                                     uint seed, bool frontRow)
        {
            GameObject spectator = new GameObject(spectatorName);
            spectator.transform.SetParent(_crowdRoot, false);
            spectator.transform.position = feet;
            GameObject clone = Instantiate(prefab, spectator.transform);
            clone.name = "Model";
            Animator animator = PrepareModel(clone.transform);
            ApplyMaterial(clone.transform, material);
            // On failure the whole parent object is destroyed, so no half-built spectator stays
            // under the crowd root.
            if (animator == null || !TryCachedGeometryBounds(prefab, clone.transform, out Bounds bounds) ||
                bounds.size.y <= Mathf.Epsilon)
            {
                Debug.LogWarning("[StadiumCrowd] The spectator model has no Animator or usable bounds.", this);
                ReleaseGeneratedObject(spectator);
                return;
            }
            // The model is scaled about its pivot, so the bottom centre moves to pivot + (bottom -
            // pivot) * scale. The shift below moves that point onto the feet. Example: geometry
            // 1.8 units tall with a target of 0.9 gives a scale of 0.5.
            float uniform = targetHeight / bounds.size.y;
            Vector3 oldPivot = clone.transform.position;
            Vector3 bottomCenter = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            clone.transform.localScale *= uniform;
            clone.transform.position += feet - (oldPivot + (bottomCenter - oldPivot) * uniform);

            // Mixing a constant into the seed gives the scarf draws their own stream. This way,
            // whether a scarf appears does not shift the motion values drawn from seed below.
            uint scarfSeed = seed ^ 0x9E3779B9u;
            Material scarfMaterial = affiliation == CrowdAffiliation.Home
                ? _homeScarfMaterial
                : affiliation == CrowdAffiliation.Guest ? _guestScarfMaterial : null;
            CrowdScarf scarf = null;
            float scarfLift = 0f, scarfAngle = 0f, scarfHeadClearance = 0f;
            // The probability draw is always taken first, and lift and angle are drawn only for
            // scarf holders. The angle runs from -4 to 4.
            if (ShouldWearScarf(affiliation, _scarfProbability, NextFloat(ref scarfSeed)) &&
                scarfMaterial != null)
            {
                scarfLift = NextFloat(ref scarfSeed);
                scarfAngle = Mathf.Lerp(-4f, 4f, NextFloat(ref scarfSeed));
                Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
                // The gap between the top of the target height and the head bone's world height.
                // It is 0 when the rig has no head bone.
                scarfHeadClearance = head != null ? feet.y + targetHeight - head.position.y : 0f;
                scarf = CrowdScarf.Create(
                    animator, spectator.transform, _scarfMesh, scarfMaterial,
                    targetHeight, scarfLift, scarfAngle, feet.y + targetHeight, fallbackFocus);
            }
            SkinnedMeshRenderer[] renderers = clone.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            _lod.Register(spectator.transform, renderers, ResolveLodVariants(prefab), targetHeight,
                          frontRow, CrowdLodController.LevelCount - 1);
            CrowdSpectatorMotion motion = spectator.AddComponent<CrowdSpectatorMotion>();
            // Arguments are evaluated left to right. The phase (0 to 2π) and the 0.72–1.08 value
            // are drawn first, so the seed passed after them is the state after both draws.
            motion.Init(animator, animations, fallbackFocus, affiliation,
                casual, appearanceSeed, female,
                NextFloat(ref seed) * Mathf.PI * 2f,
                Mathf.Lerp(0.72f, 1.08f, NextFloat(ref seed)), poseRate, seed, targetHeight, frontRow,
                scarf != null, scarfLift, scarfAngle, scarfHeadClearance);
            motion.SetScarf(scarf);
        }

        /// <summary>
        /// Rebuilds every crowd material for a new pair of nations and reassigns it to all runtime
        /// and baked spectators in place, without recreating any objects. The old materials and
        /// textures are destroyed only after every spectator has switched, so no renderer points at
        /// a destroyed material during the frames this spreads over.
        /// </summary>
        public IEnumerator RestyleAsync(NationalTeam nationA, NationalTeam nationB)
        {
            // The nations are stored before any early exit, so a prepared crowd that is still
            // loading picks up this request.
            _requestedHome = nationA;
            _requestedAway = nationB;
            CrowdImpostor impostor = GetComponentInChildren<CrowdImpostor>(true);
            // The impostor is restyled even when no crowd root exists.
            if (impostor != null)
                impostor.Restyle(nationA, nationB);

            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot == null)
                yield break;
            Texture2D albedo = Resources.Load<Texture2D>(AlbedoResourcePath);
            Texture2D normal = Resources.Load<Texture2D>(NormalResourcePath);
            Texture2D femaleAlbedo = Resources.Load<Texture2D>(FemaleAlbedoResourcePath);
            Texture2D femaleNormal = Resources.Load<Texture2D>(FemaleNormalResourcePath);
            if (albedo == null || normal == null || femaleAlbedo == null || femaleNormal == null)
                yield break;

            // The current generated assets are moved to local lists, so the new ones built below
            // are tracked separately. Only the old ones are destroyed at the end.
            var oldMaterials = new List<Material>(_generatedMaterials);
            var oldTextures = new List<Texture2D>(_generatedTextures);
            _generatedMaterials.Clear();
            _generatedTextures.Clear();
            MatchKits kits = NationalTeams.KitsForMatch(nationA, nationB);
            // When the probability is 0 both scarf materials become null, and SetAppearance then
            // receives a null scarf material for every supporter.
            _homeScarfMaterial = _scarfProbability > 0f
                ? BuildScarfMaterial(kits.Home) : null;
            _guestScarfMaterial = _scarfProbability > 0f
                ? BuildScarfMaterial(kits.Guest) : null;
            CrowdMaterialSet materials = BuildMaterials(
                albedo, normal, nationA, nationB, "Male");
            yield return null;
            CrowdMaterialSet femaleMaterials = BuildMaterials(
                femaleAlbedo, femaleNormal, nationA, nationB, "Female");
            yield return null;

            double frameStarted = Time.realtimeSinceStartupAsDouble;
            // Both loops share one 2 ms frame budget. The baked spectator loop keeps the clock
            // value left by the runtime loop.
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                CrowdMaterialSet set = motion.Female ? femaleMaterials : materials;
                Material replacement = set.For(
                    motion.Affiliation, motion.Casual, motion.AppearanceSeed);
                Material scarfMaterial = motion.Affiliation == CrowdAffiliation.Home
                    ? _homeScarfMaterial
                    : motion.Affiliation == CrowdAffiliation.Guest ? _guestScarfMaterial : null;
                motion.SetAppearance(replacement, scarfMaterial);
                if (Time.realtimeSinceStartupAsDouble - frameStarted >= 0.002d)
                {
                    yield return null;
                    frameStarted = Time.realtimeSinceStartupAsDouble;
                }
            }
            foreach (BakedCrowdSpectator spectator in _crowdRoot.GetComponentsInChildren<BakedCrowdSpectator>(true))
            {
                CrowdMaterialSet set = spectator.Female ? femaleMaterials : materials;
                Material replacement = set.For(
                    spectator.Affiliation, spectator.Casual, spectator.AppearanceSeed);
                Material scarfMaterial = spectator.Affiliation == CrowdAffiliation.Home
                    ? _homeScarfMaterial
                    : spectator.Affiliation == CrowdAffiliation.Guest ? _guestScarfMaterial : null;
                spectator.SetAppearance(replacement, scarfMaterial);
                if (Time.realtimeSinceStartupAsDouble - frameStarted >= 0.002d)
                {
                    yield return null;
                    frameStarted = Time.realtimeSinceStartupAsDouble;
                }
            }
            foreach (Material old in oldMaterials)
            {
                ReleaseGeneratedObject(old);
            }
            foreach (Texture2D old in oldTextures)
            {
                ReleaseGeneratedObject(old);
            }
        }

        /// <summary>
        /// Turns each baked spectator into a live one. It registers the spectator's renderers with
        /// a freshly cleared LOD controller, adds a motion component restored from the baked data,
        /// then removes the baked component. Spectators are handled in 2 ms slices.
        /// </summary>
        public IEnumerator RestoreBakedCrowdAsync()
        {
            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot == null)
                yield break;
            GameObject maleModel = Resources.Load<GameObject>(ModelResourcePath);
            GameObject femaleModel = Resources.Load<GameObject>(FemaleModelResourcePath);
            CrowdAnimationSet animations = CrowdAnimationSet.Load(ModelResourcePath);
            if (maleModel == null || femaleModel == null || animations == null)
                yield break;
            // EnsureLodController clears any earlier registrations, so calling this again
            // registers the spectators from scratch.
            EnsureLodController();
            Mesh[][] maleLods = ResolveLodVariants(maleModel);
            Mesh[][] femaleLods = ResolveLodVariants(femaleModel);
            double frameStarted = Time.realtimeSinceStartupAsDouble;
            foreach (BakedCrowdSpectator spectator in _crowdRoot.GetComponentsInChildren<BakedCrowdSpectator>(true))
            {
                SkinnedMeshRenderer[] renderers = spectator.Animator != null ?
                    spectator.Animator.GetComponentsInChildren<SkinnedMeshRenderer>(true) : null;
                _lod.Register(spectator.transform, renderers,
                              spectator.Female ? femaleLods : maleLods, spectator.TargetHeight,
                              spectator.FrontRow, CrowdLodController.LevelCount - 1);
                CrowdSpectatorMotion motion = spectator.gameObject.AddComponent<CrowdSpectatorMotion>();
                motion.RestoreBaked(spectator, animations);
                // Destroy is deferred to the end of the frame, so the component is still readable
                // by RestoreBaked above. Once it is gone, RestyleAsync updates the spectator
                // through its motion component.
                Destroy(spectator);
                if (Time.realtimeSinceStartupAsDouble - frameStarted >= 0.002d)
                {
                    yield return null;
                    frameStarted = Time.realtimeSinceStartupAsDouble;
                }
            }
        }

        /// <summary>
        /// Instantiates the prepared crowd asset, restyles it for the match and activates it over
        /// several frames. Does nothing when a crowd already exists or the asset is missing.
        /// </summary>
        public IEnumerator LoadPreparedCrowdAsync(NationalTeam nationA, NationalTeam nationB)
        {
            _requestedHome = nationA;
            _requestedAway = nationB;
            // An existing crowd, whether tracked or found as a child named like the root, stops
            // the load, so repeated calls never stack two crowds.
            if (_crowdRoot != null || transform.Find(CrowdRootName) != null)
                yield break;

            ResourceRequest request = Resources.LoadAsync<GameObject>(PreparedCrowdBake.ResourcePath);
            yield return request;
            GameObject prefab = request.asset as GameObject;
            PreparedCrowdBake bake = prefab != null ? prefab.GetComponent<PreparedCrowdBake>() : null;
            if (prefab == null || bake == null)
                yield break;

            // Install is called on the prefab's component before the prefab is instantiated.
            bake.Install();
            // Each model and normal-map resource is requested asynchronously and awaited in turn
            // before instantiation.
            foreach (string path in new[]
            {
                ModelResourcePath,
                FemaleModelResourcePath,
                NormalResourcePath,
                FemaleNormalResourcePath
            })
            {
                ResourceRequest dependency = Resources.LoadAsync<Object>(path);
                yield return dependency;
            }

            InstantiateParameters parameters = new InstantiateParameters
            {
                parent = transform,
                worldSpace = false,
                originalImmutable = true
            };
            // A short integration slice keeps the main thread responsive while the prepared
            // hierarchy is instantiated.
            AsyncInstantiateOperation.SetIntegrationTimeMS(2f);
            // The prefab is treated as unchanged during instantiation (originalImmutable), and the
            // copy is parented locally under this stadium.
            AsyncInstantiateOperation<GameObject> operation = Object.InstantiateAsync(prefab, parameters);
            yield return operation;

            if (operation.Result == null || operation.Result.Length == 0)
                yield break;
            GameObject instance = operation.Result[0];
            instance.name = CrowdRootName;
            // Keep the instance hidden until it has been restyled and its children are activated.
            instance.SetActive(false);
            _crowdRoot = instance.transform;

            // The fields are read again after the waits, so a RestyleAsync or later call made
            // during loading decides the final nations. The arguments are used only when nothing
            // was stored.
            NationalTeam home = _requestedHome ?? nationA;
            NationalTeam away = _requestedAway ?? nationB;
            // The order is required: restyling assigns materials to the baked spectators,
            // restoring then turns those spectators into live ones, and only then is the hierarchy
            // shown. The impostor is hidden last, once the real crowd is visible.
            yield return RestyleAsync(home, away);
            yield return RestoreBakedCrowdAsync();
            yield return ActivatePreparedCrowdAsync(instance);
            GetComponentInChildren<CrowdImpostor>(true)?.Hide();
        }

        private static IEnumerator ActivatePreparedCrowdAsync(GameObject crowdRoot)
        {
            // Disable every child, enable the root, then enable the children in small time-sliced
            // batches so no single frame pays for activating the whole crowd.
            var pendingChildren = new List<GameObject>(crowdRoot.transform.childCount);
            // The root is still inactive here, so deactivating its direct children shows nothing.
            // It only queues them for the sliced activation below. Deeper descendants keep their
            // own active state.
            for (int index = 0; index < crowdRoot.transform.childCount; index++)
            {
                GameObject child = crowdRoot.transform.GetChild(index).gameObject;
                child.SetActive(false);
                pendingChildren.Add(child);
            }

            crowdRoot.SetActive(true);
            double frameStarted = Time.realtimeSinceStartupAsDouble;
            foreach (GameObject child in pendingChildren)
            {
                child.SetActive(true);
                if (Time.realtimeSinceStartupAsDouble - frameStarted >= 0.002d)
                {
                    yield return null;
                    frameStarted = Time.realtimeSinceStartupAsDouble;
                }
            }
        }

        /// <summary>Edit-mode only: converts each runtime spectator into a baked spectator, using the last
        /// LOD mesh variant and the source model's materials, and removes the runtime LOD controller.</summary>
        public void PrepareCrowdForBake()
        {
            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot == null)
                return;

            GameObject maleModel = Resources.Load<GameObject>(ModelResourcePath);
            GameObject femaleModel = Resources.Load<GameObject>(FemaleModelResourcePath);
            Mesh[][] maleLods = ResolveLodVariants(maleModel);
            Mesh[][] femaleLods = ResolveLodVariants(femaleModel);
            // Each renderer gets the last mesh in its LOD variant list, matched by renderer index.
            // It also gets the materials of the renderer at the same index in the source prefab,
            // and the extra entries of the longer array are ignored.
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                SkinnedMeshRenderer[] renderers = motion.Animator != null ?
                    motion.Animator.GetComponentsInChildren<SkinnedMeshRenderer>(true) : null;
                Mesh[][] lods = motion.Female ? femaleLods : maleLods;
                // Spectators without an animator or LOD variants are skipped and keep their
                // runtime motion component.
                if (renderers != null && lods != null)
                {
                    for (int index = 0; index < renderers.Length && index < lods.Length; index++)
                    {
                        if (lods[index] != null && lods[index].Length > 0)
                        {
                            renderers[index].sharedMesh = lods[index][lods[index].Length - 1];
                        }
                    }
                    SkinnedMeshRenderer[] source = motion.Female
                        ? femaleModel.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                        : maleModel.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    for (int index = 0; index < renderers.Length && index < source.Length; index++)
                    {
                        renderers[index].sharedMaterials = source[index].sharedMaterials;
                    }
                    // A scarf child named "TeamScarf" is given the first material of the source
                    // model's first renderer.
                    Transform scarf = motion.transform.Find("TeamScarf");
                    if (scarf != null && source.Length > 0)
                    {
                        MeshRenderer cloth = scarf.GetComponent<MeshRenderer>();
                        Material[] materials = source[0].sharedMaterials;
                        if (cloth != null && materials.Length > 0)
                            cloth.sharedMaterial = materials[0];
                    }
                    // The baked component captures the motion's state before the motion is
                    // removed. Destroy is used while playing and DestroyImmediate in the editor,
                    // because Destroy is not allowed outside play mode.
                    motion.gameObject.AddComponent<BakedCrowdSpectator>().Capture(motion);
                    if (Application.isPlaying)
                        Destroy(motion);
                    else
                        DestroyImmediate(motion);
                }
            }
            if (_lod != null)
            {
                // The runtime LOD controller is not part of the baked crowd.
                _lod.Clear();
                if (Application.isPlaying)
                    Destroy(_lod);
                else
                    DestroyImmediate(_lod);
                _lod = null;
            }
        }

        /// <summary>
        /// Edit-mode only. Builds the crowd impostor from the baked spectators.
        /// </summary>
        public void CreateImpostorForBake(NationalTeam home, NationalTeam away)
        {
            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot == null)
                return;
            // Reads BakedCrowdSpectator components, so it finds only spectators that
            // PrepareCrowdForBake has already converted.
            CrowdImpostor.Build(transform, _crowdRoot.GetComponentsInChildren<BakedCrowdSpectator>(true), home, away);
        }

        /// <summary>Detaches the crowd root from this stadium for baking and returns it.</summary>
        public GameObject DetachCrowdForBake()
        {
            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot == null)
                return null;
            GameObject detached = _crowdRoot.gameObject;
            // The world pose is kept while unparenting. The root and LOD references are cleared so
            // that a later ClearGenerated or OnDestroy on this stadium cannot destroy the detached
            // crowd.
            detached.transform.SetParent(null, true);
            _crowdRoot = null;
            _lod = null;
            return detached;
        }

        /// <summary>Deterministic per-spectator dice: neutrals spectate bare, others may hold a scarf.</summary>
        private static bool ShouldWearScarf(CrowdAffiliation affiliation, float probability, float sample)
        {
            // The sample is drawn in [0, 1), so a probability of 1 gives every home and guest
            // supporter a scarf and a probability of 0 gives none.
            return affiliation != CrowdAffiliation.Neutral &&
                   sample < Mathf.Clamp01(probability);
        }

        /// <summary>One shared palette-textured scarf mesh plus a material per match kit, reused by
        /// every scarf-holding supporter. Skipped entirely when the probability is zero.</summary>
        private void BuildScarfResources(NationalTeam? nationA, NationalTeam? nationB)
        {
            // With either nation missing, the scarf materials stay null after ClearGenerated, so
            // CreateSpectator adds no scarves.
            if (_scarfProbability <= 0f || !nationA.HasValue || !nationB.HasValue)
                return;
            MatchKits kits = NationalTeams.KitsForMatch(nationA.Value, nationB.Value);
            _scarfMesh = CrowdScarf.BuildMesh();
            // Upload the mesh and release its CPU copy.
            _scarfMesh.UploadMeshData(true);
            _homeScarfMaterial = BuildScarfMaterial(kits.Home);
            _guestScarfMaterial = BuildScarfMaterial(kits.Guest);
        }

        /// <summary>A near-flat material painted from a two-pixel palette atlas:
        /// column 0 = shirt, column 1 = trim.</summary>
        private Material BuildScarfMaterial(TeamKit kit)
        {
            // A 2×1 texture, used with point filtering and clamping so each half of the scarf's UV
            // range shows one flat kit colour without blending.
            Texture2D atlas = new Texture2D(2, 1, TextureFormat.RGBA32, false, false);
            atlas.name = $"CrowdScarf_{kit.NationalTeam}_{kit.Variant}_Palette";
            atlas.SetPixels(new[] { kit.Shirt, kit.Trim });
            // Upload the atlas, then free its CPU copy.
            atlas.Apply(false, true);

            Material scarfMaterial = MaterialFactory.TexturedLit(Color.white, atlas, Vector2.one);
            atlas.filterMode = FilterMode.Point;
            atlas.wrapMode = TextureWrapMode.Clamp;
            scarfMaterial.name = $"CrowdScarf_{kit.NationalTeam}_{kit.Variant}";
            // Instancing is enabled because every supporter of one side shares this material.
            scarfMaterial.enableInstancing = true;
            if (scarfMaterial.HasProperty("_Smoothness"))
                scarfMaterial.SetFloat("_Smoothness", 0f);
            _generatedTextures.Add(atlas);
            _generatedMaterials.Add(scarfMaterial);
            return scarfMaterial;
        }

        /// <summary>
        /// Builds one material per role for a gender: an untinted baseline, home and guest shirts
        /// tinted to the kit shirts, and a set of casual shirts in colours far from both kits. Each
        /// tinted texture and material is added to the generated lists.
        /// </summary>
        private CrowdMaterialSet BuildMaterials(Texture2D albedo, Texture2D normal,
                                                NationalTeam? nationA, NationalTeam? nationB,
                                                string appearanceName)
        {
            Material baseline = BuildMaterial(albedo, normal, appearanceName + "_Original");
            // Without a match the baseline fills every role, including the casual array, so all
            // spectators look the same.
            if (!nationA.HasValue || !nationB.HasValue)
                return new CrowdMaterialSet(baseline, baseline, baseline, new[] { baseline });
            MatchKits kits = NationalTeams.KitsForMatch(nationA.Value, nationB.Value);

            Texture2D homeAlbedo = BuildShirtAlbedo(albedo, kits.Home.Shirt,
                                                    appearanceName + "_Home");
            Texture2D guestAlbedo = BuildShirtAlbedo(albedo, kits.Guest.Shirt,
                                                     appearanceName + "_Guest");
            Color[] casualColors = SelectCasualShirtColors(kits.Home.Shirt, kits.Guest.Shirt);
            Material[] casual = new Material[casualColors.Length];
            for (int i = 0; i < casualColors.Length; i++)
            {
                Texture2D casualAlbedo = BuildShirtAlbedo(albedo, casualColors[i],
                                                          appearanceName + "_Casual_" + (i + 1));
                casual[i] = BuildMaterial(casualAlbedo, normal,
                                          appearanceName + "_Casual_" + (i + 1));
            }

            return new CrowdMaterialSet(
                BuildMaterial(homeAlbedo, normal, appearanceName + "_" + kits.Home.NationalTeam),
                BuildMaterial(guestAlbedo, normal, appearanceName + "_" + kits.Guest.NationalTeam),
                baseline,
                casual);
        }

        /// <summary>
        /// Greedy farthest-point selection. From 24 evenly spaced hues (saturation 0.7, brightness
        /// alternating 0.82 and 0.66), each round picks the candidate whose nearest colour among
        /// both kit shirts and the colours already chosen is farthest away in RGB. It then removes
        /// that candidate, so no colour repeats.
        /// </summary>
        private static Color[] SelectCasualShirtColors(Color home, Color guest)
        {
            var candidates = new List<Color>(24);
            for (int index = 0; index < 24; index++)
            {
                float hue = (index + 0.5f) / 24f;
                float value = index % 2 == 0 ? 0.82f : 0.66f;
                candidates.Add(Color.HSVToRGB(hue, 0.7f, value));
            }

            var selected = new List<Color>(CasualColorCount);
            while (selected.Count < CasualColorCount)
            {
                int best = 0;
                float bestScore = float.NegativeInfinity;
                for (int candidateIndex = 0; candidateIndex < candidates.Count; candidateIndex++)
                {
                    Color candidate = candidates[candidateIndex];
                    float score = Mathf.Min(ColorDistanceSquared(candidate, home),
                                            ColorDistanceSquared(candidate, guest));
                    foreach (Color existing in selected)
                        score = Mathf.Min(score, ColorDistanceSquared(candidate, existing));
                    // The strict comparison keeps the lowest index on ties, so the result depends
                    // only on the two kit colours.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = candidateIndex;
                    }
                }
                selected.Add(candidates[best]);
                candidates.RemoveAt(best);
            }
            return selected.ToArray();
        }

        /// <summary>
        /// The override wins whenever it is set. Otherwise only iPhone and tvOS players get the
        /// reduced profile. Reduced stands total 167 (far) and 166 (near) spectators at pose rate
        /// 6, and full stands total 333 each at pose rate 12.
        /// </summary>
        private static CrowdPlatformProfile ResolvePlatformProfile(RuntimePlatform platform)
        {
            bool constrained = BakeReducedProfile ??
                (platform == RuntimePlatform.tvOS || platform == RuntimePlatform.IPhonePlayer);
            if (constrained)
            {
                return new CrowdPlatformProfile(
                    new CrowdStandPlan(home: 63, guest: 62, neutral: 42, casual: 37, female: 74),
                    new CrowdStandPlan(home: 62, guest: 63, neutral: 41, casual: 36, female: 73),
                    poseRate: 6f);
            }
            return new CrowdPlatformProfile(
                new CrowdStandPlan(home: 125, guest: 125, neutral: 83, casual: 74, female: 147),
                new CrowdStandPlan(home: 125, guest: 125, neutral: 83, casual: 74, female: 146),
                poseRate: 12f);
        }

        /// <summary>
        /// Sets exactly female entries (clamped to 0 to total) to true, then shuffles them with a
        /// Fisher–Yates pass. The seed comes from the side name with "_Gender", the total and the
        /// female count, so the same plan always gives the same gender layout.
        /// </summary>
        private static bool[] BuildFemaleRoster(string sideName, int total, int female)
        {
            female = Mathf.Clamp(female, 0, total);
            bool[] roster = new bool[total];
            for (int index = 0; index < female; index++)
                roster[index] = true;
            uint state = Seed(sideName + "_Gender", total, female);
            for (int index = total - 1; index > 0; index--)
            {
                // NextFloat stays below 1, so the floor is already at most index. The Min keeps
                // the swap index in range regardless.
                int swap = Mathf.Min(index, Mathf.FloorToInt(NextFloat(ref state) * (index + 1)));
                (roster[index], roster[swap]) = (roster[swap], roster[index]);
            }
            return roster;
        }

        /// <summary>
        /// Shuffles whole blocks rather than single seats, so supporters of each side sit in small
        /// same-affiliation clusters. Example: 125 home gives 25 blocks of 5, and 83 neutral gives
        /// 17 blocks, 15 of 5 and 2 of 4.
        /// </summary>
        private static CrowdAffiliation[] BuildAffiliationRoster(string sideName, int home, int guest, int neutral)
        {
            int total = home + guest + neutral;
            var blocks = new List<(CrowdAffiliation affiliation, int count)>(total / 5 + 3);
            AddAffiliationBlocks(blocks, CrowdAffiliation.Home, home);
            AddAffiliationBlocks(blocks, CrowdAffiliation.Guest, guest);
            AddAffiliationBlocks(blocks, CrowdAffiliation.Neutral, neutral);
            // The seed mixes the side name with the total and the block count, so each side and
            // plan has its own fixed order.
            uint state = Seed(sideName, total, blocks.Count);
            for (int index = blocks.Count - 1; index > 0; index--)
            {
                int swap = Mathf.Min(index, Mathf.FloorToInt(NextFloat(ref state) * (index + 1)));
                (blocks[index], blocks[swap]) = (blocks[swap], blocks[index]);
            }

            var roster = new CrowdAffiliation[total];
            int cursor = 0;
            foreach ((CrowdAffiliation affiliation, int count) in blocks)
            {
                for (int member = 0; member < count; member++)
                    roster[cursor++] = affiliation;
            }
            return roster;
        }

        /// <summary>Splits a group into blocks of at most five seats of the same affiliation.</summary>
        private static void AddAffiliationBlocks(ICollection<(CrowdAffiliation affiliation, int count)> blocks,
                                                 CrowdAffiliation affiliation, int count)
        {
            if (count <= 0)
                return;
            // Uses the fewest blocks that keep each at five or fewer, then spreads the remainder
            // over the first blocks. Example: 42 gives 9 blocks, base size 4 with 6 extra, so six
            // blocks of 5 and three of 4.
            int blockCount = Mathf.CeilToInt(count / 5f);
            int baseSize = count / blockCount;
            int extra = count % blockCount;
            for (int index = 0; index < blockCount; index++)
            {
                int size = baseSize + (index < extra ? 1 : 0);
                blocks.Add((affiliation, size));
            }
        }

        /// <summary>
        /// True for the index where floor(index × casual / neutral) steps up. This spreads casual
        /// seats evenly and gives exactly casual of them when casual ≤ neutral, or all of them
        /// otherwise. Example: 83 neutrals with 74 casual makes index 0 plain and index 1 casual.
        /// </summary>
        private static bool IsCasualNeutral(int neutralIndex, int neutralCount, int casualCount)
        {
            return neutralCount > 0 && casualCount > 0 &&
                   (neutralIndex + 1) * casualCount / neutralCount != neutralIndex * casualCount / neutralCount;
        }

        /// <summary>
        /// Alpha is ignored; only the RGB channels count toward the distance.
        /// </summary>
        private static float ColorDistanceSquared(Color left, Color right)
        {
            float red = left.r - right.r;
            float green = left.g - right.g;
            float blue = left.b - right.b;
            return red * red + green * green + blue * blue;
        }

        /// <summary>
        /// Each property is set only when the shader exposes it. The normal map keyword is enabled
        /// together with the bump texture so the shader samples it.
        /// </summary>
        private Material BuildMaterial(Texture2D albedo, Texture2D normal, string suffix)
        {
            Material material = MaterialFactory.TexturedLit(Color.white, albedo, Vector2.one);
            material.name = "CrowdSpectator_" + suffix;
            if (material.HasProperty("_Metallic"))
                material.SetFloat("_Metallic", 0f);
            if (material.HasProperty("_Smoothness"))
                material.SetFloat("_Smoothness", 0.2f);
            if (material.HasProperty("_BumpMap"))
            {
                material.SetTexture("_BumpMap", normal);
                material.SetFloat("_BumpScale", 0.65f);
                material.EnableKeyword("_NORMALMAP");
            }
            _generatedMaterials.Add(material);
            return material;
        }

        /// <summary>
        /// Reads every pixel of the source, so the source albedo must be CPU-readable. The copy
        /// gets mip maps and is then made non-readable, which frees its CPU pixels.
        /// </summary>
        private Texture2D BuildShirtAlbedo(Texture2D source, Color shirtColor, string suffix)
        {
            Color32[] pixels = source.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = TintShirtPixel(pixels[i], shirtColor);

            Texture2D albedo = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true, false);
            albedo.name = "CrowdSpectator_" + suffix + "_Albedo";
            albedo.filterMode = source.filterMode;
            albedo.wrapMode = source.wrapMode;
            albedo.anisoLevel = source.anisoLevel;
            albedo.SetPixels32(pixels);
            albedo.Apply(true, true);
            _generatedTextures.Add(albedo);
            return albedo;
        }

        /// <summary>Recolours the saturated red shirt pixels of the source albedo, keeping their shading.</summary>
        private static Color32 TintShirtPixel(Color32 source, Color shirtColor)
        {
            Color color = source;
            Color.RGBToHSV(color, out float hue, out float saturation, out float value);
            // A pixel counts as shirt when its hue lies within about 0.045 of pure red on either
            // side of the wrap, with saturation at least 0.62 and brightness at least 0.38.
            // Everything else, such as skin and trousers, is returned unchanged.
            bool shirt = (hue <= 0.045f || hue >= 0.965f) && saturation >= 0.62f && value >= 0.38f;
            if (!shirt)
                return source;
            // Brightness 0.82 maps to the exact kit colour. Example: a shirt pixel at brightness
            // 0.41 gets shade 0.5, giving half the kit colour. The clamp keeps the shade between
            // 0.42 and 1.18.
            float shade = Mathf.Clamp(value / 0.82f, 0.42f, 1.18f);
            return new Color(Mathf.Clamp01(shirtColor.r * shade),
                             Mathf.Clamp01(shirtColor.g * shade),
                             Mathf.Clamp01(shirtColor.b * shade),
                             color.a);
        }

        /// <summary>
        /// One straight line of seats: centre at seat height, a unit horizontal direction, its full
        /// length and its 1-based row.
        /// </summary>
        private readonly struct CrowdSeatSpan
        {
            public readonly string Name;
            public readonly Vector3 Center;
            public readonly Vector3 Direction;
            public readonly float Length;
            public readonly int Row;

            public CrowdSeatSpan(string name, int row, Vector3 center, Vector3 direction, float length)
            {
                Name = name;
                Row = row;
                Center = center;
                // A zero direction falls back to the x axis, so the Lerp along the span never
                // multiplies by a NaN normal.
                Direction = direction.sqrMagnitude > Mathf.Epsilon ? direction.normalized : Vector3.right;
                Length = Mathf.Max(0f, length);
            }
        }

        private readonly struct CrowdSurfaceTriangle
        {
            public readonly Vector3 A, B, C;
            /// <summary>
            /// The mean height of the three vertices. It groups triangles into height bands and
            /// compares them with foot heights.
            /// </summary>
            public readonly float Height;

            public CrowdSurfaceTriangle(Vector3 a, Vector3 b, Vector3 c, float height)
            {
                A = a; B = b; C = c; Height = height;
            }
        }

        /// <summary>Spectator counts for one stadium side.</summary>
        private readonly struct CrowdStandPlan
        {
            public readonly int Home, Guest, Neutral, Casual, Female;
            /// <summary>
            /// Casual and female counts are subsets of these spectators, so they are not added to
            /// the total.
            /// </summary>
            public int Total { get { return Home + Guest + Neutral; } }

            public CrowdStandPlan(int home, int guest, int neutral, int casual, int female)
            {
                Home = home; Guest = guest; Neutral = neutral; Casual = casual; Female = female;
            }
        }

        private readonly struct CrowdPlatformProfile
        {
            public readonly CrowdStandPlan Far;
            public readonly CrowdStandPlan Near;
            public readonly float PoseRate;
            public CrowdPlatformProfile(CrowdStandPlan far, CrowdStandPlan near, float poseRate)
            {
                Far = far; Near = near; PoseRate = poseRate;
            }
        }

        private readonly struct CrowdMaterialSet
        {
            private readonly Material _home;
            private readonly Material _guest;
            private readonly Material _neutral;
            private readonly Material[] _casual;

            public CrowdMaterialSet(Material home, Material guest, Material neutral,
                                    Material[] casual)
            {
                _home = home;
                _guest = guest;
                _neutral = neutral;
                _casual = casual;
            }

            /// <summary>
            /// Casual wins over affiliation whenever a casual palette exists. Example: seed 10 with
            /// 8 casual materials picks index 2. Otherwise home and guest get their kit materials,
            /// and any other affiliation gets the neutral baseline.
            /// </summary>
            public Material For(CrowdAffiliation affiliation, bool casual, uint seed)
            {
                if (casual && _casual != null && _casual.Length > 0)
                    return _casual[(int)(seed % (uint)_casual.Length)];
                switch (affiliation)
                {
                    case CrowdAffiliation.Home: return _home;
                    case CrowdAffiliation.Guest: return _guest;
                    default: return _neutral;
                }
            }
        }

        /// <summary>
        /// Scans rows 1 to 6. For each row it adds the three main terrace sections first and then
        /// any usable corner pieces, so the list goes row by row from the bottom. Main spans always
        /// run along x, at the top of their bench or terrace section.
        /// </summary>
        private static List<CrowdSeatSpan> CollectSeatSpans(Transform stand, float cellSize)
        {
            var spans = new List<CrowdSeatSpan>(RowsPerStand * (SectionsPerRow + CornerTerracePrefixes.Length));
            for (int row = 1; row <= RowsPerStand; row++)
            {
                if (TryTerraceBounds(stand, row, out Bounds terrace))
                {
                    for (int sectionIndex = 0; sectionIndex < SectionsPerRow; sectionIndex++)
                    {
                        StandSection section = (StandSection)sectionIndex;
                        // A bench found on the terrace gives the seat line its position and width.
                        // Without one, the third of the terrace bounds for this section is used.
                        Bounds seats = TryBenchForTerrace(stand, terrace, section, out Bounds bench)
                            ? bench : SectionBounds(terrace, section);
                        Vector3 center = seats.center;
                        center.y = seats.max.y;
                        spans.Add(new CrowdSeatSpan(
                            $"Main_{row:D2}_{section}", row, center, Vector3.right, seats.size.x));
                    }
                }

                foreach (string prefix in CornerTerracePrefixes)
                {
                    string partName = $"{prefix}{row:D2}";
                    if (TryTerraceSpan(stand, partName, row, cellSize, out CrowdSeatSpan span))
                        spans.Add(span);
                }
            }
            return spans;
        }

        /// <summary>
        /// Finds the corner piece named exactly partName, falling back to prefix matches, and fits
        /// a seat line to its highest near-flat band. That line runs along the band's main
        /// horizontal axis and spans its full extent.
        /// </summary>
        private static bool TryTerraceSpan(Transform stand, string partName, int row,
                                           float cellSize, out CrowdSeatSpan span)
        {
            var renderers = new List<Renderer>();
            foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.name == partName)
                    renderers.Add(renderer);
            }
            if (renderers.Count == 0)
            {
                foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
                {
                    if (renderer.name.StartsWith(partName))
                        renderers.Add(renderer);
                }
            }

            // Every near-horizontal triangle is a candidate; a standing person prefers the
            // highest seating band.
            var surfaces = new List<CrowdSurfaceTriangle>();
            float highestSurfaceHeight = float.NegativeInfinity;
            foreach (Renderer renderer in renderers)
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                Mesh sourceMesh = filter != null ? filter.sharedMesh : null;
                if (sourceMesh == null || !sourceMesh.isReadable)
                    continue;
                Vector3[] vertices = sourceMesh.vertices;
                int[] indices = sourceMesh.triangles;
                for (int index = 0; index + 2 < indices.Length; index += 3)
                {
                    Vector3 a = filter.transform.TransformPoint(vertices[indices[index]]);
                    Vector3 b = filter.transform.TransformPoint(vertices[indices[index + 1]]);
                    Vector3 c = filter.transform.TransformPoint(vertices[indices[index + 2]]);
                    Vector3 cross = Vector3.Cross(b - a, c - a);
                    // Degenerate triangles are dropped, as are triangles whose normal has a
                    // vertical part below 0.72, which means tilted more than about 44°.
                    if (cross.sqrMagnitude <= Mathf.Epsilon ||
                        Mathf.Abs(cross.normalized.y) < 0.72f)
                    {
                        continue;
                    }
                    float height = (a.y + b.y + c.y) / 3f;
                    surfaces.Add(new CrowdSurfaceTriangle(a, b, c, height));
                    highestSurfaceHeight = Mathf.Max(highestSurfaceHeight, height);
                }
            }
            if (surfaces.Count == 0)
            {
                span = default;
                return false;
            }

            // Keep only the triangles of the highest band, within a small tolerance.
            float tolerance = Mathf.Max(0.0005f, cellSize * 0.015f);
            var selected = new List<Vector3>();
            foreach (CrowdSurfaceTriangle surface in surfaces)
            {
                if (surface.Height >= highestSurfaceHeight - tolerance)
                {
                    selected.Add(surface.A);
                    selected.Add(surface.B);
                    selected.Add(surface.C);
                }
            }
            if (selected.Count == 0)
            {
                span = default;
                return false;
            }

            // Vertices are added once per triangle, so shared vertices weigh more in the mean and
            // the axis fit.
            Vector3 mean = Vector3.zero;
            foreach (Vector3 point in selected)
                mean += point;
            mean /= selected.Count;

            // Align the seat line with the corner's principal horizontal axis.
            float xx = 0f, xz = 0f, zz = 0f;
            foreach (Vector3 point in selected)
            {
                float dx = point.x - mean.x;
                float dz = point.z - mean.z;
                xx += dx * dx;
                xz += dx * dz;
                zz += dz * dz;
            }
            // Half the angle of the 2D covariance gives the direction of largest spread in the
            // horizontal plane. Example: points spread along z only give xz = 0 and xx - zz < 0,
            // so the angle is π/2 and the direction is the z axis.
            float angle = 0.5f * Mathf.Atan2(2f * xz, xx - zz);
            Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            float minimum = float.PositiveInfinity;
            float maximum = float.NegativeInfinity;
            foreach (Vector3 point in selected)
            {
                float along = Vector3.Dot(point - mean, direction);
                minimum = Mathf.Min(minimum, along);
                maximum = Mathf.Max(maximum, along);
            }
            Vector3 center = mean + direction * ((minimum + maximum) * 0.5f);
            center.y = mean.y;
            span = new CrowdSeatSpan(partName, row, center, direction, maximum - minimum);
            // The span is still written out, but it is rejected when shorter than a quarter cell.
            return span.Length > cellSize * 0.25f;
        }

        private static bool TryTerraceBounds(Transform stand, int row, out Bounds bounds)
        {
            // Every renderer whose name starts with "Main_Terrace_" plus the two-digit row (for
            // row 3, "Main_Terrace_03") is merged into one world-space box.
            string prefix = TerracePrefix + row.ToString("D2");
            bounds = default;
            bool found = false;
            foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.name.StartsWith(prefix))
                    continue;
                if (found)
                    bounds.Encapsulate(renderer.bounds);
                else
                {
                    bounds = renderer.bounds;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the world-space box of the vertices of all enabled skinned renderers under root.
        /// The box uses the pose they currently hold.
        /// </summary>
        private static bool TryGeometryBounds(Transform root, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            // Bake the current pose so the bounds follow the actual vertices rather than the
            // skinned renderer's cached bounds.
            Mesh bakedPose = new Mesh();
            var vertices = new List<Vector3>();
            try
            {
                foreach (SkinnedMeshRenderer renderer in root.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    if (!renderer.enabled)
                        continue;
                    renderer.BakeMesh(bakedPose);
                    bakedPose.GetVertices(vertices);
                    foreach (Vector3 local in vertices)
                    {
                        Vector3 world = renderer.transform.TransformPoint(local);
                        if (found)
                            bounds.Encapsulate(world);
                        else
                        {
                            bounds = new Bounds(world, Vector3.zero);
                            found = true;
                        }
                    }
                }
            }
            finally
            {
                // The temporary mesh is destroyed even if a bake throws.
                ReleaseGeneratedObject(bakedPose);
            }
            return found;
        }

        /// <summary>
        /// Picks the plank meant for one section of a terrace. Each enabled "Plank_" renderer is
        /// scored by four times its vertical gap to the terrace top plus its z distance from the
        /// terrace centre. Planks within a quarter of the terrace height of the best score are kept
        /// and ordered left to right.
        /// </summary>
        private static bool TryBenchForTerrace(Transform stand, Bounds terrace, StandSection section, out Bounds bench)
        {
            bench = default;
            float bestScore = float.PositiveInfinity;
            // Score every enabled plank by how closely it sits on top of this terrace.
            var candidates = new List<(Bounds bounds, float score)>();
            foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.enabled || !renderer.name.StartsWith("Plank_"))
                    continue;
                Bounds candidate = renderer.bounds;
                float verticalError = Mathf.Abs(candidate.min.y - terrace.max.y);
                float downTerraceError = Mathf.Abs(candidate.center.z - terrace.center.z);
                float score = verticalError * 4f + downTerraceError;
                candidates.Add((candidate, score));
                bestScore = Mathf.Min(bestScore, score);
            }
            if (candidates.Count == 0)
                return false;
            float tolerance = Mathf.Max(0.001f, terrace.size.y * 0.25f);
            var backRow = new List<Bounds>(SectionsPerRow);
            foreach ((Bounds candidate, float score) in candidates)
            {
                if (score <= bestScore + tolerance)
                    backRow.Add(candidate);
            }
            backRow.Sort((a, b) => a.center.x.CompareTo(b.center.x));
            // A single bench spanning the row is split into sections.
            if (backRow.Count == 1)
            {
                bench = SectionBounds(backRow[0], section);
                return true;
            }
            // Several benches: map the section onto the left-to-right bench order.
            int last = backRow.Count - 1;
            // Maps sections 0, 1 and 2 to the first, middle and last bench. Example: 5 benches put
            // section 1 on bench 2. With 2 benches, RoundToInt(0.5) rounds to the even value 0, so
            // section 1 shares the left bench.
            int mappedIndex = Mathf.RoundToInt((int)section * last * 0.5f);
            bench = backRow[Mathf.Clamp(mappedIndex, 0, last)];
            return true;
        }

        /// <summary>
        /// Cuts the box into equal thirds along x and keeps the other axes. Example: min.x 0 and
        /// width 9 gives section 2 a centre x of 7.5 and a width of 3.
        /// </summary>
        private static Bounds SectionBounds(Bounds whole, StandSection section)
        {
            Vector3 size = whole.size;
            size.x /= SectionsPerRow;
            Vector3 center = whole.center;
            center.x = whole.min.x + size.x * ((int)section + 0.5f);
            return new Bounds(center, size);
        }

        /// <summary>
        /// Puts the one material into every slot of every renderer and turns off shadows for each.
        /// Skinned renderers also stop updating off screen and use two-bone skinning.
        /// </summary>
        private static void ApplyMaterial(Transform root, Material material)
        {
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    materials[i] = material;
                renderer.sharedMaterials = materials;
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                if (renderer is SkinnedMeshRenderer skinned)
                {
                    skinned.updateWhenOffscreen = false;
                    skinned.quality = SkinQuality.Bone2;
                }
            }
        }

        /// <summary>
        /// Removes colliders, rigidbodies, cameras and lights from the clone. Only the first
        /// Animator found is kept active, with no controller, no root motion and full culling when
        /// off screen; any others are disabled.
        /// </summary>
        private static Animator PrepareModel(Transform root)
        {
            foreach (Collider collider in root.GetComponentsInChildren<Collider>(true))
                ReleaseGeneratedObject(collider);
            foreach (Rigidbody body in root.GetComponentsInChildren<Rigidbody>(true))
                ReleaseGeneratedObject(body);
            Animator primary = null;
            foreach (Animator animator in root.GetComponentsInChildren<Animator>(true))
            {
                if (primary == null)
                {
                    primary = animator;
                    animator.enabled = true;
                    animator.runtimeAnimatorController = null;
                    animator.applyRootMotion = false;
                    animator.cullingMode = AnimatorCullingMode.CullCompletely;
                }
                else
                    animator.enabled = false;
            }
            foreach (Camera camera in root.GetComponentsInChildren<Camera>(true))
                ReleaseGeneratedObject(camera);
            foreach (Light light in root.GetComponentsInChildren<Light>(true))
                ReleaseGeneratedObject(light);
            return primary;
        }

        /// <summary>
        /// Passes the event to every motion component under the crowd root, inactive ones included.
        /// Baked spectators not yet restored have no motion component and do not react.
        /// </summary>
        public void PlayGoalReaction(Team scoringTeam, int reactionSeed)
        {
            if (_crowdRoot == null) return;
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                motion.PlayGoalReaction(scoringTeam, reactionSeed);
            }
        }

        public void ReleaseGoalReaction()
        {
            if (_crowdRoot == null) return;
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                motion.ReleaseGoalReaction();
            }
        }

        public void PlayGoodPlayReaction(Team team, int reactionSeed)
        {
            if (_crowdRoot == null) return;
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                motion.PlayGoodPlayReaction(team, reactionSeed);
            }
        }

        public void PlayBadPlayReaction(Team team, int reactionSeed)
        {
            if (_crowdRoot == null) return;
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                motion.PlayBadPlayReaction(team, reactionSeed);
            }
        }

        public void PlayDuelReaction(Team successfulTeam, Team failedTeam, int reactionSeed)
        {
            if (_crowdRoot == null) return;
            foreach (CrowdSpectatorMotion motion in _crowdRoot.GetComponentsInChildren<CrowdSpectatorMotion>(true))
            {
                motion.PlayDuelReaction(successfulTeam, failedTeam, reactionSeed);
            }
        }

        /// <summary>
        /// Reuses a child already named "Crowd" before creating one, so a rebuild fills the
        /// existing root.
        /// </summary>
        private void EnsureCrowdRoot()
        {
            _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot != null)
                return;

            GameObject root = new GameObject(CrowdRootName);
            root.transform.SetParent(transform, false);
            _crowdRoot = root.transform;
        }

        /// <summary>
        /// Requires _crowdRoot to be set. The clear drops all previous registrations, so callers
        /// must register their spectators again afterwards.
        /// </summary>
        private void EnsureLodController()
        {
            _lod = _crowdRoot.GetComponent<CrowdLodController>();
            if (_lod == null)
                _lod = _crowdRoot.gameObject.AddComponent<CrowdLodController>();
            _lod.Clear();
        }

        private Mesh[][] ResolveLodVariants(GameObject prefab)
        {
            Mesh[][] cached;
            // One lookup per prefab between clears. The stored arrays come from
            // CrowdLodMeshes.SharedVariants.
            if (!_lodVariants.TryGetValue(prefab, out cached))
            {
                cached = CrowdLodMeshes.SharedVariants(prefab);
                _lodVariants.Add(prefab, cached);
            }
            return cached;
        }

        /// <summary>
        /// Destroys everything this component generated: all crowd children (back to front, so
        /// removal does not shift the remaining indices), tracked materials and textures, and the
        /// scarf mesh. It also empties both caches and the LOD registrations. The static installed
        /// albedos are left as they are.
        /// </summary>
        private void ClearGenerated()
        {
            _modelGeometryBounds.Clear();
            _lodVariants.Clear();
            if (_lod != null)
                _lod.Clear();
            if (_crowdRoot == null)
                _crowdRoot = transform.Find(CrowdRootName);
            if (_crowdRoot != null)
            {
                for (int i = _crowdRoot.childCount - 1; i >= 0; i--)
                    ReleaseGeneratedObject(_crowdRoot.GetChild(i).gameObject);
            }
            foreach (Material material in _generatedMaterials)
            {
                ReleaseGeneratedObject(material);
            }
            _generatedMaterials.Clear();
            foreach (Texture2D texture in _generatedTextures)
            {
                ReleaseGeneratedObject(texture);
            }
            _generatedTextures.Clear();
            ReleaseGeneratedObject(_scarfMesh);
            _scarfMesh = null;
            _homeScarfMaterial = null;
            _guestScarfMaterial = null;
        }

        private void OnDestroy()
        {
            ClearGenerated();
        }

        private bool TryCachedGeometryBounds(GameObject prefab, Transform model, out Bounds bounds)
        {
            if (!_modelGeometryBounds.TryGetValue(prefab, out bounds))
            {
                if (!TryGeometryBounds(model, out bounds))
                    return false;
                // Cache source-pose bounds in local space, not in whichever spectator first used the
                // prefab.
                bounds.center -= model.position;
                _modelGeometryBounds.Add(prefab, bounds);
            }
            bounds.center += model.position;
            return true;
        }

        /// <summary>
        /// Collects world-space triangles from enabled, readable meshes anywhere in the stand whose
        /// normal is within about 11° of vertical. This is much stricter than the corner span fit,
        /// so only real floor, step and bench tops count.
        /// </summary>
        private static List<CrowdSurfaceTriangle> CollectStandingSurfaces(Transform stand)
        {
            var surfaces = new List<CrowdSurfaceTriangle>();
            foreach (MeshFilter filter in stand.GetComponentsInChildren<MeshFilter>(true))
            {
                Renderer renderer = filter.GetComponent<Renderer>();
                Mesh mesh = filter.sharedMesh;
                if (renderer == null || !renderer.enabled || mesh == null || !mesh.isReadable)
                    continue;
                Vector3[] vertices = mesh.vertices;
                int[] indices = mesh.triangles;
                for (int index = 0; index + 2 < indices.Length; index += 3)
                {
                    Vector3 a = filter.transform.TransformPoint(vertices[indices[index]]);
                    Vector3 b = filter.transform.TransformPoint(vertices[indices[index + 1]]);
                    Vector3 c = filter.transform.TransformPoint(vertices[indices[index + 2]]);
                    Vector3 normal = Vector3.Cross(b - a, c - a);
                    if (normal.sqrMagnitude < 1e-8f ||
                        Mathf.Abs(normal.normalized.y) < 0.98f)
                    {
                        continue;
                    }
                    surfaces.Add(new CrowdSurfaceTriangle(a, b, c, (a.y + b.y + c.y) / 3f));
                }
            }
            return surfaces;
        }

        /// <summary>
        /// Works in seat coordinates: along the row and across it. Faces at foot height give the
        /// across ranges a foot may stand in. Higher faces, probed at the seat and 0.2 cells to
        /// either side, block the ranges they cover. The method returns the point moved across the
        /// row to the centre of the free gap nearest the line.
        /// </summary>
        private static Vector3 ResolveSeatPosition(Vector3 preferred, Vector3 rowDirection,
                                                   float cellSize, List<CrowdSurfaceTriangle> surfaces)
        {
            float width = cellSize * 0.2f;
            float tolerance = cellSize * 0.015f;
            var footRanges = new List<Vector2>();
            var blockedRanges = new List<Vector2>();
            float nearestBaseOffset = float.PositiveInfinity;
            foreach (CrowdSurfaceTriangle surface in surfaces)
            {
                if (TrySurfaceInterval(surface, preferred, rowDirection, out Vector2 interval))
                {
                    float centre = (interval.x + interval.y) * 0.5f;
                    if (Mathf.Abs(centre) < Mathf.Abs(nearestBaseOffset))
                        nearestBaseOffset = centre;
                    if (Mathf.Abs(surface.Height - preferred.y) <= tolerance)
                        footRanges.Add(interval);
                }
                // A face above foot level is treated as an obstacle and widened by the body width
                // on both sides. Faces at or below foot level never block.
                if (surface.Height <= preferred.y + tolerance)
                    continue;
                for (int direction = -1; direction <= 1; direction++)
                {
                    if (TrySurfaceInterval(surface,
                                           preferred + rowDirection * (direction * width),
                                           rowDirection, out Vector2 bandInterval))
                    {
                        blockedRanges.Add(new Vector2(bandInterval.x - width, bandInterval.y + width));
                    }
                }
            }

            MergeIntervals(footRanges);
            MergeIntervals(blockedRanges);
            float bestDistance = float.PositiveInfinity;
            float best = 0f;
            // A gap narrower than 1% of a cell is ignored. Of the remaining gaps, the one whose
            // centre lies closest to the seat line wins.
            void Consider(float start, float end)
            {
                if (end - start < cellSize * 0.01f)
                    return;
                float candidate = (start + end) * 0.5f;
                if (Mathf.Abs(candidate) >= bestDistance)
                    return;
                bestDistance = Mathf.Abs(candidate);
                best = candidate;
            }

            foreach (Vector2 foot in footRanges)
            {
                // Each foot range is shrunk by the body width at both ends. Blocked ranges are
                // sorted by start, so the scan can stop at the first one starting past the end.
                float cursor = foot.x + width;
                float end = foot.y - width;
                foreach (Vector2 blocked in blockedRanges)
                {
                    if (blocked.y <= cursor)
                        continue;
                    if (blocked.x >= end)
                        break;
                    Consider(cursor, Mathf.Min(end, blocked.x));
                    cursor = Mathf.Max(cursor, blocked.y);
                }
                Consider(cursor, end);
            }
            // When no free gap exists, the point moves to the nearest face centre on the line. Its
            // height is then set to the highest face covering that exact spot.
            if (float.IsPositiveInfinity(bestDistance))
            {
                // No free gap: snap to the nearest horizontal face along this seat line and take
                // its height.
                float nearest = nearestBaseOffset;
                foreach (Vector2 foot in footRanges)
                {
                    float centre = (foot.x + foot.y) * 0.5f;
                    if (float.IsPositiveInfinity(nearest) ||
                        Mathf.Abs(centre) < Mathf.Abs(nearest))
                        nearest = centre;
                }
                if (!float.IsPositiveInfinity(nearest))
                    preferred += new Vector3(-rowDirection.z, 0f, rowDirection.x) * nearest;
                float bottom = float.NegativeInfinity;
                foreach (CrowdSurfaceTriangle surface in surfaces)
                {
                    if (TrySurfaceInterval(surface, preferred, rowDirection, out Vector2 interval) &&
                        interval.x <= 1e-5f && interval.y >= -1e-5f)
                    {
                        bottom = Mathf.Max(bottom, surface.Height);
                    }
                }
                if (!float.IsNegativeInfinity(bottom))
                    preferred.y = bottom;
                return preferred;
            }
            return preferred + new Vector3(-rowDirection.z, 0f, rowDirection.x) * best;
        }

        /// <summary>Projects a triangle into seat coordinates and returns the range it covers across the
        /// seat line at the origin.</summary>
        private static bool TrySurfaceInterval(CrowdSurfaceTriangle surface, Vector3 origin,
                                               Vector3 direction, out Vector2 interval)
        {
            // The across axis is the row direction turned 90° in the horizontal plane. For a row
            // along x it is the z axis.
            Vector3 across = new Vector3(-direction.z, 0f, direction.x);
            Vector2 Project(Vector3 point)
            {
                return new Vector2(Vector3.Dot(point - origin, direction),
                                   Vector3.Dot(point - origin, across));
            }
            Vector2 a = Project(surface.A);
            Vector2 b = Project(surface.B);
            Vector2 c = Project(surface.C);
            float min = float.PositiveInfinity;
            float max = float.NegativeInfinity;
            void Include(float value)
            {
                min = Mathf.Min(min, value);
                max = Mathf.Max(max, value);
            }
            // Records a vertex lying on the line and, when an edge crosses the line, the across
            // value where it crosses. Example: an edge from (-1, 0) to (1, 2) crosses at t = 0.5,
            // giving across = 1.
            void Edge(Vector2 from, Vector2 to)
            {
                if (Mathf.Abs(from.x) < 1e-5f)
                    Include(from.y);
                if (from.x * to.x >= 0f || Mathf.Abs(to.x - from.x) < 1e-5f)
                    return;
                Include(Mathf.Lerp(from.y, to.y, -from.x / (to.x - from.x)));
            }
            Edge(a, b);
            Edge(b, c);
            Edge(c, a);
            interval = new Vector2(min, max);
            // A triangle that misses the line, or only touches it at one point, returns false.
            return max - min > 1e-5f;
        }

        /// <summary>
        /// Sorts by start, then merges in place any interval that overlaps or touches its
        /// predecessor within 1e-5. Example: (0,2), (1,3), (5,6) becomes (0,3), (5,6). An empty or
        /// single-item list is left as it is.
        /// </summary>
        private static void MergeIntervals(List<Vector2> intervals)
        {
            intervals.Sort((a, b) => a.x.CompareTo(b.x));
            int write = 1;
            while (write < intervals.Count)
            {
                Vector2 previous = intervals[write - 1];
                Vector2 current = intervals[write];
                if (current.x > previous.y + 1e-5f)
                {
                    write++;
                }
                else
                {
                    intervals[write - 1] = new Vector2(previous.x, Mathf.Max(previous.y, current.y));
                    intervals.RemoveAt(write);
                }
            }
        }

        private static void ReleaseGeneratedObject(Object value)
        {
            // This is Unity's overloaded null check, so objects already destroyed are skipped as
            // well.
            if (value == null)
                return;
            if (Application.isPlaying)
                Destroy(value);
            else
                DestroyImmediate(value);
        }

        /// <summary>
        /// Hashes the side name character by character, then mixes in cluster × 31 + member × 101.
        /// Different sides and indices therefore give separate, repeatable streams.
        /// </summary>
        private static uint Seed(string side, int cluster, int member)
        {
            unchecked
            {
                uint value = 2166136261u;
                foreach (char character in side)
                {
                    value ^= character;
                    value *= 16777619u;
                }
                value ^= (uint)(cluster * 31 + member * 101);
                value *= 16777619u;
                // A zero state would stay zero forever under the xorshift in NextFloat, so it is
                // replaced with 1.
                return value == 0u ? 1u : value;
            }
        }

        /// <summary>
        /// One xorshift step with shifts 13, 17 and 5, which advances state in place. The low 24
        /// bits divided by 2^24 give a value from 0 up to just below 1, in steps of 2^-24.
        /// </summary>
        private static float NextFloat(ref uint state)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return (state & 0xFFFFFFu) / 16777216f;
        }
    }
}
