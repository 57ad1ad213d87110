/*
 * Generates a layered, textured backdrop of vertical ring walls around a stadium center point, one
 * mesh per layer with one submesh and one material per angular segment. GeneratePanorama clamps
 * settings, finds or creates the center and destroys previous output. Then, for each layer, it
 * resolves textures, picks a seeded per-segment layout, builds the ring mesh and materials, and
 * accumulates a world bounding box, a skyline height and a text preview. When a ground environment
 * is bound, all rings are pushed outward past its outer radius and their bases follow its horizon
 * level. EnsureCameraRange and BackdropDistance read the accumulated bounds, so they fall back to
 * their defaults until a generation has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Builds the Lower Silesian town backdrop as world-aligned curved ring segments around the
    /// stadium center. The stadium mesh is never drawn or copied.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class StadiumPanoramaController : MonoBehaviour
    {
        /// <summary>
        /// Child name that CreateOrUpdate looks up under the stadium root, so an existing panorama
        /// object is reused instead of a second one being added.
        /// </summary>
        public const string PanoramaRootName = "Panorama";
        public const float DefaultCameraFarClip = 1000f;
        /// <summary>
        /// Name of the transform that marks the ring center; CreateOrUpdate and EnsureCenter both
        /// find it by this name, so a renamed center in a scene leads them to create a new one.
        /// </summary>
        public const string CenterName = "StadiumCenter";
        /// <summary>
        /// Per-segment manual choice used when UseManualLayout is set. TextureIndex -1 falls
        /// through to automatic picking, and any other negative value makes the segment empty (no
        /// triangles). Values at or past the texture count wrap by modulo, so 5 with three textures
        /// becomes 2. Indices refer to the textures sorted by name. The Override flags decide
        /// whether Mirror and UvOffset replace the random or layer defaults.
        /// </summary>
        [Serializable]
        public sealed class SegmentOverride
        {
            [Tooltip("-2 leaves this segment empty, -1 selects automatically, 0 and above select a texture variant.")]
            public int TextureIndex = -1;
            public bool OverrideMirror;
            public bool Mirror;
            public bool OverrideUvOffset;
            public float UvOffset;
        }

        /// <summary>
        /// One concentric ring. Radius and Height are multiplied by Scale.x and Scale.y before use,
        /// and the radius is pushed further outward when a ground is bound. SegmentCount splits 360
        /// degrees into equal arcs, each with its own material, and CurvesPerSegment sets how many
        /// flat quads approximate each arc. ClampSettings changes these instances in place.
        /// </summary>
        [Serializable]
        public sealed class LayerSettings
        {
            public string Name = "Layer";
            [Tooltip("Used when Texture Variants is empty.")]
            public string ResourcePath;
            /// <summary>
            /// When this holds at least one non-null texture, ResourcePath is ignored.
            /// </summary>
            public Texture2D[] TextureVariants = Array.Empty<Texture2D>();
            [Min(1f)] public float Radius = 40f;
            [Min(0.1f)] public float Height = 12f;
            public float VerticalOffset = -1f;
            [Range(2, 32)] public int SegmentCount = 8;
            [Range(1, 24)] public int CurvesPerSegment = 6;
            /// <summary>
            /// BuildLayer converts this to a fraction of one segment's arc: 4 degrees at each
            /// boundary with 4 segments of 90 degrees gives 8/90, about 0.089.
            /// </summary>
            [Tooltip("Art transition width at segment boundaries; geometry does not overlap.")]
            [Range(0f, 12f)] public float EdgeBlendDegrees = 4f;
            /// <summary>
            /// x multiplies the horizontal texture coordinate across one segment, and y becomes the
            /// v coordinate at the top edge; both are kept at least 0.01.
            /// </summary>
            [Tooltip("Texture repeats inside one segment.")]
            public Vector2 Tiling = Vector2.one;
            public Vector2 Scale = Vector2.one;
            /// <summary>
            /// Added to every segment's u after tiling; with RandomUvOffset a further random value
            /// in [0, 1) is added per segment.
            /// </summary>
            public float UvOffset;
            public bool RandomUvOffset;
            public bool AllowMirroring = true;
            /// <summary>
            /// When false, every automatic segment uses one texture drawn once per layer instead of
            /// a fresh non-repeating pick.
            /// </summary>
            public bool MixTextureVariants = true;
            public Color Tint = Color.white;
            [Range(0f, 1f)] public float Saturation = 1f;
            [Range(0f, 1f)] public float Opacity = 1f;
            [Range(0f, 1f)] public float HazeStrength;
            [Range(0f, 1f)] public float AlphaClip = 0.02f;
            /// <summary>
            /// Unity's transparent queue starts at 3000; the presets raise the value for nearer
            /// layers so they draw after, and over, the farther ones.
            /// </summary>
            public int RenderQueue = 3000;
            /// <summary>
            /// Entries apply by segment index; segments past the end of the list fall back to
            /// automatic choices.
            /// </summary>
            public bool UseManualLayout;
            public List<SegmentOverride> ManualLayout = new List<SegmentOverride>();
        }

        [Header("Preset")]
        [SerializeField] private StadiumPanoramaPreset _preset;
        /// <summary>
        /// Mixed with each layer index to seed the per-layer random generator, so the same seed and
        /// settings reproduce the same layout.
        /// </summary>
        [SerializeField] private int _seed = 20260805;
        /// <summary>
        /// Ring center: layer objects are placed at its position, and mesh vertices are relative to
        /// it.
        /// </summary>
        [SerializeField] private Transform _stadiumCenter;

        [Header("Atmospheric perspective")]
        [SerializeField] private Color _hazeColor = new Color(0.79f, 0.89f, 0.91f, 1f);

        [Tooltip("Minimum space between the existing outer terrain and the nearest background layer.")]
        [SerializeField, Min(4f)] private float _groundClearance = 20f;
        /// <summary>
        /// How far every layer base sits below the ground horizon, or below VerticalOffset when
        /// there is no ground.
        /// </summary>
        [SerializeField, Min(0f)] private float _baseEmbedDepth = 1.5f;
        /// <summary>
        /// Passed to each material together with _groundTintHeight; ClampSettings keeps the tint
        /// height no smaller than this fade height.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _bottomFadeHeight = 4f;
        [SerializeField, Min(0.1f)] private float _groundTintHeight = 10f;
        [Header("Ground transition (world units)")]
        [SerializeField, HideInInspector] private StadiumGroundEnvironment _ground;
        /// <summary>
        /// Sent both to the ground connection and to every material as the ground color.
        /// </summary>
        [SerializeField] private Color _horizonColor = new Color(0.52f, 0.62f, 0.45f, 1f);

        [Header("Layers (back to front)")]
        [SerializeField] private LayerSettings _farHills = LowerSilesianHills();
        [SerializeField] private LayerSettings _town = LowerSilesianTown();
        [SerializeField] private LayerSettings _trees = LowerSilesianTrees();
        [SerializeField] private LayerSettings _foreground = LowerSilesianForeground();

        [Header("Scene view")]
        [SerializeField] private bool _showGizmos = true;

        /// <summary>
        /// Not serialized, so the placeholder text returns after a reload until GeneratePanorama
        /// runs again.
        /// </summary>
        [NonSerialized] private string _layoutPreview = "Generate Panorama to preview.";

        /// <summary>
        /// Resolved choice for one segment. A negative TextureIndex leaves the segment without
        /// triangles, while its material still samples texture 0.
        /// </summary>
        private readonly struct SegmentLayout
        {
            public readonly int TextureIndex;
            public readonly bool Mirror;
            public readonly float UvOffset;

            public SegmentLayout(int textureIndex, bool mirror, float uvOffset)
            {
                TextureIndex = textureIndex;
                Mirror = mirror;
                UvOffset = uvOffset;
            }
        }

        private const string ShaderResourcePath = "Shaders/StadiumPanorama";
        private const string PresetResourceRoot = "Textures/Panorama/LowerSilesianSmallTown";
        /// <summary>
        /// World box of all generated layer renderers. As a private field without SerializeField it
        /// is not saved, so it stays zero-sized until GeneratePanorama runs in the current session.
        /// The camera queries treat a zero size as no panorama.
        /// </summary>
        private Bounds _backgroundBounds;

        public int Seed => _seed;
        public Transform StadiumCenter => _stadiumCenter;
        public string LayoutPreview => _layoutPreview;
        /// <summary>
        /// World Y of the highest layer top from the last generation; it starts at the center's Y.
        /// </summary>
        public float SkylineHeight { get; private set; }

        /// <summary>
        /// Only ever raises the camera's far plane. The required distance is the camera's distance
        /// to the bounds center plus the box's half-diagonal plus 20, which reaches every corner.
        /// For a camera 100 units from a center with extents (340, 40, 340), that is about 100 +
        /// 482.5 + 20 = 602.5. A larger minimumFarClip wins.
        /// </summary>
        public void EnsureCameraRange(Camera camera, float minimumFarClip = 0f)
        {
            if (camera == null || _backgroundBounds.size == Vector3.zero)
            {
                return;
            }

            float requiredFarClip = Vector3.Distance(camera.transform.position, _backgroundBounds.center) +
                _backgroundBounds.extents.magnitude + 20f;
            requiredFarClip = Mathf.Max(requiredFarClip, minimumFarClip);
            if (camera.farClipPlane < requiredFarClip)
            {
                camera.farClipPlane = requiredFarClip;
            }
        }

        /// <summary>
        /// Distance along the camera's view direction that places a backdrop beyond the generated
        /// panorama bounds, never less than the given minimum (and at least 10).
        /// </summary>
        public float BackdropDistance(Camera camera, float minimumDistance)
        {
            float distance = Mathf.Max(10f, minimumDistance);
            if (camera == null || _backgroundBounds.size == Vector3.zero)
            {
                return distance;
            }

            Vector3 cameraForward = camera.transform.forward;
            Vector3 extents = _backgroundBounds.extents;
            // Signed depth of the box center along the view direction; it is negative when the
            // center is behind the camera.
            float centerDistance = Vector3.Dot(_backgroundBounds.center - camera.transform.position, cameraForward);
            // Half-extent of the axis-aligned box projected on the view direction, so
            // centerDistance plus this is the depth of the farthest corner. Looking along +Z with
            // extents.z 320 and the center 300 ahead gives 620, then 640 after the 20 margin.
            float projectedRadius = Mathf.Abs(cameraForward.x) * extents.x +
                Mathf.Abs(cameraForward.y) * extents.y +
                Mathf.Abs(cameraForward.z) * extents.z;
            return Mathf.Max(distance, centerDistance + projectedRadius + 20f);
        }

        /// <summary>
        /// Returns the highest viewport y that any layer's top edge reaches at the point straight
        /// ahead of the camera in the horizontal plane, measured out from the stadium center rather
        /// than from the camera. Points behind the camera are skipped. It returns 0 with no camera
        /// or center, when the camera looks almost straight up or down, or when no top point lies
        /// in front.
        /// </summary>
        public float ViewportSkylineTop(Camera camera)
        {
            if (camera == null || _stadiumCenter == null)
            {
                return 0f;
            }

            // Flattened so the sampled ring point lies in the horizontal direction the camera
            // faces; a near-vertical view leaves almost no length, which the next check catches.
            Vector3 cameraForward = Vector3.ProjectOnPlane(camera.transform.forward, Vector3.up);
            if (cameraForward.sqrMagnitude < 0.0001f)
            {
                return 0f;
            }

            cameraForward.Normalize();
            float top = 0f;
            foreach (LayerSettings layer in Layers)
            {
                // Uses the same radius, base and scaled height as the mesh, so the point lies on
                // the layer's top edge.
                Vector3 worldPoint = _stadiumCenter.position + cameraForward * LayerRadius(layer) +
                    Vector3.up * (LayerBase(layer) + layer.Height * layer.Scale.y);
                Vector3 viewportPoint = camera.WorldToViewportPoint(worldPoint);
                if (viewportPoint.z > 0f)
                {
                    top = Mathf.Max(top, viewportPoint.y);
                }
            }

            return top;
        }

        /// <summary>
        /// Builds a new array on every access, but the LayerSettings inside are the live field
        /// objects, so edits made through it change the fields.
        /// </summary>
        private LayerSettings[] Layers => new[] { _farHills, _town, _trees, _foreground };

        /// <summary>
        /// Finds or creates the center and panorama children under the stadium root by name, so
        /// repeated calls reuse them. The center is moved to worldCenter with no rotation and unit
        /// scale. The controller is then bound to it and to the ground, and the panorama is
        /// regenerated before returning. A null root returns null and does nothing.
        /// </summary>
        public static StadiumPanoramaController CreateOrUpdate(Transform stadiumRoot, Vector3 worldCenter,
            StadiumGroundEnvironment ground = null)
        {
            if (stadiumRoot == null)
            {
                return null;
            }

            Transform center = stadiumRoot.Find(CenterName);
            if (center == null)
            {
                center = new GameObject(CenterName).transform;
                center.SetParent(stadiumRoot, false);
            }
            center.SetPositionAndRotation(worldCenter, Quaternion.identity);
            center.localScale = Vector3.one;

            Transform panoramaTransform = stadiumRoot.Find(PanoramaRootName);
            if (panoramaTransform == null)
            {
                panoramaTransform = new GameObject(PanoramaRootName).transform;
                panoramaTransform.SetParent(stadiumRoot, false);
            }

            StadiumPanoramaController controller = panoramaTransform.GetComponent<StadiumPanoramaController>();
            if (controller == null)
            {
                controller = panoramaTransform.gameObject.AddComponent<StadiumPanoramaController>();
            }

            controller._stadiumCenter = center;
            controller._ground = ground;
            controller.GeneratePanorama();
            return controller;
        }

        public void BindCenter(Transform center)
        {
            _stadiumCenter = center;
        }

        /// <summary>
        /// Only the LowerSilesianSmallTown value replaces all four layers and the haze color,
        /// discarding inspector edits to them; any other value is only stored. Nothing is rebuilt
        /// here, so GeneratePanorama must be called to see the change.
        /// </summary>
        public void ApplyPreset(StadiumPanoramaPreset preset)
        {
            _preset = preset;
            if (preset == StadiumPanoramaPreset.LowerSilesianSmallTown)
            {
                _farHills = LowerSilesianHills();
                _town = LowerSilesianTown();
                _trees = LowerSilesianTrees();
                _foreground = LowerSilesianForeground();
                _hazeColor = new Color(0.79f, 0.89f, 0.91f, 1f);
            }
        }

        /// <summary>
        /// The order matters. Settings are clamped before any geometry math, the center must exist
        /// before its position is read, and old children are destroyed before new ones are added.
        /// If the shader resource cannot be loaded, the method returns after clearing, leaving no
        /// layers and zero-sized bounds.
        /// </summary>
        public void GeneratePanorama()
        {
            ClampSettings();
            EnsureCenter();
            ClearGeneratedPanorama();

            // Bounds start as a point at the center, and each layer's Encapsulate call grows them
            // from there.
            SkylineHeight = _stadiumCenter.position.y;
            _backgroundBounds = new Bounds(_stadiumCenter.position, Vector3.zero);
            Shader shader = Resources.Load<Shader>(ShaderResourcePath);
            if (shader == null)
            {
                Debug.LogError("[StadiumPanorama] Missing Resources/Shaders/StadiumPanorama.", this);
                return;
            }

            var preview = new StringBuilder();
            LayerSettings[] layers = Layers;
            // Ground radii span from the smallest padded layer radius to 40 beyond the largest;
            // layers later skipped for lack of textures still count here.
            if (_ground != null)
            {
                float innerRadius = float.PositiveInfinity;
                float outerRadius = 0f;
                foreach (LayerSettings layer in layers)
                {
                    float layerRadius = LayerRadius(layer);
                    innerRadius = Mathf.Min(innerRadius, layerRadius);
                    outerRadius = Mathf.Max(outerRadius, layerRadius);
                }
                _ground.ConnectPanorama(this, innerRadius, outerRadius + 40f, _horizonColor);
            }
            for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
            {
                LayerSettings settings = layers[layerIndex];
                Texture2D[] textures = ResolveTextures(settings);
                if (textures.Length == 0)
                {
                    Debug.LogWarning($"[StadiumPanorama] Layer {settings.Name} has no textures.", this);
                    continue;
                }

                // The layout is built first because both the mesh and the materials depend on it.
                // The mesh omits triangles for empty segments and mirrors u, and the materials
                // read the neighbors' choices.
                SegmentLayout[] layout = BuildLayout(settings, textures, layerIndex);
                foreach (Texture2D texture in textures)
                {
                    // Sets the wrap mode on the texture objects themselves, so the change applies
                    // wherever these textures are used.
                    texture.wrapModeU = TextureWrapMode.Clamp;
                }

                BuildLayer(settings, textures, layout, shader);
                // Uses the scaled layer height and the same base as the mesh.
                SkylineHeight = Mathf.Max(SkylineHeight, _stadiumCenter.position.y + LayerBase(settings) +
                    settings.Height * settings.Scale.y);
                AppendPreview(preview, settings, textures, layout);
            }

            _layoutPreview = preview.Length > 0 ? preview.ToString().TrimEnd() : "No layers generated.";
        }

        /// <summary>
        /// A changed seed gives every layer a new random layout, while manual overrides still
        /// apply.
        /// </summary>
        public void RegenerateLayout()
        {
            _seed++;
            GeneratePanorama();
        }

        /// <summary>
        /// Destroys every child of this object together with its meshes and materials. Iterating
        /// from the last child keeps indices valid when DestroyImmediate removes children at once
        /// in edit mode. Deactivating first hides a child even though Destroy in play mode only
        /// takes effect at the end of the frame.
        /// </summary>
        public void ClearGeneratedPanorama()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                child.gameObject.SetActive(false);
                ReleaseGeneratedAssets(child);
                DestroyGeneratedObject(child.gameObject);
            }

            _layoutPreview = "Panorama is clear.";
        }

        /// <summary>
        /// Creates one static child at the stadium center that holds the ring mesh and one material
        /// per segment, in segment order, so material i renders submesh i. Each material also
        /// receives the next segment's texture and UV mapping, whether the next segment is present,
        /// and whether the previous one is empty, which covers both of its boundaries. Shadows,
        /// probes and motion vectors are switched off.
        /// </summary>
        private void BuildLayer(LayerSettings settings, Texture2D[] textures, SegmentLayout[] layout, Shader shader)
        {
            var layer = new GameObject(settings.Name) { isStatic = true };
            layer.transform.SetParent(transform, false);
            layer.transform.position = _stadiumCenter.position;
            layer.transform.rotation = Quaternion.identity;
            layer.transform.localScale = Vector3.one;

            var filter = layer.AddComponent<MeshFilter>();
            var renderer = layer.AddComponent<MeshRenderer>();
            Mesh mesh = BuildRingMesh(settings, layout);
            mesh.name = settings.Name + " Panorama Ring";
            filter.sharedMesh = mesh;
            // Renderer bounds are read right after the mesh is assigned, giving the world-space
            // box that grows the panorama bounds.
            _backgroundBounds.Encapsulate(renderer.bounds);

            var materials = new Material[settings.SegmentCount];
            for (int i = 0; i < materials.Length; i++)
            {
                SegmentLayout current = layout[i];
                // Neighbors wrap around, so segment 0's previous is the last segment and the last
                // segment's next is segment 0.
                SegmentLayout next = layout[(i + 1) % layout.Length];
                SegmentLayout previous = layout[(i + layout.Length - 1) % layout.Length];
                // Empty segments still need a valid texture, so a negative index falls back to
                // texture 0; their submesh has no triangles.
                Texture2D texture = textures[Mathf.Max(0, current.TextureIndex)];
                Material material = new Material(shader)
                {
                    name = string.Format("{0} - Segment {1}", settings.Name, i + 1),
                    renderQueue = settings.RenderQueue
                };
                material.SetTexture("_MainTex", texture);
                material.SetTexture("_NextTex", textures[Mathf.Max(0, next.TextureIndex)]);
                // Encodes how the next segment maps its local u to texture u, with the scale in x
                // and the offset in y, matching BuildRingMesh. A mirrored segment with tiling 1.65
                // and offset 0.2 gives (-1.65, 1.85); at local u 0 that is 1.85, the same as (1 -
                // 0) * 1.65 + 0.2.
                material.SetVector("_NextUv", new Vector4(next.Mirror ? -settings.Tiling.x : settings.Tiling.x,
                    (next.Mirror ? settings.Tiling.x : 0f) + next.UvOffset, 0f, 0f));
                material.SetFloat("_NextPresent", next.TextureIndex >= 0 ? 1f : 0f);
                material.SetFloat("_StartFade", previous.TextureIndex < 0 ? 1f : 0f);
                // Blend width as a fraction of one segment: twice the degrees divided by the
                // segment arc, capped at 1 when the blend would cover the whole arc.
                material.SetFloat("_SegmentBlend", Mathf.Clamp01(settings.EdgeBlendDegrees * 2f / (360f / settings.SegmentCount)));
                material.SetColor("_Tint", settings.Tint);
                material.SetColor("_HazeColor", _hazeColor);
                material.SetFloat("_Opacity", settings.Opacity);
                material.SetFloat("_Saturation", settings.Saturation);
                material.SetFloat("_HazeStrength", settings.HazeStrength);
                material.SetFloat("_AlphaClip", settings.AlphaClip);
                material.SetFloat("_BottomFadeHeight", _bottomFadeHeight);
                material.SetFloat("_GroundTintHeight", _groundTintHeight);
                material.SetColor("_GroundColor", _horizonColor);
                materials[i] = material;
            }

            renderer.sharedMaterials = materials;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            renderer.allowOcclusionWhenDynamic = false;
        }

        /// <summary>
        /// Scaled radius plus a padding shared by all layers, so their spacing is kept while the
        /// whole set moves outward. A ring of flat quads is closest to the center at the middle of
        /// each quad, at radius times the cosine of half a quad's angle. The padding makes that
        /// distance reach the ground's outer radius plus the clearance for every layer. With outer
        /// radius 150, clearance 20, 4 segments of 8 curves and a foreground at 170, the padding is
        /// about 0.8. It never goes below 0.
        /// </summary>
        private float LayerRadius(LayerSettings settings)
        {
            float ringPadding = 0f;
            if (_ground != null)
            {
                foreach (LayerSettings candidate in Layers)
                {
                    float halfSpan = 360f / candidate.SegmentCount / candidate.CurvesPerSegment * Mathf.Deg2Rad * 0.5f;
                    // The 0.1 floor covers the coarsest clamped case, 2 segments of 1 curve, where
                    // the half span is 90 degrees and the cosine is 0.
                    float cosine = Mathf.Max(0.1f, Mathf.Cos(halfSpan));
                    ringPadding = Mathf.Max(ringPadding, (_ground.OuterRadius + _groundClearance) / cosine -
                        candidate.Radius * candidate.Scale.x);
                }
            }
            return settings.Radius * settings.Scale.x + ringPadding;
        }

        /// <summary>
        /// Base height relative to the stadium center. With a ground, it is shifted to the ground's
        /// horizon level, measured from the center (or from this object when no center is set). The
        /// embed depth then sinks it below that level, so a horizon 0.5 above a center at 0, offset
        /// 0 and embed 1.5 give -1.
        /// </summary>
        private float LayerBase(LayerSettings settings)
        {
            return settings.VerticalOffset + (_ground != null
                ? _ground.HorizonLevelY - (_stadiumCenter != null ? _stadiumCenter.position.y : transform.position.y)
                : 0f) - _baseEmbedDepth;
        }

        /// <summary>
        /// Each segment gets its own curves + 1 columns of bottom and top vertices, so boundary
        /// positions are duplicated rather than shared and every segment can carry its own u. Four
        /// segments of 8 curves give 18 vertices per segment and 72 in all. Angles start at +Z and
        /// advance toward +X, and normals face the center. Each segment is its own submesh,
        /// matching the material index.
        /// </summary>
        private Mesh BuildRingMesh(LayerSettings settings, SegmentLayout[] layout)
        {
            int curves = settings.CurvesPerSegment;
            int verticesPerSegment = (curves + 1) * 2;
            int vertexCount = settings.SegmentCount * verticesPerSegment;
            var vertices = new Vector3[vertexCount];
            var uv = new Vector2[vertexCount];
            // The second UV set holds the unmirrored local u and the height in world units. The
            // first set's u is mirrored, tiled and offset, and its top v is Tiling.y.
            var horizontalUv = new Vector2[vertexCount];
            var normals = new Vector3[vertexCount];
            var triangles = new int[settings.SegmentCount][];
            var mesh = new Mesh();
            mesh.subMeshCount = settings.SegmentCount;
            if (vertexCount > 65535)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }

            float radius = LayerRadius(settings);
            float height = settings.Height * settings.Scale.y;
            int totalCurves = settings.SegmentCount * curves;
            for (int segment = 0; segment < settings.SegmentCount; segment++)
            {
                int segmentVertexOffset = segment * verticesPerSegment;
                for (int curve = 0; curve <= curves; curve++)
                {
                    float localU = curve / (float)curves;
                    // Position along the whole ring, so the last column of one segment lands on
                    // the same angle as the first column of the next.
                    float angle = (segment * curves + curve) / (float)totalCurves * Mathf.PI * 2f;
                    var direction = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                    float textureU = layout[segment].Mirror ? 1f - localU : localU;
                    // Mirroring reverses u within the segment before tiling and offset, so with
                    // tiling 1.65 a mirrored segment runs from 1.65 down to 0, plus its offset.
                    textureU = textureU * settings.Tiling.x + layout[segment].UvOffset;

                    int vertex = segmentVertexOffset + curve * 2;
                    vertices[vertex] = direction * radius + Vector3.up * LayerBase(settings);
                    vertices[vertex + 1] = vertices[vertex] + Vector3.up * height;
                    uv[vertex] = new Vector2(textureU, 0f);
                    uv[vertex + 1] = new Vector2(textureU, settings.Tiling.y);
                    horizontalUv[vertex] = new Vector2(localU, 0f);
                    horizontalUv[vertex + 1] = new Vector2(localU, height);
                    normals[vertex] = normals[vertex + 1] = -direction;
                }

                // Empty segments keep their vertices and an empty submesh, so the indices of later
                // segments and materials stay aligned.
                if (layout[segment].TextureIndex < 0)
                {
                    triangles[segment] = Array.Empty<int>();
                    continue;
                }

                var segmentTriangles = new int[curves * 6];
                for (int curve = 0; curve < curves; curve++)
                {
                    int vertex = segmentVertexOffset + curve * 2;
                    int index = curve * 6;
                    // Two triangles per quad between this column and the next: bottom, top, next
                    // top, then bottom, next top, next bottom.
                    segmentTriangles[index] = vertex;
                    segmentTriangles[index + 1] = vertex + 1;
                    segmentTriangles[index + 2] = vertex + 3;
                    segmentTriangles[index + 3] = vertex;
                    segmentTriangles[index + 4] = vertex + 3;
                    segmentTriangles[index + 5] = vertex + 2;
                }
                triangles[segment] = segmentTriangles;
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.uv2 = horizontalUv;
            mesh.normals = normals;
            for (int segment = 0; segment < settings.SegmentCount; segment++)
            {
                mesh.SetTriangles(triangles[segment], segment, false);
            }
            mesh.RecalculateBounds();
            // Passing false keeps the mesh data readable on the CPU after upload.
            mesh.UploadMeshData(false);
            return mesh;
        }

        /// <summary>
        /// Chooses a texture, mirroring and u offset for each segment with a generator seeded from
        /// the seed and the layer index. Random draws happen in a fixed order: the first texture,
        /// then per segment a texture pick, a mirror draw and an offset draw, each only when that
        /// choice is automatic and enabled. Changing the order or the conditions changes every
        /// later choice for the same seed. Automatic picks avoid repeating the previous non-empty
        /// texture.
        /// </summary>
        private SegmentLayout[] BuildLayout(LayerSettings settings, Texture2D[] textures, int layerIndex)
        {
            int segmentCount = settings.SegmentCount;
            var result = new SegmentLayout[segmentCount];
            // Multiplication binds tighter than ^, so this is (seed * 397) xor (layerIndex *
            // 7919), giving each layer its own sequence.
            var random = new System.Random(_seed * 397 ^ layerIndex * 7919);
            // Drawn even when mixing is on, so the sequence of draws that follows starts at the
            // same point either way.
            int firstTexture = random.Next(textures.Length);
            int previous = -1;
            for (int i = 0; i < segmentCount; i++)
            {
                SegmentOverride manual = settings.UseManualLayout && i < settings.ManualLayout.Count
                    ? settings.ManualLayout[i]
                    : null;
                int textureIndex = manual != null ? manual.TextureIndex : -1;
                if (textureIndex == -1)
                {
                    textureIndex = settings.MixTextureVariants
                        ? PickTexture(random, textures.Length, previous)
                        : firstTexture;
                }
                else if (textureIndex >= textures.Length)
                {
                    textureIndex %= textures.Length;
                }

                bool mirror = manual != null && manual.OverrideMirror
                    ? manual.Mirror
                    : settings.AllowMirroring && random.NextDouble() < 0.5;
                float uvOffset = manual != null && manual.OverrideUvOffset
                    ? manual.UvOffset
                    : settings.UvOffset + (settings.RandomUvOffset ? (float)random.NextDouble() : 0f);
                result[i] = new SegmentLayout(textureIndex, mirror, uvOffset);
                if (textureIndex >= 0)
                {
                    previous = textureIndex;
                }
            }

            // If the ring would wrap with the same texture at both ends, the last segment moves to
            // the next texture index; for example, 2 with three textures becomes 0. With only one
            // texture there is nothing to change. A last segment given a manual index other than
            // -1 is left as set, which also covers matching empty ends such as the foreground
            // preset's.
            if (segmentCount > 1 && textures.Length > 1 && result[0].TextureIndex == result[segmentCount - 1].TextureIndex)
            {
                // Manual wrap-around seams must match; manual layouts are never silently rewritten.
                if (!settings.UseManualLayout || segmentCount > settings.ManualLayout.Count ||
                    settings.ManualLayout[segmentCount - 1].TextureIndex == -1)
                {
                    SegmentLayout wrapped = result[segmentCount - 1];
                    int replacement = (wrapped.TextureIndex + 1) % textures.Length;
                    result[segmentCount - 1] = new SegmentLayout(replacement, wrapped.Mirror, wrapped.UvOffset);
                }
            }
            return result;
        }

        /// <summary>
        /// With at least two textures, returns a uniform index that differs from previous: it draws
        /// from count - 1 values and shifts those at or above previous up by one. With 3 textures
        /// and previous 1, a draw of 0 stays 0 and a draw of 1 becomes 2. With one texture it
        /// returns 0 without drawing.
        /// </summary>
        private static int PickTexture(System.Random random, int textureCount, int previous)
        {
            if (textureCount <= 1)
            {
                return 0;
            }
            if (previous < 0)
            {
                return random.Next(textureCount);
            }

            int value = random.Next(textureCount - 1);
            if (value >= previous)
            {
                value++;
            }
            return value;
        }

        /// <summary>
        /// Explicit variants win, and the resource folder is loaded only when no non-null variant
        /// exists. Sorting names with ordinal comparison gives the same order whatever the load
        /// order, and manual TextureIndex values and the preview refer to that order. The result
        /// may be empty, in which case the layer is skipped.
        /// </summary>
        private static Texture2D[] ResolveTextures(LayerSettings settings)
        {
            var textures = new List<Texture2D>();
            if (settings.TextureVariants != null)
            {
                foreach (Texture2D texture in settings.TextureVariants)
                {
                    if (texture != null)
                    {
                        textures.Add(texture);
                    }
                }
            }
            if (textures.Count == 0 && !string.IsNullOrWhiteSpace(settings.ResourcePath))
            {
                textures.AddRange(Resources.LoadAll<Texture2D>(settings.ResourcePath));
            }
            textures.Sort((left, right) => string.CompareOrdinal(left.name, right.name));
            return textures.ToArray();
        }

        /// <summary>
        /// Writes one line per layer with segment entries separated by vertical bars. Each entry is
        /// the texture name or empty, followed by a mirror mark when mirrored and by the u offset
        /// to two decimals when its size exceeds 0.001.
        /// </summary>
        private static void AppendPreview(StringBuilder preview, LayerSettings settings, Texture2D[] textures,
            SegmentLayout[] layout)
        {
            preview.Append(settings.Name).Append(": ");
            for (int i = 0; i < layout.Length; i++)
            {
                if (i > 0) preview.Append(" | ");
                SegmentLayout current = layout[i];
                if (current.TextureIndex < 0)
                {
                    preview.Append("empty");
                    continue;
                }
                preview.Append(textures[current.TextureIndex].name);
                if (current.Mirror) preview.Append(" ↔");
                if (Mathf.Abs(current.UvOffset) > 0.001f) preview.Append(" u=").Append(current.UvOffset.ToString("0.00"));
            }
            preview.AppendLine();
        }

        /// <summary>
        /// Keeps an assigned center. Otherwise it reuses a child of the parent that has the center
        /// name, or creates one at the parent's origin, or at the scene root when there is no
        /// parent.
        /// </summary>
        private void EnsureCenter()
        {
            if (_stadiumCenter != null)
            {
                return;
            }
            Transform parent = transform.parent;
            Transform center = parent != null ? parent.Find(CenterName) : null;
            if (center == null)
            {
                center = new GameObject(CenterName).transform;
                center.SetParent(parent, false);
            }
            _stadiumCenter = center;
        }

        /// <summary>
        /// Applies the same limits as the inspector attributes to values that may come from code or
        /// saved data, writing them back in place. The ground tint height is raised to at least the
        /// bottom fade height, and scale and tiling stay at least 0.01.
        /// </summary>
        private void ClampSettings()
        {
            _groundClearance = Mathf.Max(4f, _groundClearance);
            _baseEmbedDepth = Mathf.Max(0f, _baseEmbedDepth);
            _bottomFadeHeight = Mathf.Max(0.1f, _bottomFadeHeight);
            _groundTintHeight = Mathf.Max(_bottomFadeHeight, _groundTintHeight);
            foreach (LayerSettings settings in Layers)
            {
                settings.Radius = Mathf.Max(1f, settings.Radius);
                settings.Height = Mathf.Max(0.1f, settings.Height);
                settings.SegmentCount = Mathf.Clamp(settings.SegmentCount, 2, 32);
                settings.CurvesPerSegment = Mathf.Clamp(settings.CurvesPerSegment, 1, 24);
                settings.EdgeBlendDegrees = Mathf.Clamp(settings.EdgeBlendDegrees, 0f, 12f);
                settings.Scale.x = Mathf.Max(0.01f, settings.Scale.x);
                settings.Scale.y = Mathf.Max(0.01f, settings.Scale.y);
                settings.Tiling.x = Mathf.Max(0.01f, settings.Tiling.x);
                settings.Tiling.y = Mathf.Max(0.01f, settings.Tiling.y);
            }
        }

        /// <summary>
        /// The farthest and tallest preset layer. Across the four presets, radii shrink toward the
        /// foreground (320, 250, 200, 170) while render queues rise (3000 to 3030).
        /// </summary>
        private static LayerSettings LowerSilesianHills() => new LayerSettings
        {
            Name = "Hills",
            ResourcePath = "Textures/Panorama/LowerSilesianSmallTown/Hills",
            Radius = 320f,
            Height = 44f,
            VerticalOffset = 0f,
            SegmentCount = 4,
            CurvesPerSegment = 10,
            Tiling = new Vector2(1.65f, 1f),
            Tint = new Color(0.93f, 0.97f, 0.98f, 1f),
            Saturation = 0.62f,
            Opacity = 0.82f,
            HazeStrength = 0.42f,
            AlphaClip = 0.01f,
            RenderQueue = 3000
        };

        private static LayerSettings LowerSilesianTown() => new LayerSettings
        {
            Name = "Town",
            ResourcePath = "Textures/Panorama/LowerSilesianSmallTown/Town",
            Radius = 250f,
            Height = 24f,
            VerticalOffset = 0f,
            SegmentCount = 4,
            CurvesPerSegment = 8,
            Tiling = new Vector2(1.65f, 1f),
            Tint = new Color(0.97f, 0.97f, 0.94f, 1f),
            Saturation = 0.78f,
            Opacity = 0.96f,
            HazeStrength = 0.18f,
            AlphaClip = 0.025f,
            RenderQueue = 3010
        };

        private static LayerSettings LowerSilesianTrees() => new LayerSettings
        {
            Name = "Trees",
            ResourcePath = "Textures/Panorama/LowerSilesianSmallTown/Trees",
            Radius = 200f,
            Height = 16f,
            VerticalOffset = 0f,
            SegmentCount = 4,
            CurvesPerSegment = 8,
            Tiling = new Vector2(1.65f, 1f),
            Tint = new Color(0.88f, 0.96f, 0.82f, 1f),
            Saturation = 0.82f,
            Opacity = 0.97f,
            HazeStrength = 0.08f,
            AlphaClip = 0.06f,
            RenderQueue = 3020
        };

        /// <summary>
        /// The foreground preset uses a manual layout in which only segment 1, the arc from +X to
        /// -Z, shows texture 0 unmirrored. The other three segments are empty, and the wrap-around
        /// check leaves them that way.
        /// </summary>
        private static LayerSettings LowerSilesianForeground()
        {
            var settings = new LayerSettings
            {
                Name = "Foreground",
                ResourcePath = "Textures/Panorama/LowerSilesianSmallTown/Foreground",
                Radius = 170f,
                Height = 12f,
                VerticalOffset = 0f,
                SegmentCount = 4,
                CurvesPerSegment = 8,
                Tint = new Color(0.95f, 0.96f, 0.90f, 1f),
                Saturation = 0.72f,
                Opacity = 0.92f,
                HazeStrength = 0.05f,
                AlphaClip = 0.04f,
                RenderQueue = 3030,
                UseManualLayout = true
            };
            for (int segment = 0; segment < settings.SegmentCount; segment++)
            {
                settings.ManualLayout.Add(new SegmentOverride
                {
                    TextureIndex = segment == 1 ? 0 : -2,
                    OverrideMirror = true,
                    Mirror = false
                });
            }
            return settings;
        }

        /// <summary>
        /// Runs on inspector changes; it only clamps and does not rebuild the panorama.
        /// </summary>
        private void OnValidate()
        {
            ClampSettings();
        }

        /// <summary>
        /// Draws the bottom and top circles of each layer with the same radius and base as the
        /// mesh, colored per layer in back to front order.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!_showGizmos)
            {
                return;
            }

            Vector3 center = _stadiumCenter != null ? _stadiumCenter.position : transform.position;
            LayerSettings[] layers = Layers;
            var colors = new[] { new Color(0.50f, 0.72f, 0.90f, 0.9f), new Color(0.95f, 0.62f, 0.35f, 0.9f),
                new Color(0.35f, 0.82f, 0.42f, 0.9f), new Color(0.92f, 0.84f, 0.30f, 0.9f) };
            for (int i = 0; i < layers.Length; i++)
            {
                Gizmos.color = colors[i];
                DrawRingGizmo(center + Vector3.up * LayerBase(layers[i]), LayerRadius(layers[i]));
                DrawRingGizmo(center + Vector3.up * (LayerBase(layers[i]) + layers[i].Height * layers[i].Scale.y), LayerRadius(layers[i]));
            }
        }

        /// <summary>
        /// Draws 64 chords starting at +Z and turning toward +X, the same angle convention as the
        /// ring mesh.
        /// </summary>
        private static void DrawRingGizmo(Vector3 center, float radius)
        {
            const int count = 64;
            Vector3 previous = center + Vector3.forward * radius;
            for (int i = 1; i <= count; i++)
            {
                float angle = i / (float)count * Mathf.PI * 2f;
                var next = center + new Vector3(Mathf.Sin(angle) * radius, 0f, Mathf.Cos(angle) * radius);
                Gizmos.DrawLine(previous, next);
                previous = next;
            }
        }

        /// <summary>
        /// Destroys the shared mesh of every MeshFilter and every material found under the root.
        /// Materials are gathered in a set first, so one used in several slots is destroyed only
        /// once.
        /// </summary>
        private static void ReleaseGeneratedAssets(Transform root)
        {
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                DestroyGeneratedObject(filter.sharedMesh);
            }
            var releasedMaterials = new HashSet<Material>();
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material != null)
                    {
                        releasedMaterials.Add(material);
                    }
                }
            }
            foreach (Material material in releasedMaterials)
            {
                DestroyGeneratedObject(material);
            }
        }

        /// <summary>
        /// Destroy is deferred and only allowed while playing; in edit mode DestroyImmediate
        /// removes the object at once.
        /// </summary>
        private static void DestroyGeneratedObject(UnityEngine.Object target)
        {
            if (target == null)
            {
                return;
            }
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(target);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(target);
            }
        }
    }
}
