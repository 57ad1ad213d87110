/*
 * Replays a recorded shot from two camera angles and then puts the live scene back. Play is the
 * entry point: it waits for player emotes to finish and saves the live poses. It then switches the
 * scene to a dedicated replay camera, runs a low pass from behind the ball, and runs a top-down
 * pass unless the viewer skips. At the end it restores the poses and returns to the live camera.
 * Each pass snaps players to the shot poses, optionally slides the shooter in, plays the kick,
 * then flies the ball: first along a computed curve up to the goal line, then along the recorded
 * physics path if one exists. A skip flag set by any key or left click is shared by all loops and
 * both passes. Configure must run before Play.
 */
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Snapshot of one shot for replay. CaptureLive also reuses this struct to hold the live scene,
    /// filling only BallEnd, BallRotation and Poses.
    /// </summary>
    public struct ReplayShot
    {
        public int ShooterId;
        public Vector3 BallStart;
        public Vector3 BallEnd;
        public bool ShooterMoved;
        public Vector3 ShooterMoveStart;
        public float CurveDirection;
        public float CurveAmount;
        public bool IsLob;
        public bool IsEliteVolley;
        public bool WeakFootLeft;
        public bool GoalkeeperDives;
        /// <summary>
        /// Mixed with each player's id in PlayReplayCelebration, so the same seed gives the same
        /// reactions in both passes.
        /// </summary>
        public int ReactionSeed;
        public Vector3 LobLanding;
        public ShotGoalKind GoalKind;
        public Vector3 WoodworkImpact;
        public bool HasNetImpact;
        public Vector3 NetImpactPosition;
        public Vector3 NetImpactVelocity;
        public float NetImpactTime;
        /// <summary>
        /// EvaluateRecordedBall reads these samples by walking forward through their Time values.
        /// PlayAngle uses them only when there are at least two samples and BallPathDuration is
        /// above zero.
        /// </summary>
        public ReplayBallPose[] BallPath;
        public float BallPathDuration;
        public Quaternion BallRotation;
        public PlayerPose[] Poses;

        /// <summary>
        /// Only the poses decide validity; a shot with no ball path is still valid and plays the
        /// computed flight alone.
        /// </summary>
        public bool IsValid => Poses != null && Poses.Length > 0;
    }

    public sealed class ReplayDirector : MonoBehaviour
    {
        /// <summary>
        /// Seconds the computed flight takes in the behind pass. With a recorded path, that flight
        /// stops at the goal line, and the recorded part plays after it.
        /// </summary>
        private const float BehindDuration = 1.85f;
        private const float AboveDuration = 1.5f;
        private const float BehindHold = 0.55f;
        // The behind pass shows the shot and goal; the above pass is held
        // `hold` seconds past the flight.
        private const float AboveHold = 0.7f;
        // Post-goal physics is played back from the recorded path at this
        // speed, capped by MaxPostGoalLineDuration.
        private const float RecordedPhysicsPlaybackSpeed = 0.5f;
        /// <summary>
        /// Example: a path of 1.6 s crossing the line at 0.6 s gives (1.6 - 0.6) / 0.5 = 2.0 s.
        /// Adding the 0.55 s behind hold makes 2.55 s, which this cap cuts to 2.0 s.
        /// </summary>
        private const float MaxPostGoalLineDuration = 2.0f;
        // A moving shooter slides over this many seconds from his pre-shot
        // position to the shot position before the kick plays.
        private const float MoveLeadInDuration = 0.85f;
        /// <summary>
        /// WaitForEmotes stops waiting after this many seconds of scaled game time, even if a
        /// player is still emoting.
        /// </summary>
        private const float EmoteTimeout = 3.0f;
        // The scoreboard band at the bottom of the screen is kept out of the
        // replay viewport.
        private const float ScoreboardHeightFraction = 0.05925926f;

        private Camera _liveCamera;
        private Camera _replayCamera;
        private MatchAudio _audio;
        private BoardView _board;
        private StylizedSkyController _sky;
        private GameHud _hud;
        private Canvas _canvas;
        private RawImage _crtScreen;
        private Material _crtMaterial;
        private RenderTexture _crtTarget;
        /// <summary>
        /// Latched: once set, it stays set until the next Play. Any loop that sees it ends early,
        /// and pass two is skipped.
        /// </summary>
        private bool _skipRequested;
        private int _boardWidth;
        private int _boardHeight;
        /// <summary>
        /// Normalized screen rect for the replay. BuildCrtScreen anchors the CRT quad to it, and
        /// EnsureCrtTarget sizes the render target from it.
        /// </summary>
        private Rect _viewportRect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// True from after the initial emote wait until the live state is restored. A second Play
        /// call made meanwhile returns at once.
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Stores the collaborators and builds the hidden replay camera and overlay. Play checks
        /// for the camera and returns at once if this has not run.
        /// </summary>
        public void Configure(Camera liveCamera, BoardConfig config, GameHud hud, MatchAudio audio, BoardView board)
        {
            _liveCamera = liveCamera;
            _hud = hud;
            _audio = audio;
            _board = board;
            // Board size in world units along x and z. Goal-line tests treat x = 0 and x = width
            // as the two goal lines.
            _boardWidth = config.Width;
            _boardHeight = config.Height;

            // Pick up the stylized gradient sky so the replay shares it.
            var skyObject = GameObject.Find("StylizedSky");
            if (skyObject != null)
            {
                _sky = skyObject.GetComponent<StylizedSkyController>();
            }

            var cameraObject = new GameObject("ReplayCamera");
            cameraObject.transform.SetParent(transform, false);
            _replayCamera = cameraObject.AddComponent<Camera>();
            _replayCamera.orthographic = false;
            _replayCamera.fieldOfView = 42f;
            _replayCamera.nearClipPlane = 0.15f;
            _replayCamera.farClipPlane = 1000f;
            _replayCamera.clearFlags = CameraClearFlags.Skybox;
            _replayCamera.backgroundColor = new Color(0.04f, 0.06f, 0.13f);
            // Keep the scoreboard band visible by rendering the replay above it.
            // The CRT overlay is positioned over the same area.
            _viewportRect = new Rect(0f, ScoreboardHeightFraction, 1f, 1f - ScoreboardHeightFraction);
            _replayCamera.rect = _viewportRect;
            _replayCamera.allowMSAA = true;
            // Stays off until SetSceneReplayMode turns it on, so it never renders alongside the
            // live camera.
            _replayCamera.enabled = false;

            // Must run before the check below, because BuildCrtScreen sets _crtMaterial only when
            // the CRT shader loads.
            BuildOverlay();

            // With the CRT filter, the camera renders into an offscreen target
            // and the visible screen shows only the filtered quad.
            if (_crtMaterial != null)
            {
                // When rendering into a texture, the camera fills the whole target. The CRT quad,
                // anchored to _viewportRect, then places the image above the scoreboard band.
                _replayCamera.rect = new Rect(0f, 0f, 1f, 1f);
            }
        }

        /// <summary>
        /// Coroutine; the caller must yield on it or run it with StartCoroutine. It ends early with
        /// no effect if a replay is running, the shot has no poses, or Configure has not run.
        /// </summary>
        public IEnumerator Play(ReplayShot shot, IReadOnlyDictionary<int, PlayerView> views, BallView ball)
        {
            if (IsPlaying || !shot.IsValid)
            {
                yield break;
            }
            if (_replayCamera == null)
            {
                yield break;
            }

            // Let pending goal celebrations finish so the caller's model-snap
            // recapture does not swap players back to their run clips.
            yield return WaitForEmotes(views);
            ReleaseGoalReactions(views);

            IsPlaying = true;
            _skipRequested = false;
            // Taken before any pass moves players, so RestorePoses can later put everyone back
            // where the live match left them.
            var live = CaptureLive(views, ball);
            SetSceneReplayMode(true);

            // Pass 1: low behind-the-ball angle — shows the shot and the goal.
            yield return PlayAngle(shot, views, ball, true, BehindDuration, BehindHold);
            // Let a celebration started by the goal finish before the next pass
            // re-snaps the players to the shot poses.
            yield return WaitForEmotes(views);
            ReleaseGoalReactions(views);

            // Pass 2: a wide overlooking angle.
            if (!_skipRequested)
            {
                // Skipped once any skip input was seen during pass one, so one key press cancels
                // the rest of the replay.
                yield return PlayAngle(shot, views, ball, false, AboveDuration, AboveHold);
                yield return WaitForEmotes(views);
                ReleaseGoalReactions(views);
            }

            RestorePoses(live, views);
            // Puts the ball back at its live position and rotation, which the passes overwrote.
            ball.SetReplayPose(live.BallEnd, live.BallRotation);
            _board?.ResetGoalNetAnimation();

            SetSceneReplayMode(false);
            IsPlaying = false;
        }

        /// <summary>
        /// Records every view's current transform plus the ball, in dictionary order. Only ids,
        /// positions and rotations are kept.
        /// </summary>
        private static ReplayShot CaptureLive(IReadOnlyDictionary<int, PlayerView> views, BallView ball)
        {
            var poses = new PlayerPose[views.Count];
            int index = 0;
            foreach (var pair in views)
            {
                poses[index++] = new PlayerPose
                {
                    Id = pair.Key,
                    Position = pair.Value.transform.position,
                    Rotation = pair.Value.transform.rotation
                };
            }
            return new ReplayShot
            {
                BallEnd = ball.transform.position,
                BallRotation = ball.transform.rotation,
                Poses = poses
            };
        }

        /// <summary>
        /// One camera pass: reset, optional lead-in, kick, then flight and hold. The behind flag
        /// selects the framing, duration sets the flight time, and hold adds time after it.
        /// </summary>
        private IEnumerator PlayAngle(ReplayShot shot, IReadOnlyDictionary<int, PlayerView> views,
            BallView ball, bool behind, float duration, float hold)
        {
            // Reset per pass so the net can animate again when the ball reaches it a second time.
            _board?.ResetGoalNetAnimation();
            RestorePoses(shot, views);
            ball.SetWorldPosition(shot.BallStart);
            var trackingKeeper = FindDefendingKeeper(shot, views);
            trackingKeeper?.TrackHeadToward(ball.transform);

            var delta = shot.BallEnd - shot.BallStart;
            var flatDelta = new Vector3(delta.x, 0f, delta.z);
            // The flat shot direction drives the behind camera. A shot with almost no horizontal
            // travel falls back to +x so normalizing never divides by zero.
            var direction = flatDelta.sqrMagnitude > 0.0001f ? flatDelta.normalized : Vector3.right;

            // If the shooter id has no view, the lead-in and kick are skipped and the pass goes
            // straight to the flight.
            if (views.TryGetValue(shot.ShooterId, out var shooter))
            {
                // Motion shots slide the shooter from where he really was to the
                // shot position so the cameras can show the run leading into the
                // shot.
                if (shot.ShooterMoved)
                {
                    // Read after RestorePoses, so this is the shooter's pose at the moment of the
                    // shot.
                    var shotPosition = shooter.transform.position;
                    // The ball keeps the same offset from the shooter during the slide, so it
                    // starts beside him at his pre-shot spot.
                    var ballOffset = shot.BallStart - shotPosition;
                    shooter.transform.position = shot.ShooterMoveStart;
                    Vector3 movingBallStart = shot.ShooterMoveStart + ballOffset;
                    ball.SetWorldPosition(movingBallStart);
                    shooter.AnimateTo(new Vector3(shotPosition.x, 0f, shotPosition.z),
                        MoveLeadInDuration, null);
                    float moveElapsed = 0f;
                    while (moveElapsed < MoveLeadInDuration)
                    {
                        if (SkipPressed())
                        {
                            // On skip, waits for AnimateTo to finish before snapping to the shot
                            // position, then ends the pass with no flight. Because the flag stays
                            // set, Play then skips pass two.
                            while (shooter.IsAnimating)
                            {
                                yield return null;
                            }
                            shooter.transform.position = shotPosition;
                            ball.SetWorldPosition(shot.BallStart);
                            trackingKeeper?.StopHeadTracking();
                            yield break;
                        }
                        moveElapsed += Time.deltaTime;
                        // Smoothstep eases the ball in and out. Example: halfway through the 0.85
                        // s slide, t = 0.5, so the ball is midway between its start and BallStart.
                        float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(
                            moveElapsed / MoveLeadInDuration));
                        Vector3 ballPosition = Vector3.Lerp(movingBallStart, shot.BallStart, t);
                        ball.SetFlightPosition(ballPosition, 0f, 0.62f);
                        if (behind)
                        {
                            FrameMoveFromBehind(shot, direction, ballPosition);
                        }
                        else
                        {
                            FrameFromAbove(shot);
                        }
                        yield return null;
                    }
                    // Snapped exactly, so the kick and flight start from the recorded positions
                    // whatever the frame timing.
                    shooter.transform.position = shotPosition;
                    ball.SetWorldPosition(shot.BallStart);
                }

                // The kick then plays in place, with the ball still at rest —
                // cause first, result second.
                shooter.FaceWorldPoint(shot.BallEnd);
                if (shot.IsEliteVolley)
                {
                    shooter.PlayEliteVolley();
                    Vector3 volleyBallStart = shot.BallStart;
                    float impactElapsed = 0f;
                    // For 0.68 s the ball pops along the volley curve, which takes the weak-foot
                    // side into account, before the flight starts.
                    while (impactElapsed < 0.68f)
                    {
                        if (SkipPressed())
                        {
                            // Only leaves this loop. The flight loop then sees the latched flag on
                            // its first frame and ends the pass too.
                            break;
                        }
                        impactElapsed += Time.deltaTime;
                        float t = Mathf.Clamp01(impactElapsed / 0.68f);
                        Vector3 popPosition = BallView.EvaluateEliteVolleyPopPosition(
                            shooter.transform, volleyBallStart, shot.WeakFootLeft, t);
                        ball.SetFlightPosition(popPosition, 0f, 0.48f);
                        if (behind) FrameFromBehind(shot, direction, popPosition, 0f);
                        else FrameFromAbove(shot);
                        yield return null;
                    }
                }
                else
                {
                    shooter.PlayKick(null, 0.95f);
                    // The ball stays still at BallStart for this long while the kick clip plays,
                    // then the flight begins.
                    const float impactTime = 0.323f;
                    float kickElapsed = 0f;
                    while (kickElapsed < impactTime)
                    {
                        if (SkipPressed())
                        {
                            break;
                        }
                        kickElapsed += Time.deltaTime;
                        if (behind)
                        {
                            FrameFromBehind(shot, direction, shot.BallStart, 0f);
                        }
                        else
                        {
                            FrameFromAbove(shot);
                        }
                        yield return null;
                    }
                }
            }

            float elapsed = 0f;
            bool celebrationStarted = false;
            bool goalkeeperDiveStarted = false;
            bool woodworkSoundPlayed = false;
            bool netImpactPlayed = false;
            // The recorded physics path is used only when it has at least two samples and a
            // positive duration; otherwise the whole flight is computed.
            bool hasRecordedPath = shot.BallPath != null && shot.BallPath.Length >= 2
                && shot.BallPathDuration > 0f;
            float goalLineTime = hasRecordedPath ? FindGoalLineTime(shot) : 0f;
            float postGoalPhysicsDuration = hasRecordedPath
                ? Mathf.Max(0f, shot.BallPathDuration - goalLineTime) / RecordedPhysicsPlaybackSpeed
                : 0f;
            float postGoalLineDuration = Mathf.Min(
                MaxPostGoalLineDuration, postGoalPhysicsDuration + hold);
            // The fraction of the computed curve at which the ball is across the line. With a
            // recorded path, the curve is played only up to this point. Example: at 0.9 with
            // duration 1.85, elapsed 0.925 gives raw 0.5 and t 0.45.
            float deterministicGoalLineT = FindDeterministicGoalLineT(shot);
            while (elapsed < duration + postGoalLineDuration)
            {
                if (SkipPressed())
                {
                    break;
                }
                elapsed += Time.deltaTime;
                float raw = Mathf.Clamp01(elapsed / duration);
                float t = hasRecordedPath ? raw * deterministicGoalLineT : raw;
                float recordedTime = -1f;
                Vector3 ballPosition;
                // During the first duration seconds, or when there is no recorded path, the ball
                // follows the computed curve. Without a path it stays at the curve's end for the
                // hold.
                if (elapsed <= duration || !hasRecordedPath)
                {
                    ballPosition = EvaluateDeterministicFlight(shot, t);
                    ball.SetFlightPosition(ballPosition, shot.CurveDirection, 0.82f);
                }
                else
                {
                    float recordedElapsed = elapsed - duration;
                    // Playback starts at the recorded goal-line time and runs at half speed.
                    // Example: goalLineTime 0.6 and 0.4 s after duration give 0.6 + 0.2 = 0.8,
                    // capped at BallPathDuration.
                    float playbackTime = Mathf.Min(
                        shot.BallPathDuration, goalLineTime
                        + recordedElapsed * RecordedPhysicsPlaybackSpeed);
                    recordedTime = playbackTime;
                    EvaluateRecordedBall(shot, playbackTime, out ballPosition, out Quaternion rotation);
                    ball.SetReplayPose(ballPosition, rotation);
                }

                // Only for non-direct goals, once per pass, when the scaled curve parameter
                // reaches 0.78.
                if (!woodworkSoundPlayed
                    && shot.GoalKind != ShotGoalKind.Direct
                    && t >= 0.78f)
                {
                    woodworkSoundPlayed = true;
                    _audio?.PlayWoodwork(shot.WoodworkImpact);
                }
                if (!netImpactPlayed && shot.HasNetImpact)
                {
                    // With a recorded path, recordedTime stays -1 until the recorded phase, so the
                    // net can react only then. Without a path, it reacts once the ball is within
                    // 0.24 units of the impact point (0.24 squared is 0.0576).
                    bool netReached = recordedTime >= shot.NetImpactTime
                        || (!hasRecordedPath
                            && (ballPosition - shot.NetImpactPosition).sqrMagnitude
                            <= 0.0576f);
                    if (netReached)
                    {
                        netImpactPlayed = true;
                        _board?.AnimateGoalNetImpact(
                            shot.NetImpactPosition, shot.NetImpactVelocity);
                    }
                }
                // Uses raw rather than t, so the dive starts at 70% of the flight time whether or
                // not t is scaled.
                if (shot.GoalkeeperDives && !goalkeeperDiveStarted && raw >= 0.7f)
                {
                    goalkeeperDiveStarted = true;
                    trackingKeeper?.PlayGoalkeeperDive(shot.BallEnd, false);
                }
                // Runs at most once per pass. Play then waits for these reactions before the next
                // pass.
                if (!celebrationStarted && BallFullyCrossedGoalLine(shot, ballPosition))
                {
                    celebrationStarted = true;
                    PlayReplayCelebration(shot, views);
                }

                if (behind)
                {
                    FrameFromBehind(shot, direction, ballPosition, raw);
                }
                else
                {
                    FrameFromAbove(shot);
                }

                yield return null;
            }
            // Also reached after a skip break. An early exit from the lead-in stops tracking
            // itself before returning.
            trackingKeeper?.StopHeadTracking();
        }

        /// <summary>
        /// Bisects t over [0, 1] for 14 steps, an interval of 1/16384. It returns the upper bound,
        /// the smallest sampled t found across the line. If no sample is across, it returns 1, so
        /// the whole curve plays. The search assumes the ball stays across once it has crossed.
        /// </summary>
        private float FindDeterministicGoalLineT(ReplayShot shot)
        {
            float lastT = 0f;
            float firstT = 1f;
            for (int i = 0; i < 14; i++)
            {
                float candidate = (lastT + firstT) * 0.5f;
                var position = EvaluateDeterministicFlight(shot, candidate);
                if (BallFullyCrossedGoalLine(shot, position))
                {
                    firstT = candidate;
                }
                else
                {
                    lastT = candidate;
                }
            }
            return firstT;
        }

        /// <summary>
        /// Picks the curve for the shot. A lob uses its landing point even when GoalKind is not
        /// Direct. Other non-direct goals go via the woodwork impact. Everything else uses the
        /// plain curved shot.
        /// </summary>
        private static Vector3 EvaluateDeterministicFlight(ReplayShot shot, float t)
        {
            if (!shot.IsLob && shot.GoalKind != ShotGoalKind.Direct)
            {
                return BallView.EvaluateGoalWoodworkPosition(shot.BallStart, shot.WoodworkImpact,
                    shot.BallEnd, t, shot.CurveDirection, shot.CurveAmount, shot.GoalKind);
            }
            return shot.IsLob
                ? BallView.EvaluateLobPosition(shot.BallStart, shot.LobLanding, shot.BallEnd, t)
                : BallView.EvaluateShotPosition(shot.BallStart, shot.BallEnd, t,
                    shot.CurveDirection, shot.CurveAmount);
        }

        /// <summary>
        /// Returns the time of the first recorded sample past the line. If no sample crosses, it
        /// returns the end of the path, so the recorded phase starts at its final pose.
        /// </summary>
        private float FindGoalLineTime(ReplayShot shot)
        {
            foreach (var sample in shot.BallPath)
            {
                if (BallFullyCrossedGoalLine(shot, sample.Position))
                {
                    return sample.Time;
                }
            }
            return Mathf.Min(shot.BallPathDuration,
                shot.BallPath[shot.BallPath.Length - 1].Time);
        }

        /// <summary>
        /// Clamped linear sampling: positions are lerped and rotations slerped between the two
        /// samples around the time. Times before the first sample or after the last return that
        /// sample.
        /// </summary>
        private static void EvaluateRecordedBall(
            ReplayShot shot, float time,
            out Vector3 position, out Quaternion rotation)
        {
            var samples = shot.BallPath;
            if (time <= samples[0].Time)
            {
                position = samples[0].Position;
                rotation = samples[0].Rotation;
                return;
            }

            for (int i = 1; i < samples.Length; i++)
            {
                if (time <= samples[i].Time)
                {
                    var previous = samples[i - 1];
                    var next = samples[i];
                    float blend = Mathf.InverseLerp(previous.Time, next.Time, time);
                    position = Vector3.Lerp(previous.Position, next.Position, blend);
                    rotation = Quaternion.Slerp(previous.Rotation, next.Rotation, blend);
                    return;
                }
            }

            var last = samples[samples.Length - 1];
            position = last.Position;
            rotation = last.Rotation;
        }

        /// <summary>
        /// The goal is the one on the side of the pitch where BallEnd lies. The ball counts as
        /// across only 0.16 units past the line. Example: width 20 and BallEnd.x 19 require x of at
        /// least 20.16.
        /// </summary>
        private bool BallFullyCrossedGoalLine(ReplayShot shot, Vector3 ballPosition)
        {
            return shot.BallEnd.x < _boardWidth * 0.5f
                ? ballPosition.x + 0.16f <= 0f
                : ballPosition.x - 0.16f >= _boardWidth;
        }

        /// <summary>
        /// Scoring and conceding players are split by team relative to the shooter. Example:
        /// ReactionSeed 100 and scorer id 3 give seed 100 + 3 × 11 = 133. The same player on the
        /// conceding side would get 100 + 51 = 151.
        /// </summary>
        private static void PlayReplayCelebration(ReplayShot shot,
            IReadOnlyDictionary<int, PlayerView> views)
        {
            if (!views.TryGetValue(shot.ShooterId, out var shooter))
            {
                return;
            }
            foreach (var player in views.Values)
            {
                var role = player.Team == shooter.Team
                    ? GoalReactionRole.Scoring
                    : GoalReactionRole.Conceding;
                int salt = role == GoalReactionRole.Scoring ? 11 : 17;
                int seed = shot.ReactionSeed + player.PlayerId * salt;
                player.PlayGoalReaction(role, seed);
            }
        }

        /// <summary>
        /// Returns the first goalkeeper not on the shooter's team, in dictionary order. It returns
        /// null if there is no shooter view or no such keeper.
        /// </summary>
        private static PlayerView FindDefendingKeeper(ReplayShot shot,
            IReadOnlyDictionary<int, PlayerView> views)
        {
            if (!views.TryGetValue(shot.ShooterId, out var shooter))
            {
                return null;
            }
            foreach (var view in views.Values)
            {
                if (view.IsGoalkeeper && view.Team != shooter.Team)
                {
                    return view;
                }
            }
            return null;
        }

        // Perspective angle behind the ball start, offset slightly to the side,
        // closing in as the shot progresses.
        private void FrameFromBehind(ReplayShot shot, Vector3 direction, Vector3 ballPosition, float t)
        {
            _replayCamera.orthographic = false;
            _replayCamera.fieldOfView = 42f;
            // At t = 0 the camera sits 5.4 units back and 2.9 up. At t = 1 it is 3.9 back and 2.4
            // up, with smoothstep easing between.
            float eased = Mathf.SmoothStep(0f, 1f, t);
            float distance = Mathf.Lerp(5.4f, 3.9f, eased);
            float height = Mathf.Lerp(2.9f, 2.4f, eased);
            Vector3 side = Vector3.Cross(Vector3.up, direction) * 0.75f;
            _replayCamera.transform.position = shot.BallStart - direction * distance
                + Vector3.up * height + side;
            // Aims 45% of the way from the ball to BallEnd, so the goal stays in shot while the
            // ball is still near the camera.
            Vector3 lookTarget = Vector3.Lerp(ballPosition, shot.BallEnd, 0.45f);
            _replayCamera.transform.rotation = Quaternion.LookRotation(
                lookTarget - _replayCamera.transform.position, Vector3.up);
        }

        // Follows the shooter through his slide with the same back-of-shooter
        // angle as the shot, anchored to the moving ball.
        private void FrameMoveFromBehind(ReplayShot shot, Vector3 direction, Vector3 ballPosition)
        {
            // Uses the behind pass's start distance and height (5.4 and 2.9) with the same 0.75
            // side offset. The cut to FrameFromBehind at t = 0 therefore does not jump.
            Vector3 side = Vector3.Cross(Vector3.up, direction) * 0.75f;
            _replayCamera.orthographic = false;
            _replayCamera.fieldOfView = 42f;
            _replayCamera.transform.position = ballPosition - direction * 5.4f
                + Vector3.up * 2.9f + side;
            Vector3 lookTarget = Vector3.Lerp(ballPosition, shot.BallEnd, 0.3f);
            _replayCamera.transform.rotation = Quaternion.LookRotation(
                lookTarget - _replayCamera.transform.position, Vector3.up);
        }

        // A top-down orthographic view over the half of the pitch holding the
        // goal the ball ends in.
        private void FrameFromAbove(ReplayShot shot)
        {
            // The same side test as BallFullyCrossedGoalLine.
            bool leftFlank = shot.BallEnd.x < _boardWidth * 0.5f;
            // Aim at the centre of that half.
            var focus = new Vector3(_boardWidth * (leftFlank ? 0.25f : 0.75f), 0f, _boardHeight * 0.5f);
            _replayCamera.orthographic = true;
            // Fit the half plus a small margin into the viewport.
            float aspect = _replayCamera.aspect > 0.01f ? _replayCamera.aspect : 16f / 9f;
            // After the yaw below, screen vertical runs along x with the goal end at the top. A
            // quarter of the width covers the half-pitch's length, and half the height over aspect
            // covers its breadth. Example: 20 × 12 at 16:9 gives max(5.18, 3.48) = 5.18.
            _replayCamera.orthographicSize = Mathf.Max(
                _boardWidth * 0.25f + 0.18f,
                (_boardHeight * 0.5f + 0.18f) / aspect);
            _replayCamera.transform.position = focus + Vector3.up * 24f;
            _replayCamera.transform.rotation = Quaternion.Euler(90f, leftFlank ? -90f : 90f, 0f);
        }

        /// <summary>
        /// Moves only players whose ids have both a pose and a view; other views keep their current
        /// transforms.
        /// </summary>
        private static void RestorePoses(ReplayShot shot, IReadOnlyDictionary<int, PlayerView> views)
        {
            foreach (var pose in shot.Poses)
            {
                if (views.TryGetValue(pose.Id, out var view))
                {
                    view.transform.SetPositionAndRotation(pose.Position, pose.Rotation);
                }
            }
        }

        /// <summary>
        /// Returns on the first frame with no emoting view, or after EmoteTimeout seconds of scaled
        /// time.
        /// </summary>
        private static IEnumerator WaitForEmotes(IReadOnlyDictionary<int, PlayerView> views)
        {
            float deadline = Time.time + EmoteTimeout;
            while (Time.time < deadline)
            {
                bool busy = false;
                foreach (var view in views.Values)
                {
                    if (view.IsEmoting) { busy = true; break; }
                }
                if (!busy) yield break;
                yield return null;
            }
        }

        private static void ReleaseGoalReactions(IReadOnlyDictionary<int, PlayerView> views)
        {
            foreach (var view in views.Values)
            {
                view.ReleaseGoalReaction();
            }
        }

        /// <summary>
        /// Swaps the sky, live camera, replay camera, CRT target, overlay and HUD indicator
        /// together. The render target is attached before the replay camera is enabled.
        /// </summary>
        private void SetSceneReplayMode(bool active)
        {
            // Only one camera may render while a replay is up.
            _sky?.SetViewCamera(active ? _replayCamera : _liveCamera);
            if (_liveCamera != null)
            {
                _liveCamera.enabled = !active;
            }
            if (_crtMaterial != null)
            {
                if (active)
                {
                    EnsureCrtTarget();
                    _replayCamera.targetTexture = _crtTarget;
                }
                else
                {
                    _replayCamera.targetTexture = null;
                    ReleaseCrtTarget();
                }
            }
            _replayCamera.enabled = active;
            // _canvas exists only after Configure, which Play guarantees through its camera check.
            _canvas.gameObject.SetActive(active);
            _hud?.SetReplayIndicator(active);
        }

        /// <summary>
        /// Checks the keyboard and mouse for a press this frame and latches the result. Later calls
        /// return true without reading input again.
        /// </summary>
        private bool SkipPressed()
        {
            if (_skipRequested)
            {
                return true;
            }
            if ((Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
                || (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame))
            {
                _skipRequested = true;
            }
            return _skipRequested;
        }

        // Creates the overlay canvas that holds the CRT screen. It takes no
        // raycasts and stays hidden until a replay plays.
        private void BuildOverlay()
        {
            UiSupport.EnsureEventSystem();
            _canvas = UiSupport.CreateCanvas("ReplayOverlay", CanvasScaleProfile.Match);
            _canvas.transform.SetParent(transform, false);
            // Draws above canvases with a lower sorting order.
            _canvas.sortingOrder = 50;
            Destroy(_canvas.GetComponent<GraphicRaycaster>());

            BuildCrtScreen();
            _canvas.gameObject.SetActive(false);
        }

        // The CRT filter shows the replay camera's offscreen render over the
        // replay viewport area.
        private void BuildCrtScreen()
        {
            // Tries the Resources asset first, then the shader by name. If both fail, the replay
            // renders straight to screen.
            var shader = Resources.Load<Shader>("Shaders/CrtReplay")
                ?? Shader.Find("TacticsFootball/CrtReplay");
            if (shader == null)
            {
                Debug.LogWarning(
                    "[ReplayDirector] CRT shader missing; playing the replay without the filter.");
                return;
            }
            // DontSave keeps the runtime material out of saved scenes; OnDestroy destroys it.
            _crtMaterial = new Material(shader) { hideFlags = HideFlags.DontSave };
            var screenObject = new GameObject("CrtScreen");
            screenObject.transform.SetParent(_canvas.transform, false);
            _crtScreen = screenObject.AddComponent<RawImage>();
            _crtScreen.material = _crtMaterial;
            _crtScreen.raycastTarget = false;
            var rect = _crtScreen.rectTransform;
            // Anchored to the replay viewport with zero offsets, so the filtered image fills
            // exactly the area the camera would use on screen.
            rect.anchorMin = new Vector2(_viewportRect.xMin, _viewportRect.yMin);
            rect.anchorMax = new Vector2(_viewportRect.xMax, _viewportRect.yMax);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        // (Re)creates the replay render target to match the screen size so the
        // filtered image keeps the viewport's proportions.
        private void EnsureCrtTarget()
        {
            // Each side is at least 64 pixels. Example: a 1920 × 1080 screen gives 1920 ×
            // round(1080 × viewport height).
            int width = Mathf.Max(64, Mathf.RoundToInt(Screen.width * _viewportRect.width));
            int height = Mathf.Max(64, Mathf.RoundToInt(Screen.height * _viewportRect.height));
            // Reused while the screen size is unchanged; otherwise the old texture is released
            // before a new one is made.
            if (_crtTarget != null && _crtTarget.width == width && _crtTarget.height == height)
            {
                return;
            }
            ReleaseCrtTarget();
            _crtTarget = new RenderTexture(width, height, 24, RenderTextureFormat.Default)
            {
                name = "ReplayCrtTarget",
                antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing),
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            _crtTarget.Create();
            _crtScreen.texture = _crtTarget;
            _crtMaterial.SetTexture("_MainTex", _crtTarget);
            // One scanline per seven pixels of target height, e.g. a height of 1016 gives about
            // 145 scanlines.
            _crtMaterial.SetFloat("_ScanlineCount", height / 7f);
        }

        /// <summary>
        /// Detaches the texture from the quad before releasing it, so the RawImage never points at
        /// a destroyed texture.
        /// </summary>
        private void ReleaseCrtTarget()
        {
            if (_crtTarget == null)
            {
                return;
            }
            if (_crtScreen != null)
            {
                _crtScreen.texture = null;
            }
            _crtTarget.Release();
            Destroy(_crtTarget);
            _crtTarget = null;
        }

        /// <summary>
        /// Runs every frame but updates the shader only during a replay that uses the CRT material.
        /// </summary>
        private void Update()
        {
            // Feeds the CRT shader the unscaled time.
            if (IsPlaying && _crtMaterial != null)
            {
                _crtMaterial.SetFloat("_Time01", Time.unscaledTime);
            }
        }

        /// <summary>
        /// Frees the runtime render target and material, which are not cleaned up with the
        /// GameObject.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseCrtTarget();
            if (_crtMaterial != null)
            {
                Destroy(_crtMaterial);
            }
        }
    }
}
