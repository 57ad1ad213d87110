using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    /// <summary>
    /// A gradient sky dome kept around whichever camera is showing the match: deep blue overhead,
    /// pale haze at the horizon, warmed by the sun's colour on the side the sun shines from. It
    /// lives on the "StylizedSky" object, which the replay director finds by name.
    /// </summary>
    public sealed class StylizedSkyController : MonoBehaviour
    {
        private const string ObjectName = "StylizedSky";
        private const int Segments = 32;
        private const int Rings = 12;
        // The dome reaches below the horizon so no gap shows under the stands.
        private const float LowestElevation = -12f;
        private const int GradientSize = 32;
        // Just inside the far clip plane, so the dome is never cut away.
        private const float FarPlaneShare = 0.9f;

        private static readonly Color Zenith = new Color(0.16f, 0.30f, 0.58f);
        private static readonly Color Horizon = new Color(0.66f, 0.78f, 0.88f);
        private static readonly Color BelowHorizon = new Color(0.30f, 0.34f, 0.36f);

        private Camera _viewCamera;
        private Light _sun;
        private Texture2D _gradient;
        private Material _material;

        /// <summary>
        /// Builds the sky the first time and repaints it for the given sun on later calls; either
        /// way it is drawn around <paramref name="viewCamera"/>.
        /// </summary>
        public static StylizedSkyController CreateOrUpdate(Camera viewCamera, Light sun)
        {
            GameObject skyObject = GameObject.Find(ObjectName);
            if (skyObject == null)
            {
                skyObject = new GameObject(ObjectName);
                skyObject.AddComponent<MeshFilter>().sharedMesh = BuildDome();
                MeshRenderer renderer = skyObject.AddComponent<MeshRenderer>();
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }

            StylizedSkyController sky = skyObject.GetComponent<StylizedSkyController>();
            if (sky == null) sky = skyObject.AddComponent<StylizedSkyController>();
            sky._sun = sun;
            sky.Paint();
            sky.SetViewCamera(viewCamera);
            return sky;
        }

        /// <summary>Centres the dome on the camera that renders the scene, e.g. during a replay.</summary>
        public void SetViewCamera(Camera viewCamera)
        {
            _viewCamera = viewCamera;
            Follow();
        }

        private void LateUpdate() => Follow();

        private void OnDestroy()
        {
            if (_gradient != null) Destroy(_gradient);
            if (_material != null) Destroy(_material);
        }

        private void Follow()
        {
            if (_viewCamera == null) return;
            transform.position = _viewCamera.transform.position;
            transform.localScale = Vector3.one * (_viewCamera.farClipPlane * FarPlaneShare);
            if (_sun == null) return;
            // The gradient's sun side is the dome's local +z, turned to face the sun.
            Vector3 toSun = -_sun.transform.forward;
            transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(toSun.x, toSun.z) * Mathf.Rad2Deg, 0f);
        }

        /// <summary>
        /// Paints the gradient: u runs round the dome from the sun's side (0) to the far side
        /// (0.5) and back, v from the lowest ring (0) to the zenith (1).
        /// </summary>
        private void Paint()
        {
            if (_gradient == null)
            {
                _gradient = new Texture2D(GradientSize, GradientSize, TextureFormat.RGBA32, false);
                _gradient.name = "StylizedSkyGradient";
                _gradient.wrapMode = TextureWrapMode.Clamp;
                _gradient.filterMode = FilterMode.Bilinear;
            }

            Color sunColor = _sun != null ? _sun.color : Color.white;
            var pixels = new Color[GradientSize * GradientSize];
            for (int y = 0; y < GradientSize; y++)
            {
                float elevation = Mathf.Lerp(LowestElevation, 90f, y / (GradientSize - 1f));
                Color sky = elevation < 0f
                    ? Color.Lerp(Horizon, BelowHorizon, elevation / LowestElevation)
                    : Color.Lerp(Horizon, Zenith, Mathf.Pow(elevation / 90f, 0.6f));
                // The glow hugs the horizon and fades out towards the zenith.
                float lowness = 1f - Mathf.Clamp01(elevation / 90f);
                for (int x = 0; x < GradientSize; x++)
                {
                    float towardsSun = Mathf.Cos(x / (GradientSize - 1f) * Mathf.PI * 2f);
                    float glow = Mathf.Pow(Mathf.Max(0f, towardsSun), 4f) * lowness * 0.35f;
                    pixels[y * GradientSize + x] = Color.Lerp(sky, sunColor, glow);
                }
            }
            _gradient.SetPixels(pixels);
            _gradient.Apply();

            if (_material == null)
            {
                _material = MaterialFactory.Unlit(Color.white);
                if (_material.HasProperty("_BaseMap")) _material.SetTexture("_BaseMap", _gradient);
                else _material.mainTexture = _gradient;
                GetComponent<MeshRenderer>().sharedMaterial = _material;
            }
        }

        /// <summary>
        /// A unit dome whose triangles face inwards, seen from its centre. Vertex (ring, segment)
        /// sits at the ring's elevation and at azimuth segment / Segments of a full turn, starting
        /// at +z and turning towards +x.
        /// </summary>
        private static Mesh BuildDome()
        {
            int columns = Segments + 1;
            var vertices = new Vector3[(Rings + 1) * columns];
            var uv = new Vector2[vertices.Length];
            for (int ring = 0; ring <= Rings; ring++)
            {
                float v = ring / (float)Rings;
                float elevation = Mathf.Lerp(LowestElevation, 90f, v) * Mathf.Deg2Rad;
                for (int segment = 0; segment <= Segments; segment++)
                {
                    float u = segment / (float)Segments;
                    float azimuth = u * Mathf.PI * 2f;
                    int index = ring * columns + segment;
                    vertices[index] = new Vector3(
                        Mathf.Cos(elevation) * Mathf.Sin(azimuth),
                        Mathf.Sin(elevation),
                        Mathf.Cos(elevation) * Mathf.Cos(azimuth));
                    uv[index] = new Vector2(u, v);
                }
            }

            var triangles = new int[Rings * Segments * 6];
            int t = 0;
            for (int ring = 0; ring < Rings; ring++)
            {
                for (int segment = 0; segment < Segments; segment++)
                {
                    // Seen from inside, the next segment lies to the right and the next ring
                    // above, so this order is clockwise on screen: the inner side is the front.
                    int lowerLeft = ring * columns + segment;
                    int lowerRight = lowerLeft + 1;
                    int upperLeft = lowerLeft + columns;
                    int upperRight = upperLeft + 1;
                    triangles[t++] = lowerLeft;
                    triangles[t++] = upperLeft;
                    triangles[t++] = upperRight;
                    triangles[t++] = lowerLeft;
                    triangles[t++] = upperRight;
                    triangles[t++] = lowerRight;
                }
            }

            var mesh = new Mesh { name = "StylizedSkyDome" };
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
