using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Places the match camera. The camera orbits a pivot on the board at a yaw that turns in
    /// quarter turns, at a pitch and distance set by the chosen view and zoom step, and eases
    /// towards the framing the match asks for: the selected player, the aim of a pass or shot,
    /// the team still to move, the ball carrier or the ball. The pre-match intro takes over the
    /// camera with a cinematic orbit around the board centre.
    /// </summary>
    public sealed class CameraController : MonoBehaviour
    {
        // Board cells are one world unit wide (see BoardView.GridToWorld), so distances below are
        // in cells.
        private const float CellSize = 1f;
        private const float FieldOfView = 34f;
        private const float IsometricPitch = 50f;
        private const float TopDownPitch = 90f;
        private const float ThirdPersonPitch = 22f;
        // Share of the whole-board distance used in play; the cinematic orbit uses the full one.
        private const float IsometricDistanceShare = 0.8f;
        private const float ThirdPersonDistance = 7f;
        private const int MinZoomStep = -2;
        private const int MaxZoomStep = 4;
        // Each step in brings the camera to 85% of its distance: step 4 is about half the base.
        private const float ZoomFactorPerStep = 0.85f;
        // How far the pivot moves from the board centre towards the subject, per view.
        private const float IsometricFollow = 0.5f;
        private const float TopDownFollow = 0.35f;
        // Aim framing keeps both the subject and the target in view, with this margin in cells.
        private const float AimMargin = 2f;
        // Exponential easing rates per second; 6 closes about 99.75% of a gap in one second.
        private const float FollowSharpness = 6f;
        private const float TurnSharpness = 9f;
        private const float JugglingLookHeight = 0.6f;

        private Camera _camera;
        private Vector3 _boardCentre;
        private float _boardRadius;
        private Vector2 _boardSize;
        private CameraView _view = CameraView.Isometric;
        private int _quarterTurns;
        private int _zoomStep;
        private bool _localIsGuest;

        private Transform _focus;
        private Transform _aimTarget;
        private Vector3? _aimPoint;
        private Vector3? _teamFocus;
        private Transform _ball;
        private Transform _possession;
        private Transform _juggling;

        private bool _cinematic;
        private float _cinematicYaw;
        private float _cinematicScale = 1f;

        // The pose as currently shown; LateUpdate eases it towards the wanted one.
        private Vector3 _pivot;
        private float _yaw;
        private float _pitch;
        private float _distance;

        /// <summary>The view the camera is framing.</summary>
        public CameraView CurrentView => _view;

        /// <summary>
        /// Yaw at which the isometric camera looks diagonally across the board with the local
        /// team attacking up and to the right of the screen: 45 for the home side (attacking
        /// +x), 225 for the guest (attacking -x).
        /// </summary>
        public float PlayerFacingIsometricYaw => _localIsGuest ? 225f : 45f;

        /// <summary>
        /// Quarter turns, 0 to 3, the camera has been rotated away from the player-facing yaw.
        /// Each turn adds 90 degrees of yaw.
        /// </summary>
        public int BoardInputQuarterTurns => ((_quarterTurns % 4) + 4) % 4;

        public void Configure(Camera camera, BoardConfig config)
        {
            _camera = camera;
            _boardSize = new Vector2(config.Width * CellSize, config.Height * CellSize);
            _boardCentre = new Vector3(_boardSize.x * 0.5f, 0f, _boardSize.y * 0.5f);
            // Half the board diagonal: 18 by 12 cells gives about 10.8.
            _boardRadius = _boardSize.magnitude * 0.5f;
            camera.orthographic = false;
            camera.fieldOfView = FieldOfView;
            SnapToWanted();
        }

        /// <summary>
        /// Tells the camera which side the local player controls, so the player-facing yaw looks
        /// towards the goal that side attacks. Resets any rotation made so far.
        /// </summary>
        public void SetLocalTeamSide(bool localIsGuest)
        {
            _localIsGuest = localIsGuest;
            _quarterTurns = 0;
            SnapToWanted();
        }

        public void SetView(CameraView view)
        {
            _view = view;
        }

        public void RotateLeft() => RotateCameraStep(-1);
        public void RotateRight() => RotateCameraStep(1);

        /// <summary>Turns the camera by a quarter turn per step; positive turns right.</summary>
        public void RotateCameraStep(int direction)
        {
            if (_cinematic || direction == 0) return;
            _quarterTurns += direction > 0 ? 1 : -1;
        }

        public void ZoomIn() => ChangeZoomStep(1);
        public void ZoomOut() => ChangeZoomStep(-1);

        /// <summary>Moves the zoom by steps; positive brings the camera closer.</summary>
        public void ChangeZoomStep(int steps)
        {
            _zoomStep = Mathf.Clamp(_zoomStep + steps, MinZoomStep, MaxZoomStep);
        }

        public void FocusOn(Transform target) => _focus = target;
        public void ClearFocus() => _focus = null;

        /// <summary>Frames a point among the team still to move; null drops the team framing.</summary>
        public void SetTeamFocus(Vector3? centre) => _teamFocus = centre;

        public void SetAimPoint(Vector3 point)
        {
            _aimPoint = point;
            _aimTarget = null;
        }

        public void SetAimTarget(Transform target)
        {
            _aimTarget = target;
            _aimPoint = null;
        }

        public void ClearAim()
        {
            _aimTarget = null;
            _aimPoint = null;
        }

        public void SetBallTarget(Transform ball) => _ball = ball;
        public void SetPossessionTarget(Transform carrier) => _possession = carrier;
        public void SetJugglingTarget(Transform juggler) => _juggling = juggler;

        /// <summary>
        /// Hands the camera to the intro: it frames the whole board from the given yaw, scaled by
        /// <paramref name="scale"/>, and the pose is applied at once.
        /// </summary>
        public void BeginCinematicOrbit(float yaw, float scale)
        {
            _cinematic = true;
            SetCinematicFraming(yaw, scale);
        }

        public void SetCinematicFraming(float yaw, float scale)
        {
            _cinematicYaw = yaw;
            _cinematicScale = scale;
            if (_cinematic) SnapToWanted();
        }

        /// <summary>
        /// Returns control to the match views; the camera eases from the intro's last pose to the
        /// player-facing framing.
        /// </summary>
        public void EndCinematicOrbit()
        {
            _cinematic = false;
            _quarterTurns = 0;
            _yaw = Mathf.Repeat(_yaw, 360f);
        }

        /// <summary>
        /// Where a board direction (x along the board's width, y along its height) points on
        /// screen, as right and up components.
        /// </summary>
        public Vector2 ProjectBoardDirection(Vector2Int direction)
        {
            Vector3 world = new Vector3(direction.x, 0f, direction.y);
            return new Vector2(Vector3.Dot(world, transform.right), Vector3.Dot(world, transform.up));
        }

        private void LateUpdate()
        {
            if (_camera == null) return;
            if (_cinematic)
            {
                SnapToWanted();
                return;
            }

            Wanted(out Vector3 pivot, out float yaw, out float pitch, out float distance);
            float dt = Time.unscaledDeltaTime;
            float follow = 1f - Mathf.Exp(-FollowSharpness * dt);
            float turn = 1f - Mathf.Exp(-TurnSharpness * dt);
            _pivot = Vector3.Lerp(_pivot, pivot, follow);
            _distance = Mathf.Lerp(_distance, distance, follow);
            _pitch = Mathf.Lerp(_pitch, pitch, turn);
            // Shortest way round, so a turn from 315 to 45 goes through 0.
            _yaw += (Mathf.Repeat(yaw - _yaw + 180f, 360f) - 180f) * turn;
            ApplyPose();
        }

        private void SnapToWanted()
        {
            if (_camera == null) return;
            Wanted(out _pivot, out _yaw, out _pitch, out _distance);
            ApplyPose();
        }

        private void ApplyPose()
        {
            Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            transform.SetPositionAndRotation(_pivot - rotation * Vector3.forward * _distance, rotation);
        }

        /// <summary>The pose the camera is heading for in the current view and framing.</summary>
        private void Wanted(out Vector3 pivot, out float yaw, out float pitch, out float distance)
        {
            float zoom = Mathf.Pow(ZoomFactorPerStep, _zoomStep);
            float boardDistance = DistanceToFit(_boardRadius);
            if (_cinematic)
            {
                pivot = _boardCentre;
                yaw = _cinematicYaw;
                pitch = IsometricPitch;
                distance = boardDistance * _cinematicScale;
                return;
            }

            Vector3 subject = Subject();
            Vector3? aim = _aimTarget != null ? _aimTarget.position : _aimPoint;
            float turns = _quarterTurns * 90f;
            switch (_view)
            {
                case CameraView.ThirdPerson:
                    pitch = ThirdPersonPitch;
                    distance = ThirdPersonDistance * zoom;
                    yaw = PlayerFacingIsometricYaw + 45f + turns;
                    pivot = subject;
                    if (aim.HasValue)
                    {
                        // Looks past the subject along the line to the target.
                        Vector3 line = aim.Value - subject;
                        line.y = 0f;
                        if (line.sqrMagnitude > 0.01f) yaw = Mathf.Atan2(line.x, line.z) * Mathf.Rad2Deg;
                        pivot = Vector3.Lerp(subject, aim.Value, 0.35f);
                    }
                    break;
                case CameraView.TopDown:
                    pitch = TopDownPitch;
                    distance = boardDistance * zoom;
                    // Screen right points the way the local team attacks, so the long side of the
                    // board runs across the screen.
                    yaw = PlayerFacingIsometricYaw - 45f + turns;
                    pivot = Vector3.Lerp(_boardCentre, subject, TopDownFollow);
                    break;
                default:
                    pitch = IsometricPitch;
                    distance = boardDistance * IsometricDistanceShare * zoom;
                    yaw = PlayerFacingIsometricYaw + turns;
                    pivot = Vector3.Lerp(_boardCentre, subject, IsometricFollow);
                    break;
            }

            if (aim.HasValue && _view != CameraView.ThirdPerson)
            {
                // Centres between subject and target and backs off until both fit.
                pivot = (subject + aim.Value) * 0.5f;
                float spread = Vector3.Distance(subject, aim.Value) * 0.5f + AimMargin;
                distance = Mathf.Max(distance, DistanceToFit(spread));
            }

            pivot.x = Mathf.Clamp(pivot.x, 0f, _boardSize.x);
            pivot.z = Mathf.Clamp(pivot.z, 0f, _boardSize.y);
        }

        /// <summary>
        /// What the camera frames when nothing is aimed: the selected player, the team still to
        /// move, the juggler, the ball carrier, the ball, or else the board centre.
        /// </summary>
        private Vector3 Subject()
        {
            if (_focus != null) return _focus.position;
            if (_teamFocus.HasValue) return _teamFocus.Value;
            if (_juggling != null) return _juggling.position + Vector3.up * JugglingLookHeight;
            if (_possession != null) return _possession.position;
            if (_ball != null) return _ball.position;
            return _boardCentre;
        }

        /// <summary>
        /// Distance at which a sphere of the given radius fills the narrower of the camera's two
        /// fields of view.
        /// </summary>
        private float DistanceToFit(float radius)
        {
            float aspect = _camera != null && _camera.aspect > 0.01f ? _camera.aspect : 16f / 9f;
            float halfVertical = FieldOfView * 0.5f * Mathf.Deg2Rad;
            float halfHorizontal = Mathf.Atan2(Mathf.Sin(halfVertical) * aspect, Mathf.Cos(halfVertical));
            return radius / Mathf.Sin(Mathf.Min(halfVertical, halfHorizontal));
        }
    }
}
