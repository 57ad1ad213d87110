using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// One cheap mesh standing in for a baked crowd while the real spectators load: a coloured
    /// block per spectator, painted from a small palette texture (home shirt, guest shirt,
    /// neutral, then the casual shirts), so a restyle only repaints the palette.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class CrowdImpostor : MonoBehaviour
    {
        private const string ImpostorName = "CrowdImpostor";
        private const int CasualSlots = 8;
        private const int PaletteSize = 3 + CasualSlots;

        [SerializeField] private Mesh _mesh;
        private Texture2D _palette;
        private Material _material;

        /// <summary>
        /// Replaces any earlier impostor under the stadium with one built from the spectators'
        /// current positions and heights, painted for the given teams.
        /// </summary>
        public static CrowdImpostor Build(Transform stadium, BakedCrowdSpectator[] spectators, NationalTeam home, NationalTeam away)
        {
            CrowdImpostor old = stadium.GetComponentInChildren<CrowdImpostor>(true);
            if (old != null)
            {
                // Renamed and hidden first, because Destroy is deferred in play mode.
                old.gameObject.name = ImpostorName + "_Retired";
                old.gameObject.SetActive(false);
                Release(old.gameObject);
            }

            var root = new GameObject(ImpostorName, typeof(MeshFilter), typeof(MeshRenderer));
            root.transform.SetParent(stadium, false);
            var vertices = new List<Vector3>(spectators.Length * 8);
            var uv = new List<Vector2>(spectators.Length * 8);
            var triangles = new List<int>(spectators.Length * 30);
            foreach (BakedCrowdSpectator spectator in spectators)
            {
                int slot = spectator.Casual
                    ? 3 + (int)(spectator.AppearanceSeed % CasualSlots)
                    : spectator.Affiliation == CrowdAffiliation.Home ? 0
                    : spectator.Affiliation == CrowdAffiliation.Guest ? 1 : 2;
                AddBlock(root.transform, spectator.transform.position, spectator.TargetHeight,
                    new Vector2((slot + 0.5f) / PaletteSize, 0.5f), vertices, uv, triangles);
            }

            var mesh = new Mesh { name = "CrowdImpostor" };
            if (vertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            root.GetComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = root.GetComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            CrowdImpostor impostor = root.AddComponent<CrowdImpostor>();
            impostor._mesh = mesh;
            impostor.Restyle(home, away);
            return impostor;
        }

        /// <summary>Repaints the palette for another pair of teams.</summary>
        public void Restyle(NationalTeam home, NationalTeam away)
        {
            if (_palette == null)
            {
                _palette = new Texture2D(PaletteSize, 1, TextureFormat.RGBA32, false, false);
                _palette.name = "CrowdImpostor_Palette";
            }
            if (_material == null)
            {
                _material = MaterialFactory.TexturedLit(Color.white, _palette, Vector2.one);
                _material.name = "CrowdImpostor";
                GetComponent<MeshRenderer>().sharedMaterial = _material;
            }
            // Point filtering and clamping keep neighbouring palette entries apart.
            _palette.filterMode = FilterMode.Point;
            _palette.wrapMode = TextureWrapMode.Clamp;

            MatchKits kits = NationalTeams.KitsForMatch(home, away);
            var colors = new Color[PaletteSize];
            colors[0] = kits.Home.Shirt;
            colors[1] = kits.Guest.Shirt;
            colors[2] = new Color(0.52f, 0.5f, 0.47f);
            for (int i = 0; i < CasualSlots; i++)
                colors[3 + i] = Color.HSVToRGB((i + 0.5f) / CasualSlots, 0.55f, i % 2 == 0 ? 0.8f : 0.62f);
            _palette.SetPixels(colors);
            _palette.Apply(false, false);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A tapered block from the feet up to the spectator's height: shoulders a third of the
        /// height wide, narrower at the head, with every vertex on the same palette entry.
        /// </summary>
        private static void AddBlock(Transform root, Vector3 feet, float height, Vector2 paletteUv,
            List<Vector3> vertices, List<Vector2> uv, List<int> triangles)
        {
            Vector3 local = root.InverseTransformPoint(feet);
            float halfWidth = height * 0.17f, halfDepth = height * 0.1f, headHalf = height * 0.08f;
            int k = vertices.Count;
            vertices.AddRange(new[]
            {
                local + new Vector3(-halfWidth, 0f, -halfDepth), local + new Vector3(halfWidth, 0f, -halfDepth),
                local + new Vector3(halfWidth, 0f, halfDepth), local + new Vector3(-halfWidth, 0f, halfDepth),
                local + new Vector3(-headHalf, height, -headHalf), local + new Vector3(headHalf, height, -headHalf),
                local + new Vector3(headHalf, height, headHalf), local + new Vector3(-headHalf, height, headHalf)
            });
            for (int i = 0; i < 8; i++) uv.Add(paletteUv);
            // Four sides and the top, each wound clockwise from outside.
            for (int side = 0; side < 4; side++)
            {
                int a = k + side, b = k + (side + 1) % 4;
                triangles.AddRange(new[] { a, a + 4, b + 4, a, b + 4, b });
            }
            triangles.AddRange(new[] { k + 4, k + 7, k + 6, k + 4, k + 6, k + 5 });
        }

        private void OnDestroy()
        {
            Release(_material);
            Release(_palette);
            Release(_mesh);
        }

        private static void Release(Object value)
        {
            if (value == null) return;
            if (Application.isPlaying) Destroy(value);
            else DestroyImmediate(value);
        }
    }
}
