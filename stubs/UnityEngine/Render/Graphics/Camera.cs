// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A camera that renders nothing but really projects: world, viewport and screen points are
    /// converted from its transform, field of view (or orthographic size) and its viewport
    /// rectangle over Screen.width/height (or its target texture).
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();
        private readonly Plane[] m_FrustumPlanes = new Plane[6];
        private int m_FrustumFrame = -1;

        public Camera()
        {
            s_Cameras.Add(this);
        }

        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.30f, 0.47f, 0f);

        public bool allowMSAA { get; set; } = true;

        public RenderTexture targetTexture { get; set; }

        /// <summary>Normalized viewport rectangle on the screen.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The viewport rectangle in pixels of the screen or of the target texture.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public float aspect
        {
            get
            {
                Rect pixels = pixelRect;
                return pixels.height > 0f ? pixels.width / pixels.height : 1f;
            }
        }

        /// <summary>The first enabled camera tagged MainCamera, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Live())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public static int allCamerasCount
        {
            get
            {
                int count = 0;
                foreach (Camera camera in Live())
                {
                    if (camera.isActiveAndEnabled)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>Fills the array with the enabled cameras and returns how many were written.</summary>
        public static int GetAllCameras(Camera[] cameras)
        {
            int count = 0;
            foreach (Camera camera in Live())
            {
                if (count >= cameras.Length)
                {
                    break;
                }
                if (camera.isActiveAndEnabled)
                {
                    cameras[count++] = camera;
                }
            }
            return count;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight;
            float halfWidth;
            if (orthographic)
            {
                halfHeight = orthographicSize;
                halfWidth = halfHeight * aspect;
                return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
            }
            halfHeight = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            halfWidth = halfHeight * aspect;
            // The perspective divide by depth; points behind the camera come out mirrored, as a
            // projection matrix gives them.
            return new Vector3(0.5f + 0.5f * local.x / (local.z * halfWidth),
                               0.5f + 0.5f * local.y / (local.z * halfHeight),
                               local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>The world point at the viewport position, z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        /// <summary>A ray from the near plane through the screen point (along forward when orthographic).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            Vector3 origin = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            if (orthographic)
            {
                return new Ray(origin, transform.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane + 1f));
            return new Ray(origin, far - origin);
        }

        /// <summary>
        /// The view frustum's planes, worked out once per frame (visibility is a per-frame
        /// result, as when the engine renders).
        /// </summary>
        internal Plane[] FrustumPlanes()
        {
            if (m_FrustumFrame != Time.frameCount)
            {
                GeometryUtility.CalculateFrustumPlanes(this, m_FrustumPlanes);
                m_FrustumFrame = Time.frameCount;
            }
            return m_FrustumPlanes;
        }

        /// <summary>The cameras not yet destroyed, in creation order.</summary>
        internal static List<Camera> Live()
        {
            s_Cameras.RemoveAll(camera => camera == null);
            return s_Cameras;
        }
    }
}
