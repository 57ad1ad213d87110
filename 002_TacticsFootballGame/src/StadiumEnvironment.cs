using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The stadium around the board: a far and a near stand, the team banners and the crowd on
    /// one "StadiumEnvironment" object, plus the panorama behind them. The stands come from the
    /// stadium model when it is present, otherwise they are generated as plain terraced blocks
    /// whose parts carry the names the crowd, banners, ground and infrastructure look for.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StadiumEnvironment : MonoBehaviour
    {
        private const string RootName = "StadiumEnvironment";
        private const string FarStandName = "Stand_Far";
        private const string NearStandName = "Stand_Near";
        private const string ModelResourcePath = "Models/Stadium";

        // Generated stand proportions, in pitch-cell units.
        private const int TerraceRows = 6;
        private const float StandGap = 0.15f;
        private const float ApronDepth = 0.6f;
        private const float TerraceDepth = 0.9f;
        private const float TerraceRise = 0.35f;
        private const float MoundRun = 3f;
        private const float ArmWidth = 0.6f;
        private const float ArmLength = 1.5f;

        [SerializeField] private Bounds _standLayout;
        [SerializeField] private float _standCell;
        private readonly List<Mesh> _meshes = new List<Mesh>();
        private Material _standMaterial;
        private Material _moundMaterial;

        /// <summary>
        /// Creates or refits the stands around the tabletop's board and remounts the banners.
        /// Returns the stands' combined bounds, or null when the tabletop has no layout yet.
        /// </summary>
        public static Bounds? CreateOrUpdate(
            TabletopEnvironment tabletop,
            NationalTeam? nationA,
            NationalTeam? nationB,
            bool populateCrowd)
        {
            if (tabletop == null || tabletop.CellSize <= 0f)
            {
                return null;
            }

            StadiumEnvironment stadium = FindOrCreate(tabletop);
            float cell = tabletop.CellSize;
            Bounds board = tabletop.BoardBounds;
            stadium.EnsureStands(board, cell, out Transform far, out Transform near);

            StadiumBannerDecoration banners = UiSupport.GetOrAdd<StadiumBannerDecoration>(stadium.gameObject);
            banners.Rebuild(far, near, tabletop.PitchApronBounds, cell, nationA, nationB, tabletop.PitchWallBounds);

            StadiumCrowd crowd = UiSupport.GetOrAdd<StadiumCrowd>(stadium.gameObject);
            if (populateCrowd)
            {
                crowd.Rebuild(far, near, board, cell, nationA, nationB);
            }

            Bounds bounds = new Bounds(far.position, Vector3.zero);
            bool found = false;
            foreach (Transform stand in new[] { far, near })
            {
                foreach (Renderer renderer in stand.GetComponentsInChildren<Renderer>(true))
                {
                    if (found) bounds.Encapsulate(renderer.bounds);
                    else { bounds = renderer.bounds; found = true; }
                }
            }
            return found ? bounds : (Bounds?)null;
        }

        /// <summary>
        /// Fills both stands with spectators, a little per step. Does nothing when the stadium
        /// has not been built.
        /// </summary>
        public static IEnumerator PopulateCrowdAsync(TabletopEnvironment tabletop, NationalTeam? nationA, NationalTeam? nationB)
        {
            StadiumEnvironment stadium = Find(tabletop);
            if (stadium == null || tabletop == null)
            {
                yield break;
            }

            Transform far = stadium.transform.Find(FarStandName);
            Transform near = stadium.transform.Find(NearStandName);
            StadiumCrowd crowd = UiSupport.GetOrAdd<StadiumCrowd>(stadium.gameObject);
            IEnumerator steps = crowd.RebuildAsync(far, near, tabletop.BoardBounds, tabletop.CellSize, nationA, nationB);
            while (steps.MoveNext())
            {
                yield return steps.Current;
            }
        }

        /// <summary>Builds the town panorama around the given centre and joins it to the ground.</summary>
        public static void CreateOrUpdatePanorama(Vector3 center, StadiumGroundEnvironment ground)
        {
            StadiumEnvironment stadium = Find(ground != null ? ground.GetComponent<TabletopEnvironment>() : null);
            if (stadium == null)
            {
                return;
            }

            StadiumPanoramaController.CreateOrUpdate(stadium.transform, center, ground);
        }

        /// <summary>
        /// Repaints the team-dependent parts, banners and crowd, for another pair of teams without
        /// rebuilding the stands.
        /// </summary>
        public static IEnumerator RestyleAsync(TabletopEnvironment tabletop, NationalTeam home, NationalTeam away)
        {
            StadiumEnvironment stadium = Find(tabletop);
            if (stadium == null)
            {
                yield break;
            }

            Transform far = stadium.transform.Find(FarStandName);
            Transform near = stadium.transform.Find(NearStandName);
            StadiumBannerDecoration banners = stadium.GetComponent<StadiumBannerDecoration>();
            // The banners are measured against the pitch, so they are only rebuilt when the
            // tabletop is known.
            if (banners != null && tabletop != null)
            {
                banners.Rebuild(far, near, tabletop.PitchApronBounds, tabletop.CellSize, home, away, tabletop.PitchWallBounds);
            }
            yield return null;

            StadiumCrowd crowd = stadium.GetComponent<StadiumCrowd>();
            if (crowd != null)
            {
                yield return crowd.RestyleAsync(home, away);
            }
        }

        /// <summary>
        /// The stadium is a sibling of the tabletop (both under a prepared world, or both at the
        /// scene root), so it is looked up beside the tabletop first and then by name.
        /// </summary>
        private static StadiumEnvironment Find(TabletopEnvironment tabletop)
        {
            Transform parent = tabletop != null ? tabletop.transform.parent : null;
            Transform sibling = parent != null ? parent.Find(RootName) : null;
            GameObject root = sibling != null ? sibling.gameObject : GameObject.Find(RootName);
            if (root == null)
            {
                return null;
            }

            return UiSupport.GetOrAdd<StadiumEnvironment>(root);
        }

        private static StadiumEnvironment FindOrCreate(TabletopEnvironment tabletop)
        {
            StadiumEnvironment stadium = Find(tabletop);
            if (stadium == null)
            {
                var root = new GameObject(RootName);
                root.transform.SetParent(tabletop.transform.parent, false);
                stadium = root.AddComponent<StadiumEnvironment>();
            }

            stadium.transform.localPosition = Vector3.zero;
            stadium.transform.localRotation = Quaternion.identity;
            stadium.transform.localScale = Vector3.one;
            return stadium;
        }

        /// <summary>
        /// Stands are rebuilt only when the board or cell size changed, so a second call for the
        /// same board keeps the stands, their benches and the crowd standing on them.
        /// </summary>
        private void EnsureStands(Bounds board, float cell, out Transform far, out Transform near)
        {
            far = transform.Find(FarStandName);
            near = transform.Find(NearStandName);
            if (far != null && near != null && _standLayout == board && Mathf.Approximately(_standCell, cell))
            {
                return;
            }

            Retire(far);
            Retire(near);
            ReleaseMeshes();
            GameObject model = Resources.Load<GameObject>(ModelResourcePath);
            // A model without geometry cannot carry the stand parts, so the stands are generated.
            if (model != null && model.GetComponentInChildren<Renderer>(true) == null)
            {
                model = null;
            }
            // The far stand rises towards +Z behind the far touchline; the near stand is the same
            // stand turned round behind the near touchline.
            far = BuildStand(FarStandName, model, board, cell,
                new Vector3(board.center.x, board.min.y, board.max.z + StandGap * cell), Quaternion.identity);
            near = BuildStand(NearStandName, model, board, cell,
                new Vector3(board.center.x, board.min.y, board.min.z - StandGap * cell), Quaternion.Euler(0f, 180f, 0f));
            _standLayout = board;
            _standCell = cell;
        }

        private Transform BuildStand(string standName, GameObject model, Bounds board, float cell, Vector3 position, Quaternion rotation)
        {
            GameObject stand;
            if (model != null)
            {
                stand = Instantiate(model, transform);
            }
            else
            {
                stand = new GameObject();
                stand.transform.SetParent(transform, false);
                BuildGeneratedStand(stand.transform, board.size.x / cell, board.size.y / cell);
            }

            stand.name = standName;
            // Both the model and the generated stand are laid out in pitch cells, with the origin
            // at the middle of the front edge on the ground and +Z pointing away from the pitch.
            stand.transform.SetPositionAndRotation(position, rotation);
            stand.transform.localScale = Vector3.one * cell;
            // Model benches are split into single planks with their own weathered paint; the
            // generated stand has no benches, so this leaves it unchanged.
            BenchPaintVariation paint = UiSupport.GetOrAdd<BenchPaintVariation>(stand);
            paint.Apply(stand.transform);
            return stand.transform;
        }

        /// <summary>
        /// Front apron at board height, six terraces stepping up behind it, an earth mound falling
        /// away behind the top terrace and a short apron arm past each end of the board.
        /// </summary>
        private void BuildGeneratedStand(Transform stand, float length, float thickness)
        {
            EnsureMaterials();
            float half = length * 0.5f;
            AddPart(stand, "Main_Front_Apron", Box(new Vector3(-half, 0f, 0f), new Vector3(half, thickness, ApronDepth)), _standMaterial);
            for (int row = 1; row <= TerraceRows; row++)
            {
                float front = ApronDepth + (row - 1) * TerraceDepth;
                AddPart(stand, $"Main_Terrace_{row:D2}",
                    Box(new Vector3(-half, 0f, front), new Vector3(half, thickness + row * TerraceRise, front + TerraceDepth)),
                    _standMaterial);
            }

            float back = ApronDepth + TerraceRows * TerraceDepth;
            float top = thickness + TerraceRows * TerraceRise;
            AddPart(stand, "Main_Earth_Mound", Mound(half, back, top - 0.02f, back + MoundRun), _moundMaterial);
            // The arms reach from the stand front towards the halfway line just outside each goal
            // end, so the access paths have an apron tip to run to.
            AddPart(stand, "Left_Arm_Front_Apron",
                Box(new Vector3(-half - ArmWidth, 0f, -ArmLength), new Vector3(-half, thickness, ApronDepth)), _standMaterial);
            AddPart(stand, "Right_Arm_Front_Apron",
                Box(new Vector3(half, 0f, -ArmLength), new Vector3(half + ArmWidth, thickness, ApronDepth)), _standMaterial);
        }

        private void AddPart(Transform stand, string partName, Mesh mesh, Material material)
        {
            mesh.name = "GeneratedStand_" + partName;
            _meshes.Add(mesh);
            var part = new GameObject(partName, typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(stand, false);
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = part.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            renderer.receiveShadows = true;
        }

        /// <summary>An axis-aligned box with four vertices per face, so every face shades flat.</summary>
        private static Mesh Box(Vector3 min, Vector3 max)
        {
            Vector3[] c =
            {
                new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z),
                new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z),
                new Vector3(min.x, min.y, max.z), new Vector3(max.x, min.y, max.z),
                new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z)
            };
            // Each face lists its corners clockwise seen from outside, so normals point out.
            int[][] faces =
            {
                new[] { 0, 3, 2, 1 }, new[] { 5, 6, 7, 4 }, new[] { 4, 7, 3, 0 },
                new[] { 1, 2, 6, 5 }, new[] { 3, 7, 6, 2 }, new[] { 4, 0, 1, 5 }
            };
            var vertices = new List<Vector3>(24);
            var triangles = new List<int>(36);
            foreach (int[] face in faces)
            {
                int k = vertices.Count;
                foreach (int corner in face) vertices.Add(c[corner]);
                triangles.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
            return Finish(vertices, triangles);
        }

        /// <summary>
        /// A wedge along X: a vertical face at the back of the top terrace, a slope down to the
        /// ground at the outer edge, and a flat underside.
        /// </summary>
        private static Mesh Mound(float half, float inner, float height, float outer)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                int k = vertices.Count;
                vertices.AddRange(new[] { a, b, c, d });
                triangles.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
            void Triangle(Vector3 a, Vector3 b, Vector3 c)
            {
                int k = vertices.Count;
                vertices.AddRange(new[] { a, b, c });
                triangles.AddRange(new[] { k, k + 1, k + 2 });
            }
            Vector3 Foot(float x) => new Vector3(x, 0f, inner);
            Vector3 Crest(float x) => new Vector3(x, height, inner);
            Vector3 Toe(float x) => new Vector3(x, 0f, outer);
            // Faces are wound clockwise seen from outside, as the other generated meshes are.
            Quad(Foot(-half), Crest(-half), Crest(half), Foot(half));
            Quad(Crest(half), Crest(-half), Toe(-half), Toe(half));
            Quad(Foot(half), Toe(half), Toe(-half), Foot(-half));
            Triangle(Foot(-half), Toe(-half), Crest(-half));
            Triangle(Foot(half), Crest(half), Toe(half));
            return Finish(vertices, triangles);
        }

        private static Mesh Finish(List<Vector3> vertices, List<int> triangles)
        {
            var uv = new List<Vector2>(vertices.Count);
            // Planar texture coordinates from the side view keep the step faces in one scale.
            foreach (Vector3 vertex in vertices) uv.Add(new Vector2(vertex.x + vertex.z, vertex.y));
            var mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private void EnsureMaterials()
        {
            if (_standMaterial == null)
            {
                _standMaterial = MaterialFactory.Lit(new Color(0.66f, 0.64f, 0.6f));
                _standMaterial.name = "Generated Stand Concrete";
            }
            if (_moundMaterial == null)
            {
                _moundMaterial = MaterialFactory.Lit(new Color(0.36f, 0.5f, 0.27f));
                _moundMaterial.name = "Generated Stand Earth";
            }
        }

        private static void Retire(Transform stand)
        {
            if (stand == null)
            {
                return;
            }

            // Deactivated and renamed first, because Destroy only takes effect at the end of the
            // frame and the new stand takes the same name.
            stand.gameObject.SetActive(false);
            stand.name += "_Retired";
            Release(stand.gameObject);
        }

        private void ReleaseMeshes()
        {
            foreach (Mesh mesh in _meshes) Release(mesh);
            _meshes.Clear();
        }

        private void OnDestroy()
        {
            ReleaseMeshes();
            Release(_standMaterial);
            Release(_moundMaterial);
        }

        private static void Release(Object value)
        {
            if (value == null)
            {
                return;
            }

            if (Application.isPlaying) Destroy(value);
            else DestroyImmediate(value);
        }
    }
}
