/*
 * Drives one tactics-football match scene by turning clicks, touches, keys and HUD buttons into
 * MatchCommand values, applying them to the shared MatchState (locally through
 * MatchCommandProcessor or over an IMatchLink), and then animating each result on the player,
 * ball, board and camera views. A private Mode field is the local input state machine.
 * _inputLocked holds input back while an animation runs, and the animation callbacks clear it and
 * call ResumeAfterAction or EnterIdle to choose the next mode. In local play team B's turns run in
 * ComputerTurnRoutine, which applies commands directly and waits on its own animations. When a
 * GoalClipPlayer is supplied, stored goal clips are replayed command by command instead of a live
 * match. Init must run before Update does anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Owns only the presentation side of a match: rules and outcomes come from MatchState and the
    /// command processor, and this class reads the resulting state, picks animations for it and
    /// routes new input back as commands.
    /// </summary>
    public sealed class MatchController : MonoBehaviour
    {
        /// <summary>
        /// Seconds for a normal one-cell move tween. It is also the pause between replayed commands
        /// in RunGoalReplays, and, minus 0.12 s, the time the ball tracks a goalkeeper placing it
        /// on the ground.
        /// </summary>
        private const float MoveAnimDuration = 0.25f;
        /// <summary>
        /// Longer tween used when a technical dribbler carries the ball into or out of pressure, so
        /// the extra footwork has time to play.
        /// </summary>
        private const float TechnicalDribbleAnimDuration = 0.4f;
        /// <summary>
        /// Fixed flight time of every lob shot. GoalkeeperReactionDelay uses 42 % of it for lobs,
        /// so the keeper starts reacting about 0.33 s after the lob is struck.
        /// </summary>
        private const float LobAnimDuration = 0.78f;
        /// <summary>
        /// Seconds the shooter takes to turn toward the aimed point, both in the aiming preview and
        /// before the kick animation starts.
        /// </summary>
        private const float ShotFacingTurnDuration = 0.24f;
        /// <summary>
        /// Straight-line length, in cell units, under which a non-tight-angle shot is left without
        /// bend in GetShotCurve.
        /// </summary>
        private const float MinimumCurvedShotDistance = 3f;
        /// <summary>
        /// Distance from shooter cell centre to the goal line at or under which a shot counts as a
        /// tight angle and is bent toward the middle of the goal.
        /// </summary>
        private const float TightAngleGoalDepth = 2.6f;
        /// <summary>
        /// Point-blank depth. With PointBlankSquareLateral it marks shots that get no bend at all,
        /// and it is the depth under which GetShotFlightDuration skips the side-angle slowdown.
        /// </summary>
        private const float PointBlankGoalDepth = 1.6f;
        private const float PointBlankSquareLateral = 1.5f;
        /// <summary>
        /// Ball speed in world units per second for a 145 km/h shot; GetShotFlightDuration scales
        /// linearly from it, so 72.5 km/h gives 12 units per second.
        /// </summary>
        private const float ShotSpeedStrongest = 24f;
        /// <summary>
        /// Clamp range for an unsaved shot's flight time, keeping very short shots visible and long
        /// ones from dragging.
        /// </summary>
        private const float ShotFlightMinDuration = 0.18f;
        private const float ShotFlightMaxDuration = 0.62f;
        private const float ScreamerFlightMinDuration = 0.11f; // najszybszy strzał
        /// <summary>
        /// Tighter clamp used when a keeper catches or deflects the shot, so saves read as quick
        /// reflex moments.
        /// </summary>
        private const float SavedShotMinDuration = 0.24f;
        private const float SavedShotMaxDuration = 0.44f;
        /// <summary>
        /// Pass speeds in world units per second; GetPassFlightStyle lerps between them by pass
        /// skill before applying distance, lob and jitter factors.
        /// </summary>
        private const float PassSpeedWeakest = 7.5f;
        private const float PassSpeedStrongest = 14.5f;
        /// <summary>
        /// Clamp range for ground pass flights.
        /// </summary>
        private const float PassFlightMinDuration = 0.2f;
        private const float PassFlightMaxDuration = 0.66f;
        /// <summary>
        /// Clamp range for lofted pass flights, longer than ground passes so the arc stays
        /// readable.
        /// </summary>
        private const float LobPassFlightMinDuration = 0.36f;
        private const float LobPassFlightMaxDuration = 1.05f;
        /// <summary>
        /// Passes shorter than this world distance are never curved.
        /// </summary>
        private const float MinimumCurvedPassDistance = 2.5f;
        /// <summary>
        /// Seconds a missed or blocked ball takes to roll from its impact point to the cell where
        /// the state left it loose.
        /// </summary>
        private const float MissSettleDuration = 0.55f;
        /// <summary>
        /// Scene loaded on every exit path: menu button, end of stored replays, and leaving after a
        /// finished match.
        /// </summary>
        private const string MenuSceneName = "MainMenu";

        /// <summary>
        /// Player views keyed by player id, filled once in Init. Many lookups use TryGetValue, but
        /// several presentation paths index directly and would throw KeyNotFoundException for an
        /// acting player with no view.
        /// </summary>
        private readonly Dictionary<int, PlayerView> _views = new Dictionary<int, PlayerView>();
        /// <summary>
        /// Pass receivers ordered by angle then distance for gamepad cycling; rebuilt each time
        /// pass aiming starts.
        /// </summary>
        private readonly List<int> _passTargetOrder = new List<int>();
        /// <summary>
        /// Goal cells that have a shot or lob forecast, ordered by lane, for cycling while aiming
        /// at goal.
        /// </summary>
        private readonly List<GridCoord> _goalTargetOrder = new List<GridCoord>();
        /// <summary>
        /// Position in whichever target list is active; -1 means no target has been chosen, and
        /// NextCycleIndex then starts from the first or last entry.
        /// </summary>
        private int _targetCycleIndex = -1;
        /// <summary>
        /// Frame on which an aiming mode was entered. OnConfirmRequested ignores confirms in that
        /// same frame, so one press cannot both open aiming and fire it.
        /// </summary>
        private int _aimingEnteredFrame = -1;

        private MatchState _state;
        private BoardView _board;
        private Camera _camera;
        private CameraController _cameraController;
        private GameHud _hud;
        private BallView _ball;
        private MatchAudio _audio;
        private StadiumCrowd _crowd;

        /// <summary>
        /// Local input state machine; only the Enter… methods and OnTackleRequested change it.
        /// </summary>
        private Mode _mode = Mode.Idle;
        /// <summary>
        /// Receiver chosen in pass aiming; null until a legal receiver is clicked, and cleared on
        /// cancel and when the pass is presented.
        /// </summary>
        private int? _passTargetId;
        /// <summary>
        /// Goal cell chosen while aiming a shot or lob, already passed through GetAimedShotTarget.
        /// </summary>
        private GridCoord? _shotTarget;
        /// <summary>
        /// Commentary line held back until the ball lands, so the outcome text does not appear
        /// before the animation shows it. At most one line is pending at a time.
        /// </summary>
        private string _pendingEventMessage;
        private Team _pendingEventTeam;
        /// <summary>
        /// Highest goal chance among the currently shown goal cells; the preview colour of a chosen
        /// target is its chance divided by this.
        /// </summary>
        private double _goalAimBest;
        /// <summary>
        /// Set while any presentation animation runs. It blocks local input and remote command
        /// dequeueing, and completion callbacks or coroutines clear it.
        /// </summary>
        private bool _inputLocked;
        /// <summary>
        /// Prevents EnterIdle from starting a second ComputerTurnRoutine while one is still
        /// running.
        /// </summary>
        private bool _computerTurnRunning;
        /// <summary>
        /// One-shot guards for end-of-match work: final whistle and log close, career statistics,
        /// the network report, and the debug finish that suppresses all of these.
        /// </summary>
        private bool _matchResultShown;
        private bool _careerStatisticsSaved;
        private bool _statsSubmitted;
        private bool _debugMatchEnded;
        /// <summary>
        /// How many keys of the debug finish sequence have been typed in order.
        /// </summary>
        private int _debugEndSequenceIndex;
        /// <summary>
        /// While true SyncBall leaves the ball where it is, so after a goal it stays in the net
        /// through the celebration and replay.
        /// </summary>
        private bool _keepBallInGoal;
        /// <summary>
        /// ReplayDirector that plays the goal replay; _pendingReplay holds the shot snapshot taken
        /// at kick time until then.
        /// </summary>
        private ReplayDirector _replay;
        private ReplayShot _pendingReplay;
        /// <summary>
        /// Last player moved in the current activation and his world start position, used so the
        /// goal replay can show the run before a shot.
        /// </summary>
        private int? _lastMovedPlayerId;
        private Vector3 _lastMoveStart;
        private MatchStatistics _statistics;
        /// <summary>
        /// Career totals returned when the finished local match was committed, shown on the
        /// post-match screen.
        /// </summary>
        private CareerStatisticsData _careerStatistics;
        /// <summary>
        /// Goal clip recorder for plain local matches only; network matches use the link's recorder
        /// and stored replays use none.
        /// </summary>
        private GoalClipRecorder _localGoalRecorder;
        private bool _localMatchSaved;
        /// <summary>
        /// Round number last announced in the event feed, so each round is announced once.
        /// </summary>
        private int _lastAnnouncedRound;
        private MatchLogWriter _log;

        // Połączenie sieciowe (null = gra lokalna).
        private IMatchLink _net;
        /// <summary>
        /// Team this client controls. It stays TeamA in local play, where the human always plays A
        /// against the computer's B.
        /// </summary>
        private Team _localTeam = Team.TeamA;
        /// <summary>
        /// Set after submitting a command over the network; cleared when any remote command is
        /// dequeued, a rejection arrives or the state is replaced.
        /// </summary>
        private bool _awaitingNet;
        /// <summary>
        /// Makes the waiting-for-opponent message appear once per wait instead of every frame.
        /// </summary>
        private bool _waitingForPeersShown;
        /// <summary>
        /// Set while the opponent is disconnected; blocks input and remote command handling.
        /// </summary>
        private bool _netHalted;
        /// <summary>
        /// When non-null the scene is a stored goal replay: no log is written, turn automation is
        /// skipped and input is blocked.
        /// </summary>
        private GoalClipPlayer _goalReplay;

        // Gesty mobilne: gest startuje tylko na wolnym boisku, nie na HUD-ie.
        private bool _trackingTouch;
        /// <summary>
        /// Touch state: whether a single-finger tap or swipe is being tracked, whether two fingers
        /// are pinching, and the finger spacing the next zoom step is measured from.
        /// </summary>
        private bool _pinching;
        private float _pinchReferenceDistance;
        /// <summary>
        /// Whether the tracked touch began over UI; such gestures are dropped on release so HUD
        /// taps never reach the pitch.
        /// </summary>
        private bool _touchStartedOverUi;
        private Vector2 _touchStartPosition;

        // Aktualny wybór w podglądzie statystyk zawodnika.
        private int? _inspectedPlayerId;
        /// <summary>
        /// True while the read-only player preview is drawn over the board; the next board click
        /// closes it instead of acting.
        /// </summary>
        private bool _inspectionOverlayActive;

        /// <summary>
        /// Computer behaviour settings, set in Init from team B's nation and the stored difficulty.
        /// </summary>
        private TeamStyle _computerStyle = TeamStyle.Neutral;
        private AiDifficulty _computerDifficulty = AiDifficulty.Normal;

        /// <summary>
        /// In local play this is true on both teams' turns, so during the computer's turn input is
        /// held back by _inputLocked, which ComputerTurnRoutine sets.
        /// </summary>
        private bool IsMyTurn => _net == null || _state.ActiveTeam == _localTeam;

        /// <summary>
        /// Wires everything for one match and must be called once before use. Order matters: views
        /// are registered and HUD events hooked before the first sync, then EnterIdle sets the
        /// starting mode, and only then does either the replay coroutine or the kick-off message
        /// start.
        /// </summary>
        public void Init(MatchState state, BoardView board, Camera cam, CameraController cameraController,
            GameHud hud, BallView ball, MatchAudio audio, IEnumerable<PlayerView> playerViews, IMatchLink net = null,
            GoalClipPlayer goalReplay = null)
        {
            _goalReplay = goalReplay;
            _state = state; _board = board; _camera = cam; _cameraController = cameraController;
            // NetImpact feeds the goal replay with the moment the ball hits the net; OnDestroy
            // unsubscribes it.
            _hud = hud; _ball = ball; _ball.NetImpact += OnBallNetImpact; _audio = audio;
            // The crowd is optional: when the environment object is missing _crowd stays null and
            // every crowd call is made with ?. so nothing plays.
            _crowd = GameObject.Find("StadiumEnvironment") != null
                ? GameObject.Find("StadiumEnvironment").GetComponent<StadiumCrowd>() : null;
            _statistics = new MatchStatistics();
            _net = net;
            // Network matches use the link's recorder and stored replays must not record, so only
            // a plain local match gets its own recorder.
            if (_net == null && _goalReplay == null)
                _localGoalRecorder = new GoalClipRecorder();
            // The replay director lives on its own new GameObject, separate from this component.
            _replay = new GameObject("ReplayDirector").AddComponent<ReplayDirector>();
            _replay.Configure(cam, state.Config, hud, audio, board);

            if (_net != null)
            {
                _localTeam = _net.LocalTeam;
                _net.LocalCommandRejected += OnNetworkCommandRejected;
                _net.OpponentConnectionChanged += OnOpponentConnectionChanged;
                _net.StateReplaced += OnStateReplaced;
                _hud.ShowMultiplayerStatus(_localTeam, _net.IsHost,
                    _net.LocalNickname, _net.OpponentNickname);
                _hud.SetMultiplayerTurn(IsMyTurn);
                // Lets the network link's recorder read this match's statistics for its goal
                // clips.
                _net.RecordGoalClips(_statistics);
                // If the opponent is already gone when the scene starts, the same handler halts
                // the match and shows the notice at once.
                if (!_net.OpponentConnected)
                    OnOpponentConnectionChanged(false);
            }

            // A later view with the same player id replaces an earlier one.
            foreach (var v in playerViews) _views[v.PlayerId] = v;

            _hud.EndActivationRequested += OnEndActivationRequested;
            _hud.BackToMenuRequested += OnBackToMenuRequested;
            _hud.PassRequested += OnPassRequested;
            _hud.TackleRequested += OnTackleRequested;
            _hud.ShootRequested += OnShootRequested;
            _hud.LobRequested += OnLobRequested;
            _hud.UndoMoveRequested += OnUndoMoveRequested;
            _hud.ConfirmRequested += OnConfirmRequested;
            _hud.CancelRequested += OnCancelRequested;
            _hud.CameraViewChanged += OnCameraViewChanged;

            // Views are snapped to state positions before the first EnterIdle, so highlights and
            // camera focus use correct transforms.
            SyncAllPositions();
            SyncBall();
            FocusAttentionAfterAction();
            // Commentary is static, so it is reconfigured with this match's board and nations
            // before any line is generated.
            MatchCommentary.Configure(_state.Config, _hud.Nation(Team.TeamA), _hud.Nation(Team.TeamB));
            // The computer always plays team B, so its style comes from B's nation.
            _computerStyle = NationalTeams.Style(_hud.Nation(Team.TeamB));
            _computerDifficulty = DifficultyPreferences.Level;
            // Stored replays write no log; the label records who controls which side.
            if (_goalReplay == null)
                _log = MatchLogWriter.Create(_state, _hud.TeamName(Team.TeamA), _hud.TeamName(Team.TeamB),
                    _net == null ? "jeden gracz (Ty = A, komputer = B)" : _net.TranscriptLabel);
            // Gamepad input drives this controller through its public methods such as SelectTile
            // and ConfirmAction.
            gameObject.AddComponent<MatchGamepadInput>().Init(this, _board, _hud, _cameraController);
            // In replay mode EnterIdle only clears the board and returns before any turn
            // automation.
            EnterIdle();
            if (_goalReplay != null)
            {
                _hud.SetStoredReplayMode(true);
                StartCoroutine(RunGoalReplays());
            }
            else
                ShowMatchEvent(MatchCommentary.KickOff(_hud.TeamName(Team.TeamA), Team.TeamA), Team.TeamA);
        }

        // Odtwarzanie zapisanych powtórek goli, klip po klipie.
        private IEnumerator RunGoalReplays()
        {
            yield return new WaitForSeconds(0.4f);
            // StartNextClip reports false when no clips remain, which ends the outer loop.
            while (_goalReplay.StartNextClip())
            {
                var clip = _goalReplay.CurrentClip;
                // Views, ball and attention are reset to the clip's starting state before its
                // first command.
                SyncAllPositions();
                SyncBall();
                FocusAttentionAfterAction();
                RefreshVisuals();
                AnnounceClip(clip);
                yield return new WaitForSeconds(0.9f);
                // Presentation methods set _inputLocked and their callbacks clear it, so waiting
                // on it presents commands strictly one at a time.
                while (!_goalReplay.ClipFinished)
                {
                    yield return new WaitUntil(() => !_inputLocked && !_ball.IsAnimating);
                    // A command the replay cannot apply ends only the current clip; the outer loop
                    // goes on to the next one.
                    if (!_goalReplay.TryDequeue(out var command, out var result, out var replayContext))
                    {
                        UnityEngine.Debug.LogWarning("Powtórka przerwana — komenda odrzucona przy odtwarzaniu.");
                        break;
                    }
                    PresentCommand(command, result, replayContext);
                    // Short gap after presenting a command, on top of the wait for the animation
                    // itself.
                    yield return new WaitForSeconds(MoveAnimDuration);
                }
                // The last command of a clip may still be animating, for example the goal replay
                // started by CompleteGoalPresentation.
                yield return new WaitUntil(() => !_inputLocked && !_ball.IsAnimating);
                // After the final clip's goal the loop stops at once instead of pausing 1.4 s
                // before the next clip.
                if (IsPlayingFinalStoredGoalClip()) break;
                yield return new WaitForSeconds(1.4f);
            }
            // The final-clip path leaves straight away with no closing hint; otherwise a hint
            // names where playback returns to before the same teardown.
            if (IsPlayingFinalStoredGoalClip())
            {
                GoalReplaySession.CompletePlayback();
                NetworkSession.DestroyActive();
                TacticsFootball.Game.Relay.RelaySession.DestroyActive();
                SceneManager.LoadScene(MenuSceneName);
                yield break;
            }
            _hud.SetHint(GoalReplaySession.ReturnsToMatchDetails
                ? "Koniec powtórki — powrót do widoku meczu."
                : "Koniec powtórek — powrót do historii meczów.");
            yield return new WaitForSeconds(0.65f);
            GoalReplaySession.CompletePlayback();
            NetworkSession.DestroyActive();
            TacticsFootball.Game.Relay.RelaySession.DestroyActive();
            SceneManager.LoadScene(MenuSceneName);
        }

        /// <summary>
        /// Shows the score after the clip's goal: its stored start score plus one for the scoring
        /// team, so a clip starting at 1:2 won by team B shows 1:3.
        /// </summary>
        private void AnnounceClip(GoalClip clip)
        {
            int scoreA = clip.Start.ScoreA + (clip.ScoringTeam == Team.TeamA ? 1 : 0);
            int scoreB = clip.Start.ScoreB + (clip.ScoringTeam == Team.TeamB ? 1 : 0);
            _hud.SetReplayScore(scoreA, scoreB);
            var scorer = _hud.TeamName(clip.ScoringTeam);
            // An empty assistant name leaves the assist part out of the event line.
            var assist = string.IsNullOrEmpty(clip.Assistant) ? "" : $" (asysta: {clip.Assistant})";
            ShowMatchEvent($"POWTÓRKA {_goalReplay.CurrentClipNumber}/{_goalReplay.ClipCount} — " +
                $"{clip.Minute}' {clip.Scorer}{assist}, {scorer}.", clip.ScoringTeam);
            _hud.SetHint($"Powtórka {_goalReplay.CurrentClipNumber} z {_goalReplay.ClipCount}" +
                $" — bramka w {clip.Minute}' dla: {scorer}");
        }

        /// <summary>
        /// Closes the log with an unfinished-match reason when the app quits; clearing the field
        /// stops OnDestroy from closing it a second time.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (_log == null) return;
            _log.Close("zamknięcie gry — mecz niedokończony");
            _log = null;
        }

        /// <summary>
        /// Closes any open log, then unhooks ball, network and HUD events so destroyed objects are
        /// not called back. The network link is detached after its handlers are removed.
        /// </summary>
        private void OnDestroy()
        {
            if (_log != null)
            {
                _log.Close("opuszczenie sceny meczu");
                _log = null;
            }
            if (_ball != null) _ball.NetImpact -= OnBallNetImpact;
            if (_net != null)
            {
                _net.LocalCommandRejected -= OnNetworkCommandRejected;
                _net.OpponentConnectionChanged -= OnOpponentConnectionChanged;
                _net.StateReplaced -= OnStateReplaced;
                _net.Detach();
            }
            // Init may not have run, in which case no HUD handlers exist to remove.
            if (_hud == null) return;
            _hud.EndActivationRequested -= OnEndActivationRequested;
            _hud.BackToMenuRequested -= OnBackToMenuRequested;
            _hud.PassRequested -= OnPassRequested;
            _hud.TackleRequested -= OnTackleRequested;
            _hud.ShootRequested -= OnShootRequested;
            _hud.LobRequested -= OnLobRequested;
            _hud.UndoMoveRequested -= OnUndoMoveRequested;
            _hud.ConfirmRequested -= OnConfirmRequested;
            _hud.CancelRequested -= OnCancelRequested;
        }

        /// <summary>
        /// Per-frame loop. The debug sequence, camera key and match clock run even while input is
        /// blocked; remote commands are presented only when nothing is animating; local pointer and
        /// key input runs only when neither locks, network waits nor replay mode block it.
        /// </summary>
        private void Update()
        {
            if (_state == null) return;
            // Checked before any input gating, so the debug finish works even while animations or
            // the network hold input.
            UpdateDebugEndSequence();
            HandleCameraViewKey();
            // Uses unscaled time so the match clock keeps running when time scale changes, and it
            // stops counting once the match is over.
            _statistics?.Tick(Time.unscaledDeltaTime, _state.BallOwner, _state.IsMatchOver);
            if (_statistics != null) _hud.SetMatchTime(_statistics.DurationSeconds);
            // At most one remote command is taken per frame, and only when the previous animation
            // has ended, so remote actions are never presented on top of each other.
            if (_net != null && !_netHalted && !_inputLocked
                && !_ball.IsAnimating
                && _net.TryDequeue(out var remote, out var remoteResult, out var remoteContext))
            {
                // Any dequeued command, including the opponent's, ends the wait for the network.
                _awaitingNet = false;
                _log?.Command(_state, remote, remoteResult, remoteContext);
                PresentCommand(remote, remoteResult, remoteContext);
            }
            if (_inputLocked || _awaitingNet || _netHalted || _goalReplay != null) return;
            // Local input is held back until the other peer has joined; the message is shown once
            // per wait.
            if (_net != null && _net.WaitingForPeers)
            {
                if (!_waitingForPeersShown) { _waitingForPeersShown = true; ShowMatchEvent("Oczekiwanie na przeciwnika…", _localTeam); }
                return;
            }
            _waitingForPeersShown = false;
            HandleEndActivationKey();
            HandlePointerInput();
        }

        /// <summary>
        /// Space ends the current activation through the same path as the HUD button, except while
        /// a modal dialog is open.
        /// </summary>
        private void HandleEndActivationKey()
        {
            if (Keyboard.current == null || !Keyboard.current.spaceKey.wasPressedThisFrame ||
                _hud.IsModalOpen) return;
            OnEndActivationRequested();
        }

        /// <summary>
        /// Touch is handled first: a pinch takes over the frame, a single touch is tracked from
        /// press to release and resolved on release, and while a finger is held the mouse branch is
        /// skipped. Mouse clicks act on press.
        /// </summary>
        private void HandlePointerInput()
        {
            var touchscreen = Touchscreen.current;
            if (touchscreen != null)
            {
                if (HandlePinchZoom(touchscreen)) return;
                TouchControl touch = touchscreen.primaryTouch;
                // The start position and whether it is over UI are stored now, because the gesture
                // is only decided on release.
                if (touch.press.wasPressedThisFrame)
                {
                    _trackingTouch = true;
                    _touchStartPosition = touch.position.ReadValue();
                    _touchStartedOverUi = IsPointerOverUi(_touchStartPosition);
                    return;
                }
                // Only a touch whose press was tracked here is resolved; a release after a pinch
                // cleared tracking does nothing.
                if (_trackingTouch && touch.press.wasReleasedThisFrame)
                {
                    Vector2 endPosition = touch.position.ReadValue();
                    ResolveTouchGesture(endPosition);
                    _trackingTouch = false;
                    return;
                }
                if (touch.press.isPressed) return;
            }

            var mouse = Mouse.current;
            if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                var pos = mouse.position.ReadValue();
                if (!IsPointerOverUi(pos)) HandleClick(pos);
            }
        }

        /// <summary>
        /// Reads the first two pressed contacts. Fewer than two ends any pinch. The first
        /// two-finger frame only stores the spacing; afterwards each change by at least the trigger
        /// zooms one step and becomes the new reference. Example: on a 1080×1920 screen the trigger
        /// is max(48, 216) = 216 px, so spreading from 300 to 520 px zooms in one step and 520
        /// becomes the reference. Returns true whenever two fingers are down, so the frame is used
        /// up.
        /// </summary>
        private bool HandlePinchZoom(Touchscreen touchscreen)
        {
            Vector2 first = Vector2.zero, second = Vector2.zero;
            int pressedTouches = 0;
            foreach (TouchControl contact in touchscreen.touches)
            {
                if (!contact.press.isPressed) continue;
                if (pressedTouches == 0) first = contact.position.ReadValue();
                else if (pressedTouches == 1) second = contact.position.ReadValue();
                pressedTouches++;
                if (pressedTouches >= 2) break;
            }
            if (pressedTouches < 2)
            {
                _pinching = false;
                return false;
            }
            // A second finger cancels single-touch tracking, so lifting the fingers afterwards is
            // not treated as a tap.
            _trackingTouch = false;
            float distance = Vector2.Distance(first, second);
            if (!_pinching)
            {
                _pinching = true;
                _pinchReferenceDistance = distance;
                return true;
            }
            float trigger = Mathf.Max(48f, Mathf.Min(Screen.width, Screen.height) * 0.2f);
            float delta = distance - _pinchReferenceDistance;
            if (Mathf.Abs(delta) >= trigger)
            {
                _cameraController.ChangeZoomStep(delta > 0f ? 1 : -1);
                _pinchReferenceDistance = distance;
            }
            return true;
        }

        /// <summary>
        /// Sorts a released touch into a horizontal swipe that rotates the camera, a vertical swipe
        /// that changes camera view, or a tap that clicks the pitch. An axis needs at least the
        /// swipe trigger and 1.15 times the other axis. Example with a 1080 px short side: swipe
        /// trigger max(72, 54) = 72 px and tap travel max(24, 21.6) = 24 px, so a 40 px drag or a
        /// diagonal swipe does nothing.
        /// </summary>
        private void ResolveTouchGesture(Vector2 endPosition)
        {
            if (_touchStartedOverUi) return;
            Vector2 delta = endPosition - _touchStartPosition;
            float shortSide = Mathf.Min(Screen.width, Screen.height);
            float swipeTrigger = Mathf.Max(72f, shortSide * 0.05f);
            float maximumTapTravel = Mathf.Max(24f, shortSide * 0.02f);

            if (Mathf.Abs(delta.x) >= swipeTrigger &&
                Mathf.Abs(delta.x) > Mathf.Abs(delta.y) * 1.15f)
            {
                if (delta.x > 0f) _cameraController.RotateRight();
                else _cameraController.RotateLeft();
                return;
            }
            if (Mathf.Abs(delta.y) >= swipeTrigger &&
                Mathf.Abs(delta.y) > Mathf.Abs(delta.x) * 1.15f)
            {
                _hud.SetCameraView(NeighbourCameraView(delta.y > 0f));
                return;
            }
            // The end point is checked for UI too, so a tap that started on the pitch but ended
            // over a HUD element is ignored.
            if (delta.magnitude <= maximumTapTravel && !IsPointerOverUi(endPosition))
                HandleClick(endPosition);
        }

        // Klawisz C przełącza widoki kamery.
        private void HandleCameraViewKey()
        {
            // Camera views stay fixed while the replay director or stored goal replays control the
            // camera.
            if (_goalReplay != null ||
                (_replay != null && _replay.IsPlaying)) return;
            if (Keyboard.current == null) return;
            if (Keyboard.current.cKey.wasPressedThisFrame)
                _hud.CycleCameraView();
        }

        /// <summary>
        /// Treats the views as an ordered chain TopDown, Isometric, ThirdPerson. Swiping up moves
        /// toward TopDown and down toward ThirdPerson, staying put at either end; the default case
        /// covers Isometric.
        /// </summary>
        private CameraView NeighbourCameraView(bool upwards)
        {
            switch (_hud.CameraView)
            {
                case CameraView.TopDown: return upwards ? CameraView.TopDown : CameraView.Isometric;
                case CameraView.ThirdPerson: return upwards ? CameraView.Isometric : CameraView.ThirdPerson;
                default: return upwards ? CameraView.TopDown : CameraView.ThirdPerson;
            }
        }

        /// <summary>
        /// Any raycast hit from the current EventSystem counts as UI, whatever element it is; with
        /// no EventSystem nothing counts.
        /// </summary>
        private static bool IsPointerOverUi(Vector2 screenPosition)
        {
            if (EventSystem.current == null) return false;
            var eventData = new PointerEventData(EventSystem.current) { position = screenPosition };
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            return results.Count > 0;
        }

        /// <summary>
        /// Typing D, U, P, A in order finishes the match at once. The winner is the leading team,
        /// or the local team on a draw, and _debugMatchEnded then stops career statistics, match
        /// history and the network report from being saved.
        /// </summary>
        private void UpdateDebugEndSequence()
        {
            if (_state.IsMatchOver || Keyboard.current == null) return;
            var keyboard = Keyboard.current;
            Key expectedKey = _debugEndSequenceIndex switch
            {
                0 => Key.D,
                1 => Key.U,
                2 => Key.P,
                _ => Key.A
            };
            // The expected key is checked first, so the reset below runs only on frames where the
            // next key in the sequence was not pressed.
            if (keyboard[expectedKey].wasPressedThisFrame)
            {
                _debugEndSequenceIndex++;
                if (_debugEndSequenceIndex < 4) return;
                _debugEndSequenceIndex = 0;
                _debugMatchEnded = true;
                // A draw is given to the local team because DebugFinishMatch takes one winner.
                var winner = _state.ScoreA == _state.ScoreB ? _localTeam :
                    _state.ScoreA > _state.ScoreB ? Team.TeamA : Team.TeamB;
                _state.DebugFinishMatch(winner);
                // Cleared so a pending network wait cannot keep input locked on the final screen.
                _awaitingNet = false;
                EnterIdle();
                return;
            }
            if (keyboard.anyKey.wasPressedThisFrame)
                _debugEndSequenceIndex = keyboard[Key.D].wasPressedThisFrame ? 1 : 0;
        }

        public MatchState State => _state;
        public Team LocalTeam => _localTeam;
        /// <summary>
        /// Unlike IsMyTurn this compares teams in local play too, so it is false during the
        /// computer's turns.
        /// </summary>
        public bool IsLocalTurn => _state != null && _state.ActiveTeam == _localTeam;

        /// <summary>
        /// Public view of the input state for outside callers: Mode values plus Blocked, which
        /// covers locks, network waits, replays and a finished match.
        /// </summary>
        public enum InputContext
        {
            Blocked,
            Idle,
            Selecting,
            PassAiming,
            ShotAiming,
            LobAiming,
            TackleAiming
        }

        /// <summary>
        /// Raised after the animation of a local player's own move completes on the local turn; not
        /// raised in stored replay mode.
        /// </summary>
        public event Action LocalMovePresentationCompleted;

        public InputContext CurrentContext
        {
            get
            {
                // Blocked takes precedence over every mode, so callers never see an aiming context
                // while input is locked.
                if (_state == null || InputBlocked || _goalReplay != null) return InputContext.Blocked;
                if (_state.IsMatchOver) return InputContext.Blocked;
                switch (_mode)
                {
                    case Mode.Selecting: return InputContext.Selecting;
                    case Mode.PassAiming: return InputContext.PassAiming;
                    case Mode.ShotAiming: return InputContext.ShotAiming;
                    case Mode.LobAiming: return InputContext.LobAiming;
                    case Mode.TackleAiming: return InputContext.TackleAiming;
                    default: return InputContext.Idle;
                }
            }
        }

        /// <summary>
        /// False while any replay controls the camera, so outside camera input should not move it.
        /// </summary>
        public bool AcceptsCameraInput =>
            _goalReplay == null && (_replay == null || !_replay.IsPlaying);

        // Punkt startowy kursora: wybrany zawodnik, posiadacz piłki, luźna
        // piłka, a gdy żadna z tych rzeczy nie istnieje — pierwszy aktywny
        // zawodnik lokalnej drużyny.
        public GridCoord? CursorAnchor
        {
            get
            {
                if (_state == null) return null;
                if (_state.SelectedPlayer != null) return _state.SelectedPlayer.Coord;
                if (_state.BallOwner != null) return _state.BallOwner.Coord;
                if (_state.LooseBallCoord.HasValue) return _state.LooseBallCoord.Value;
                foreach (var player in _state.Players)
                    if (player.Team == _localTeam && _state.CanActivate(player))
                        return player.Coord;
                return null;
            }
        }

        /// <summary>
        /// Local player closest to the ball by Chebyshev distance among those that can still be
        /// activated, plus the selected player while he may still move; ties go to the lower id.
        /// Returns null when the ball has neither owner nor loose cell. Example: players at
        /// distance 2 with ids 7 and 4 give player 4.
        /// </summary>
        public GridCoord? NearestMovableLocalPlayerToBall
        {
            get
            {
                if (_state == null) return null;
                var reference = _state.BallOwner != null
                    ? _state.BallOwner.Coord : _state.LooseBallCoord;
                if (!reference.HasValue) return null;
                PlayerState best = null;
                int bestDistance = int.MaxValue;
                foreach (var player in _state.Players)
                {
                    if (player.Team != _localTeam) continue;
                    if (!_state.CanActivate(player) && !(
                            player == _state.SelectedPlayer && _state.CanMoveThisActivation))
                        continue;
                    int distance = player.Coord.ChebyshevDistanceTo(reference.Value);
                    if (best == null || distance < bestDistance ||
                        (distance == bestDistance && player.Id < best.Id))
                    {
                        best = player;
                        bestDistance = distance;
                    }
                }
                return best != null ? best.Coord : (GridCoord?)null;
            }
        }

        /// <summary>
        /// Outside callers select cells and players through the same handlers as mouse clicks; an
        /// unknown player id is ignored.
        /// </summary>
        public void SelectTile(GridCoord coord) => OnCellClicked(coord);
        public void SelectPlayer(int playerId)
        {
            if (_views.TryGetValue(playerId, out var view)) OnPlayerClicked(view);
        }

        // Następny dostępny zawodnik (kolejność po id).
        public GridCoord? NextAvailablePlayerCursor(GridCoord currentCursor)
        {
            if (_state == null || InputBlocked || !IsMyTurn ||
                (_mode != Mode.Idle && _mode != Mode.Selecting) ||
                _state.HasSpentActionPoints) return null;
            var available = new List<PlayerState>();
            foreach (var player in _state.Players)
                if (player.Team == _localTeam && _state.CanActivate(player)) available.Add(player);
            if (available.Count == 0) return null;
            available.Sort((left, right) => left.Id.CompareTo(right.Id));

            // Od zawodnika wskazanego kursorem.
            var pointedPlayer = _state.GetPlayerAt(currentCursor);
            int currentIndex = pointedPlayer != null
                ? available.FindIndex(player => player.Id == pointedPlayer.Id) : -1;
            return available[(currentIndex + 1) % available.Count].Coord;
        }

        public void ConfirmAction() => OnConfirmRequested();
        /// <summary>
        /// Hides the duel panel first because OnCancelRequested does not.
        /// </summary>
        public void CancelAction()
        {
            _hud.HideDuel();
            OnCancelRequested();
        }

        /// <summary>
        /// Returns whether the undo was dispatched, not whether it was accepted; a rejection shows
        /// up later as a hint.
        /// </summary>
        public bool UndoMove()
        {
            if (InputBlocked || _mode != Mode.Selecting || !_state.CanUndoMove) return false;
            Dispatch(MatchCommand.UndoMove(_localTeam));
            return true;
        }

        public void SelectNextTarget() => CycleTarget(1);
        public void SelectPreviousTarget() => CycleTarget(-1);

        /// <summary>
        /// Raycasts 500 units into the scene. A goal aim bar wins over a player, and a player over
        /// the board cell under the hit point, so clicks on bars and players are not read as bare
        /// cells.
        /// </summary>
        private void HandleClick(Vector2 screenPos)
        {
            var ray = _camera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            if (!Physics.Raycast(ray, out var hit, 500f)) return;

            var aimBar = hit.collider.GetComponentInParent<GoalAimBar>();
            if (aimBar != null) { SelectTile(aimBar.Cell); return; }

            var view = hit.collider.GetComponentInParent<PlayerView>();
            if (view != null) { SelectPlayer(view.PlayerId); return; }

            if (_board.TryWorldToGrid(hit.point, out var cell)) SelectTile(cell);
        }

        /// <summary>
        /// In aiming modes a player click picks a target: the receiver for a pass, or the player's
        /// cell as a shot target. Otherwise clicks on opponents, out-of-turn players and spent
        /// players only open the preview, and a click on an activatable own player selects him.
        /// </summary>
        private void OnPlayerClicked(PlayerView view)
        {
            if (_mode == Mode.PassAiming) { TryChoosePassTarget(view.PlayerId); return; }
            if (_mode == Mode.ShotAiming || _mode == Mode.LobAiming)
            {
                // The clicked player's cell goes through TryChooseShotTarget, which maps it with
                // GetAimedShotTarget before forecasting.
                TryChooseShotTarget(_state.GetPlayer(view.PlayerId).Coord, _mode == Mode.LobAiming);
                return;
            }
            if (_mode == Mode.TackleAiming) return; // Odbiór celuje w posiadacza piłki.

            var player = _state.GetPlayer(view.PlayerId);
            if (player == null) return;
            // In local play the human always controls team A; in network play it is the link's
            // local team.
            bool isLocalPlayer = _net == null
                ? player.Team == Team.TeamA
                : player.Team == _localTeam;
            if (!isLocalPlayer)
            {
                // Opponents get the preview with their movement range drawn.
                InspectPlayer(player, showMovementRange: true);
                return;
            }
            if (!IsMyTurn)
            {
                InspectPlayer(player, showMovementRange: false);
                _hud.SetHint("Podgląd zawodnika • trwa ruch przeciwnika.");
                return;
            }
            if (!_state.CanActivate(player))
            {
                InspectPlayer(player, showMovementRange: false);
                _hud.SetHint("Podgląd statystyk • ten zawodnik już wykonał ruch w tej rundzie.");
                return;
            }

            _inspectedPlayerId = player.Id;
            _inspectionOverlayActive = false;
            // A second click on the already selected player just redraws Selecting. Switching is
            // refused here, before dispatch, once action points are spent; otherwise a Select
            // command goes out and the command processor decides.
            if (_state.SelectedPlayerId == player.Id) EnterSelecting();
            else if (_state.SelectedPlayerId.HasValue && _state.HasSpentActionPoints)
            {
                InspectPlayer(player, showMovementRange: false);
                _hud.SetHint("Podgląd statystyk • najpierw zakończ turę obecnego zawodnika, aby zmienić aktywnego.");
            }
            else Dispatch(MatchCommand.Select(_localTeam, view.PlayerId));
        }

        /// <summary>
        /// Shot aiming reads the cell as a goal target before anything else. An open preview
        /// consumes the click to close itself. A move is dispatched only in Selecting, with a
        /// selected player, on the local turn.
        /// </summary>
        private void OnCellClicked(GridCoord coord)
        {
            if (_mode == Mode.ShotAiming || _mode == Mode.LobAiming)
            {
                TryChooseShotTarget(coord, _mode == Mode.LobAiming);
                return;
            }
            if (_inspectionOverlayActive)
            {
                ExitInspectionOverlay();
                return;
            }
            if (_mode != Mode.Selecting || _state.SelectedPlayer == null) return;
            if (!IsMyTurn) return;
            Dispatch(MatchCommand.Move(_localTeam, coord));
        }

        // Podgląd zawodnika bez zmiany trybu ani stanu meczu — wyłącznie
        // nakładka prezentacyjna.
        private void InspectPlayer(PlayerState player, bool showMovementRange)
        {
            // The id and flag are read by RefreshVisuals, which then passes this player to the HUD
            // until the preview closes.
            _inspectedPlayerId = player.Id;
            _inspectionOverlayActive = true;
            _board.ClearHighlights();
            _board.ClearPassTargets();
            _board.HidePassLine();
            _board.HideShotLine();
            _board.HideTackleTarget();
            _board.ShowSelection(player.Coord);
            if (showMovementRange)
                _board.ShowOpponentReachable(MovementCalculator.GetReachableCells(_state, player).Keys);
            _hud.Refresh(_state, player);
            string name = string.IsNullOrWhiteSpace(player.DisplayName)
                ? $"Zawodnik #{player.ShirtNumber}" : player.DisplayName;
            _hud.SetHint(showMovementRange
                ? $"Podgląd: {name} • czerwone pola pokazują zasięg ruchu • kliknij boisko, aby wrócić."
                : $"Podgląd statystyk: {name} • kliknij boisko, aby wrócić.");
        }

        /// <summary>
        /// Returns to the selection view if the local turn is still in Selecting. Otherwise it
        /// restores the board markers, and in Idle the turn hint.
        /// </summary>
        private void ExitInspectionOverlay()
        {
            _inspectionOverlayActive = false;
            if (_mode == Mode.Selecting && _state.SelectedPlayer != null && IsMyTurn)
            {
                EnterSelecting();
                return;
            }
            _board.ClearHighlights();
            if (_state.SelectedPlayer != null)
                _board.ShowSelection(_state.SelectedPlayer.Coord);
            else
                _board.HideSelection();
            RefreshVisuals();
            if (_mode == Mode.Idle)
                _hud.SetHint(IsMyTurn ? NextActivationHint() : "Ruch przeciwnika — poczekaj na swoją turę.");
        }

        /// <summary>
        /// Runs after the command has been applied, so the state already holds the new position and
        /// ball owner; everything about the start of the move comes from the context captured
        /// before the command. It writes commentary, clears markers, locks input and starts the
        /// move tween, whose callback picks a goalkeeper follow-up or goes straight to
        /// OnMoveAnimationComplete.
        /// </summary>
        private void PresentMove(CommandContext context)
        {
            var player = _state.GetPlayer(context.ActorId);
            // Ślad ruchu pokazywany jest dopiero po zakończeniu animacji.
            _lastMovedPlayerId = context.ActorId;
            // The view's start position is read before the tween so a goal replay can show the run
            // that led to a shot.
            _lastMoveStart = _views[context.ActorId].transform.position;
            var destination = player.Coord;
            // Pressure counts if the player was pressed before the move or is pressed at the new
            // cell.
            bool underPressure = context.ActorWasUnderPressure ||
                _state.IsUnderPressure(player);
            // A player who did not hold the ball before and holds it now picked it up during the
            // move.
            bool gainedBall = !context.ActorHadBall && _state.PlayerHasBall(player.Id);
            bool startedDribble = context.ActorHadBall &&
                IsDribblingPastGoalkeeper(player, context.ActorFrom, destination);
            ShowMatchEvent(MatchCommentary.Move(player, context.ActorFrom, destination,
                context.ActorHadBall, underPressure, gainedBall, startedDribble,
                PossessionFor(player), _state.IsUnderPressureAt(player.Team, context.ActorFrom),
                _state.BallOwner != null ? _state.BallOwner.Coord : _state.LooseBallCoord),
                player.Team);
            _board.ClearHighlights();
            _board.HideMovementTrail();
            _board.HideSelection();
            _views[context.ActorId].SetSelected(false);
            _inputLocked = true;
            ClearActionAttention();
            // Technical dribbles use the longer duration so their extra animation fits.
            bool technicalDribble = ShouldPlayTechnicalDribble(
                player, context.ActorHadBall, context.ActorFrom, destination);
            float animationDuration = technicalDribble
                ? TechnicalDribbleAnimDuration : MoveAnimDuration;
            bool gkSidestep = IsGoalkeeperSidestep(player, context.ActorFrom, destination);
            // A keeper who picks up the ball inside his own penalty area gets a ground-catch
            // animation, which re-syncs the ball through SyncBall before completing.
            bool goalkeeperGroundPickup = gainedBall && player.IsGoalkeeper &&
                _state.IsInOwnPenaltyArea(player.Team, destination);
            // Carrying the ball out of his own box makes the keeper set it down first.
            bool goalkeeperBallPlacement = ShouldGoalkeeperPlaceBall(
                player, context.ActorHadBall, context.ActorFrom, destination);
            _views[context.ActorId].AnimateTo(_board.GridToWorld(destination), animationDuration, () =>
            {
                if (goalkeeperGroundPickup)
                {
                    _views[context.ActorId].PlayGoalkeeperGroundCatch(SyncBall, () =>
                        OnMoveAnimationComplete(context.ActorId, context.ActorFrom));
                }
                else if (goalkeeperBallPlacement)
                {
                    var keeperView = _views[context.ActorId];
                    // The ball tracks the keeper for 0.13 s, the move duration minus 0.12 s.
                    float ballTracking = MoveAnimDuration - 0.12f;
                    _ball.AnimateGoalkeeperGroundPassSetup(keeperView,
                        ballTracking, null);
                    keeperView.PlayGoalkeeperPlaceBall(SyncBall,
                        () => OnMoveAnimationComplete(context.ActorId,
                            context.ActorFrom));
                }
                else OnMoveAnimationComplete(context.ActorId, context.ActorFrom);
            }, technicalDribble, gkSidestep, context.ActorFrom.ChebyshevDistanceTo(destination));
        }

        /// <summary>
        /// True when a goalkeeper moves sideways along his own goal line with both cells inside the
        /// goal mouth. Cells are compared at their lane centres. Example: Height 12 and
        /// GoalWidthCells 4 give the band 4 to 8, so rows 4 to 7 (centres 4.5 to 7.5) qualify and
        /// row 3 (3.5) does not.
        /// </summary>
        private bool IsGoalkeeperSidestep(
            PlayerState player, GridCoord from, GridCoord to)
        {
            if (player == null || !player.IsGoalkeeper || from.Y == to.Y)
                return false;
            int lineX = player.Team == Team.TeamA ? 0 : _state.Config.Width - 1;
            if (from.X != lineX || to.X != lineX) return false;
            double half = _state.Config.GoalWidthCells / 2.0;
            double lower = _state.Config.Height / 2.0 - half;
            double upper = _state.Config.Height / 2.0 + half;
            double fromLane = from.Y + 0.5, toLane = to.Y + 0.5;
            return fromLane >= lower && fromLane <= upper &&
                toLane >= lower && toLane <= upper;
        }

        /// <summary>
        /// True when a keeper with the ball steps from inside his own penalty area to outside it.
        /// </summary>
        private bool ShouldGoalkeeperPlaceBall(
            PlayerState player, bool hadBall, GridCoord from, GridCoord to)
        {
            return hadBall && player != null && player.IsGoalkeeper &&
                _state.IsInOwnPenaltyArea(player.Team, from) &&
                !_state.IsInOwnPenaltyArea(player.Team, to);
        }

        /// <summary>
        /// A technical dribbler plays the dribble animation only with the ball and only if either
        /// end of the move is under pressure.
        /// </summary>
        private bool ShouldPlayTechnicalDribble(
            PlayerState player, bool hadBall, GridCoord from, GridCoord to)
        {
            return hadBall && player != null && player.IsTechnicalDribbler &&
                (_state.IsUnderPressureAt(player.Team, from) ||
                 _state.IsUnderPressureAt(player.Team, to));
        }

        /// <summary>
        /// Clears the input lock, draws the trail from the start cell to the player's current cell,
        /// re-aims attention, lets ResumeAfterAction pick the mode and then raises
        /// LocalMovePresentationCompleted for the local player's own moves.
        /// </summary>
        private void OnMoveAnimationComplete(
            int movingId, GridCoord moveFrom)
        {
            _inputLocked = false;
            var movedPlayer = _state.GetPlayer(movingId);
            if (movedPlayer != null)
                _board.ShowMovementTrail(moveFrom, movedPlayer.Coord, movedPlayer.Team);
            FocusAttentionAfterAction();
            ResumeAfterAction();
            if (movedPlayer != null && movedPlayer.Team == _localTeam && IsMyTurn &&
                _goalReplay == null)
                LocalMovePresentationCompleted?.Invoke();
        }


        /// <summary>
        /// Returns every player view to its default, not watching anything.
        /// </summary>
        private void ClearActionAttention()
        {
            foreach (var view in _views.Values) view.ClearActionAttention();
        }

        /// <summary>
        /// Every view, the kicker included, watches the ball in flight.
        /// </summary>
        private void FocusAttentionOnFlyingBall()
        {
            foreach (var view in _views.Values)
                view.WatchActionAround(_ball.transform, false, false);
        }

        /// <summary>
        /// With an owner, the owner faces the goal he attacks and everyone else watches the held
        /// ball. With a loose ball, each view watches it, and players within Manhattan distance 4
        /// of it get the first flag set instead of the second. With no ball in state all attention
        /// is cleared.
        /// </summary>
        private void FocusAttentionAfterAction()
        {
            var owner = _state.BallOwner;
            if (owner != null && _views.TryGetValue(owner.Id, out var ownerView))
            {
                var heldBall = ownerView.FaceAttentionTarget;
                foreach (var kvp in _views)
                {
                    if (kvp.Key == owner.Id)
                    {
                        kvp.Value.ClearActionAttention();
                        FaceOpponentGoal(owner.Id);
                    }
                    else kvp.Value.WatchActionAround(heldBall, false, false);
                }
                return;
            }
            if (_state.LooseBallCoord.HasValue)
            {
                var ball = _state.LooseBallCoord.Value;
                foreach (var kvp in _views)
                {
                    var player = _state.GetPlayer(kvp.Key);
                    bool nearBall = player != null && Mathf.Abs(player.Coord.X - ball.X) +
                        Mathf.Abs(player.Coord.Y - ball.Y) <= 4;
                    kvp.Value.WatchActionAround(_ball.transform, nearBall, !nearBall);
                }
                return;
            }
            ClearActionAttention();
        }

        /// <summary>
        /// A player without the ball who finished closer to the ball, by Chebyshev distance, than
        /// he started faces the ball; in every other case he faces the goal he attacks.
        /// </summary>
        private void FaceAfterMove(int movingId, GridCoord moveFrom)
        {
            var movedPlayer = _state.GetPlayer(movingId);
            if (movedPlayer == null || !_views.TryGetValue(movingId, out var movedView)) return;
            if (!_state.PlayerHasBall(movingId))
            {
                var ballCoord = _state.BallOwner != null ? _state.BallOwner.Coord : _state.LooseBallCoord;
                if (ballCoord.HasValue)
                {
                    int previousDistance = moveFrom.ChebyshevDistanceTo(ballCoord.Value);
                    if (movedPlayer.Coord.ChebyshevDistanceTo(ballCoord.Value) < previousDistance)
                    {
                        movedView.FaceWorldPoint(_board.GridToWorld(ballCoord.Value));
                        return;
                    }
                }
            }
            FaceOpponentGoal(movingId);
        }

        /// <summary>
        /// True if any opposing goalkeeper is within one cell of either end of the move;
        /// PresentMove and the computer's turn use it to pick dribble commentary.
        /// </summary>
        private bool IsDribblingPastGoalkeeper(PlayerState dribbler, GridCoord from, GridCoord to)
        {
            foreach (var p in _state.Players)
            {
                if (p.Team == dribbler.Team || !p.IsGoalkeeper) continue;
                if (from.ChebyshevDistanceTo(p.Coord) <= 1 || to.ChebyshevDistanceTo(p.Coord) <= 1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// AttackGoalCenter gives an (x, z) pair that is used as a world point at ground height.
        /// </summary>
        private void FaceOpponentGoal(int playerId)
        {
            var player = _state.GetPlayer(playerId);
            if (player == null || !_views.TryGetValue(playerId, out var view)) return;
            var (x, z) = _state.Config.AttackGoalCenter(player.Team);
            view.FaceWorldPoint(new Vector3((float)x, 0f, (float)z));
        }
        /// <summary>
        /// Input lock, network wait or halt; mode and replay mode are checked separately where
        /// needed.
        /// </summary>
        private bool InputBlocked { get { return _inputLocked || _awaitingNet || _netHalted; } }

        // --- Podanie ----------------------------------------------------

        private void OnPassRequested()
        {
            if (InputBlocked || _mode != Mode.Selecting || !_state.SelectedHasBall) return;
            if (_state.ActionPointsRemaining < _state.Config.PassActionCost)
            {
                _hud.SetHint("Brak punktów akcji na podanie.");
                return;
            }
            EnterPassAiming();
        }

        /// <summary>
        /// Previews a pass to one receiver and may be called again to switch receivers. It stores
        /// the choice, syncs the cycling index, aims the camera and turns the passer, draws the
        /// pass line with the same flight style the real pass will use, and fills the confirm
        /// button, duel panel and hint with the chance. An illegal receiver changes nothing but the
        /// hint.
        /// </summary>
        private void TryChoosePassTarget(int receiverId)
        {
            if (!_state.TryGetPassChance(receiverId, out double chance))
            {
                _hud.SetHint("To nie jest legalny odbiorca.");
                return;
            }
            _passTargetId = receiverId;
            // IndexOf gives -1 when the receiver is not in the cycle list, so the next cycle step
            // starts from an end.
            _targetCycleIndex = _passTargetOrder.IndexOf(receiverId);
            var passer = _state.SelectedPlayer;
            var receiver = _state.GetPlayer(receiverId);
            if (_views.TryGetValue(receiverId, out var receiverView))
                _cameraController.SetAimTarget(receiverView.transform);
            if (_views.TryGetValue(passer.Id, out var passerView))
                passerView.FaceWorldPoint(_board.GridToWorld(receiver.Coord));
            double distanceForFlight = _state.PassDistance(passer.Coord, receiver.Coord);
            // The preview line uses the same rule as PresentPass, more than 4 cells of pass
            // distance flies as a lob, so the drawn arc matches the flight.
            var flightStyle = GetPassFlightStyle(passer, passer.Coord, receiver.Coord,
                distanceForFlight > 4.0);
            _board.ShowPassLine(passer.Coord, receiver.Coord, (float)chance,
                flightStyle.CurveDirection, flightStyle.CurveAmount, flightStyle.ArcScale);
            // A keeper's pass under 4 cells is labelled a ground pass, a longer one a kick;
            // outfield players always get the plain label.
            bool goalkeeperGroundPass = passer.IsGoalkeeper && distanceForFlight < 4.0;
            string passLabel = goalkeeperGroundPass
                ? "Podaj po ziemi" : passer.IsGoalkeeper ? "Wykop" : "Podaj";
            var passChanceColor = BoardView.SuccessChanceColor((float)chance);
            _hud.SetConfirm($"{passLabel} ({chance * 100.0:0}%)", passChanceColor);
            string duelAction = goalkeeperGroundPass
                ? "Podanie po ziemi" : passer.IsGoalkeeper ? "Wykop" : "Podanie";
            double passDistance = _state.DistanceMeters(passer.Coord, receiver.Coord);
            _hud.ShowDuel(
                new GameHud.DuelSide(passer, "Podanie", passer.PassSkill),
                new GameHud.DuelSide(receiver, "Przyjęcie", receiver.ReceiveSkill),
                duelAction, (float)chance, passChanceColor, DistanceReadout(passDistance));
            _hud.SetHint(goalkeeperGroundPass
                ? "Potwierdź podanie po ziemi albo wybierz innego odbiorcę."
                : $"Potwierdź {passLabel.ToLowerInvariant()} albo wybierz innego odbiorcę.");
        }

        /// <summary>
        /// Rounds to whole metres, such as 23.6 giving 24 m.
        /// </summary>
        private static string DistanceReadout(double meters) =>
            $"Dystans {meters:0} m";

        private void OnConfirmPassRequested()
        {
            // Confirm needs a chosen receiver; before one is picked it does nothing.
            if (InputBlocked || _mode != Mode.PassAiming || !_passTargetId.HasValue) return;
            Dispatch(MatchCommand.Pass(_localTeam, _passTargetId.Value));
        }

        /// <summary>
        /// Shows a pass whose outcome is already in the state. The ball flies to where the state
        /// put it (the new owner's cell or the loose cell), not always to the intended receiver, so
        /// interceptions land on the interceptor. The commentary waits for the landing, input stays
        /// locked until OnPassAnimationComplete, and the kick style depends on goalkeeper rules.
        /// </summary>
        private void PresentPass(MatchCommand command, PassAttempt attempt, CommandContext context)
        {
            _cameraController.ClearAim();
            int passerId = context.ActorId;
            var passer = _state.GetPlayer(passerId);
            var receiver = _state.GetPlayer(command.TargetPlayerId);
            var from = context.ActorFrom;
            var intendedTo = context.ReceiverCoord;
            // The distance uses the receiver's cell captured before the command, so statistics and
            // lob choice reflect the intended pass.
            double passDistance = _state.PassDistance(from, intendedTo);
            _statistics.RecordPass(passer, receiver, passDistance, attempt,
                _state.DistanceMeters(from, intendedTo));
            // A negative InterceptorId means no one intercepted.
            var interceptor = (attempt.InterceptorId >= 0) ? _state.GetPlayer(attempt.InterceptorId) : null;
            // A punt is a keeper kick of at least 4 cells from inside his own box; any keeper pass
            // under 4 cells is a ground pass; a long keeper pass from outside the box is an
            // ordinary kick.
            bool goalkeeperPunt = passer.IsGoalkeeper &&
                _state.IsInOwnPenaltyArea(passer.Team, from) && passDistance >= 4.0;
            bool goalkeeperGroundPass = passer.IsGoalkeeper && passDistance < 4.0;
            // One of owner or loose cell is expected after a pass; with neither, .Value throws.
            var destination = _state.BallOwnerId.HasValue
                ? _state.BallOwner.Coord : _state.LooseBallCoord.Value;
            // Only a failed punt that dropped loose within two cells of its target is shown
            // bouncing off the receiver's head.
            bool headBounce = IsHeadBounceMiss(goalkeeperPunt, attempt, intendedTo, destination);
            QueueMatchEvent(MatchCommentary.Pass(passer, receiver, from, intendedTo,
                attempt.Outcome, attempt.Chance, interceptor, goalkeeperPunt, headBounce),
                passer.Team);
            _board.ClearPassTargets();
            _board.HideMovementTrail();
            _board.HidePassLine();
            _board.ClearHighlights();
            _board.HideSelection();
            _passTargetId = null;
            _inputLocked = true;
            bool lob = passDistance > 4.0;
            // The flight style is computed toward the actual landing cell, so a pass cut out by an
            // interceptor bends and times to where it stops.
            var flightStyle = GetPassFlightStyle(passer, from, destination, lob);
            float duration = flightStyle.Duration;
            ApplyPassSpin(passer, destination, lob);
            var passerView = _views[passerId];
            passerView.FaceWorldPoint(_board.GridToWorld(intendedTo));
            FocusAttentionOnFlyingBall();
            _cameraController.SetAimTarget(_ball.transform);
            if (goalkeeperGroundPass)
            {
                passerView.PlayGoalkeeperGroundPass(null);
                // The keeper sets the ball down for 0.19 s, then the kick sound and the ground
                // pass start from its new position.
                _ball.AnimateGoalkeeperGroundPassSetup(passerView, 0.19f,
                    () =>
                    {
                        _audio.PlayKick(_ball.transform.position, false);
                        _ball.AnimatePassTo(_board.GridToWorld(destination), duration, false,
                            () => OnPassAnimationComplete(attempt.Outcome, passerId, passer.Team),
                            flightStyle.CurveDirection, flightStyle.CurveAmount);
                    });
            }
            else if (goalkeeperPunt)
            {
                passerView.PlayGoalkeeperPunt();
                // The punt drop animation releases the ball from the keeper's hands before the
                // kick sound and flight.
                _ball.AnimateGoalkeeperPuntDrop(passerView, () =>
                {
                    _audio.PlayKick(_ball.transform.position, lob);
                    if (headBounce) PlayHeadBounceFlight(receiver.Id, destination, duration,
                        () => OnPassAnimationComplete(attempt.Outcome, passerId, passer.Team, true));
                    else _ball.AnimatePassTo(_board.GridToWorld(destination), duration, lob,
                        () => OnPassAnimationComplete(attempt.Outcome, passerId, passer.Team),
                        flightStyle.CurveDirection, flightStyle.CurveAmount, flightStyle.ArcScale);
                });
            }
            else passerView.PlayKick(() =>
            {
                _audio.PlayKick(_ball.transform.position, lob);
                _ball.AnimatePassTo(_board.GridToWorld(destination), duration, lob,
                    () => OnPassAnimationComplete(attempt.Outcome, passerId, passer.Team),
                    flightStyle.CurveDirection, flightStyle.CurveAmount, flightStyle.ArcScale);
            }, 0.88f);
        }

        /// <summary>
        /// A head bounce needs a goalkeeper punt that failed, left no owner, and came to rest
        /// within two cells of the intended receiver.
        /// </summary>
        private bool IsHeadBounceMiss(
            bool goalkeeperPunt, PassAttempt attempt, GridCoord intended, GridCoord destination) =>
            goalkeeperPunt && attempt.Outcome == PassOutcome.Failed &&
            !_state.BallOwnerId.HasValue &&
            intended.ChebyshevDistanceTo(destination) <= 2;

        /// <summary>
        /// Sends the ball to 1.62 units above the receiver's cell and on to its resting cell; the
        /// contact callback plays the bounce sound and the receiver's header. The receiver's state
        /// is read directly, while his view may be missing.
        /// </summary>
        private void PlayHeadBounceFlight(
            int receiverId, GridCoord destination, float duration, Action onComplete)
        {
            PlayerView receiverView;
            _views.TryGetValue(receiverId, out receiverView);
            var receiver = _state.GetPlayer(receiverId);
            Vector3 headPosition = _board.GridToWorld(receiver.Coord) + Vector3.up * 1.62f;
            if (receiverView != null)
                receiverView.FaceWorldPoint(_ball.transform.position);
            _ball.AnimateHeadBounceTo(receiverView, headPosition, _board.GridToWorld(destination),
                duration, () =>
                {
                    _audio.PlayHeadBounce(_ball.transform.position);
                    if (receiverView != null) receiverView.PlayHeadBounce();
                },
                onComplete);
        }

        /// <summary>
        /// Ends pass presentation: unlocks input, shows the held commentary, places the ball from
        /// state, re-aims attention, lets the passer react to a miss and the crowd react, and
        /// resumes play. The hint is set last because ResumeAfterAction writes its own hint that
        /// this replaces.
        /// </summary>
        private void OnPassAnimationComplete(PassOutcome outcome, int passerId, Team passingTeam,
            bool headBounce = false)
        {
            bool successful = outcome == PassOutcome.Completed;
            _inputLocked = false;
            _cameraController.ClearAim();
            FlushMatchEvent();
            SyncBall();
            FocusAttentionAfterAction();
            // A head-bounce miss skips the passer's head shake, whose reaction is the receiver's
            // header instead.
            if (!successful && !headBounce &&
                _views.TryGetValue(passerId, out var passerView))
                passerView.PlayHeadShake();
            ReactCrowdToPass(outcome, passingTeam, passerId);
            ResumeAfterAction();
            _hud.SetHint(successful ? "Podanie celne."
                : headBounce ? "Odbiorca nie przyjął piłki — luźna piłka."
                : "Podanie niecelne — luźna piłka.");
        }

        private void OnCancelPassRequested()
        {
            // Cancelling turns the passer back to the goal and returns to Selecting with its
            // highlights.
            if (InputBlocked || _mode != Mode.PassAiming) return;
            _passTargetId = null;
            _board.ClearPassTargets();
            _board.HidePassLine();
            FaceOpponentGoal(_state.SelectedPlayer.Id);
            EnterSelecting();
        }

        /// <summary>
        /// Any earlier pending line is flushed first, so two queued events keep their order and
        /// none is lost.
        /// </summary>
        private void QueueMatchEvent(string message, Team team)
        {
            FlushMatchEvent();
            _pendingEventMessage = message;
            _pendingEventTeam = team;
        }

        /// <summary>
        /// Clears the pending line before sending it, so a second flush does not repeat it; the
        /// goal flag is passed on for goal lines.
        /// </summary>
        private void FlushMatchEvent(bool goal = false)
        {
            if (string.IsNullOrEmpty(_pendingEventMessage)) return;
            var message = _pendingEventMessage;
            var team = _pendingEventTeam;
            _pendingEventMessage = null;
            _hud.AddMatchEvent(message, team, goal);
        }

        /// <summary>
        /// Flushes the pending line first so the event feed stays in the order actions happened.
        /// </summary>
        private void ShowMatchEvent(string message, Team team)
        {
            FlushMatchEvent();
            _hud.AddMatchEvent(message, team);
        }

        // --- Strzał ------------------------------------------------------

        private void OnShootRequested()
        {
            // Shooting is refused from the player's own half before aiming starts; forecasts and
            // the processor decide everything else.
            if (InputBlocked || _mode != Mode.Selecting || !_state.SelectedHasBall) return;
            if (!_state.IsInOpponentHalf(_state.SelectedPlayer))
            {
                _hud.SetHint("Strzelać można tylko z połowy przeciwnika.");
                return;
            }
            EnterShotAiming();
        }

        private void OnLobRequested()
        {
            if (InputBlocked || _mode != Mode.Selecting || !_state.SelectedHasBall) return;
            // The target-less lob forecast answers whether any lob is possible; the hint states
            // the rules behind it.
            if (!_state.TryGetLobForecast(out _))
            {
                _hud.SetHint("Lob wymaga strzału >80 oraz bramkarza, który wyszedł min. 2 pola przed swoją linię, jest maks. 2 pola od strzelca i stoi bliżej bramki niż on.");
                return;
            }
            EnterLobAiming();
        }

        /// <summary>
        /// Maps the clicked cell through GetAimedShotTarget, checks it has a forecast, and then
        /// stores it and shows the aim line with the same curve the shot will use, turns the
        /// shooter toward it and fills confirm, duel and hint. The chance colour is relative: a 30
        /// % chance with a best of 40 % on the goal is shown at 0.75. With no usable best it falls
        /// back to 0.5.
        /// </summary>
        private void TryChooseShotTarget(GridCoord target, bool lob = false)
        {
            var shooter = _state.SelectedPlayer;
            target = _state.GetAimedShotTarget(shooter, target);
            ShotForecast forecast;
            if (!(lob
                ? _state.TryGetLobForecast(target, out forecast)
                : _state.TryGetShotForecast(target, out forecast)))
            {
                _hud.SetHint("Wybierz podświetlone pole w świetle bramki.");
                return;
            }
            _shotTarget = target;
            // Sync the cycle position with the chosen cell, or -1 if it is not a listed target.
            _targetCycleIndex = _goalTargetOrder.IndexOf(target);
            _board.SetShotTargetSelection(target);
            // Only non-lob shots can aim at the upper corner target point.
            bool upperCornerShot = !lob && _state.IsUpperCornerForwardShot(shooter, target);
            var worldTarget = lob
                ? _board.LobTargetWorld(target, false)
                : _board.ShotTargetWorld(target, upperCornerShot, false);
            _cameraController.SetAimPoint(worldTarget);
            float curveDirection = 0f, curveAmount = 0f;
            if (!lob) GetShotCurve(shooter, target, out curveDirection, out curveAmount);
            _board.ShowShotLine(shooter.Coord, worldTarget, curveDirection, curveAmount, lob);
            if (_views.TryGetValue(shooter.Id, out var shooterView))
                shooterView.TurnToFaceWorldPoint(worldTarget, ShotFacingTurnDuration, null);
            var goalTeam = shooter.Team == Team.TeamA ? Team.TeamB : Team.TeamA;
            // The defending keeper may be missing, in which case his save skill shows as 0.
            var keeper = _state.Goalkeeper(goalTeam);
            double normalised = _goalAimBest > 0.0001 ? forecast.Goal / _goalAimBest : 0.5;
            var goalChanceColor = BoardView.GoalAimColor((float)normalised);
            _hud.SetConfirm($"{(lob ? "Lobuj" : "Strzel")} ({forecast.Goal * 100.0:0}% gol)", goalChanceColor);
            double shotDistance = _state.DistanceMeters(shooter.Coord, target);
            _hud.ShowDuel(
                new GameHud.DuelSide(shooter, "Strzał", shooter.ShootSkill),
                new GameHud.DuelSide(keeper, "Interwencje", keeper?.GoalkeeperSkill ?? 0.0),
                lob ? "Lob" : "Strzał", (float)forecast.Goal, goalChanceColor,
                DistanceReadout(shotDistance));
            _hud.SetHint($"Szansa na gola: {forecast.Goal * 100.0:0}%. Potwierdź {(lob ? "lob" : "strzał")}.");
        }

        private void OnConfirmRequested()
        {
            // Ta sama klatka, w której włączono celowanie, nie może go od razu potwierdzić.
            if (Time.frameCount == _aimingEnteredFrame) return;
            // The duel panel is hidden for every confirm, and the mode decides which action is
            // confirmed.
            _hud.HideDuel();
            if (_mode == Mode.PassAiming) OnConfirmPassRequested();
            else if (_mode == Mode.ShotAiming) OnConfirmShotRequested();
            else if (_mode == Mode.LobAiming) OnConfirmLobRequested();
            else if (_mode == Mode.TackleAiming) OnConfirmTackleRequested();
        }

        private void OnCancelRequested()
        {
            // Pass cancel checks for blocked input inside its own handler, shot cancel does not
            // check it, and tackle cancel checks it here.
            if (_mode == Mode.PassAiming) { OnCancelPassRequested(); return; }
            if (_mode == Mode.ShotAiming || _mode == Mode.LobAiming) { CancelShot(); return; }
            if (_mode == Mode.TackleAiming && !InputBlocked) EnterSelecting();
        }

        private void OnConfirmShotRequested()
        {
            // Confirm needs a chosen target; while none is picked it does nothing.
            if (InputBlocked || !_shotTarget.HasValue) return;
            Dispatch(MatchCommand.Shoot(_localTeam, _shotTarget.Value));
        }

        private void OnConfirmLobRequested()
        {
            if (InputBlocked || !_shotTarget.HasValue) return;
            Dispatch(MatchCommand.Lob(_localTeam, _shotTarget.Value));
        }

        /// <summary>
        /// Shows a shot or lob whose outcome is already in the state. It records statistics,
        /// decides from the outcome whether the keeper catches, dives or neither, picks the ball
        /// path and curve, and then turns the shooter. The kick animation's contact callback starts
        /// the keeper reaction, the replay snapshot and the ball flight, whose end calls
        /// OnShotAnimationComplete.
        /// </summary>
        private void PresentShot(
            MatchCommand command, ShotAttempt attempt, CommandContext context)
        {
            _cameraController.ClearAim();
            bool lob = command.Type == MatchCommandType.Lob;
            var target = command.TargetCoord;
            int shooterId = context.ActorId;
            var shooter = _state.GetPlayer(shooterId);
            double shotDistance = _state.DistanceMeters(context.ActorFrom, target);
            // Prędkość piłki jest wyłącznie prezentacyjna.
            double shotSpeedKmh = BallMetrics.ShotSpeedKmh(
                shooter.ShootSkill, shotDistance, lob,
                BallMetrics.ShotSeed(
                    shooterId, context.ActorFrom, target,
                    _state.RoundNumber,
                    _state.ScoreA + _state.ScoreB));
            _statistics.RecordShot(shooter, attempt, shotDistance, shotSpeedKmh);
            // The recorder is updated again after the shot is recorded in statistics, so a goal
            // clip sees the statistics that include it.
            FinalizeGoalRecording();
            bool cornerFinish = !lob && _state.IsUpperCornerForwardShot(shooter, target);
            // A lob or an upper-corner finish that is caught counts as a high catch.
            var catchKind = GoalkeeperCatchForShot(shooter, target, attempt, lob || cornerFinish,
                out var keeper, out var catchingKeeper);
            // The keeper dives only when he is not making a standing catch and the shot is not a
            // head deflection.
            bool keeperDives = catchKind == GoalkeeperCatchKind.None &&
                attempt.Outcome != ShotOutcome.Deflected &&
                GoalkeeperWillDiveForShot(shooter, target, attempt, out keeper, out _);
            QueueMatchEvent(lob
                ? MatchCommentary.Lob(shooter, context.ActorFrom, target, attempt, keeper, keeperDives,
                    shotDistance, shotSpeedKmh)
                : MatchCommentary.Shot(shooter, context.ActorFrom, target, attempt, keeper, keeperDives, true,
                    shotDistance, shotSpeedKmh), shooter.Team);
            _board.ClearPassTargets();
            _board.HideMovementTrail();
            _board.HideShotLine();
            _board.ClearHighlights();
            _board.HideSelection();
            _shotTarget = null;
            _inputLocked = true;
            var visualShotTarget = lob
                ? _board.LobTargetWorld(target, false)
                : _board.ShotTargetWorld(target, cornerFinish, false);
            float curveDirection = 0f, curveAmount = 0f;
            if (!lob) GetShotCurve(shooter, target, out curveDirection, out curveAmount);
            var shooterView = _views[shooterId];
            // Goals fly on into the net, past the visual target point; other outcomes end at the
            // visual target, and PlayShotBallFlight may redirect misses.
            var ballTarget = attempt.GoalScored
                ? (lob
                    ? _board.LobTargetWorld(target, true)
                    : GoalBallPosition(attempt.ScoringTeam, target, cornerFinish,
                        attempt.GoalKind))
                : visualShotTarget;
            // Only direct ground-shot goals get their curve checked against the goal mouth;
            // woodwork-in goals follow their own path.
            if (attempt.GoalScored && !lob && attempt.GoalKind == ShotGoalKind.Direct)
                EnsureGoalCurveEntersMouth(_ball.transform.position, ballTarget, target,
                    ref curveDirection, ref curveAmount);
            var woodworkImpact = GoalWoodworkImpact(target, attempt.GoalKind, cornerFinish);
            LogShotPresentation(context.ActorFrom, target, attempt, keeper, catchKind, keeperDives,
                visualShotTarget, ballTarget, curveDirection, curveAmount);

            // Runs at kick contact, so the keeper reaction, replay snapshot and ball flight all
            // start from the moment the ball is struck.
            Action beginShotFlight = () =>
            {
                StartGoalkeeperShotTracking(shooter.Team);
                float goalkeeperReactionDelay = GoalkeeperReactionDelay(lob, shooter);
                bool goalkeeperDives = false;
                if (catchKind != GoalkeeperCatchKind.None)
                    PlayGoalkeeperStandingCatch(catchingKeeper, visualShotTarget,
                        catchKind == GoalkeeperCatchKind.High,
                        goalkeeperReactionDelay);
                else goalkeeperDives = attempt.Outcome != ShotOutcome.Deflected &&
                    PlayGoalkeeperDiveForShot(
                        shooter, target, visualShotTarget, attempt,
                        goalkeeperReactionDelay);
                // Player poses are captured here, after the shooter's turn and kick windup, so the
                // replay starts from the striking moment.
                CaptureReplayShot(shooterId, ballTarget, curveDirection, curveAmount,
                    lob, visualShotTarget, goalkeeperDives, attempt.GoalKind,
                    woodworkImpact);
                FocusAttentionOnFlyingBall();
                _cameraController.SetAimTarget(_ball.transform);
                PlayShotBallFlight(shooter, shooterView, lob, target, attempt, visualShotTarget,
                    ballTarget, curveDirection, curveAmount,
                    () => OnShotAnimationComplete(attempt, shooterId),
                    catchKind != GoalkeeperCatchKind.None ? catchingKeeper : null, shotSpeedKmh);
            };
            ClearActionAttention();
            // Elite shooters volley a popped-up ball on non-lob shots; everyone else plays the
            // normal kick.
            shooterView.TurnToFaceWorldPoint(visualShotTarget, ShotFacingTurnDuration, () =>
            {
                if (!lob && shooter.IsEliteShooter) shooterView.PlayEliteVolley(beginShotFlight);
                else shooterView.PlayKick(beginShotFlight, 0.95f);
            });
        }

        /// <summary>
        /// Returns false when the keeper is not set to dive. A caught or deflected shot plays the
        /// dive as a save, and the landing cell comes from ChooseGoalkeeperDiveLanding.
        /// </summary>
        private bool PlayGoalkeeperDiveForShot(
            PlayerState shooter, GridCoord target, Vector3 worldTarget, ShotAttempt attempt,
            float delay = 0f)
        {
            if (!GoalkeeperWillDiveForShot(shooter, target, attempt, out var keeper, out var keeperView))
                return false;
            bool goalIsSaved = attempt.Outcome == ShotOutcome.Caught ||
                attempt.Outcome == ShotOutcome.Deflected;
            var diveLanding = ChooseGoalkeeperDiveLanding(keeper, keeperView, target, attempt);
            keeperView.PlayGoalkeeperDive(worldTarget, goalIsSaved, delay, diveLanding);
            return true;
        }

        /// <summary>
        /// Lobs delay the keeper by 42 % of the lob time, about 0.33 s, elite shooters by 0.68 s,
        /// and other shots not at all.
        /// </summary>
        private static float GoalkeeperReactionDelay(bool lob, PlayerState shooter)
        {
            if (lob) return LobAnimDuration * 0.42f;
            return shooter != null && shooter.IsEliteShooter ? 0.68f : 0f;
        }

        /// <summary>
        /// A positive delay is run through a coroutine; a keeper that is gone when it fires is
        /// skipped.
        /// </summary>
        private void PlayGoalkeeperStandingCatch(PlayerView keeper, Vector3 worldTarget,
            bool high, float delay)
        {
            if (keeper == null) return;
            if (delay <= 0f)
            {
                keeper.PlayGoalkeeperStandingCatch(worldTarget, high);
                return;
            }
            StartCoroutine(DelayedGoalkeeperStandingCatch(keeper, worldTarget, high, delay));
        }

        private IEnumerator DelayedGoalkeeperStandingCatch(
            PlayerView keeper, Vector3 worldTarget, bool high, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (keeper != null) keeper.PlayGoalkeeperStandingCatch(worldTarget, high);
        }

        // Sąsiednie wolne pole bramkarza, które najlepiej zasłania kierunek strzału.
        private Vector3? ChooseGoalkeeperDiveLanding(
            PlayerState keeper, PlayerView keeperView, GridCoord shotTarget, ShotAttempt attempt)
        {
            // The keeper's current cell is read from his view's position, and no landing is chosen
            // when that falls outside the grid.
            if (keeperView == null || !_board.TryWorldToGrid(keeperView.transform.position, out var keeperGrid))
                return null;
            var ballCoord = attempt.LooseBallCoord;
            var threatDirection = _board.GridToWorld(shotTarget) - keeperView.transform.position;
            threatDirection.y = 0f;
            // When the shot target sits under the keeper the threat direction is his right-hand
            // side.
            if (threatDirection.sqrMagnitude < 0.001f) threatDirection = keeperView.transform.right;
            threatDirection.Normalize();

            bool found = false;
            float bestScore = float.NegativeInfinity;
            var bestCell = keeperGrid;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0) continue;
                    var candidate = new GridCoord(keeperGrid.X + dx, keeperGrid.Y + dy);
                    // Candidates must be on the board and not the shot target, the loose-ball
                    // cell, or a cell held by another player.
                    if (!_state.Config.IsInside(candidate) || candidate == shotTarget ||
                        (ballCoord.HasValue && candidate == ballCoord.Value)) continue;
                    var playerOnCandidate = _state.GetPlayerAt(candidate);
                    if (playerOnCandidate != null && (keeper == null || playerOnCandidate.Id != keeper.Id)) continue;
                    var candidateWorld = _board.GridToWorld(candidate);
                    var direction = candidateWorld - keeperView.transform.position;
                    direction.y = 0f;
                    // Score is how well the step points along the threat, minus a small penalty
                    // for step length, so for equal alignment the shorter step wins. A step
                    // straight along the threat scores a dot of 1 and a diagonal step at 45° only
                    // about 0.707, before the penalty.
                    float coverage = Vector3.Dot(direction.normalized, threatDirection) -
                        direction.magnitude * 0.015f;
                    if (!found || coverage > bestScore)
                    {
                        found = true;
                        bestScore = coverage;
                        bestCell = candidate;
                    }
                }
            }
            if (!found) return null;
            var landing = _board.GridToWorld(bestCell);
            landing.y = keeperView.transform.position.y;
            return landing;
        }

        /// <summary>
        /// The defending keeper dives only if he has a view, stands inside his own penalty area by
        /// his view's position, and ShouldGoalkeeperDive accepts the outcome and his Chebyshev
        /// distance to the target.
        /// </summary>
        private bool GoalkeeperWillDiveForShot(
            PlayerState shooter, GridCoord target, ShotAttempt attempt,
            out PlayerState keeper, out PlayerView keeperView)
        {
            keeper = null;
            keeperView = null;
            if (shooter == null) return false;
            keeper = _state.Goalkeeper(shooter.Team == Team.TeamA ? Team.TeamB : Team.TeamA);
            if (keeper == null || !_views.TryGetValue(keeper.Id, out keeperView)) return false;
            if (!_board.TryWorldToGrid(keeperView.transform.position, out var keeperCell) ||
                !_state.IsInOwnPenaltyArea(keeper.Team, keeperCell))
                return false;
            int targetDistance = keeperCell.ChebyshevDistanceTo(target);
            return ShouldGoalkeeperDive(keeper.IsEliteGoalkeeper, attempt.Outcome, targetDistance);
        }

        /// <summary>
        /// Only caught shots qualify, and only by a keeper standing in his own box. High balls are
        /// always a high catch; otherwise a body catch needs the target to be the keeper's own
        /// cell, and any other caught shot is left to the dive.
        /// </summary>
        private GoalkeeperCatchKind GoalkeeperCatchForShot(
            PlayerState shooter, GridCoord target, ShotAttempt attempt, bool highBall,
            out PlayerState keeper, out PlayerView keeperView)
        {
            keeper = null;
            keeperView = null;
            if (shooter == null || attempt.Outcome != ShotOutcome.Caught) return GoalkeeperCatchKind.None;
            keeper = _state.Goalkeeper(shooter.Team.Opponent());
            if (keeper == null || !_views.TryGetValue(keeper.Id, out keeperView) ||
                !_board.TryWorldToGrid(keeperView.transform.position, out var keeperCell) ||
                !_state.IsInOwnPenaltyArea(keeper.Team, keeperCell))
                return GoalkeeperCatchKind.None;
            if (highBall) return GoalkeeperCatchKind.High;
            if (keeperCell.ChebyshevDistanceTo(target) != 0) return GoalkeeperCatchKind.None;
            return GoalkeeperCatchKind.Body;
        }

        /// <summary>
        /// Writes one log line naming the animation branch chosen for the shot, with keeper cell,
        /// contact point, ball positions and curve. Labels are tested top down and the first match
        /// wins, so a standing catch is logged as such even when other conditions hold too.
        /// </summary>
        private void LogShotPresentation(
            GridCoord from, GridCoord target, ShotAttempt attempt, PlayerState keeper,
            GoalkeeperCatchKind catchKind, bool goalkeeperDives,
            Vector3 frameTarget, Vector3 finalTarget, float curveDirection, float curveAmount)
        {
            if (_log == null) return;
            GridCoord? keeperCell = null;
            Vector3? contactPosition = null;
            if (keeper != null && _views.TryGetValue(keeper.Id, out var keeperView))
            {
                if (_board.TryWorldToGrid(keeperView.transform.position, out var currentKeeperCell))
                    keeperCell = currentKeeperCell;
                if (attempt.Outcome == ShotOutcome.Caught)
                    contactPosition = keeperView.GoalkeeperSaveContactPosition;
                else if (attempt.Outcome == ShotOutcome.Deflected)
                    contactPosition = keeperView.HeadContactPosition;
            }
            string branchName;
            if (catchKind == GoalkeeperCatchKind.Body) branchName = "chwyt-stojący";
            else if (catchKind == GoalkeeperCatchKind.High) branchName = "chwyt-wysoki";
            else if (attempt.Outcome == ShotOutcome.Deflected) branchName = "odbicie-głową-bramkarza";
            else if (goalkeeperDives && (attempt.Outcome == ShotOutcome.Caught ||
                                         attempt.Outcome == ShotOutcome.Deflected))
                branchName = "rękawice-w-paradzie";
            else if (goalkeeperDives) branchName = "nieudana-parada";
            else if (attempt.Miss.HitsWoodwork)
                branchName = $"obramowanie-{attempt.Miss.Kind}";
            else if (attempt.Outcome == ShotOutcome.OffTarget) branchName = "pudło-szerokie";
            else if (attempt.GoalKind != ShotGoalKind.Direct)
                branchName = $"gol-od-{attempt.GoalKind}";
            else branchName = "prosty-tor";
            _log.ShotPresentation(attempt, from, target, keeper, keeperCell, branchName,
                goalkeeperDives,
                _ball.transform.position, frameTarget, finalTarget, contactPosition,
                curveDirection, curveAmount);
        }

        /// <summary>
        /// An elite keeper dives for caught, deflected, scored and off-target shots alike. A normal
        /// keeper dives only for goals whose target is more than one cell from him, so a goal one
        /// cell away scores without a dive.
        /// </summary>
        public static bool ShouldGoalkeeperDive(
            bool eliteGoalkeeper, ShotOutcome outcome, int targetDistance) =>
            eliteGoalkeeper
                ? outcome == ShotOutcome.Caught || outcome == ShotOutcome.Deflected
                    || outcome == ShotOutcome.Goal || outcome == ShotOutcome.OffTarget
                : outcome == ShotOutcome.Goal && targetDistance > 1;


        /// <summary>
        /// For a goal the input lock stays on while the celebration and replay run in
        /// CompleteGoalPresentation. For any other outcome the recorded ball path is dropped, input
        /// is unlocked, views and ball are resynced and the shooter, crowd and hint react before
        /// play resumes.
        /// </summary>
        private void OnShotAnimationComplete(ShotAttempt attempt, int shooterId)
        {
            _cameraController.ClearAim();
            var shooter = _state.GetPlayer(shooterId);
            if (shooter != null) StopGoalkeeperShotTracking(shooter.Team);
            FlushMatchEvent(attempt.GoalScored);
            if (attempt.GoalScored)
            {
                _keepBallInGoal = true;
                _audio.PlayGoal(_ball.transform.position);
                _hud.UpdateScore(_state);
                _hud.FlashGoal(attempt.ScoringTeam);
                _hud.SetHint("GOL! Piłka pozostaje w bramce!");
                // The celebration seed comes from the replay snapshot taken at kick time, so every
                // player's reaction here and in the replay stem from the same value.
                CelebrateGoal(shooterId, _pendingReplay.ReactionSeed);
                // Powtórka startuje dopiero, gdy piłka osiądzie w siatce.
                StartCoroutine(CompleteGoalPresentation());
                return;
            }
            else
            {
                // Only goals keep the recorded ball path for the replay.
                _ball.CancelReplayCapture();
                _inputLocked = false;
                SyncAllPositions();
                SyncBall();
                FocusAttentionAfterAction();
            }
            if (shooter != null) ReactCrowdToShot(attempt.Outcome, shooter.Team, shooterId);
            if (_views.TryGetValue(shooterId, out var shooterView)) shooterView.PlayHeadShake();
            ResumeAfterAction();
            _hud.SetHint(attempt.Outcome == ShotOutcome.Caught ? "Bramkarz łapie piłkę." :
                attempt.Outcome == ShotOutcome.Deflected ? "Piłka odbija się od głowy bramkarza." :
                attempt.Outcome == ShotOutcome.OffTarget
                    ? (attempt.Miss.Kind == ShotMissKind.Post ? "Słupek! Piłka wraca do gry."
                    : attempt.Miss.Kind == ShotMissKind.Crossbar ? "Poprzeczka! Piłka wraca do gry."
                    : attempt.Miss.Kind == ShotMissKind.High ? "Strzał wysoko ponad bramką."
                    : "Strzał niecelny.") : "Strzał zablokowany.");
        }

        /// <summary>
        /// Each view gets its own seed from the shared one, its id and its role. Example: seed 1000
        /// gives scoring player 3 the value 1033 and conceding player 3 the value 1051.
        /// </summary>
        private void CelebrateGoal(int scorerId, int reactionSeed)
        {
            if (!_views.TryGetValue(scorerId, out var scorerView)) return;
            var scoringTeam = scorerView.Team;
            foreach (var kvp in _views)
            {
                var role = kvp.Value.Team == scoringTeam
                    ? GoalReactionRole.Scoring
                    : GoalReactionRole.Conceding;
                int seed = reactionSeed + kvp.Value.PlayerId * (role == GoalReactionRole.Scoring ? 11 : 17);
                kvp.Value.PlayGoalReaction(role, seed);
            }
            _crowd?.PlayGoalReaction(scoringTeam, reactionSeed);
        }

        /// <summary>
        /// Ends every celebration, crowd included, before play resumes.
        /// </summary>
        private void ReleaseAllGoalReactions()
        {
            foreach (var view in _views.Values) view.ReleaseGoalReaction();
            _crowd?.ReleaseGoalReaction();
        }

        /// <summary>
        /// Each outcome gets its own salt, 101 plus the outcome value, so different outcomes vary
        /// the crowd differently.
        /// </summary>
        private void ReactCrowdToPass(PassOutcome outcome, Team passingTeam,
            int passerId)
        {
            int seed = CrowdReactionSeed(passerId, 101 + (int)outcome);
            switch (outcome)
            {
                case PassOutcome.Completed:
                    _crowd?.PlayGoodPlayReaction(passingTeam, seed);
                    break;
                case PassOutcome.Intercepted:
                case PassOutcome.Deflected:
                    _crowd?.PlayDuelReaction(passingTeam.Opponent(), passingTeam, seed);
                    break;
                case PassOutcome.Failed:
                    _crowd?.PlayBadPlayReaction(passingTeam, seed);
                    break;
            }
        }

        /// <summary>
        /// The winner of the duel is the primary side: the tackler for a clean win or a loose ball,
        /// otherwise the carrier. Rejected tackles get no reaction.
        /// </summary>
        private void ReactCrowdToTackle(TackleOutcome outcome,
            PlayerState tackler, PlayerState carrier)
        {
            if (tackler == null || carrier == null || outcome == TackleOutcome.Rejected) return;
            bool tacklerWon = outcome == TackleOutcome.CleanWin ||
                outcome == TackleOutcome.BallLoose;
            Team primary = tacklerWon ? tackler.Team : carrier.Team;
            Team secondary = tacklerWon ? carrier.Team : tackler.Team;
            _crowd?.PlayDuelReaction(primary, secondary,
                CrowdReactionSeed(tackler.Id, 211 + (int)outcome));
        }

        /// <summary>
        /// Goals and head deflections get no crowd reaction here; goals are handled by
        /// CelebrateGoal.
        /// </summary>
        private void ReactCrowdToShot(ShotOutcome outcome, Team shootingTeam,
            int shooterId)
        {
            int seed = CrowdReactionSeed(shooterId, 307 + (int)outcome);
            if (outcome == ShotOutcome.OffTarget)
                _crowd?.PlayBadPlayReaction(shootingTeam, seed);
            else if (outcome != ShotOutcome.Goal && outcome != ShotOutcome.Deflected)
                _crowd?.PlayDuelReaction(shootingTeam.Opponent(), shootingTeam, seed);
        }

        /// <summary>
        /// Multiply-by-31 hash over actor, salt, round, remaining action points and both scores, so
        /// the same moment gives the same reaction; overflow wraps under the default unchecked
        /// context.
        /// </summary>
        private int CrowdReactionSeed(int actorId, int salt) =>
            (((((17 * 31 + actorId) * 31 + salt) * 31 + _state.RoundNumber)
              * 31 + _state.ActionPointsRemaining) * 31 + _state.ScoreA) * 31 + _state.ScoreB;

        /// <summary>
        /// Stores everything the replay needs at kick time: every player's pose, the ball's start
        /// and end, the shooter's run if he was the last mover, curve, lob and volley flags, goal
        /// kind and woodwork point. The reaction seed mixes the shooter id with the ball end
        /// position rounded to hundredths, as (id × 397) ^ (x × 100 × 31) ^ (z × 100) because
        /// multiplication binds tighter than ^.
        /// </summary>
        private void CaptureReplayShot(int shooterId, Vector3 ballEnd,
            float curveDirection, float curveAmount, bool isLob, Vector3 lobLanding,
            bool goalkeeperDives, ShotGoalKind goalKind, Vector3 woodworkImpact)
        {
            var poses = new PlayerPose[_views.Count];
            int i = 0;
            foreach (var kvp in _views)
                poses[i++] = new PlayerPose { Id = kvp.Key, Position = kvp.Value.transform.position, Rotation = kvp.Value.transform.rotation };

            _pendingReplay = new ReplayShot
            {
                ShooterId = shooterId,
                BallStart = _ball.transform.position,
                BallEnd = ballEnd,
                ShooterMoved = _lastMovedPlayerId == shooterId,
                ShooterMoveStart = _lastMoveStart,
                CurveDirection = curveDirection,
                CurveAmount = curveAmount,
                IsLob = isLob,
                IsEliteVolley = !isLob && _state.GetPlayer(shooterId).IsEliteShooter,
                WeakFootLeft = _state.GetPlayer(shooterId).PreferredFoot == PreferredFoot.Left,
                GoalkeeperDives = goalkeeperDives,
                GoalKind = goalKind,
                WoodworkImpact = woodworkImpact,
                ReactionSeed = shooterId * 397 ^
                    Mathf.RoundToInt(ballEnd.x * 100f) * 31 ^
                    Mathf.RoundToInt(ballEnd.z * 100f),
                LobLanding = lobLanding,
                Poses = poses
            };
        }

        /// <summary>
        /// Stores the ball path captured during the flight, and its length in seconds, in the
        /// pending replay.
        /// </summary>
        private void CompleteReplayBallCapture()
        {
            _pendingReplay.BallPath = _ball.CompleteReplayCapture(
                out float pathDuration);
            _pendingReplay.BallPathDuration = pathDuration;
        }

        /// <summary>
        /// Keeps only the first net impact of a shot, and only while a valid replay snapshot is
        /// pending; negative capture times are ignored.
        /// </summary>
        private void OnBallNetImpact(
            Vector3 position, Vector3 velocity, float captureTime)
        {
            if (!_pendingReplay.IsValid || _pendingReplay.HasNetImpact ||
                captureTime < 0f) return;
            _pendingReplay.HasNetImpact = true;
            _pendingReplay.NetImpactPosition = position;
            _pendingReplay.NetImpactVelocity = velocity;
            _pendingReplay.NetImpactTime = captureTime;
        }

        /// <summary>
        /// Called when a goal ball settles: finishes the path capture and turns net physics off
        /// again.
        /// </summary>
        private void CompleteGoalBallPhysics()
        {
            CompleteReplayBallCapture();
            _board.SetNetPhysicsActive(false);
        }

        /// <summary>
        /// Starts the ball flight for an already decided shot. Misses at the woodwork, over the bar
        /// or wide are redirected to their impact point and then roll to the state's loose cell;
        /// blocked or rebounded balls roll there from the target. Lobs, elite volleys and ordinary
        /// shots then choose their own ball animation.
        /// </summary>
        private void PlayShotBallFlight(PlayerState shooter, PlayerView shooterView, bool isLob,
            GridCoord target, ShotAttempt attempt, Vector3 shotTarget, Vector3 ballTarget, float curveDirection, float curveAmount,
            Action onComplete, PlayerView catchingKeeper = null, double speedKmh = 0)
        {
            var visualShotTarget = shotTarget;
            var flightTarget = ballTarget;
            var arrival = onComplete;
            // A target in column 0 means the goal at x = 0; any other target means the far goal at
            // the pitch width.
            float goalLineX = target.X == 0 ? 0f : _state.Config.Width;
            Action goalSettled = null;
            if (attempt.GoalScored)
            {
                // Net physics are switched on only for goals and switched off once the ball
                // settles.
                _board.SetNetPhysicsActive(true);
                goalSettled = CompleteGoalBallPhysics;
            }
            var woodworkImpact = GoalWoodworkImpact(target, attempt.GoalKind,
                !isLob && _state.IsUpperCornerForwardShot(shooter, target));
            PlayerView savingKeeper = null, deflectingKeeper = null;
            bool saved = attempt.Outcome == ShotOutcome.Caught;
            if (attempt.Outcome == ShotOutcome.Deflected)
            {
                var blockingKeeper = _state.Goalkeeper(shooter.Team.Opponent());
                if (blockingKeeper != null)
                    _views.TryGetValue(blockingKeeper.Id, out deflectingKeeper);
            }
            // Only non-lob shots use a catching hand target: the standing catcher, or a diving
            // keeper when the shot is caught.
            if (!isLob && catchingKeeper != null)
                savingKeeper = catchingKeeper;
            else if (!isLob && saved &&
                     GoalkeeperWillDiveForShot(
                         shooter, target, attempt, out _, out var keeperView))
                savingKeeper = keeperView;
            var miss = attempt.Miss;
            // Wide misses with no loose cell keep the original target; the other misses get a
            // redirected target and a ricochet.
            if (attempt.Outcome == ShotOutcome.OffTarget && miss.Kind != ShotMissKind.Wide)
            {
                var resting = attempt.LooseBallCoord ?? target;
                var rest = _board.GridToWorld(resting);
                bool woodwork = miss.HitsWoodwork;
                flightTarget = woodwork
                    ? miss.Kind == ShotMissKind.Crossbar ? _board.CrossbarWorld(target)
                        : _board.GoalPostWorld(target, miss.Side, 0.52f)
                    : miss.Kind == ShotMissKind.High ? _board.HighMissWorld(target, miss.RicochetOffset)
                    : _board.WideMissWorld(resting);
                visualShotTarget = flightTarget;
                arrival = () =>
                {
                    if (woodwork)
                    {
                        _audio.PlayWoodwork(flightTarget);
                        GamepadHaptics.PlayWoodworkImpact();
                    }
                    _ball.AnimateRicochetTo(rest, MissSettleDuration, onComplete);
                };
            }
            else if (attempt.LooseBallCoord.HasValue)
            {
                var resolvedRest = _board.GridToWorld(attempt.LooseBallCoord.Value);
                arrival = () => _ball.AnimateRicochetTo(
                    resolvedRest, MissSettleDuration, onComplete);
            }
            // Spin is set before any branch so each flight uses it.
            ApplyShotSpin(shooter, target, attempt);

            if (isLob)
            {
                _audio.PlayShot(shooterView.transform.position);
                _ball.BeginReplayCapture();
                if (deflectingKeeper != null)
                {
                    // A deflected lob times its flight to the keeper's head as a saved shot, so
                    // the save clamp applies.
                    float duration = GetShotFlightDuration(
                        shooter, target, _ball.transform.position,
                        deflectingKeeper.HeadContactPosition, true, speedKmh);
                    AnimateShotHeadDeflection(
                        deflectingKeeper, flightTarget, duration,
                        curveDirection, curveAmount, arrival);
                }
                else if (catchingKeeper != null)
                    _ball.AnimateLobToGoalkeeperHand(
                        catchingKeeper, flightTarget, LobAnimDuration, arrival);
                else if (attempt.GoalScored)
                    _ball.AnimateGoalLobTo(visualShotTarget, flightTarget, LobAnimDuration,
                        goalLineX, arrival, goalSettled);
                else
                    _ball.AnimateLobTo(visualShotTarget, flightTarget, LobAnimDuration, arrival);
                return;
            }

            // Elite shooters first pop the ball up; the shot sound, path capture and flight start
            // only when the pop ends.
            if (shooter.IsEliteShooter)
            {
                bool left = shooter.PreferredFoot == PreferredFoot.Left;
                _ball.AnimateEliteVolleyPop(shooterView, left, () =>
                {
                    _audio.PlayShot(shooterView.transform.position);
                    _ball.BeginReplayCapture();
                    AnimateDirectShotToTarget(shooter, target, flightTarget,
                        savingKeeper, deflectingKeeper, curveDirection, curveAmount, arrival, speedKmh,
                        attempt.GoalScored, goalLineX, goalSettled,
                        attempt.GoalKind, woodworkImpact);
                });
                return;
            }

            _audio.PlayShot(shooterView.transform.position);
            _ball.BeginReplayCapture();
            AnimateDirectShotToTarget(shooter, target, flightTarget, savingKeeper,
                deflectingKeeper, curveDirection, curveAmount, arrival,
                speedKmh, attempt.GoalScored, goalLineX, goalSettled, attempt.GoalKind,
                woodworkImpact);
        }

        /// <summary>
        /// Chooses the ball animation by priority: head deflection, then keeper's hands, then goal
        /// (through woodwork or direct), then a plain flight. A keeper involved makes the flight
        /// time use the save clamp.
        /// </summary>
        private void AnimateDirectShotToTarget(
            PlayerState shooter, GridCoord target, Vector3 flightTarget,
            PlayerView savingKeeper, PlayerView deflectingKeeper,
            float curveDirection, float curveAmount, Action arrival, double speedKmh = 0,
            bool goalScored = false, float goalLineX = 0f, Action onGoalSettled = null,
            ShotGoalKind goalKind = ShotGoalKind.Direct,
            Vector3 woodworkImpact = default)
        {
            float duration = GetShotFlightDuration(
                shooter, target, _ball.transform.position, flightTarget, savingKeeper != null ||
                deflectingKeeper != null, speedKmh);
            if (deflectingKeeper != null)
                AnimateShotHeadDeflection(deflectingKeeper, flightTarget, duration,
                    curveDirection, curveAmount, arrival);
            else if (savingKeeper != null)
                _ball.AnimateShotToGoalkeeperHand(savingKeeper, flightTarget, duration,
                    curveDirection, curveAmount, arrival);
            else if (goalScored)
            {
                if (goalKind != ShotGoalKind.Direct)
                _ball.AnimateGoalWoodworkShotTo(woodworkImpact, flightTarget, duration,
                    curveDirection, curveAmount, goalLineX, goalKind,
                    () =>
                    {
                        _audio.PlayWoodwork(woodworkImpact);
                        GamepadHaptics.PlayWoodworkImpact();
                    },
                    arrival, onGoalSettled);
                else
                _ball.AnimateGoalShotTo(flightTarget, duration, curveDirection,
                    curveAmount, goalLineX, arrival, onGoalSettled);
            }
            else _ball.AnimateShotTo(flightTarget, duration, curveDirection,
                curveAmount, arrival);
        }

        /// <summary>
        /// With no keeper view the ball flies to the fallback target instead of a head.
        /// </summary>
        private void AnimateShotHeadDeflection(
            PlayerView keeper, Vector3 fallbackTarget, float duration,
            float curveDirection, float curveAmount, Action arrival)
        {
            var headTarget = keeper != null ? keeper.HeadContactPosition : fallbackTarget;
            _ball.AnimateShotToPlayerHead(keeper, headTarget, duration,
                curveDirection, curveAmount, () =>
                {
                    _audio.PlayHeadBounce(_ball.transform.position);
                    keeper?.PlayHeadBounce();
                }, arrival);
        }

        /// <summary>
        /// Sets deterministic ball spin from a multiply-xor hash of shooter, target, outcome and
        /// ricochet offset. The low byte gives a sideways direction within ±range, where range runs
        /// from 0.28 at technique 0 to 1 at technique 1. The next byte sets the speed, and bits 16
        /// and 17 both zero, one case in four, give the negative topSpin speed. Shooting skill then
        /// scales the speed from 0.74× to 1.18×.
        /// </summary>
        private void ApplyShotSpin(
            PlayerState shooter, GridCoord target, ShotAttempt attempt)
        {
            float skill = shooter == null ? 0.5f :
                Mathf.Clamp01((float)shooter.ShootSkill);
            float techniqueQuality = shooter == null ? 0.5f :
                Mathf.Clamp01((float)(shooter.ShootSkill * 0.55 +
                    shooter.BallControl * 0.45));
            float directionRange = Mathf.Lerp(0.28f, 1f, techniqueQuality);
            float speedScale = Mathf.Lerp(0.74f, 1.18f, skill);
            int hash = unchecked((((((((-2128831035 ^ (shooter?.Id ?? 0)) * 16777619) ^
                target.X) * 16777619) ^ target.Y) * 16777619) ^ (int)attempt.Outcome) *
                16777619) ^ attempt.Miss.RicochetOffset;
            hash = unchecked(hash * 16777619);
            float direction = ((hash & 0xFF) / 255f * 2f - 1f) * directionRange;
            float speedUnit = ((hash >> 8) & 0xFF) / 255f;
            bool topSpin = ((hash >> 16) & 3) == 0;
            float speed = (topSpin
                ? -Mathf.Lerp(0.45f, 0.95f, speedUnit)
                : Mathf.Lerp(0.75f, 1.35f, speedUnit)) * speedScale;
            _ball.SetSpinStyle(direction, speed);
        }

        /// <summary>
        /// Works out shot bend in lane units. Point-blank shots stay straight. Tight angles bend
        /// toward the goal's middle, harder the closer and wider the shooter. Other shots bend only
        /// for skill above 0.8 and 3 cells, toward the side of the target. Example tight angle:
        /// depth 1.3, lateral 2, skill 0.5 give 0.95 × 1.0 × (1 + 0.6 × 2 / 2.385) ≈ 1.43 before
        /// trimming to the pitch.
        /// </summary>
        private void GetShotCurve(PlayerState shooter, GridCoord target,
            out float curveDirection, out float curveAmount)
        {
            curveDirection = 0f;
            curveAmount = 0f;
            if (shooter == null) return;

            float width = _state.Config.Height;
            float startLane = shooter.Coord.Y + 0.5f;
            float targetLane = target.Y + 0.5f;
            float goalLineX = target.X == 0 ? 0f : _state.Config.Width;
            // Depth is measured from the centre of the shooter's column to the goal line.
            float goalDepth = Mathf.Abs(shooter.Coord.X + 0.5f - goalLineX);
            float lateralDistance = Mathf.Abs(targetLane - startLane);
            float targetDistance = Mathf.Sqrt(goalDepth * goalDepth + lateralDistance * lateralDistance);
            bool pointBlank = goalDepth <= PointBlankGoalDepth &&
                lateralDistance <= PointBlankSquareLateral;
            if (pointBlank) return;
            float amount;
            if (goalDepth <= TightAngleGoalDepth && lateralDistance > 0.35f)
            {
                // Ostry kąt: piłka podkręcana do środka bramki.
                curveDirection = startLane <= width * 0.5f ? 1f : -1f;
                float closeness = Mathf.InverseLerp(TightAngleGoalDepth, 0f, goalDepth);
                amount = Mathf.Lerp(0.5f, 1.4f, closeness) * Mathf.Lerp(0.85f, 1.15f, (float)shooter.ShootSkill);
                amount *= Mathf.Lerp(1f, 1.6f, lateralDistance /
                    Mathf.Max(0.01f, targetDistance));
            }
            else
            {
                if (shooter.ShootSkill <= 0.8) return; // Tylko elitarni strzelcy (>0,8).
                if (targetDistance < MinimumCurvedShotDistance) return;

                float deviation = targetLane - width * 0.5f;
                if (Mathf.Abs(deviation) < 0.01f) return;

                curveDirection = Mathf.Sign(deviation);
                // Example: skill 0.9 sits halfway between 0.8 and 1, giving an amount of 0.83.
                amount = Mathf.Lerp(0.58f, 1.08f,
                    Mathf.InverseLerp(0.8f, 1f, (float)shooter.ShootSkill));
            }
            // The share of the shot's length that runs toward goal scales how far the bend pushes
            // sideways when TrimCurveToPitch checks room.
            float laneShare = goalDepth / Mathf.Max(0.01f, targetDistance);
            curveAmount = TrimCurveToPitch(
                startLane, targetLane, curveDirection, amount, width, laneShare);
            // Bends under 0.04 are dropped and drawn straight.
            if (curveAmount < 0.04f) curveDirection = 0f;
        }

        /// <summary>
        /// Samples 19 interior points of a sine-shaped bulge and shrinks the amount until the bent
        /// lane stays 0.35 from the touchline it bends toward. Example: width 10, lane 9 at the
        /// midpoint, bending up with laneShare 1 leaves 0.65 of room, so the amount is capped at
        /// 0.65.
        /// </summary>
        private static float TrimCurveToPitch(float startLane, float targetLane, float direction,
            float amount, float pitchWidth, float laneShare = 1f)
        {
            if (Mathf.Approximately(direction, 0f) || amount <= 0f) return 0f;
            if (laneShare <= 0.0001f) return amount;
            float trimmed = amount;
            for (int i = 1; i < 20; i++)
            {
                float t = i / 20f;
                float bulge = Mathf.Sin(t * Mathf.PI) * laneShare;
                if (bulge < 0.0001f) continue;
                float lane = Mathf.Lerp(startLane, targetLane, t);
                float room = direction > 0f ? pitchWidth - 0.35f - lane : lane - 0.35f;
                trimmed = Mathf.Min(trimmed, Mathf.Max(0f, room) / bulge);
            }
            return trimmed;
        }

        // Dobiera podkręcenie tak, by tor gola na pewno wpadał w światło bramki.
        private void EnsureGoalCurveEntersMouth(Vector3 start, Vector3 target,
            GridCoord goalTarget, ref float curveDirection, ref float curveAmount)
        {
            // Tight-angle shots are always searched again; otherwise the current bend is kept if
            // it already enters the mouth.
            float goalLineX = goalTarget.X == 0 ? 0f : _state.Config.Width;
            float depth = Mathf.Abs(start.x - goalLineX);
            float lateral = Mathf.Abs(start.z - _state.Config.Height * 0.5f);
            bool tightAngle = depth <= TightAngleGoalDepth && lateral > 0.35f;

            if (!tightAngle && GoalCurveCrossesMouth(
                    start, target, goalLineX, curveDirection, curveAmount))
                return;

            float towardKeeper = start.z <= _state.Config.Height * 0.5f ? 1f : -1f;
            float preferred = Mathf.Abs(curveDirection) > 0.001f
                ? curveDirection : towardKeeper;
            // Searches amounts in steps of 0.03 up to 3, from 0.18 for tight angles and 0.03
            // otherwise, trying the preferred side before the opposite side at each amount. With
            // no bend found the goal flies straight.
            for (float amount = Mathf.Max(tightAngle ? 0.18f : 0f, 0.03f);
                 amount <= 3.001f; amount += 0.03f)
            {
                if (GoalCurveCrossesMouth(
                        start, target, goalLineX, preferred, amount))
                {
                    curveDirection = preferred;
                    curveAmount = amount;
                    return;
                }
                if (GoalCurveCrossesMouth(
                        start, target, goalLineX, -preferred, amount))
                {
                    curveDirection = -preferred;
                    curveAmount = amount;
                    return;
                }
            }
            curveDirection = 0f;
            curveAmount = 0f;
        }

        /// <summary>
        /// Samples the path in 96 steps; the first point that passes 0.16 beyond the goal line
        /// decides by whether it is inside the mouth, and a path that never gets there fails.
        /// </summary>
        private bool GoalCurveCrossesMouth(Vector3 start, Vector3 target,
            float goalLineX, float curveDirection, float curveAmount)
        {
            bool towardGoal = target.x < start.x;
            const int samples = 96;
            for (int i = 1; i <= samples; i++)
            {
                var position = BallView.EvaluateShotPosition(
                    start, target, i / (float)samples, curveDirection, curveAmount);
                bool reachedPlane = towardGoal
                    ? position.x + 0.16f <= goalLineX
                    : position.x - 0.16f >= goalLineX;
                if (reachedPlane) return _board.IsBallInsideGoalMouth(position);
            }
            return false;
        }

        /// <summary>
        /// Turns distance and presented speed into a flight time. Example: 145 km/h is 24 units per
        /// second, so 12 units take 0.5 s. Shots from wide of the goal lose speed: at 100 km/h
        /// (16.55 units per second) with depth 3 over 10 units the share 0.3 gives ×0.835, about
        /// 13.8 units per second and 0.72 s, clamped to 0.62. Saved shots use the save clamp, and
        /// shots of 150 km/h or more may go as short as 0.11 s.
        /// </summary>
        private float GetShotFlightDuration(PlayerState shooter, GridCoord target,
            Vector3 start, Vector3 flightTarget, bool saved, double speedKmh)
        {
            var distanceVector = flightTarget - start;
            distanceVector.y = 0f;
            float distance = Mathf.Max(0.5f, distanceVector.magnitude);
            // Without a presented speed 72.5 km/h is used, half the strongest shot speed.
            double kmh = speedKmh > 0 ? speedKmh : 72.5;
            float speed = ShotSpeedStrongest * (float)(kmh / 145.0);

            float targetDepth = shooter == null
                ? distance
                : Mathf.Abs(shooter.Coord.X + 0.5f - (target.X == 0 ? 0f : _state.Config.Width));
            if (targetDepth > PointBlankGoalDepth)
            {
                // Strzał z boku leci wolniej niż strzał prosto na bramkę.
                float depthShare = Mathf.Clamp01(targetDepth / distance);
                speed *= Mathf.Lerp(0.78f, 1f,
                    Mathf.InverseLerp(0.15f, 0.75f, depthShare));
            }
            float duration = distance / Mathf.Max(0.01f, speed);
            if (saved) return Mathf.Clamp(duration, SavedShotMinDuration, SavedShotMaxDuration);
            float minDuration = speedKmh >= 150.0 ? ScreamerFlightMinDuration : ShotFlightMinDuration;
            return Mathf.Clamp(duration, minDuration, ShotFlightMaxDuration);
        }

        /// <summary>
        /// Builds one pass's timing and shape. Example: skill 0.5 gives 11 units per second; over 5
        /// units the distance factor 1.02 makes 11.24, a lob's 0.82 makes 9.21, and up to ±6 % hash
        /// jitter follows, so about 0.54 s within the lob clamp. Curve comes from GetPassCurve, and
        /// only lobs scale their arc height with skill and jitter.
        /// </summary>
        private PassFlightStyle GetPassFlightStyle(
            PlayerState passer, GridCoord from, GridCoord to, bool lob)
        {
            float skill = passer == null ? 0.5f : Mathf.Clamp01((float)passer.PassSkill);
            var start = _board.GridToWorld(from);
            var end = _board.GridToWorld(to);
            var span = end - start;
            span.y = 0f;
            float distance = Mathf.Max(0.5f, span.magnitude);
            float speed = Mathf.Lerp(PassSpeedWeakest, PassSpeedStrongest, skill);
            speed *= Mathf.Lerp(0.86f, 1.16f, Mathf.InverseLerp(1.5f, 8f, distance));
            if (lob) speed *= 0.82f;
            speed *= Mathf.Lerp(0.94f, 1.06f, PassHash01(passer, to, 11));
            float duration = distance / speed;
            duration = lob
                ? Mathf.Clamp(duration, LobPassFlightMinDuration, LobPassFlightMaxDuration)
                : Mathf.Clamp(duration, PassFlightMinDuration, PassFlightMaxDuration);

            GetPassCurve(passer, to, start, end, distance, skill,
                out float curveDirection, out float curveAmount);
            float arcScale = lob
                ? Mathf.Lerp(0.8f, 1.2f, skill) * Mathf.Lerp(0.94f, 1.06f, PassHash01(passer, to, 23))
                : 1f;
            return new PassFlightStyle(duration, curveDirection, curveAmount,
                arcScale);
        }

        // Podanie podkręcane od najbliższego przeciwnika na linii podania.
        private void GetPassCurve(PlayerState passer, GridCoord to, Vector3 start, Vector3 end,
            float distance, float skill, out float curveDirection, out float curveAmount)
        {
            // Passes by skill 0.45 or lower, or over under 2.5 units, stay straight.
            curveDirection = 0f;
            curveAmount = 0f;
            if (passer == null || distance < MinimumCurvedPassDistance) return;
            float curveSkill = Mathf.InverseLerp(0.45f, 1f, skill);
            if (curveSkill <= 0.001f) return;

            var span = end - start;
            span.y = 0f;
            var forward = span.normalized;
            var side = Vector3.Cross(Vector3.up, forward);
            float nearestOffset = 0f;
            float nearestDistance = float.MaxValue;
            foreach (var player in _state.Players)
            {
                if (player.Team == passer.Team || player.Id == passer.Id) continue;
                var offset = _board.GridToWorld(player.Coord) - start;
                offset.y = 0f;
                float along = Vector3.Dot(offset, forward);
                // Only opponents lying between the two ends of the pass, more than 0.2 from each,
                // can bend it.
                if (along <= 0.2f || along >= distance - 0.2f) continue;
                float across = Vector3.Dot(offset, side);
                float absAcross = Mathf.Abs(across);
                if (absAcross < nearestDistance)
                {
                    nearestDistance = absAcross;
                    nearestOffset = across;
                }
            }
            // The nearest opponent within 2.6 units sideways makes the pass bend away from his
            // side; otherwise a hash picks the side.
            if (nearestDistance < 2.6f && Mathf.Abs(nearestOffset) > 0.05f)
                curveDirection = -Mathf.Sign(nearestOffset);
            else
                curveDirection = PassHash01(passer, to, 37) < 0.5f ? -1f : 1f;
            // Bend grows with skill, from 0.1 at skill 0.45 to 0.85 at skill 1, with distance up
            // to 9 units, and by ±15 % hash jitter, and is then trimmed to the pitch.
            curveAmount = Mathf.Lerp(0.1f, 0.85f, curveSkill) *
                Mathf.Lerp(0.65f, 1.25f, Mathf.InverseLerp(MinimumCurvedPassDistance, 9f, distance)) *
                Mathf.Lerp(0.85f, 1.15f, PassHash01(passer, to, 53));
            curveAmount = TrimPassCurveToPitch(start, end, side, curveDirection, curveAmount);
            if (curveAmount < 0.04f) curveDirection = 0f;
        }

        /// <summary>
        /// Like TrimCurveToPitch but on both world axes: at 19 points along the pass the bend,
        /// scaled by a sine bulge, must stay 0.35 inside every touchline and goal line.
        /// </summary>
        private float TrimPassCurveToPitch(Vector3 start, Vector3 end, Vector3 side,
            float direction, float amount)
        {
            if (Mathf.Approximately(direction, 0f) || amount <= 0f) return 0f;
            float minX = 0.35f;
            float maxX = _state.Config.Width - 0.35f;
            float minZ = 0.35f;
            float maxZ = _state.Config.Height - 0.35f;
            var bend = side * direction;
            float trimmed = amount;
            for (int i = 1; i < 20; i++)
            {
                float t = i / 20f;
                float bulge = Mathf.Sin(t * Mathf.PI);
                if (bulge < 0.0001f) continue;
                var point = Vector3.Lerp(start, end, t);
                trimmed = Mathf.Min(trimmed, AxisRoom(point.x, bend.x, minX, maxX) / bulge);
                trimmed = Mathf.Min(trimmed, AxisRoom(point.z, bend.z, minZ, maxZ) / bulge);
            }
            return Mathf.Max(0f, trimmed);
        }

        /// <summary>
        /// How many bend steps fit before the limit on one axis: room in the step's direction
        /// divided by the step size. Example: value 9.0, max 9.65, step 0.5 give 1.3; a zero step
        /// never limits.
        /// </summary>
        private static float AxisRoom(float value, float step, float min, float max)
        {
            if (Mathf.Abs(step) < 0.0001f) return float.MaxValue;
            float room = step > 0f ? max - value : value - min;
            return Mathf.Max(0f, room) / Mathf.Abs(step);
        }

        /// <summary>
        /// Like ApplyShotSpin but for passes: the hash mixes passer, target and the lob flag. Lobs
        /// take the negative spin speed when one bit is zero (one case in two), ground passes when
        /// two bits are zero (one in four). Direction range and speed scale both grow with skill.
        /// </summary>
        private void ApplyPassSpin(PlayerState passer, GridCoord target, bool lob)
        {
            float skill = passer == null ? 0.5f : Mathf.Clamp01((float)passer.PassSkill);
            float quality = passer == null ? 0.5f :
                Mathf.Clamp01((float)(passer.PassSkill * 0.6 + passer.BallControl * 0.4));
            int hash = unchecked((((((((-2128831035 ^ (passer?.Id ?? 0)) * 16777619) ^
                target.X) * 16777619) ^ target.Y) * 16777619) ^ (lob ? 7 : 3)) * 16777619);
            float direction = ((hash & 0xFF) / 255f * 2f - 1f) * Mathf.Lerp(0.12f, 0.8f, quality);
            float speedUnit = ((hash >> 8) & 0xFF) / 255f;
            float speed = ((hash >> 16) & (lob ? 1u : 3u)) == 0
                ? -Mathf.Lerp(0.35f, 0.8f, speedUnit)
                : Mathf.Lerp(0.62f, 1.15f, speedUnit);
            _ball.SetSpinStyle(direction, speed * Mathf.Lerp(0.8f, 1.15f, skill));
        }

        /// <summary>
        /// Timing and curve of one pass flight, shared by the aiming preview and the actual kick.
        /// </summary>
        private readonly struct PassFlightStyle
        {
            public PassFlightStyle(float duration, float curveDirection,
                float curveAmount, float arcScale)
            {
                Duration = duration;
                CurveDirection = curveDirection;
                CurveAmount = curveAmount;
                ArcScale = arcScale;
            }
            public float Duration { get; }
            public float CurveDirection { get; }
            public float CurveAmount { get; }
            public float ArcScale { get; }
        }

        /// <summary>
        /// Passes reuse the shot hash; different salts keep the values for speed, arc and curve
        /// independent.
        /// </summary>
        private static float PassHash01(PlayerState passer, GridCoord target, int salt) =>
            ShotHash01(passer, target, salt);

        /// <summary>
        /// Deterministic value in [0, 1] from shooter id, target cell and salt, taken from the low
        /// 16 bits after a last multiply. Multiplication binds tighter than ^, so the salt is mixed
        /// in after the third multiply.
        /// </summary>
        private static float ShotHash01(PlayerState shooter, GridCoord target, int salt)
        {
            unchecked
            {
                int value = (((((-2128831035 ^ (shooter?.Id ?? 0)) * 16777619) ^
                    target.X) * 16777619) ^ target.Y) * 16777619 ^ salt;
                return ((uint)value * 16777619 & 0xFFFF) / 65535f;
            }
        }

        /// <summary>
        /// Only the defending side's keepers turn their heads after the ball, and
        /// StopGoalkeeperShotTracking releases exactly the same set.
        /// </summary>
        private void StartGoalkeeperShotTracking(Team shootingTeam)
        {
            foreach (var kvp in _views)
            {
                var player = _state.GetPlayer(kvp.Key);
                if (player != null && player.IsGoalkeeper && player.Team != shootingTeam)
                    kvp.Value.TrackHeadToward(_ball.transform);
            }
        }

        private void StopGoalkeeperShotTracking(Team shootingTeam)
        {
            foreach (var kvp in _views)
            {
                var player = _state.GetPlayer(kvp.Key);
                if (player != null && player.IsGoalkeeper && player.Team != shootingTeam)
                    kvp.Value.StopHeadTracking();
            }
        }

        /// <summary>
        /// Takes the pending snapshot and clears it, so each shot's replay plays at most once;
        /// invalid snapshots are skipped.
        /// </summary>
        private IEnumerator PlayGoalReplay()
        {
            var shot = _pendingReplay;
            _pendingReplay = default;
            if (_replay == null || !shot.IsValid) yield break;
            yield return _replay.Play(shot, _views, _ball);
        }

        // Powtórka gola startuje dopiero wtedy, gdy piłka przestaje się animować.
        private IEnumerator CompleteGoalPresentation()
        {
            // Ball animation also covers the goal ball settling in the net, so the replay starts
            // only after that.
            yield return new WaitUntil(() => !_ball.IsAnimating);
            yield return PlayGoalReplay();
            // After the final stored clip only the lock is released and the scene is left as it is
            // for RunGoalReplays to exit.
            if (IsPlayingFinalStoredGoalClip())
            {
                _inputLocked = false;
                yield break;
            }
            ReleaseAllGoalReactions();
            // When the match is not over the ball leaves the net and views return to the state's
            // positions; after a match-ending goal the ball stays in the net.
            if (!_state.IsMatchOver)
            {
                _keepBallInGoal = false;
                SyncAllPositions();
                SyncBall();
                FocusAttentionAfterAction();
            }
            _inputLocked = false;
            EnterIdle();
        }

        /// <summary>
        /// True only in stored replay mode once the last clip has finished.
        /// </summary>
        private bool IsPlayingFinalStoredGoalClip() =>
            _goalReplay != null && _goalReplay.ClipFinished &&
                _goalReplay.CurrentClipNumber >= _goalReplay.ClipCount;

        /// <summary>
        /// Direct goals end at the board's in-goal target. Woodwork-assisted goals end 0.36 behind
        /// the line, pulled 65 % toward the goal's centre lane. Example: height 12 and target z 2
        /// give lerp(2, 6, 0.65) = 4.6.
        /// </summary>
        private Vector3 GoalBallPosition(Team scoringTeam, GridCoord target,
            bool upperCorner = false, ShotGoalKind goalKind = ShotGoalKind.Direct)
        {
            var position = _board.ShotTargetWorld(target, upperCorner, true);
            if (goalKind != ShotGoalKind.Direct)
            {
                float goalLineX = target.X == 0 ? 0f : _state.Config.Width;
                position.x = goalLineX + (target.X == 0 ? -1f : 1f) * 0.36f;
                position.z = Mathf.Lerp(position.z, _state.Config.Height * 0.5f, 0.65f);
            }
            return position;
        }

        private Vector3 GoalWoodworkImpact(GridCoord target, ShotGoalKind goalKind,
            bool upperCorner)
        {
            if (goalKind == ShotGoalKind.Crossbar)
                return _board.CrossbarWorld(target);
            if (goalKind == ShotGoalKind.Post)
            {
                // The post is picked by which half of the pitch the target lane is in; the impact
                // is just under the bar for upper-corner shots and at height 0.52 otherwise.
                int side = target.Y < _state.Config.Height / 2 ? -1 : 1;
                float height = upperCorner ? _board.CrossbarWorld(target).y -
                    0.18f : 0.52f;
                return _board.GoalPostWorld(target, side, height);
            }
            // Direct goals have no woodwork point and get the zero vector.
            return default;
        }

        private void CancelShot()
        {
            // The shooter is read before clearing anything so he can turn back toward the goal.
            int? shooterId = _state.SelectedPlayer?.Id;
            _shotTarget = null;
            _board.ClearPassTargets();
            _board.HideShotLine();
            if (shooterId.HasValue) FaceOpponentGoal(shooterId.Value);
            EnterSelecting();
        }

        // --- Odbiór ----------------------------------------------------

        private void OnTackleRequested()
        {
            // Tackle aiming is entered here directly: the forecast must name an adjacent opponent
            // with the ball, and the win chance adds clean wins and balls knocked loose.
            if (InputBlocked || _mode != Mode.Selecting) return;
            if (!_state.TryGetTackleForecast(out var forecast, out int victimId))
            {
                _hud.SetHint("Odbiór wymaga przeciwnika z piłką na sąsiednim polu.");
                return;
            }
            _mode = Mode.TackleAiming;
            _aimingEnteredFrame = Time.frameCount;
            var tackler = _state.SelectedPlayer;
            var victim = _state.GetPlayer(victimId);
            double winChance = forecast.CleanWin + forecast.BallLoose;
            var chanceColor = BoardView.TackleChanceColor((float)winChance);
            _hud.SetConfirm($"Odbiór ({winChance * 100.0:0}%)", chanceColor);
            _hud.ShowDuel(
                new GameHud.DuelSide(tackler, "Obrona", tackler.DefenseSkill),
                new GameHud.DuelSide(victim, "Kontrola", victim.BallControl),
                "Odbiór", (float)winChance, chanceColor);
            _hud.SetHint($"Czysty {forecast.CleanWin * 100.0:0}%" +
                $" • luźna {forecast.BallLoose * 100.0:0}%" +
                $" • {tackler.HeightCm}/{victim.HeightCm} cm. Potwierdź odbiór.");
        }

        /// <summary>
        /// The forecast is checked again at confirm time; if the tackle is no longer possible play
        /// returns to Selecting without dispatching.
        /// </summary>
        private void OnConfirmTackleRequested()
        {
            if (InputBlocked || _mode != Mode.TackleAiming) return;
            if (!_state.TryGetTackleForecast(out _, out _))
            {
                EnterSelecting();
                return;
            }
            Dispatch(MatchCommand.Tackle(_localTeam));
        }

        /// <summary>
        /// Shows a tackle already resolved in state: statistics, sound, held commentary, crowd, a
        /// scar mark on the board, and facing and contact animations for both players. A coroutine
        /// then waits for both tackle animations before unlocking input.
        /// </summary>
        private void PresentTackle(
            TackleAttempt attempt, CommandContext context)
        {
            var tackler = _state.GetPlayer(context.ActorId);
            var victim = _state.GetPlayer(attempt.TargetId);
            _statistics.RecordTackle(tackler, attempt);
            _audio.PlayTackle(_views[tackler.Id].transform.position);
            _board.HideMovementTrail();
            QueueMatchEvent(MatchCommentary.Tackle(tackler, victim, attempt), tackler.Team);
            _board.HideTackleTarget();
            _inputLocked = true;
            ClearActionAttention();
            PlayerView tacklerView = null, carrierView = null;
            bool tacklerWon = attempt.Outcome == TackleOutcome.CleanWin ||
                attempt.Outcome == TackleOutcome.BallLoose;
            ReactCrowdToTackle(attempt.Outcome, tackler, victim);
            // A won tackle from the side is shown as a sliding contact, and the head-shake emotes
            // are skipped for it.
            bool slidingContact = tacklerWon && attempt.Approach == TackleApproach.Side;
            if (_views.TryGetValue(tackler.Id, out tacklerView))
            {
                tacklerView.FaceWorldPoint(_board.GridToWorld(victim.Coord));
                _board.AddTackleScar(
                    tackler.Coord, victim.Coord, attempt.Approach, tacklerWon);
                tacklerView.PlayTackle(attempt.Outcome, attempt.Approach);
            }
            if (_views.TryGetValue(victim.Id, out carrierView))
            {
                carrierView.FaceWorldPoint(_board.GridToWorld(tackler.Coord));
                carrierView.PlayTackleContact(tacklerWon, slidingContact);
            }
            SyncBall();
            if (!slidingContact)
                PlayTackleEmotes(attempt.Outcome, tackler.Id, victim.Id);
            StartCoroutine(FinishTacklePresentation(tacklerView, carrierView, attempt.Outcome switch
            {
                TackleOutcome.CleanWin => "Czysty odbiór — piłka przejęta.",
                TackleOutcome.BallLoose => "Piłka wybita — jest luźna.",
                TackleOutcome.AttackerKeeps => "Przeciwnik utrzymał piłkę.",
                _ => "Nieudany odbiór — obrońca minięty."
            }));
        }

        /// <summary>
        /// Waits until neither view is still tackling (a missing view counts as done), then
        /// unlocks, flushes commentary, resumes play and sets the result hint.
        /// </summary>
        private IEnumerator FinishTacklePresentation(
            PlayerView tacklerView, PlayerView carrierView, string resultHint)
        {
            if (tacklerView != null || carrierView != null)
                yield return new WaitUntil(() =>
                    (tacklerView == null || !tacklerView.IsTackling) &&
                    (carrierView == null || !carrierView.IsTackling));
            _inputLocked = false;
            FlushMatchEvent();
            FocusAttentionAfterAction();
            ResumeAfterAction();
            _hud.SetHint(resultHint);
        }

        /// <summary>
        /// The carrier shakes his head after losing the ball, and the tackler after being beaten;
        /// other outcomes play no emote.
        /// </summary>
        private void PlayTackleEmotes(
            TackleOutcome outcome, int tacklerId, int carrierId)
        {
            if (outcome == TackleOutcome.CleanWin ||
                outcome == TackleOutcome.BallLoose)
            {
                if (_views.TryGetValue(carrierId, out var victimView))
                    victimView.PlayHeadShake();
            }
            else if (outcome == TackleOutcome.DefenderBeaten &&
                     _views.TryGetValue(tacklerId, out var tacklerView))
                tacklerView.PlayHeadShake();
        }

        /// <summary>
        /// Moves the aim through the current target list and re-runs the normal target choice, so
        /// gamepad cycling shows the same preview as a click.
        /// </summary>
        private void CycleTarget(int step)
        {
            if (InputBlocked || step == 0) return;

            if (_mode == Mode.PassAiming)
            {
                if (_passTargetOrder.Count == 0) return;
                _targetCycleIndex = NextCycleIndex(step, _passTargetOrder.Count);
                TryChoosePassTarget(_passTargetOrder[_targetCycleIndex]);
                return;
            }

            if (_mode == Mode.ShotAiming || _mode == Mode.LobAiming)
            {
                if (_goalTargetOrder.Count == 0) return;
                _targetCycleIndex = NextCycleIndex(step, _goalTargetOrder.Count);
                TryChooseShotTarget(_goalTargetOrder[_targetCycleIndex],
                    _mode == Mode.LobAiming);
            }
        }

        /// <summary>
        /// Without a valid current index the first step lands on the first or last entry. Otherwise
        /// the index wraps both ways. Example: index 0, step -1, count 5 gives ((-1 % 5) + 5) % 5 =
        /// 4.
        /// </summary>
        private int NextCycleIndex(int step, int count)
        {
            if (_targetCycleIndex < 0 || _targetCycleIndex >= count)
                return step > 0 ? 0 : count - 1;
            return ((_targetCycleIndex + step) % count + count) % count;
        }

        /// <summary>
        /// Orders legal receivers by angle against the passer's attacking direction (team A toward
        /// higher X), then by distance, then by id. Atan2 runs from -π to π, so the order sweeps
        /// from one side through straight ahead (0) to the other, with receivers directly behind at
        /// the ends.
        /// </summary>
        private void BuildPassTargetOrder()
        {
            _passTargetOrder.Clear();
            _targetCycleIndex = -1;
            var passer = _state.SelectedPlayer;
            if (passer == null) return;
            var targets = _state.GetLegalPassTargets();
            var keys = new List<(double Angle, double Distance, int Id)>(targets.Count);
            int forwardSign = passer.Team == Team.TeamA ? 1 : -1;
            foreach (var target in targets)
            {
                double forward = (target.Coord.X - passer.Coord.X) * forwardSign;
                double lateral = target.Coord.Y - passer.Coord.Y;
                keys.Add((Math.Atan2(lateral, forward),
                    _state.PassDistance(passer.Coord, target.Coord), target.Id));
            }
            keys.Sort((left, right) =>
            {
                int byAngle = left.Angle.CompareTo(right.Angle);
                if (byAngle != 0) return byAngle;
                int byDistance = left.Distance.CompareTo(right.Distance);
                return byDistance == 0 ? left.Id.CompareTo(right.Id) : byDistance;
            });
            foreach (var key in keys) _passTargetOrder.Add(key.Id);
        }

        /// <summary>
        /// Lists only goal cells with a valid shot or lob forecast, sorted by lane and then column,
        /// and starts the cycle at the middle entry.
        /// </summary>
        private void BuildGoalTargetOrder(bool lob)
        {
            _goalTargetOrder.Clear();
            _targetCycleIndex = -1;
            if (_state.SelectedPlayer == null) return;
            foreach (var cell in _state.GetGoalTargetCells(_state.SelectedPlayer.Team))
                if (lob
                    ? _state.TryGetLobForecast(cell, out _)
                    : _state.TryGetShotForecast(cell, out _))
                    _goalTargetOrder.Add(cell);
            _goalTargetOrder.Sort((left, right) =>
            {
                int byLane = left.Y.CompareTo(right.Y);
                return byLane == 0 ? left.X.CompareTo(right.X) : byLane;
            });
            if (_goalTargetOrder.Count > 0)
                _targetCycleIndex = _goalTargetOrder.Count / 2;
        }

        /// <summary>
        /// Picks the cell with the highest goal chance; chances within 1e-9 of each other count as
        /// equal, and then the cell nearest the middle of the listed lanes wins. Returns null when
        /// the list is empty.
        /// </summary>
        private GridCoord? BestShotTarget(bool lob)
        {
            if (_goalTargetOrder.Count == 0) return null;
            double center = (_goalTargetOrder[0].Y +
                             _goalTargetOrder[_goalTargetOrder.Count - 1].Y) * 0.5;
            GridCoord? best = null;
            double bestChance = double.NegativeInfinity;
            double bestOffset = double.PositiveInfinity;
            foreach (var target in _goalTargetOrder)
            {
                ShotForecast forecast;
                bool reachable = lob
                    ? _state.TryGetLobForecast(target, out forecast)
                    : _state.TryGetShotForecast(target, out forecast);
                if (!reachable) continue;
                double chance = forecast.Goal;
                double offset = Math.Abs(target.Y - center);
                if (chance > bestChance + 1e-9 || (Math.Abs(chance - bestChance) <= 1e-9 && offset < bestOffset))
                {
                    best = target;
                    bestChance = chance;
                    bestOffset = offset;
                }
            }
            return best;
        }

        private void OnEndActivationRequested()
        {
            // Ending an activation needs Selecting and a selected player; the processor decides
            // the rest.
            if (InputBlocked || _mode != Mode.Selecting || _state.SelectedPlayer == null) return;
            Dispatch(MatchCommand.EndActivation(_localTeam));
        }

        private void OnUndoMoveRequested() => UndoMove();

        private void PresentEndActivation(CommandContext context)
        {
            // The ended player may be gone from state, in which case no commentary is shown.
            var ended = _state.GetPlayer(context.ActorId);
            if (ended != null)
                ShowMatchEvent(MatchCommentary.EndTurn(ended, IsMarkingOpponent(ended),
                    context.ActorHadBall, PossessionFor(ended)), ended.Team);
            _board.ClearHighlights();
            _board.HideMovementTrail();
            _board.HideSelection();
            EnterIdle();
        }

        /// <summary>
        /// Ball possession as seen by the given player's team; no owner means a loose ball.
        /// </summary>
        private Possession PossessionFor(PlayerState player)
        {
            var owner = _state.BallOwner;
            if (owner == null) return Possession.Loose;
            return owner.Team == player.Team ? Possession.Own : Possession.Opponent;
        }

        /// <summary>
        /// Outfield players count as marking when any opponent is within one cell; goalkeepers
        /// never do.
        /// </summary>
        private bool IsMarkingOpponent(PlayerState player)
        {
            if (player == null || player.IsGoalkeeper) return false;
            foreach (var neighbour in _state.AdjacentPlayers(player.Coord,
                player.Team.Opponent(), 1))
                return true;
            return false; // żadnego sąsiada z drużyny przeciwnej
        }

        // Wynik meczu sieciowego wysyłany jest do statystyk tylko raz
        // i nie po meczu zakończonym skrótem testowym.
        private void SubmitNetworkMatchReport()
        {
            // The flag is set before sending, so a failed submission is not retried.
            if (_net == null || !_net.SubmitsMatchReport || _statsSubmitted || _debugMatchEnded) return;
            _statsSubmitted = true;
            // The host's nickname is reported as side A and the other peer's as side B.
            var nicknameA = _net.IsHost ? _net.LocalNickname : _net.OpponentNickname;
            var nicknameB = _net.IsHost ? _net.OpponentNickname : _net.LocalNickname;
            var report = StatsClient.BuildReport(_state, _statistics, nicknameA, nicknameB,
                MatchSelection.PlayerTeam, MatchSelection.ComputerTeam);
            StartCoroutine(StatsClient.Submit(report,
                () =>
                {
                    UnityEngine.Debug.Log("Wynik meczu wysłany do statystyk globalnych.");
                    SubmitGoalClips(report.matchId);
                },
                reason => UnityEngine.Debug.LogWarning("Nie wysłano statystyk: " + reason)));
        }

        // Wysyłka zapisanych powtórek bramek po wysłaniu wyniku.
        private void SubmitGoalClips(string matchId)
        {
            // Only the network link's recorder is uploaded, and nothing is sent when it holds no
            // clips.
            var recorder = _net?.Recorder;
            if (recorder == null || recorder.Clips.Count == 0) return;
            StartCoroutine(StatsClient.SubmitReplay(matchId, recorder.Serialize(),
                () => UnityEngine.Debug.Log($"Wysłano powtórki bramek: {recorder.Clips.Count}."),
                reason => UnityEngine.Debug.LogWarning("Nie wysłano powtórek: " + reason)));
        }

        /// <summary>
        /// Closes the log with whether the match ended, including round and score when it did not,
        /// tears down any network or relay session and loads the menu.
        /// </summary>
        private void OnBackToMenuRequested()
        {
            _log?.Close(_state != null && _state.IsMatchOver
                ? "powrót do menu po zakończonym meczu"
                : $"wyjście do menu — mecz niedokończony " +
                  $"(runda {_state?.RoundNumber}, wynik {_state?.ScoreA}:{_state?.ScoreB})");
            _log = null;
            NetworkSession.DestroyActive();
            TacticsFootball.Game.Relay.RelaySession.DestroyActive();
            SceneManager.LoadScene(MenuSceneName);
        }

        // --- Routing komend ---
        // W grze sieciowej komenda trafia do połączenia i czeka na odpowiedź,
        // lokalnie jest stosowana od razu.
        private void Dispatch(MatchCommand command)
        {
            if (_net != null)
            {
                // Command types the link cannot carry are refused here with an event line, before
                // anything waits on the network.
                if (!_net.Supports(command.Type))
                {
                    ShowMatchEvent("Ta akcja nie jest jeszcze dostępna w trybie relay.",
                        _localTeam);
                    return;
                }
                // Input stays blocked until a remote command, a rejection or a state replacement
                // clears this flag.
                _awaitingNet = true;
                _net.Submit(command);
                return;
            }
            // Context is captured before applying because presentation needs the pre-command
            // positions and ball ownership.
            var context = CommandContext.Capture(_state, command);
            var result = ApplyRecordedLocalCommand(command);
            if (!result.Accepted)
            {
                ShowRejectionHint(result.Rejection);
                return;
            }
            PresentCommand(command, result, context);
        }

        /// <summary>
        /// Wraps every locally applied command: the recorder sees the state before and, on success,
        /// after it, and the log records the command with its own pre-command context.
        /// </summary>
        private CommandResult ApplyRecordedLocalCommand(MatchCommand command)
        {
            var context = CommandContext.Capture(_state, command);
            _localGoalRecorder?.BeforeCommand(_state, command);
            var result = MatchCommandProcessor.Apply(_state, command);
            if (result.Accepted)
                _localGoalRecorder?.AfterCommand(_state, _statistics);
            _log?.Command(_state, command, result, context);
            return result;
        }

        /// <summary>
        /// Called after a shot's statistics are recorded, so both recorders see statistics that
        /// include it.
        /// </summary>
        private void FinalizeGoalRecording()
        {
            _localGoalRecorder?.AfterCommand(_state, _statistics);
            _net?.Recorder?.AfterCommand(_state, _statistics);
        }

        // Zapis zakończonego meczu lokalnego do historii wraz z powtórkami goli.
        private void SaveLocalMatchHistory()
        {
            // Saved once, only for a finished local live match not ended by the debug shortcut.
            if (_net != null || _goalReplay != null || _debugMatchEnded ||
                _localMatchSaved || !_state.IsMatchOver) return;
            _localMatchSaved = true;
            var playerTeam = MatchSelection.PlayerTeam;
            var computerTeam = MatchSelection.ComputerTeam;
            LocalMatchHistoryStore.Save(StatsClient.BuildReport(_state, _statistics,
                NationalTeams.Kit(playerTeam).Name,
                NationalTeams.Kit(computerTeam).Name,
                playerTeam, computerTeam), _localGoalRecorder);
        }

        /// <summary>
        /// Routes a command that has already been applied to its presentation; shots and lobs share
        /// one path, and types without a case show nothing.
        /// </summary>
        private void PresentCommand(MatchCommand command, CommandResult result,
            CommandContext context)
        {
            switch (command.Type)
            {
                case MatchCommandType.SelectPlayer:
                    PresentSelect(command);
                    break;
                case MatchCommandType.Deselect:
                    _board.ClearHighlights();
                    _board.HideSelection();
                    EnterIdle();
                    break;
                case MatchCommandType.Move:
                    PresentMove(context);
                    break;
                case MatchCommandType.Pass:
                    PresentPass(command, result.PassAttempt, context);
                    break;
                case MatchCommandType.Tackle:
                    PresentTackle(result.TackleAttempt, context);
                    break;
                case MatchCommandType.Shoot:
                    PresentShot(command, result.ShotAttempt, context);
                    break;
                case MatchCommandType.Lob:
                    PresentShot(command, result.ShotAttempt, context);
                    break;
                case MatchCommandType.EndActivation:
                    PresentEndActivation(context);
                    break;
                case MatchCommandType.UndoMove:
                    PresentUndoMove(context);
                    break;
            }
        }

        // Cofnięty ruch: zawodnik wraca na pole startu animacją. Ruch pozostaje
        // dostępny i może być wykonany od nowa w tej samej aktywacji.
        private void PresentUndoMove(CommandContext context)
        {
            // Without the player or his view there is nothing to animate, so play simply resumes.
            var player = _state.GetPlayer(context.ActorId);
            if (player == null || !_views.TryGetValue(context.ActorId, out var view))
            {
                ResumeAfterAction();
                return;
            }
            // The undone move must not show up as the shooter's run in a later replay.
            _lastMovedPlayerId = null;
            ShowMatchEvent($"Cofnięto ruch zawodnika {player.DisplayName}.", player.Team);
            _board.ClearHighlights();
            _board.HideMovementTrail();
            _board.HideSelection();
            _inputLocked = true;
            // The state already has the player back on his start cell; the view walks back to it.
            view.AnimateTo(_board.GridToWorld(player.Coord), MoveAnimDuration, () =>
            {
                _inputLocked = false;
                FocusAttentionAfterAction();
                ResumeAfterAction();
                _hud.SetHint("Ruch cofnięty — możesz wybrać nowe pole.");
            });
        }

        /// <summary>
        /// Focuses the camera on the chosen player. The issuer of the selection gets Selecting, and
        /// the other peer, or a stored replay, only spectates.
        /// </summary>
        private void PresentSelect(MatchCommand command)
        {
            _lastMovedPlayerId = null;
            _inspectedPlayerId = command.TargetPlayerId;
            _inspectionOverlayActive = false;
            if (_views.TryGetValue(command.TargetPlayerId, out var selectedView))
                _cameraController.FocusOn(selectedView.transform);
            if (_goalReplay != null) EnterSpectating();
            else if (_net == null || command.IssuerTeam == _localTeam) EnterSelecting();
            else EnterSpectating();
        }

        /// <summary>
        /// Uses Idle as the mode so no local action is possible, yet keeps the opponent's selection
        /// ring and clears every aiming marker.
        /// </summary>
        private void EnterSpectating()
        {
            _mode = Mode.Idle;
            _board.ClearHighlights();
            _board.ClearPassTargets();
            _board.HidePassLine();
            _board.HideShotLine();
            _board.HideTackleTarget();
            if (_state.SelectedPlayer != null)
                _board.ShowSelection(_state.SelectedPlayer.Coord);
            else
                _board.HideSelection();
            RefreshVisuals();
            _hud.SetNoSelection();
            _hud.SetHint("Ruch przeciwnika — obserwujesz jego akcję.");
        }

        private void OnNetworkCommandRejected(CommandRejection rejection)
        {
            // A rejection ends the network wait so the player can try again.
            _awaitingNet = false;
            ShowRejectionHint(rejection);
        }

        /// <summary>
        /// Maps each rejection reason to a player-facing hint, with a generic line for any other
        /// value.
        /// </summary>
        private void ShowRejectionHint(CommandRejection rejection)
        {
            _hud.SetHint(rejection switch
            {
                CommandRejection.MatchOver => "Mecz jest zakończony.",
                CommandRejection.NotYourTurn => "Ruch przeciwnika — poczekaj na swoją turę.",
                CommandRejection.NotYourPlayer => "To nie jest zawodnik twojej drużyny.",
                CommandRejection.NoSuchPlayer => "Nie ma takiego zawodnika.",
                CommandRejection.PlayerAlreadyActivated => "Ten zawodnik już wykonał swoją turę w tej rundzie.",
                CommandRejection.ActivationCommitted => "Najpierw zakończ turę obecnego zawodnika.",
                CommandRejection.NoSelection => "Najpierw zaznacz zawodnika.",
                CommandRejection.MoveAlreadyUsed => "W tej turze możesz wykonać tylko jeden ruch.",
                CommandRejection.NotEnoughActionPoints => "Brak punktów akcji.",
                CommandRejection.IllegalMove => "Nielegalne pole. Wybierz podświetlone pole.",
                CommandRejection.IllegalPass => "Podanie odrzucone.",
                CommandRejection.IllegalTackle => "Odbiór nie jest już możliwy.",
                CommandRejection.IllegalShot => "Strzał nie jest teraz możliwy.",
                CommandRejection.CannotUndoMove => "Nie ma ruchu, który można teraz cofnąć.",
                _ => "Akcja odrzucona."
            });
        }

        /// <summary>
        /// Losing the opponent halts input and remote command handling; reconnecting lifts the halt
        /// and the notice.
        /// </summary>
        private void OnOpponentConnectionChanged(bool connected)
        {
            if (!connected)
            {
                _netHalted = true;
                _hud.ShowDisconnectNotice(
                    "Drugi gracz rozłączył się.\nMecz został wstrzymany — możesz wrócić do menu.");
            }
            else
            {
                _netHalted = false;
                _hud.HideDisconnectNotice();
            }
        }

        /// <summary>
        /// Rebuilds every visual from a state replaced wholesale by the network: clears waits and
        /// markers, snaps views and ball, and picks the mode again.
        /// </summary>
        private void OnStateReplaced()
        {
            _awaitingNet = false;
            _board.ClearHighlights();
            _board.HideMovementTrail();
            _board.HideSelection();
            foreach (var view in _views.Values) view.SetSelected(false);
            SyncAllPositions();
            SyncBall();
            ResumeAfterAction();
            FocusAttentionAfterAction();
            RefreshVisuals();
        }

        /// <summary>
        /// A remaining selection resumes Selecting for its owner and spectating for the other
        /// network peer; with no selection the game goes Idle.
        /// </summary>
        private void ResumeAfterAction()
        {
            if (_state.SelectedPlayer != null)
            {
                if (_net == null || _state.SelectedPlayer.Team == _localTeam)
                    EnterSelecting();
                else
                    EnterSpectating();
            }
            else EnterIdle();
        }

        // --- Przejścia trybu --------------------------------------------

        private void EnterIdle()
        {
            _mode = Mode.Idle;
            _inspectionOverlayActive = false;
            _cameraController.ClearAim();
            _cameraController.ClearFocus();
            _board.ClearHighlights();
            _board.HideMovementTrail();
            _board.HideSelection();
            _board.ClearPassTargets();
            _board.HidePassLine();
            _board.HideShotLine();
            _board.HideTackleTarget();
            RefreshVisuals();
            _hud.SetNoSelection();

            if (_goalReplay != null) return; // Odtwarzanie powtórek: bez automatyki tury.

            if (_state.IsMatchOver)
            {
                // A finished match keeps input locked for good.
                _inputLocked = true;
                // A finished match is expected to have a winner here; .Value throws otherwise.
                var winner = _state.Winner.Value;
                string resultMessage = $"{_hud.TeamName(winner)} WYGRYWA!";
                // Career statistics are committed once, only for local matches not ended by the
                // debug shortcut.
                if (_net == null && !_debugMatchEnded && !_careerStatisticsSaved)
                {
                    _careerStatistics = CareerStatisticsStore.CommitMatch(_statistics,
                        MatchSelection.PlayerTeam, MatchSelection.ComputerTeam);
                    _careerStatisticsSaved = true;
                }
                SaveLocalMatchHistory();
                SubmitNetworkMatchReport();
                _hud.ShowPostMatchStatistics(_statistics, _careerStatistics, _state.ScoreA, _state.ScoreB,
                    winner, _state.RoundNumber);
                _hud.SetHint("Koniec meczu. Wybierz Menu, aby wrócić.");
                // EnterIdle can run several times after the final whistle; the whistle, final
                // event and log close happen once.
                if (!_matchResultShown)
                {
                    _audio.PlayFinalWhistle();
                    ShowMatchEvent($"Koniec spotkania! Sędzia po raz ostatni używa gwizdka — {resultMessage} " +
                        $"Wynik {_state.ScoreA}:{_state.ScoreB}.", winner);
                    _matchResultShown = true;
                    _log?.Close($"koniec meczu {_state.ScoreA}:{_state.ScoreB}, " +
                                $"wygrywa {winner}");
                    _log = null;
                }
                return;
            }

            AnnounceRoundChange();

            if (_net != null)
            {
                // In network play the local player is auto-selected only when he has exactly one
                // available player; otherwise only the turn hint is shown.
                if (IsMyTurn && TryAutoSelectOnlyAvailableNetworkPlayer()) return;
                _hud.SetHint(IsMyTurn
                    ? "Twój ruch — wybierz zawodnika."
                    : "Ruch przeciwnika — poczekaj na swoją turę.");
                return;
            }

            // Gdy został tylko jeden zawodnik do aktywacji, zostaje wybrany automatycznie.
            if (_state.ActiveTeam == Team.TeamA && TryAutoSelectOnlyAvailablePlayer())
                return;

            _hud.SetHint(NextActivationHint());
            // The running flag keeps repeated EnterIdle calls from starting the computer twice.
            if (_state.ActiveTeam == Team.TeamB && !_computerTurnRunning)
                StartCoroutine(ComputerTurnRoutine());
        }

        /// <summary>
        /// Announces each new round once with the team that starts it.
        /// </summary>
        private void AnnounceRoundChange()
        {
            if (_state.RoundNumber == _lastAnnouncedRound) return;
            _lastAnnouncedRound = _state.RoundNumber;
            ShowMatchEvent(
                $"— Runda {_state.RoundNumber} — rozpoczyna {_hud.TeamName(_state.ActiveTeam)}.",
                _state.ActiveTeam);
        }

        /// <summary>
        /// Counts only local-team players that can still be activated; one gives a Select sent
        /// through Dispatch, none or two or more give false.
        /// </summary>
        private bool TryAutoSelectOnlyAvailableNetworkPlayer()
        {
            PlayerState only = null;
            foreach (var player in _state.Players)
            {
                if (player.Team != _localTeam || !_state.CanActivate(player)) continue;
                if (only != null) return false;
                only = player;
            }
            if (only == null) return false;
            Dispatch(MatchCommand.Select(_localTeam, only.Id));
            return true;
        }

        /// <summary>
        /// Looks at every player that CanActivate, of either team, and returns false as soon as
        /// there are two. A single one is selected directly through ApplyRecordedLocalCommand,
        /// without PresentSelect, and the camera focuses on him.
        /// </summary>
        private bool TryAutoSelectOnlyAvailablePlayer()
        {
            PlayerState only = null;
            foreach (var player in _state.Players)
            {
                if (!_state.CanActivate(player)) continue;
                if (only != null) return false;
                only = player;
            }
            if (only == null) return false;
            if (!ApplyRecordedLocalCommand(MatchCommand.Select(_state.ActiveTeam, only.Id)).Accepted)
                return false;
            if (_views.TryGetValue(only.Id, out var view))
                _cameraController.FocusOn(view.transform);
            EnterSelecting();
            return true;
        }

        /// <summary>
        /// Plays one whole computer activation for team B, applying commands directly and waiting
        /// on its own animations instead of the Present… callbacks: choose a player, maybe move,
        /// then tackle, strike or pass, and end the activation. Input stays locked throughout.
        /// </summary>
        private IEnumerator ComputerTurnRoutine()
        {
            _computerTurnRunning = true;
            _inputLocked = true;
            _hud.SetHint("Komputer zastanawia się...");
            yield return new WaitForSeconds(0.45f);

            var player = ChooseComputerPlayer();
            // When no player can be chosen or selected, the activation is ended straight on the
            // state, so the turn still passes.
            if (player == null || !ApplyRecordedLocalCommand(MatchCommand.Select(Team.TeamB, player.Id)).Accepted)
            {
                ShowMatchEvent($"{_hud.TeamName(Team.TeamB)} zwalnia grę — nie znajduje drogi do przodu.", Team.TeamB);
                _log?.Note($"AI nie wybrało zawodnika — oddaje aktywację bez ruchu " +
                    $"(przed: tura {_state.ActiveTeam}, runda {_state.RoundNumber})");
                _state.EndActivation();
                _log?.Note($"po oddaniu aktywacji: tura {_state.ActiveTeam}, " +
                    $"runda {_state.RoundNumber}");
                _inputLocked = false;
                _computerTurnRunning = false;
                EnterIdle();
                yield break;
            }
            _lastMovedPlayerId = null;
            _cameraController.FocusOn(_views[player.Id].transform);
            RefreshVisuals();
            yield return new WaitForSeconds(0.35f);

            // A keeper without the ball stays put unless the AI decides he should chase a loose
            // ball.
            bool holdPosition = player.IsGoalkeeper && !_state.SelectedHasBall &&
                !ShouldComputerKeeperChaseLooseBall(player);
            if (!holdPosition && _state.CanMoveThisActivation && TryChooseComputerMove(out var target))
            {
                int movingId = _state.SelectedPlayer.Id;
                var moveFrom = player.Coord;
                var moveStart = _views[movingId].transform.position;
                bool wasUnderPressure = _state.IsUnderPressure(player);
                bool ownedBefore = _state.PlayerHasBall(movingId);
                // Pressure, ownership and start position are read before the move so commentary
                // and trail compare before and after.
                var moveResult = ApplyRecordedLocalCommand(MatchCommand.Move(Team.TeamB, target));
                if (moveResult.Accepted && moveResult.MoveResult == MoveResult.Success)
                {
                    _lastMovedPlayerId = movingId;
                    _lastMoveStart = moveStart;
                    _board.HideMovementTrail();
                    bool underPressure = wasUnderPressure || _state.IsUnderPressure(player);
                    bool gainedBall = !ownedBefore && _state.PlayerHasBall(movingId);
                    bool startedDribble = ownedBefore &&
                        IsDribblingPastGoalkeeper(player, moveFrom, target);
                    ShowMatchEvent(MatchCommentary.Move(player, moveFrom, target, ownedBefore,
                        underPressure, gainedBall, startedDribble,
                        PossessionFor(player), wasUnderPressure,
                        _state.BallOwner != null ? _state.BallOwner.Coord : _state.LooseBallCoord),
                        player.Team);
                    ClearActionAttention();
                    bool technicalDribble = ShouldPlayTechnicalDribble(
                        player, ownedBefore, moveFrom, target);
                    float animationDuration = technicalDribble
                        ? TechnicalDribbleAnimDuration : MoveAnimDuration;
                    _views[movingId].AnimateTo(_board.GridToWorld(target), animationDuration, null,
                        technicalDribble,
                        IsGoalkeeperSidestep(player, moveFrom, target),
                        moveFrom.ChebyshevDistanceTo(target));
                    // Goalkeeper follow-ups play only after the move tween finishes.
                    yield return new WaitUntil(() => !_views[movingId].IsAnimating);
                    if (gainedBall && player.IsGoalkeeper &&
                        _state.IsInOwnPenaltyArea(player.Team, target))
                    {
                        _views[movingId].PlayGoalkeeperGroundCatch(SyncBall, null);
                        yield return new WaitUntil(() => !_views[movingId].IsAnimating);
                    }
                    else if (ShouldGoalkeeperPlaceBall(
                                 player, ownedBefore, moveFrom, target))
                    {
                        var keeperView = _views[movingId];
                        float ballTracking = MoveAnimDuration - 0.12f;
                        _ball.AnimateGoalkeeperGroundPassSetup(keeperView,
                            ballTracking, null);
                        keeperView.PlayGoalkeeperPlaceBall(SyncBall, null);
                        yield return new WaitUntil(() =>
                            !keeperView.IsAnimating && !_ball.IsAnimating);
                    }
                    FocusAttentionAfterAction();
                    _board.ShowMovementTrail(moveFrom, target, player.Team);
                    RefreshVisuals();
                    yield return new WaitForSeconds(0.3f);
                }
            }
            else if (holdPosition) ShowMatchEvent(MatchCommentary.HoldPosition(player), player.Team);

            // A tackle is tried before any strike or pass, and only while a player is still
            // selected.
            if (_state.SelectedPlayer != null && ShouldComputerTackle())
            {
                _board.HideMovementTrail();
                var tackleAttempt = ApplyRecordedLocalCommand(MatchCommand.Tackle(Team.TeamB)).TackleAttempt;
                _statistics.RecordTackle(player, tackleAttempt);
                _audio.PlayTackle(_views[player.Id].transform.position);
                ClearActionAttention();
                var tackledPlayer = _state.GetPlayer(tackleAttempt.TargetId);
                QueueMatchEvent(MatchCommentary.Tackle(player, tackledPlayer, tackleAttempt), player.Team);
                PlayerView tacklerView = _views[player.Id];
                PlayerView carrierView = null;
                bool tacklerWon = tackleAttempt.Outcome == TackleOutcome.CleanWin ||
                    tackleAttempt.Outcome == TackleOutcome.BallLoose;
                ReactCrowdToTackle(tackleAttempt.Outcome, player, tackledPlayer);
                bool slidingContact = tacklerWon && tackleAttempt.Approach == TackleApproach.Side;
                if (tackledPlayer != null)
                {
                    tacklerView.FaceWorldPoint(_board.GridToWorld(tackledPlayer.Coord));
                    _board.AddTackleScar(player.Coord, tackledPlayer.Coord,
                        tackleAttempt.Approach, tacklerWon);
                    tacklerView.PlayTackle(tackleAttempt.Outcome, tackleAttempt.Approach);
                    if (_views.TryGetValue(tackledPlayer.Id, out carrierView))
                    {
                        carrierView.FaceWorldPoint(
                            _board.GridToWorld(player.Coord));
                        carrierView.PlayTackleContact(tacklerWon, slidingContact);
                    }
                }
                SyncBall();
                if (tackledPlayer != null && !slidingContact)
                    PlayTackleEmotes(tackleAttempt.Outcome, player.Id, tackledPlayer.Id);
                yield return new WaitUntil(() =>
                    !tacklerView.IsTackling && (carrierView == null || !carrierView.IsTackling));
                FlushMatchEvent();
                FocusAttentionAfterAction();
            }
            else if (_state.SelectedPlayer != null && _state.SelectedHasBall)
            {
                // A strike is tried before a pass; a player who does neither simply ends his
                // activation.
                if (TryChooseComputerStrike(out var shotTarget, out bool lobShot))
                {
                    _board.HideMovementTrail();
                    int shooterId = _state.SelectedPlayer.Id;
                    var strikeFrom = player.Coord;
                    var attempt = ApplyRecordedLocalCommand(lobShot
                        ? MatchCommand.Lob(Team.TeamB, shotTarget)
                        : MatchCommand.Shoot(Team.TeamB, shotTarget)).ShotAttempt;
                    double strikeDistance = _state.DistanceMeters(strikeFrom, shotTarget);
                    double strikeSpeedKmh = BallMetrics.ShotSpeedKmh(
                        player.ShootSkill, strikeDistance, lobShot,
                        BallMetrics.ShotSeed(
                            shooterId, strikeFrom, shotTarget,
                            _state.RoundNumber,
                            _state.ScoreA + _state.ScoreB));
                    _statistics.RecordShot(player, attempt, strikeDistance, strikeSpeedKmh);
                    FinalizeGoalRecording();
                    bool cornerFinish = !lobShot && _state.IsUpperCornerForwardShot(player, shotTarget);
                    var catchKind = GoalkeeperCatchForShot(player, shotTarget, attempt,
                        lobShot || cornerFinish, out var keeper, out var catchingKeeper);
                    bool keeperDives = catchKind == GoalkeeperCatchKind.None &&
                        attempt.Outcome != ShotOutcome.Deflected &&
                        GoalkeeperWillDiveForShot(player, shotTarget, attempt, out keeper, out _);
                    QueueMatchEvent(lobShot
                        ? MatchCommentary.Lob(player, strikeFrom, shotTarget, attempt, keeper, keeperDives,
                            strikeDistance, strikeSpeedKmh)
                        : MatchCommentary.Shot(player, strikeFrom, shotTarget, attempt, keeper,
                            keeperDives, true, strikeDistance, strikeSpeedKmh),
                            player.Team);
                    var visualShotTarget = lobShot
                        ? _board.LobTargetWorld(shotTarget, false)
                        : _board.ShotTargetWorld(shotTarget, cornerFinish, false);
                    float curveDirection = 0, curveAmount = 0;
                    if (!lobShot) GetShotCurve(player, shotTarget, out curveDirection, out curveAmount);
                    var shooterView = _views[shooterId];
                    var ballTarget = attempt.GoalScored
                        ? (lobShot ? _board.LobTargetWorld(shotTarget, true)
                            : GoalBallPosition(attempt.ScoringTeam, shotTarget, cornerFinish,
                                attempt.GoalKind))
                        : visualShotTarget;
                    if (attempt.GoalScored && !lobShot && attempt.GoalKind == ShotGoalKind.Direct)
                        EnsureGoalCurveEntersMouth(_ball.transform.position, ballTarget, shotTarget,
                            ref curveDirection, ref curveAmount);
                    var woodworkImpact = GoalWoodworkImpact(shotTarget, attempt.GoalKind,
                        cornerFinish);
                    LogShotPresentation(strikeFrom, shotTarget, attempt, keeper, catchKind, keeperDives,
                        visualShotTarget, ballTarget, curveDirection, curveAmount);
                    // The first flag turns true at kick contact and the second when the ball
                    // arrives, standing in for the OnShotAnimationComplete callback used by local
                    // shots.
                    bool shotAnimationStarted = false;
                    bool shotResolutionReached = false;
                    Action beginAiShotFlight = () =>
                    {
                        StartGoalkeeperShotTracking(player.Team);
                        float goalkeeperReactionDelay =
                            GoalkeeperReactionDelay(lobShot, player);
                        bool goalkeeperDives = false;
                        if (catchKind != GoalkeeperCatchKind.None)
                            PlayGoalkeeperStandingCatch(catchingKeeper, visualShotTarget,
                                catchKind == GoalkeeperCatchKind.High,
                                goalkeeperReactionDelay);
                        else goalkeeperDives = attempt.Outcome != ShotOutcome.Deflected &&
                            PlayGoalkeeperDiveForShot(
                                player, shotTarget, visualShotTarget,
                                attempt, goalkeeperReactionDelay);
                        CaptureReplayShot(shooterId, ballTarget, curveDirection, curveAmount,
                            lobShot, visualShotTarget, goalkeeperDives,
                            attempt.GoalKind, woodworkImpact);
                        FocusAttentionOnFlyingBall();
                        _cameraController.SetAimTarget(_ball.transform);
                        PlayShotBallFlight(player, shooterView, lobShot, shotTarget, attempt, visualShotTarget,
                            ballTarget, curveDirection, curveAmount, () => shotResolutionReached = true,
                            catchKind != GoalkeeperCatchKind.None ? catchingKeeper : null, strikeSpeedKmh);
                        shotAnimationStarted = true;
                    };
                    ClearActionAttention();
                    shooterView.TurnToFaceWorldPoint(visualShotTarget, ShotFacingTurnDuration, () =>
                    {
                        if (!lobShot && player.IsEliteShooter) shooterView.PlayEliteVolley(beginAiShotFlight);
                        else shooterView.PlayKick(beginAiShotFlight, 0.95f);
                    });
                    yield return new WaitUntil(() => shotAnimationStarted);
                    yield return new WaitUntil(() => shotResolutionReached);
                    _cameraController.ClearAim();
                    StopGoalkeeperShotTracking(player.Team);
                    FlushMatchEvent(attempt.GoalScored);
                    // Same goal handling as OnShotAnimationComplete and CompleteGoalPresentation,
                    // run inline so the coroutine waits for the celebration and replay.
                    if (attempt.GoalScored)
                    {
                        _keepBallInGoal = true;
                        _audio.PlayGoal(_ball.transform.position);
                        _hud.UpdateScore(_state);
                        _hud.FlashGoal(attempt.ScoringTeam);
                        _hud.SetHint("GOL! Piłka pozostaje w bramce!");
                        CelebrateGoal(shooterId, _pendingReplay.ReactionSeed);
                        yield return new WaitUntil(() => !_ball.IsAnimating);
                        yield return PlayGoalReplay();
                        ReleaseAllGoalReactions();
                        if (!_state.IsMatchOver)
                        {
                            _keepBallInGoal = false;
                            SyncAllPositions();
                            SyncBall();
                            FocusAttentionAfterAction();
                        }
                    }
                    else
                    {
                        _ball.CancelReplayCapture();
                        SyncAllPositions();
                        SyncBall();
                        FocusAttentionAfterAction();
                        ReactCrowdToShot(attempt.Outcome, player.Team, shooterId);
                        if (_views.TryGetValue(shooterId, out var shooterHeadView))
                            shooterHeadView.PlayHeadShake();
                    }
                }
                else if (TryChooseComputerPass(out int receiverId, out double chance))
                {
                    _board.HideMovementTrail();
                    int passerId = _state.SelectedPlayer.Id;
                    var passFrom = player.Coord;
                    var receiver = _state.GetPlayer(receiverId);
                    var receiverCoord = receiver.Coord;
                    var attempt = ApplyRecordedLocalCommand(MatchCommand.Pass(
                        Team.TeamB, receiverId)).PassAttempt;
                    _statistics.RecordPass(player, receiver, _state.PassDistance(passFrom, receiverCoord), attempt,
                        _state.DistanceMeters(passFrom, receiverCoord));
                    // The pass lands where the state put the ball: the new owner's cell or the
                    // loose cell.
                    var destination = _state.BallOwnerId.HasValue ? _state.BallOwner.Coord : _state.LooseBallCoord.Value;
                    bool passLob = _state.PassDistance(passFrom, receiverCoord) > 4.0;
                    var passInterceptor = (attempt.InterceptorId >= 0) ? _state.GetPlayer(attempt.InterceptorId) : null;
                    bool passGoalkeeperPunt = player.IsGoalkeeper &&
                        _state.IsInOwnPenaltyArea(player.Team, passFrom) &&
                        _state.PassDistance(passFrom, receiverCoord) >= 4.0;
                    bool goalkeeperGroundPass = player.IsGoalkeeper &&
                        _state.PassDistance(passFrom, receiverCoord) < 4.0;
                    bool passHeadBounce = IsHeadBounceMiss(
                        passGoalkeeperPunt, attempt, receiverCoord, destination);
                    QueueMatchEvent(MatchCommentary.Pass(player, receiver, passFrom, receiverCoord,
                        attempt.Outcome, chance, passInterceptor, passGoalkeeperPunt, passHeadBounce),
                        player.Team);
                    var passerView = _views[passerId];
                    passerView.FaceWorldPoint(_board.GridToWorld(receiverCoord));
                    FocusAttentionOnFlyingBall();
                    _cameraController.SetAimTarget(_ball.transform);
                    var aiFlight = GetPassFlightStyle(player, passFrom,
                        destination, passLob);
                    float passDuration = aiFlight.Duration;
                    ApplyPassSpin(player, destination, passLob);
                    bool passAnimationStarted = false;
                    if (goalkeeperGroundPass)
                    {
                        passerView.PlayGoalkeeperGroundPass(null);
                        _ball.AnimateGoalkeeperGroundPassSetup(passerView, 0.19f, () =>
                        {
                            _audio.PlayKick(_ball.transform.position, false);
                            _ball.AnimatePassTo(_board.GridToWorld(destination), passDuration, false, null,
                                aiFlight.CurveDirection, aiFlight.CurveAmount);
                            passAnimationStarted = true;
                        });
                    }
                    else if (passGoalkeeperPunt)
                    {
                        passerView.PlayGoalkeeperPunt();
                        _ball.AnimateGoalkeeperPuntDrop(passerView, () =>
                        {
                            _audio.PlayKick(_ball.transform.position, passLob);
                            if (passHeadBounce) PlayHeadBounceFlight(receiverId,
                                destination, passDuration,
                                () => passAnimationStarted = true);
                            else _ball.AnimatePassTo(_board.GridToWorld(destination), passDuration, passLob, null,
                                aiFlight.CurveDirection, aiFlight.CurveAmount,
                                aiFlight.ArcScale);
                            passAnimationStarted = true;
                        });
                    }
                    else passerView.PlayKick(() =>
                    {
                        _audio.PlayKick(_ball.transform.position, passLob);
                        _ball.AnimatePassTo(_board.GridToWorld(destination), passDuration, passLob, null,
                            aiFlight.CurveDirection, aiFlight.CurveAmount, aiFlight.ArcScale);
                        passAnimationStarted = true;
                    }, 0.88f);
                    // Waits for the kick or punt to launch the ball and then for its flight to
                    // end.
                    yield return new WaitUntil(() => passAnimationStarted);
                    yield return new WaitUntil(() => !_ball.IsAnimating);
                    _cameraController.ClearAim();
                    FlushMatchEvent();
                    SyncBall();
                    FocusAttentionAfterAction();
                    ReactCrowdToPass(attempt.Outcome, player.Team, passerId);
                    if (attempt.Outcome != PassOutcome.Completed && !passHeadBounce &&
                        _views.TryGetValue(passerId, out var passerHeadView))
                        passerHeadView.PlayHeadShake();
                }
            }

            // The activation ends here if the player is still selected; commentary uses his
            // marking and possession read before ending.
            if (_state.SelectedPlayer != null)
            {
                var ended = _state.SelectedPlayer;
                bool markingOpponent = IsMarkingOpponent(ended);
                bool ownedBall = _state.PlayerHasBall(ended.Id);
                var possession = PossessionFor(ended);
                ApplyRecordedLocalCommand(MatchCommand.EndActivation(Team.TeamB));
                ShowMatchEvent(MatchCommentary.EndTurn(ended, markingOpponent, ownedBall, possession),
                    ended.Team);
            }
            _inputLocked = false;
            _computerTurnRunning = false;
            FocusAttentionAfterAction();
            EnterIdle();
        }

        /// <summary>
        /// These wrappers pass this match's state, team B and the stored style and difficulty to
        /// ComputerAi.
        /// </summary>
        private PlayerState ChooseComputerPlayer() =>
            ComputerAi.ChoosePlayer(_state, Team.TeamB, _computerDifficulty);

        private bool TryChooseComputerMove(out GridCoord target) =>
            ComputerAi.TryChooseMove(_state, _computerStyle, _computerDifficulty, out target);

        private bool ShouldComputerKeeperChaseLooseBall(PlayerState keeper) =>
            ComputerAi.ShouldKeeperChaseLooseBall(_state, keeper);

        private bool TryChooseComputerStrike(out GridCoord target, out bool lob) =>
            ComputerAi.TryChooseStrike(_state, _computerStyle, _computerDifficulty, out target, out lob);
        private bool ShouldComputerTackle() =>
            ComputerAi.ShouldAttemptTackle(_state, _computerStyle);

        private bool TryChooseComputerPass(out int receiverId, out double chance) =>
            ComputerAi.TryChoosePassTarget(_state, _computerStyle, _computerDifficulty, out receiverId, out chance);

        /// <summary>
        /// Redraws Selecting for the selected player, who must exist because his cell is read
        /// directly. Reachable cells are drawn only while he may still move. Action buttons come
        /// from the current forecasts, and an available tackle replaces the hint with its chances.
        /// </summary>
        private void EnterSelecting()
        {
            _mode = Mode.Selecting;
            _inspectionOverlayActive = false;
            _cameraController.ClearAim();
            _board.ClearPassTargets();
            _board.HidePassLine();
            _board.HideTackleTarget();
            bool canMove = _state.CanMoveThisActivation;
            if (canMove)
                _board.ShowReachable(_state.GetReachableCellsForSelected().Keys, _state.LooseBallCoord,
                    _state.GetReachableTackleSetupChances());
            else
                _board.ClearHighlights();
            _board.ShowSelection(_state.SelectedPlayer.Coord);
            RefreshVisuals();

            // Passing needs enough action points; the actual targets are checked when pass aiming
            // opens.
            bool canPass = _state.ActionPointsRemaining >= _state.Config.PassActionCost;
            bool canTackle = _state.CanTackle();
            bool canShoot = _state.TryGetShotForecast(out _);
            bool canLob = _state.TryGetLobForecast(out var lobForecast);
            _hud.SetSelecting(_state.SelectedHasBall, canPass, canTackle, canTackle, canShoot, canLob,
                _state.SelectedPlayer.IsGoalkeeper, _state.CanUndoMove);
            _hud.SetLobChance(canLob ? lobForecast.Goal : (double?)null);
            string selectionHint = BuildSelectingHint(canMove, _state.SelectedHasBall);
            if (_state.TryGetTackleForecast(out var forecast, out int victimId))
            {
                double winChance = forecast.CleanWin + forecast.BallLoose;
                _hud.SetTackleChance(winChance);
                var victim = _state.GetPlayer(victimId);
                _board.ShowTackleTarget(victim.Coord, (float)winChance);
                selectionHint = $"Odbiór {winChance * 100.0:0}% • czysty {forecast.CleanWin * 100.0:0}%" +
                    $" • luźna {forecast.BallLoose * 100.0:0}%" +
                    $" • {_state.SelectedPlayer.HeightCm}/{victim.HeightCm} cm";
            }
            else
                _hud.SetTackleChance(null);
            _hud.SetHint(selectionHint);
        }

        /// <summary>
        /// Picks one of four hints from whether a move is still allowed and whether the player has
        /// the ball.
        /// </summary>
        private static string BuildSelectingHint(bool canMove, bool hasBall)
        {
            if (canMove && hasBall)
                return "Ruch na podświetlone pole, albo „Podanie”, albo zakończ turę.";
            if (canMove)
                return "Ruch na podświetlone pole, albo zakończ turę.";
            if (hasBall)
                return "Ruch już wykonany — możesz jeszcze podać albo zakończyć turę.";
            return "Ruch już wykonany — zakończ turę.";
        }

        /// <summary>
        /// Opens pass aiming with no receiver chosen: builds the cycle order, highlights every
        /// legal receiver and disables confirm until one is picked. In top-down view the camera
        /// aims at the receiver farthest away.
        /// </summary>
        private void EnterPassAiming()
        {
            _mode = Mode.PassAiming;
            _aimingEnteredFrame = Time.frameCount;
            _cameraController.ClearAim();
            _passTargetId = null;
            BuildPassTargetOrder();
            _board.ClearHighlights();
            _board.HideSelection();
            _board.HidePassLine();

            var legalTargets = _state.GetLegalPassTargets();
            var targetCells = new List<GridCoord>(legalTargets.Count);
            foreach (var t in legalTargets) targetCells.Add(t.Coord);
            if (_cameraController.CurrentView == CameraView.TopDown)
            {
                PlayerState focusTarget = null;
                double farthestDistance = -1.0;
                var selectedPasser = _state.SelectedPlayer;
                foreach (var receiver in legalTargets)
                {
                    double distance = _state.PassDistance(selectedPasser.Coord, receiver.Coord);
                    if (distance <= farthestDistance) continue;
                    farthestDistance = distance;
                    focusTarget = receiver;
                }
                if (focusTarget != null && _views.TryGetValue(focusTarget.Id, out var focusTargetView))
                    _cameraController.SetAimTarget(focusTargetView.transform);
            }
            _board.ShowPassTargets(targetCells);
            RefreshVisuals();
            _hud.SetConfirm(_state.SelectedPlayer.IsGoalkeeper ? "Wykop" : "Podaj");
            _hud.SetConfirmInteractable(false);
            _hud.SetHint("Kliknij podświetlonego odbiorcę, aby wycelować podanie.");
        }

        /// <summary>
        /// Opens shot aiming, lights every goal cell with its chance, and previews the best target
        /// at once. The goal's middle entry is read directly, so at least one goal cell is
        /// expected. With no reachable cell the camera aims at the middle of the goal and confirm
        /// stays disabled.
        /// </summary>
        private void EnterShotAiming()
        {
            _mode = Mode.ShotAiming;
            _aimingEnteredFrame = Time.frameCount;
            ClearActionAttention();
            _cameraController.ClearAim();
            _shotTarget = null;
            BuildGoalTargetOrder(false);
            _board.ClearHighlights();
            _board.HideSelection();
            _board.HidePassLine();
            var goalTargets = _state.GetGoalTargetCells(_state.SelectedPlayer.Team);
            var goalCenter = goalTargets[goalTargets.Count / 2];
            ShowGoalAimTargets(goalTargets, false);
            RefreshVisuals();
            var autoTarget = BestShotTarget(false);
            if (autoTarget.HasValue)
                TryChooseShotTarget(autoTarget.Value, false);
            else
            {
                _cameraController.SetAimPoint(_board.ShotTargetWorld(goalCenter, false, false));
                _hud.SetConfirm("Strzel");
                _hud.SetConfirmInteractable(false);
                _hud.SetHint("Wybierz podświetlone pole na linii bramkowej.");
            }
        }

        /// <summary>
        /// Recomputes the best chance each time; the last argument is true in every view except
        /// third-person, and the current selection is redrawn.
        /// </summary>
        private void ShowGoalAimTargets(IReadOnlyList<GridCoord> goalTargets, bool lob)
        {
            var goalChances = GoalChancesFor(goalTargets, lob);
            _goalAimBest = 0.0;
            foreach (var chance in goalChances.Values) _goalAimBest = Math.Max(_goalAimBest, chance);
            _board.ShowShotTargets(goalTargets, goalChances, _hud.CameraView != CameraView.ThirdPerson);
            _board.SetShotTargetSelection(_shotTarget);
        }

        /// <summary>
        /// Switching views during shot or lob aiming redraws the goal cells for the new view.
        /// </summary>
        private void OnCameraViewChanged(CameraView view)
        {
            if (_mode != Mode.ShotAiming && _mode != Mode.LobAiming) return;
            if (_state.SelectedPlayer == null) return;
            ShowGoalAimTargets(_state.GetGoalTargetCells(_state.SelectedPlayer.Team),
                _mode == Mode.LobAiming);
        }

        /// <summary>
        /// Cells without a forecast are left out of the map.
        /// </summary>
        private Dictionary<GridCoord, double> GoalChancesFor(
            IReadOnlyList<GridCoord> goalTargets, bool lob)
        {
            var chances = new Dictionary<GridCoord, double>(goalTargets.Count);
            foreach (var target in goalTargets)
            {
                ShotForecast forecast;
                bool reachable = lob
                    ? _state.TryGetLobForecast(target, out forecast)
                    : _state.TryGetShotForecast(target, out forecast);
                if (!reachable) continue;
                chances[target] = forecast.Goal;
            }
            return chances;
        }

        /// <summary>
        /// Same flow as EnterShotAiming, but with lob forecasts and lob target points.
        /// </summary>
        private void EnterLobAiming()
        {
            _mode = Mode.LobAiming;
            _aimingEnteredFrame = Time.frameCount;
            ClearActionAttention();
            _cameraController.ClearAim();
            _shotTarget = null;
            BuildGoalTargetOrder(true);
            _board.ClearHighlights();
            _board.HideSelection();
            _board.HidePassLine();
            var goalTargets = _state.GetGoalTargetCells(_state.SelectedPlayer.Team);
            var goalCenter = goalTargets[goalTargets.Count / 2];
            ShowGoalAimTargets(goalTargets, true);
            RefreshVisuals();
            var autoTarget = BestShotTarget(true);
            if (autoTarget.HasValue)
                TryChooseShotTarget(autoTarget.Value, true);
            else
            {
                _cameraController.SetAimPoint(_board.LobTargetWorld(goalCenter, false));
                _hud.SetConfirm("Lobuj");
                _hud.SetConfirmInteractable(false);
                _hud.SetHint("Wybierz miejsce, w którym lob ma opaść na linii bramkowej.");
            }
        }

        /// <summary>
        /// Refreshes every view's dimmed, selected, goal-line, defending and activatable flags from
        /// state, then places the ball and refreshes the HUD. A player is activatable only in Idle
        /// or Selecting, before any action points are spent, when not selected, when CanActivate
        /// allows it, and in network play only on the local team.
        /// </summary>
        private void RefreshVisuals()
        {
            UpdateTeamFocus();
            bool roundActionSpent = _state.HasSpentActionPoints;
            foreach (var kvp in _views)
            {
                var p = _state.GetPlayer(kvp.Key);
                bool isSelected = _state.SelectedPlayerId.HasValue && _state.SelectedPlayerId.Value == kvp.Key;
                kvp.Value.SetActivatedDim(p.HasActivated);
                kvp.Value.SetSelected(isSelected);
                kvp.Value.SetGuardingGoalLine(p.IsGoalkeeper && _state.IsOnOwnGoalLine(p) && !_state.PlayerHasBall(p.Id));
                kvp.Value.SetGoalkeeperDefending(p.IsGoalkeeper && IsOpposingBallCarrierOnGoalkeeperHalf(p));
                bool canPickAnother = _mode == Mode.Idle || _mode == Mode.Selecting;
                kvp.Value.SetActivatable(canPickAnother && !roundActionSpent && !isSelected && _state.CanActivate(p) &&
                    (_net == null || p.Team == _localTeam));
            }
            SyncBall();
            // The HUD shows the previewed player only while the preview is open.
            var inspected = _inspectionOverlayActive && _inspectedPlayerId.HasValue
                ? _state.GetPlayer(_inspectedPlayerId.Value) : null;
            _hud.Refresh(_state, inspected);
            if (_net != null) _hud.SetMultiplayerTurn(IsMyTurn);
        }

        /// <summary>
        /// True when an opponent carries the ball in this keeper's half. Example: width 15 gives a
        /// halfway column of 7, so team A's half is X below 7 and team B's is X of 7 or more.
        /// </summary>
        private bool IsOpposingBallCarrierOnGoalkeeperHalf(PlayerState goalkeeper)
        {
            if (goalkeeper == null || !goalkeeper.IsGoalkeeper) return false;
            var owner = _state.BallOwner;
            if (owner == null || owner.Team == goalkeeper.Team) return false;
            int halfwayX = _state.Config.Width / 2;
            return goalkeeper.Team == Team.TeamA ? owner.Coord.X < halfwayX : owner.Coord.X >= halfwayX;
        }

        /// <summary>
        /// With no selection on the local turn, the camera team focus is the centre of the bounding
        /// box of all activatable players' views; a selection, the other side's turn or no
        /// candidates clear it.
        /// </summary>
        private void UpdateTeamFocus()
        {
            if (_state.SelectedPlayerId.HasValue || !IsMyTurn)
            {
                _cameraController.SetTeamFocus(null);
                return;
            }

            Vector3 min = Vector3.positiveInfinity;
            Vector3 max = Vector3.negativeInfinity;
            int count = 0;
            foreach (var player in _state.Players)
            {
                if (!_state.CanActivate(player) || !_views.TryGetValue(player.Id, out var view)) continue;
                Vector3 position = view.transform.position;
                min = Vector3.Min(min, position);
                max = Vector3.Max(max, position);
                count++;
            }
            _cameraController.SetTeamFocus(count > 0 ? (min + max) * 0.5f : (Vector3?)null);
        }
        /// <summary>
        /// Camera possession and juggling targets are updated every call, even mid-flight. Ball
        /// placement is skipped while the ball animates or sits in the goal. An outfield owner
        /// whose average of pass and shot skill exceeds 0.8 juggles (0.9 and 0.75 average 0.825);
        /// otherwise he may control it under the sole, and a keeper may hold it.
        /// </summary>
        private void SyncBall()
        {
            Transform possessionTarget = null;
            bool creativePossession = false;
            if (_state.BallOwnerId.HasValue &&
                _views.TryGetValue(_state.BallOwnerId.Value, out PlayerView ownerView))
            {
                possessionTarget = ownerView.transform;
                var owner = _state.BallOwner;
                creativePossession = !owner.IsGoalkeeper &&
                    (owner.PassSkill + owner.ShootSkill) / 2.0 > 0.8;
            }
            _cameraController.SetPossessionTarget(possessionTarget);
            _cameraController.SetJugglingTarget(creativePossession &&
                !_ball.IsAnimating ? possessionTarget : null);
            if (_keepBallInGoal || _ball.IsAnimating) return;
            if (_state.BallOwnerId.HasValue)
            {
                var owner = _state.BallOwner;
                bool isJuggling = creativePossession;
                bool isControlling = !isJuggling && owner.UsesSoleBallControl;
                bool heldByGoalkeeper = _state.GoalkeeperHoldsBall(owner);
                _ball.FollowOwner(_views[owner.Id], isJuggling, heldByGoalkeeper, isControlling);
                foreach (var kvp in _views)
                {
                    kvp.Value.SetJuggling(isJuggling && kvp.Key == owner.Id);
                    kvp.Value.SetHoldingBall(heldByGoalkeeper && kvp.Key == owner.Id);
                    kvp.Value.SetControllingBallUnderFoot(isControlling && kvp.Key == owner.Id);
                }
            }
            else if (_state.LooseBallCoord.HasValue)
            {
                // A loose ball is placed on its cell and every view drops its ball-handling pose.
                _ball.PlaceAt(_board.GridToWorld(_state.LooseBallCoord.Value));
                foreach (var kvp in _views)
                {
                    kvp.Value.SetJuggling(false);
                    kvp.Value.SetHoldingBall(false);
                    kvp.Value.SetControllingBallUnderFoot(false);
                }
            }
        }

        /// <summary>
        /// Snaps each view straight to its state cell without animation; every view is expected to
        /// have a player in state.
        /// </summary>
        private void SyncAllPositions()
        {
            foreach (var kvp in _views)
            {
                var p = _state.GetPlayer(kvp.Key);
                kvp.Value.SetWorldPosition(_board.GridToWorld(p.Coord));
            }
        }

        private string NextActivationHint() =>
            $"{_hud.TeamName(_state.ActiveTeam)}: kliknij zawodnika, aby go aktywować.";

        /// <summary>
        /// How a keeper ends a caught shot without diving: not at all, with his body on his own
        /// cell, or with a high catch.
        /// </summary>
        private enum GoalkeeperCatchKind
        {
            None,
            Body,
            High
        }

        /// <summary>
        /// Local input modes; Idle is also used while spectating the opponent or after the match.
        /// </summary>
        private enum Mode
        {
            Idle,
            Selecting,
            PassAiming,
            ShotAiming,
            LobAiming,
            TackleAiming
        }
    }
}
