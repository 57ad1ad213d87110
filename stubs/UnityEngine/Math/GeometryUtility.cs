// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>View-frustum helpers: the camera's six planes and a box-against-planes test.</summary>
    public static class GeometryUtility
    {
        /// <summary>
        /// Fills planes (length 6: left, right, bottom, top, near, far; normals pointing inwards)
        /// from the camera's projection and its world pose.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Matrix4x4 projection;
            if (camera.orthographic)
            {
                float halfHeight = camera.orthographicSize;
                float halfWidth = halfHeight * camera.aspect;
                projection = Matrix4x4.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, camera.nearClipPlane, camera.farClipPlane);
            }
            else
            {
                projection = Matrix4x4.Perspective(camera.fieldOfView, camera.aspect, camera.nearClipPlane, camera.farClipPlane);
            }
            // Camera space looks down -z, so the world-to-camera transform flips z after undoing the pose.
            Transform pose = camera.transform;
            Matrix4x4 worldToCamera = Matrix4x4.Scale(new Vector3(1f, 1f, -1f))
                                      * Matrix4x4.TRS(pose.position, pose.rotation, Vector3.one).inverse;
            CalculateFrustumPlanes(projection * worldToCamera, planes);
        }

        /// <summary>Fills planes (length 6) from a world-to-clip-space matrix.</summary>
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = FromCoefficients(r3.x + r0.x, r3.y + r0.y, r3.z + r0.z, r3.w + r0.w);
            planes[1] = FromCoefficients(r3.x - r0.x, r3.y - r0.y, r3.z - r0.z, r3.w - r0.w);
            planes[2] = FromCoefficients(r3.x + r1.x, r3.y + r1.y, r3.z + r1.z, r3.w + r1.w);
            planes[3] = FromCoefficients(r3.x - r1.x, r3.y - r1.y, r3.z - r1.z, r3.w - r1.w);
            planes[4] = FromCoefficients(r3.x + r2.x, r3.y + r2.y, r3.z + r2.z, r3.w + r2.w);
            planes[5] = FromCoefficients(r3.x - r2.x, r3.y - r2.y, r3.z - r2.z, r3.w - r2.w);
        }

        private static Plane FromCoefficients(float a, float b, float c, float d)
        {
            float length = Mathf.Sqrt(a * a + b * b + c * c);
            if (length <= 0f) return new Plane(Vector3.zero, d);
            return new Plane(new Vector3(a / length, b / length, c / length), d / length);
        }

        /// <summary>True when the box is inside or crosses every plane (on the normal side).</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float reach = extents.x * Mathf.Abs(n.x) + extents.y * Mathf.Abs(n.y) + extents.z * Mathf.Abs(n.z);
                if (planes[i].GetDistanceToPoint(center) + reach < 0f) return false;
            }
            return true;
        }
    }
}
