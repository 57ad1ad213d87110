/*
 * Builds a team corner flag from a cylinder pole and a 5-by-3-cell cloth grid mesh textured with
 * the team's flag, then animates the cloth every frame. Create places and orients the root and
 * stores a phase offset, then Build makes the pole and the cloth. Update rewrites the working
 * vertex array from the unchanging base positions using sines of time plus that phase. OnDestroy
 * releases the cloth mesh and flag material built here.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    internal sealed class CornerFlagView : MonoBehaviour
    {
        private const int Columns = 5;
        private const int Rows = 3;
        private const float PoleHeight = 1.3222222f;
        private const float FlagWidth = 0.43555558f;
        private const float FlagHeight = 0.3422222f;
        private const float FlagTop = PoleHeight;

        private Mesh _mesh;
        private Vector3[] _vertices;
        private Vector3[] _baseVertices;
        private Material _flagMaterial;
        private float _phase;

        public static CornerFlagView Create(Transform parent, Vector3 position, Vector3 clothDirection, NationalTeam team, float phase)
        {
            GameObject root = new GameObject($"{team}CornerFlag");
            root.transform.SetParent(parent, false);
            root.transform.localPosition = position;
            // LookRotation points local +Z along the cloth direction, and the extra -90° yaw turns
            // local +X, the axis the cloth grid extends along, onto that direction.
            root.transform.localRotation = Quaternion.LookRotation(clothDirection.normalized, Vector3.up) * Quaternion.Euler(0f, -90f, 0f);
            CornerFlagView view = root.AddComponent<CornerFlagView>();
            // Stored before Build and added to the wave phase in Update, so flags created with
            // different phases sway out of step.
            view._phase = phase;
            view.Build(team);
            return view;
        }

        private void Build(NationalTeam team)
        {
            BuildPole(team);
            BuildCloth(team);
        }

        private void BuildPole(NationalTeam team)
        {
            Material pole = MaterialFactory.Lit(NationalTeams.HomeKit(team).NotificationColor);
            GameObject visual = RuntimePrimitive.CreateVisual(PrimitiveType.Cylinder);
            visual.name = "Pole";
            visual.transform.SetParent(transform, false);
            visual.transform.localPosition = new Vector3(0f, PoleHeight * 0.5f, 0f);
            // If the visual is Unity's 2-unit-tall cylinder, a Y scale of half the pole height
            // gives PoleHeight, and centring it at half height puts its base on the root origin.
            visual.transform.localScale = new Vector3(0.035f, PoleHeight * 0.5f, 0.035f);
            Renderer renderer = visual.GetComponent<Renderer>();
            renderer.sharedMaterial = pole;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        private void BuildCloth(NationalTeam team)
        {
            // Six vertex columns by four vertex rows give 24 vertices, stored row by row.
            const int vertexCount = (Columns + 1) * (Rows + 1);
            _vertices = new Vector3[vertexCount];
            _baseVertices = new Vector3[vertexCount];
            Vector2[] uvs = new Vector2[vertexCount];
            for (int row = 0; row <= Rows; row++)
            {
                float rn = row / (float)Rows;
                for (int column = 0; column <= Columns; column++)
                {
                    float cn = column / (float)Columns;
                    int index = row * (Columns + 1) + column;
                    // X runs from the pole (0) to FlagWidth, and rows hang downward from the pole
                    // top, so row 3 sits at about 1.322 - 0.342 = 0.980.
                    _baseVertices[index] = new Vector3(cn * FlagWidth, FlagTop - rn * FlagHeight, 0f);
                    _vertices[index] = _baseVertices[index];
                    // U and V are inset from the texture edges, and V is reversed so the top row
                    // samples near the top of the image.
                    uvs[index] = new Vector2(Mathf.Lerp(1f / 24f, 23f / 24f, cn), Mathf.Lerp(14f / 15f, 1f / 15f, rn));
                }
            }
            int[] triangles = new int[Columns * Rows * 6];
            int t = 0;
            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < Columns; column++)
                {
                    int i = row * (Columns + 1) + column;
                    int right = i + 1;
                    int lower = i + Columns + 1;
                    int lowerRight = lower + 1;
                    // Each cell makes two triangles from its corners; for cell 0 these are (0, 6,
                    // 1) and (1, 6, 7).
                    triangles[t++] = i; triangles[t++] = lower; triangles[t++] = right;
                    triangles[t++] = right; triangles[t++] = lower; triangles[t++] = lowerRight;
                }
            }
            _mesh = new Mesh { name = $"{team}CornerFlagCloth" };
            // Marked dynamic because Update reassigns the vertices every frame.
            _mesh.MarkDynamic();
            _mesh.vertices = _vertices;
            _mesh.uv = uvs;
            _mesh.triangles = triangles;
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();

            GameObject visual = new GameObject("Cloth", typeof(MeshFilter), typeof(MeshRenderer));
            visual.transform.SetParent(transform, false);
            visual.GetComponent<MeshFilter>().sharedMesh = _mesh;
            Texture2D texture = NationalFlagUi.LoadFlagTexture(team);
            _flagMaterial = MaterialFactory.TexturedLit(Color.white, texture, Vector2.one);
            // Where the shader exposes _Cull, setting it to 0 turns off face culling, so the
            // single-layer cloth shows from both sides.
            if (_flagMaterial.HasProperty("_Cull")) _flagMaterial.SetFloat("_Cull", 0f);
            if (_flagMaterial.HasProperty("_Smoothness")) _flagMaterial.SetFloat("_Smoothness", 0.08f);
            Renderer renderer = visual.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = _flagMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        private void Update()
        {
            if (_mesh == null) return;
            float phase = Time.time * 2.05f + _phase;
            for (int i = 0; i < _vertices.Length; i++)
            {
                Vector3 value = _baseVertices[i];
                // Column and row are recovered as 0 to 1 fractions from the base positions. Every
                // offset is scaled by column, so the pole edge stays fixed and the free edge moves
                // most, with z reaching up to 0.035 + 0.012 = 0.047.
                float column = value.x / FlagWidth;
                float row = (FlagTop - value.y) / FlagHeight;
                float sway = Mathf.Sin(phase + column * 4.8f + row * 0.55f) * 0.035f;
                sway += Mathf.Sin(phase * 0.63f + column * 7.2f) * 0.012f;
                value.z = sway * column;
                value.y += Mathf.Sin(phase * 0.78f + column * 3.6f) * 0.012f * column;
                _vertices[i] = value;
            }
            _mesh.vertices = _vertices;
            // Normals and bounds are recomputed after each deformation so lighting follows the
            // wave and culling uses the moved extent.
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
        }

        private void OnDestroy()
        {
            if (_mesh != null) Object.Destroy(_mesh);
            if (_flagMaterial != null) Object.Destroy(_flagMaterial);
        }
    }
}
