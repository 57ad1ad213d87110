/*
 * Builds a porcelain slab and a stone wall around an existing pitch and its apron, then hands off
 * to the stadium, crowd, ground and panorama builders. One component on a root object found by
 * name is reused or created. CreateOrUpdate runs the whole rebuild within one call, while
 * CreateOrUpdateAsync yields between stages so a coroutine can spread the work over frames. The
 * rebuild measures the Pitch and PitchApron renderers under the BoardView and derives a cell size
 * from them. It sizes the slab and wall in cell units and stores bounds and a ground height that
 * later stages read back. The wall mesh and both materials are created and owned here, and
 * OnDestroy releases them.
 */
namespace TacticsFootball.Game
{
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Serialization;

    /// <summary>Runtime-generated pitch, raised field frame, and grounded stadium shell.</summary>
    [DisallowMultipleComponent]
    public sealed class TabletopEnvironment : MonoBehaviour
    {
        /// <summary>
        /// GameObject.Find matches any active object with this name, so whatever object carries it
        /// becomes the root.
        /// </summary>
        private const string RootName = "TabletopEnvironment";
        private const string BoardBaseName = "FieldBoardBase";
        private const string BoardFrameName = "FieldBoardFrame";
        /// <summary>
        /// A child with this name under the root is removed by RemoveLegacyTable.
        /// </summary>
        private const string LegacyTableTopName = "TableTop";

        [Header("Board proportions (in pitch-cell units)")]
        [SerializeField, Range(0.5f, 1.00f)] private float _boardMargin = 0.750f;
        [SerializeField, Min(0.2f)] private float _boardThickness = 0.8f;
        /// <summary>
        /// Passed to the wall builder as its inset after BuildFrame floors it at 0.05 cells.
        /// </summary>
        [SerializeField, Min(0.05f)] private float _frameWidth = 0.22f;

        [Header("Pitch stone wall (use Rebuild Pitch Wall after editing)")]
        [FormerlySerializedAs("_frameHeightAboveGrass")]
        [Tooltip("Height above the green apron. At 0.72 the unchanged banners project slightly above the stone.")]
        [SerializeField, Range(0.45f, 1.2f)] private float _pitchWallHeight = 0.72f;
        [SerializeField, Range(0.25f, 3f)] private float _pitchWallTiling = 1f;
        [FormerlySerializedAs("_tableGap")]
        [SerializeField, Min(0f)] private float _groundClearance = 0.04f;
        /// <summary>
        /// Size in cells of one repeat of the porcelain texture on the slab;
        /// SetPorcelainTextureScale never lets a repeat be smaller than one cell.
        /// </summary>
        [SerializeField, Min(1f)] private float _porcelainRepeatSize = 4f;

        [Header("Colours")]
        [SerializeField] private Color _boardColor = new Color(0.88f, 0.84f, 0.74f);

        /// <summary>
        /// These results are serialized, so the Rebuild Pitch Wall menu can rebuild the wall from
        /// the last full build without a BoardView.
        /// </summary>
        [SerializeField] private Bounds _boardBounds;
        [SerializeField] private Bounds _pitchApronBounds;
        [SerializeField] private float _groundLevelY;
        [SerializeField] private float _cellSize;
        [SerializeField] private Bounds _pitchWallBounds;
        /// <summary>
        /// Filled by StadiumRetainingWall.BuildPitch through a ref and released in OnDestroy.
        /// </summary>
        private Mesh _pitchWallMesh;
        private Material _boardMaterial;
        private Material _frameMaterial;

        public Bounds BoardBounds => _boardBounds;
        public Bounds PitchApronBounds => _pitchApronBounds;
        public float GroundLevelY => _groundLevelY;
        public float CellSize => _cellSize;
        public Bounds PitchWallBounds => _pitchWallBounds;

        /// <summary>
        /// Finds or creates the root and component, then rebuilds at once with the crowd populated.
        /// </summary>
        public static TabletopEnvironment CreateOrUpdate(
            BoardView board,
            NationalTeam? nationA = null,
            NationalTeam? nationB = null)
        {
            GameObject root = GameObject.Find(RootName);
            if (root == null)
            {
                root = new GameObject(RootName);
            }

            TabletopEnvironment tabletop = root.GetComponent<TabletopEnvironment>();
            if (tabletop == null)
            {
                tabletop = root.AddComponent<TabletopEnvironment>();
            }

            tabletop.Rebuild(board, nationA, nationB);
            return tabletop;
        }

        public static IEnumerator CreateOrUpdateAsync(BoardView board, NationalTeam nationA, NationalTeam nationB, bool populateCrowd = true)
        {
            GameObject root = GameObject.Find(RootName) ?? new GameObject(RootName);
            TabletopEnvironment tabletop = root.GetComponent<TabletopEnvironment>();
            if (tabletop == null)
            {
                tabletop = root.AddComponent<TabletopEnvironment>();
            }
            // Yielding the inner enumerator lets a Unity coroutine run RebuildAsync as a nested
            // coroutine and resume only when it finishes.
            yield return tabletop.RebuildAsync(board, nationA, nationB, populateCrowd);
        }

        /// <summary>
        /// Returns null when no object with the root name exists.
        /// </summary>
        public static TabletopEnvironment Current =>
            GameObject.Find(RootName) != null
                ? GameObject.Find(RootName).GetComponent<TabletopEnvironment>()
                : null;

        public void Rebuild(
            BoardView board,
            NationalTeam? nationA = null,
            NationalTeam? nationB = null)
        {
            // Draining the enumerator in a loop makes each yield return at once, so all stages,
            // crowd included, finish inside this call.
            IEnumerator steps = RebuildAsync(board, nationA, nationB, true);
            while (steps.MoveNext()) { }
        }

        private IEnumerator RebuildAsync(BoardView board, NationalTeam? nationA, NationalTeam? nationB, bool populateCrowd)
        {
            if (board == null)
            {
                Debug.LogError("[TabletopEnvironment] Cannot build without a BoardView.", this);
                yield break;
            }
            // The root sits at the origin with unit scale, so the world-space renderer bounds
            // below can be used directly as positions for its children.
            transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            transform.localScale = Vector3.one;

            Renderer pitch = FindRenderer(board.transform, "Pitch");
            Renderer apron = FindRenderer(board.transform, "PitchApron");
            // Both renderers are needed because the cell size comes from the grass and the slab
            // and wall are sized from the apron.
            if (pitch == null || apron == null)
            {
                Debug.LogError("[TabletopEnvironment] Pitch and PitchApron renderers are required.", this);
                yield break;
            }

            EnsureMaterials();

            Bounds grassBounds = pitch.bounds;
            Bounds apronBounds = apron.bounds;
            // The smaller of the two cell dimensions is used; grass 20 by 12 on a 10 by 8 grid
            // gives min(2, 1.5) = 1.5.
            float cellSize = Mathf.Min(
                grassBounds.size.x / board.Config.Width,
                grassBounds.size.z / board.Config.Height);

            _pitchApronBounds = apronBounds;

            float frameOverhang = _boardMargin * cellSize;
            float thickness = _boardThickness * cellSize;
            // The slab top is the lower of the two surfaces' bottoms, so the slab sits directly
            // under both.
            float boardTop = Mathf.Min(grassBounds.min.y, apronBounds.min.y);
            float boardBottom = boardTop - thickness;
            // With an apron of 24 by 16 and a cell size of 1.5, the overhang is 1.125 per side,
            // giving a slab of 26.25 by 18.25 that is 1.2 thick.
            Vector3 boardSize = new Vector3(
                apronBounds.size.x + frameOverhang * 2f,
                thickness,
                apronBounds.size.z + frameOverhang * 2f);
            Vector3 boardCenter = new Vector3(
                apronBounds.center.x,
                boardTop - thickness * 0.5f,
                apronBounds.center.z);

            Transform boardBase = FindOrCreateCube(transform, BoardBaseName);
            ConfigureCube(boardBase, boardCenter, boardSize, _boardMaterial);

            Transform boardFrame = FindOrCreateEmpty(transform, BoardFrameName);
            BuildFrame(boardFrame, apronBounds, boardTop, cellSize);

            SetPorcelainTextureScale(boardSize, cellSize);

            // The stadium step receives this component, so the bounds and cell size are stored
            // before it runs.
            _boardBounds = new Bounds(boardCenter, boardSize);
            _cellSize = cellSize;
            // Provisional ground height; with boardTop 0, thickness 1.2 and clearance 0.06 this is
            // -1.26.
            _groundLevelY = boardBottom - _groundClearance * cellSize;

            yield return null;

            Bounds? stadiumBounds = StadiumEnvironment.CreateOrUpdate(this, nationA, nationB, false);
            if (stadiumBounds.HasValue)
            {
                // When the stadium reports bounds, the lower of its bottom and boardTop minus
                // clearance wins. This term skips the slab thickness, so a stadium bottom of 0.5
                // gives -0.06, not -1.26.
                _groundLevelY = Mathf.Min(
                    stadiumBounds.Value.min.y,
                    boardTop - _groundClearance * cellSize);
            }

            if (populateCrowd)
            {
                // The crowd enumerator is stepped by hand with one null yield per step, so each
                // step gets its own frame when run as a coroutine, whatever the step itself
                // yields.
                IEnumerator crowdSteps = StadiumEnvironment.PopulateCrowdAsync(this, nationA, nationB);
                while (crowdSteps.MoveNext())
                {
                    yield return null;
                }

                yield return null;
            }

            RemoveLegacyTable();

            StadiumGroundEnvironment ground = GetComponent<StadiumGroundEnvironment>();
            if (ground == null)
            {
                ground = gameObject.AddComponent<StadiumGroundEnvironment>();
            }
            GameObject environmentStands = GameObject.Find("StadiumEnvironment");
            // The ground is built from the final BoardBounds and GroundLevelY; either stand is
            // passed as null when the stadium object or that child is missing.
            ground.Rebuild(
                BoardBounds,
                GroundLevelY,
                cellSize,
                environmentStands != null ? environmentStands.transform.Find("Stand_Far") : null,
                environmentStands != null ? environmentStands.transform.Find("Stand_Near") : null,
                false);
            yield return null;

            // The panorama is centred under the slab at the final ground height.
            StadiumEnvironment.CreateOrUpdatePanorama(new Vector3(boardCenter.x, GroundLevelY, boardCenter.z), ground);
        }

        private void RemoveLegacyTable()
        {
            Transform oldTableTop = transform.Find(LegacyTableTopName);
            if (oldTableTop == null)
            {
                return;
            }

            // The object is deactivated and renamed first because Destroy in play mode only takes
            // effect at the end of the frame, and a lookup by the old name must not find it
            // meanwhile.
            oldTableTop.gameObject.SetActive(false);
            oldTableTop.name = "RemovedLegacyTable";
            if (Application.isPlaying)
            {
                Destroy(oldTableTop.gameObject);
            }
            else
            {
                DestroyImmediate(oldTableTop.gameObject);
            }
        }

        private void BuildFrame(Transform frameRoot, Bounds apronBounds, float boardTop, float cellSize)
        {
            frameRoot.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            frameRoot.localScale = Vector3.one;

            // Clamped values are written back to the fields, not just used locally.
            _pitchWallHeight = Mathf.Clamp(_pitchWallHeight, 0.45f, 1.2f);
            _pitchWallTiling = Mathf.Clamp(_pitchWallTiling, 0.25f, 3f);

            // With the default width and a cell size of 1.5, the inset is 0.33.
            float inset = Mathf.Max(0.05f, _frameWidth) * cellSize;
            // The wall top is measured from the top of the apron, not the slab top.
            float wallTop = apronBounds.max.y + _pitchWallHeight * cellSize;

            // Children from the older four-piece frame are removed by name so they do not overlap
            // the single stone wall mesh.
            foreach (string retiredWall in new[] { "FrameNorth", "FrameSouth", "FrameWest", "FrameEast" })
            {
                Transform retired = frameRoot.Find(retiredWall);
                if (retired == null)
                {
                    continue;
                }
                retired.gameObject.SetActive(false);
                retired.name += "_Retired";
                if (Application.isPlaying)
                {
                    Destroy(retired.gameObject);
                }
                else
                {
                    DestroyImmediate(retired.gameObject);
                }
            }

            // The mesh field is passed by ref so the builder can create or refill it; the same
            // mesh is then reassigned below.
            StadiumRetainingWall.BuildPitch(ref _pitchWallMesh, apronBounds, boardTop, wallTop, inset, cellSize, _pitchWallTiling);
            Transform wallTransform = frameRoot.Find("PitchStoneWall");
            if (wallTransform == null)
            {
                GameObject wall = new GameObject("PitchStoneWall", typeof(MeshFilter), typeof(MeshRenderer));
                wallTransform = wall.transform;
                wallTransform.SetParent(frameRoot, false);
            }
            // The frame root and component root both sit at the origin, so identity local
            // transforms keep the mesh at the coordinates BuildPitch was given.
            wallTransform.localPosition = Vector3.zero;
            wallTransform.localRotation = Quaternion.identity;
            wallTransform.localScale = Vector3.one;

            wallTransform.GetComponent<MeshFilter>().sharedMesh = _pitchWallMesh;
            MeshRenderer wallRenderer = wallTransform.GetComponent<MeshRenderer>();
            wallRenderer.sharedMaterial = _frameMaterial;
            wallRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            wallRenderer.receiveShadows = true;
            // Stored so RebuildPitchWall can remount the banners against the new wall.
            _pitchWallBounds = wallRenderer.bounds;
        }

        [ContextMenu("Rebuild Pitch Wall")]
        private void RebuildPitchWall()
        {
            // CellSize stays zero until a full rebuild has stored it, so nothing is built before
            // then.
            if (CellSize <= 0f)
            {
                return;
            }

            EnsureMaterials();
            BuildFrame(
                FindOrCreateEmpty(transform, BoardFrameName),
                PitchApronBounds,
                BoardBounds.max.y,
                CellSize);
            GameObject environment = GameObject.Find("StadiumEnvironment");
            if (environment != null)
            {
                environment.GetComponent<StadiumBannerDecoration>()?.Remount(
                    PitchWallBounds, PitchApronBounds, CellSize);
            }
        }

        private void EnsureMaterials()
        {
            // The porcelain texture is only loaded when the board material still has to be made.
            Texture2D porcelainTexture = null;
            if (_boardMaterial == null)
            {
                porcelainTexture = Resources.Load<Texture2D>("Textures/Materials/PorcelainIvory");
            }

            if (_boardMaterial == null)
            {
                // A near-white tint over the texture when it is found; otherwise a flat lit
                // material in the board colour.
                _boardMaterial = porcelainTexture != null
                    ? MaterialFactory.TexturedLit(new Color(0.96f, 0.94f, 0.90f), porcelainTexture, Vector2.one)
                    : MaterialFactory.Lit(_boardColor);
                _boardMaterial.name = "Porcelain Field Board Casing";
                SetSurface(_boardMaterial, 0.62f);
            }

            if (_frameMaterial == null)
            {
                _frameMaterial = MaterialFactory.TexturedLit(
                    StadiumRetainingWall.StoneTint,
                    Resources.Load<Texture2D>("Textures/Materials/StadiumStoneBlocks"), Vector2.one);
                _frameMaterial.name = "Pitch Stone Wall";
                SetSurface(_frameMaterial, 0.06f);
            }
        }

        private void SetPorcelainTextureScale(Vector3 boardSize, float cellSize)
        {
            // A repeat of 4 cells at a cell size of 1.5 is 6 units, so a 26.25 by 18.25 slab tiles
            // about 4.375 by 3.04 times.
            float physicalRepeat = Mathf.Max(cellSize, _porcelainRepeatSize * cellSize);
            Vector2 tiling = new Vector2(boardSize.x / physicalRepeat, boardSize.z / physicalRepeat);
            SetMaterialTextureScale(_boardMaterial, tiling);
        }

        private static void SetMaterialTextureScale(Material material, Vector2 tiling)
        {
            // Flat materials without a main texture are left untouched.
            if (material == null || material.mainTexture == null)
            {
                return;
            }

            // URP Lit shaders use _BaseMap for their main texture, so its scale is set there;
            // other shaders fall back to mainTextureScale.
            if (material.HasProperty("_BaseMap"))
            {
                material.SetTextureScale("_BaseMap", tiling);
                return;
            }

            material.mainTextureScale = tiling;
        }

        private static void SetSurface(Material material, float smoothness)
        {
            // Properties are set only where the shader has them, so materials from other shaders
            // are left unchanged.
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0f);
            }

            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat("_Smoothness", smoothness);
            }
        }

        private static Renderer FindRenderer(Transform root, string childName)
        {
            Transform child = root.Find(childName);
            // Returns null for a missing child and for a child without a renderer; RebuildAsync
            // treats both as an error.
            return child != null ? child.GetComponent<Renderer>() : null;
        }

        private static Transform FindOrCreateEmpty(Transform parent, string objectName)
        {
            Transform child = parent.Find(objectName);
            if (child != null)
            {
                return child;
            }

            Transform created = new GameObject(objectName).transform;
            created.SetParent(parent, false);
            return created;
        }

        private static Transform FindOrCreateCube(Transform parent, string objectName)
        {
            Transform child = parent.Find(objectName);
            // An existing child is reused only if it can render, and its collider is removed.
            if (child != null && child.GetComponent<MeshRenderer>() != null)
            {
                RemoveCollider(child.gameObject);
                return child;
            }

            if (child != null)
            {
                // A child that cannot render is renamed so later lookups find the new cube; the
                // old object itself stays in the hierarchy.
                child.name = objectName + "_Replaced";
            }

            GameObject result = RuntimePrimitive.CreateVisual(PrimitiveType.Cube);
            result.name = objectName;
            result.transform.SetParent(parent, false);
            return result.transform;
        }

        private static void ConfigureCube(
            Transform cube,
            Vector3 position,
            Vector3 scale,
            Material material)
        {
            // Position is set in world space, which matches the root because the root sits at the
            // origin.
            cube.SetPositionAndRotation(position, Quaternion.identity);
            cube.localScale = scale;
            Renderer renderer = cube.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            renderer.receiveShadows = true;
        }

        private static void RemoveCollider(GameObject target)
        {
            Collider collider = target.GetComponent<Collider>();
            if (collider == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Destroy(collider);
            }
            else
            {
                DestroyImmediate(collider);
            }
        }

        private void OnDestroy()
        {
            // Destroy is deferred in play mode, while edit mode needs DestroyImmediate to free the
            // asset.
            if (_pitchWallMesh != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(_pitchWallMesh);
                }
                else
                {
                    DestroyImmediate(_pitchWallMesh);
                }
            }
            DestroyMaterial(_boardMaterial);
            DestroyMaterial(_frameMaterial);
        }

        private static void DestroyMaterial(Material material)
        {
            if (material == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Destroy(material);
            }
            else
            {
                DestroyImmediate(material);
            }
        }
    }
}
