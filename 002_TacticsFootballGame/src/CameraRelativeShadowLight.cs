using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Keeps a directional light at a fixed angle to the camera's heading, so shadows fall the
    /// same way on screen however far the board camera has been turned.
    /// </summary>
    public sealed class CameraRelativeShadowLight : MonoBehaviour
    {
        // The light comes down at 52 degrees from behind the camera and 35 degrees to its left,
        // so shadows point away from the viewer and slightly to the right.
        private const float Elevation = 52f;
        private const float YawOffset = 35f;

        private Camera _camera;

        public void Configure(Camera camera)
        {
            _camera = camera;
            Apply();
        }

        private void LateUpdate() => Apply();

        private void Apply()
        {
            if (_camera == null) return;
            // Forward plus up points the camera's way across the ground for any pitch from level
            // to straight down, where forward alone has no heading left.
            Transform view = _camera.transform;
            Vector3 heading = view.forward + view.up;
            float cameraYaw = Mathf.Atan2(heading.x, heading.z) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(Elevation, cameraYaw + YawOffset, 0f);
        }
    }
}
