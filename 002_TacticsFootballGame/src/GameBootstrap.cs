/*
 * Builds the match scene on entry by choosing one start path: goal replay, relay session, direct
 * network host, direct network guest, or local play. Each path produces a MatchState and passes it
 * to BuildMatch. BuildMatch runs once, guarded by _matchBuilt, and starts a coroutine that
 * assembles camera, lights, board, stadium, ball, players, audio and HUD over several frames
 * behind a loading screen. Guests and relay peers first show a waiting overlay and subscribe to
 * session events; the first usable state triggers the build. Losing the session while waiting
 * destroys it and loads MainMenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;
using TacticsFootball.Game.Relay;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Sets up the match when the Game scene is entered.
    /// The normal flow starts from Main Menu, where the player chooses teams.
    /// The inspector fields below are only used when the Game scene is opened directly.
    /// </summary>
    public sealed class GameBootstrap : MonoBehaviour
    {
        [Header("Local Match Preview")]
        [Tooltip("Use the match settings below when the Game scene is started directly. Leave disabled for the normal Main Menu flow.")]
        [SerializeField] private bool _useInspectorMatchSettings = false;
        /// <summary>
        /// These three picks are read only when _useInspectorMatchSettings is on, and they are then
        /// copied into MatchSelection.
        /// </summary>
        [SerializeField] private NationalTeam _inspectorPlayerTeam = NationalTeam.Norway;
        [SerializeField] private NationalTeam _inspectorComputerTeam = NationalTeam.Argentina;
        [SerializeField][Range(1, 9)] private int _inspectorWinningScore = 3;
        /// <summary>
        /// The fixed seed is honoured only in inspector mode; the menu flow always passes a null
        /// seed.
        /// </summary>
        [SerializeField] private bool _useFixedSeed = false;
        [SerializeField] private int _fixedSeed = 12345;
        [Header("Board")]
        [SerializeField] private int _boardWidth = 18;
        [SerializeField] private int _boardHeight = 12;
        [Header("Movement")]
        [SerializeField] private int _straightStepCost = 10;
        [SerializeField] private int _diagonalStepCost = 14;
        [SerializeField] private int _moveBudget = 40;

        // Held while an online session waits for the second player to finish loading.
        private GameObject _waitingOverlay;
        /// <summary>
        /// This camera exists only when the overlay found no camera tagged MainCamera, and it is
        /// destroyed together with the overlay.
        /// </summary>
        private GameObject _waitingCamera;
        /// <summary>
        /// Set by BuildMatch before any frame-spanning work, so later snapshots, states or calls
        /// cannot start a second build.
        /// </summary>
        private bool _matchBuilt;
        // The session may announce several snapshots before the initial load
        // completes; the guest builds the match from the first one only.
        private bool _guestBuildPending;
        /// <summary>
        /// Set in PrepareRelayMatch and cleared when the relay is lost. BuildRelayMatch checks it
        /// after its frame yield and gives up if it is null.
        /// </summary>
        private RelayMatchLink _relayLink;

        /// <summary>
        /// The checks run in a fixed order, so an active replay wins over any session and a relay
        /// session wins over a direct network session.
        /// </summary>
        private void Start()
        {
            if (GoalReplaySession.IsActive)
            {
                BuildReplayMatch();
                return;
            }

            RelaySession relay = RelaySession.Active;
            if (relay != null)
            {
                PrepareRelayMatch(relay);
                return;
            }

            NetworkSession session = NetworkSession.Active;
            if (session == null)
            {
                BuildLocalMatch();
                return;
            }

            if (session.IsHost)
            {
                BuildHostMatch(session);
                return;
            }

            PrepareGuestMatch(session);
        }

        private BoardConfig CreateConfig()
        {
            // The arguments after the move budget are fixed here rather than exposed in the
            // inspector.
            return new BoardConfig(
                _boardWidth,
                _boardHeight,
                _straightStepCost,
                _diagonalStepCost,
                _moveBudget,
                2,
                1,
                1,
                12.0,
                0.95,
                0.4,
                0.05,
                0.98);
        }

        private void BuildLocalMatch()
        {
            NationalTeam playerTeam;
            NationalTeam computerTeam;
            int winningScore;
            int? seed;

            // Inspector mode writes its picks back into MatchSelection so that later readers see
            // the same teams and goal limit.
            if (_useInspectorMatchSettings)
            {
                playerTeam = _inspectorPlayerTeam;
                computerTeam = _inspectorComputerTeam;
                winningScore = _inspectorWinningScore;
                seed = _useFixedSeed ? _fixedSeed : (int?)null;
                MatchSelection.PlayerTeam = playerTeam;
                MatchSelection.ComputerTeam = computerTeam;
                MatchSelection.GoalLimit = winningScore;
            }
            else
            {
                playerTeam = MatchSelection.PlayerTeam;
                computerTeam = MatchSelection.ComputerTeam;
                // The menu flow uses a goal limit of 3 here and does not read
                // MatchSelection.GoalLimit.
                winningScore = 3;
                seed = null;
            }

            // The default match is created first, then each side's nation definition is applied:
            // the player as TeamA, the computer as TeamB.
            MatchState state = MatchFactory.CreateDefaultMatch(CreateConfig(), seed, winningScore);
            NationalTeams.ApplyDefinition(state, Team.TeamA, playerTeam);
            NationalTeams.ApplyDefinition(state, Team.TeamB, computerTeam);
            BuildMatch(state, playerTeam, computerTeam, null);
        }

        private void BuildReplayMatch()
        {
            // A replay uses no seed and a limit of 3. Its GoalClipPlayer is built over the same
            // state, and no match link is passed.
            MatchState state = MatchFactory.CreateDefaultMatch(CreateConfig(), null, 3);
            NationalTeam hostNation = GoalReplaySession.HostTeam;
            NationalTeam guestNation = GoalReplaySession.GuestTeam;
            NationalTeams.ApplyDefinition(state, Team.TeamA, hostNation);
            NationalTeams.ApplyDefinition(state, Team.TeamB, guestNation);
            GoalClipPlayer replay = new GoalClipPlayer(state, GoalReplaySession.Clips);
            BuildMatch(state, hostNation, guestNation, null, replay);
        }

        private void BuildHostMatch(NetworkSession session)
        {
            // The seed is chosen once and replayed everywhere, so every peer
            // rolls the identical sequence of shooting and goalkeeper dice.
            int seed = Environment.TickCount;
            MatchState state = MatchFactory.CreateDefaultMatch(CreateConfig(), seed, MatchSelection.GoalLimit);

            NationalTeam hostNation = MatchSelection.PlayerTeam;
            NationalTeam guestNation = MatchSelection.ComputerTeam;
            NationalTeams.ApplyDefinition(state, Team.TeamA, hostNation);
            NationalTeams.ApplyDefinition(state, Team.TeamB, guestNation);

            // The snapshot is taken after the team definitions are applied and before BuildMatch.
            // Nations travel as int kit ids, which the guest casts back.
            MatchSnapshot snapshot = MatchSnapshot.Capture(state, (int)hostNation, (int)guestNation,
                PlayerProfile.Nickname, session.GuestNickname);
            BuildMatch(state, hostNation, guestNation, new NetworkMatchLink(session, state));

            // The guest may already be waiting when the host finishes early.
            if (session.GuestReadyReceived)
            {
                session.SendSnapshotToGuest(snapshot);
            }
            else
            {
                // The send is deferred until the guest reports ready; the lambda keeps the
                // snapshot captured above.
                session.GuestReady += () => session.SendSnapshotToGuest(snapshot);
            }
        }

        /// <summary>
        /// Both handlers are subscribed before the ready message is sent, so they are already in
        /// place when the host answers.
        /// </summary>
        private void PrepareGuestMatch(NetworkSession session)
        {
            ShowWaitingOverlay("Oczekiwanie na stan meczu od gospodarza");
            session.SnapshotReceived += OnSnapshotReceived;
            session.HostLeft += OnHostLeftWhileWaiting;
            session.SendReadyToHost();
        }

        private void OnSnapshotReceived(MatchSnapshot snapshot)
        {
            // Any snapshot after the first, or one arriving once a build is underway, is ignored.
            if (_matchBuilt || _guestBuildPending)
            {
                return;
            }

            NetworkSession session = NetworkSession.Active;
            session.SnapshotReceived -= OnSnapshotReceived;
            _guestBuildPending = true;
            StartCoroutine(BuildGuestMatch(snapshot, session));
        }

        /// <summary>
        /// The one-frame yield lets the overlay's destruction take effect. If the active session
        /// changed in that frame, the build is abandoned.
        /// </summary>
        private IEnumerator BuildGuestMatch(MatchSnapshot snapshot, NetworkSession session)
        {
            HideWaitingOverlay();
            yield return null;

            if (session != NetworkSession.Active)
            {
                yield break;
            }

            // The host-left handler is removed only here, once the match is actually being built.
            session.HostLeft -= OnHostLeftWhileWaiting;
            MatchState state = snapshot.CreateState();
            // The kit ids are cast back to NationalTeam, mirroring the int casts in
            // BuildHostMatch.
            BuildMatch(state, (NationalTeam)snapshot.TeamAKitId, (NationalTeam)snapshot.TeamBKitId,
                new NetworkMatchLink(session, state));
            _guestBuildPending = false;
        }

        /// <summary>
        /// Reached only while waiting for the host's snapshot: the session is destroyed and the
        /// menu is loaded.
        /// </summary>
        private void OnHostLeftWhileWaiting()
        {
            NetworkSession.DestroyActive();
            SceneManager.LoadScene("MainMenu");
        }

        private void PrepareRelayMatch(RelaySession relay)
        {
            // One link is created per relay start; it is bound to the dev overlay and kept in
            // _relayLink until it is built or lost.
            _relayLink = new RelayMatchLink(relay, CreateConfig());
            RelayDevOverlay.Bind(_relayLink);
            // SessionLost is subscribed before anything else, so a loss at any point during
            // waiting returns to the menu.
            relay.SessionLost += OnRelayLostWhileWaiting;

            // Race-proofing: the initial state may already have arrived (the
            // peers lobby hands the snapshot over and then the scene loads).
            RelayStateEnvelope pending = _relayLink.TakeInitialState();
            // If the state was handed over before this scene loaded, the build starts at once with
            // no overlay and no setup announcement.
            if (pending != null)
            {
                StartCoroutine(BuildRelayMatch(pending, relay));
                return;
            }

            // The overlay text depends on whether this peer is the simulation authority.
            ShowWaitingOverlay(relay.IsSimulationAuthority
                ? "Relay: oczekiwanie na drugiego gracza (symulacja lokalnie)"
                : "Relay: oczekiwanie na stan meczu od authority");
            // Later initial states arrive through this event and are handled by
            // OnRelayInitialState.
            _relayLink.InitialStateAvailable += OnRelayInitialState;

            // The protocol is edge-triggered: when this scene is entered
            // after someone has already reported in, the setup announcement
            // that is supposed to prompt them has come and gone — without
            // it the host sits on a fresh state that nothing ever collects,
            // and the guest sits waiting for a setup nobody repeats. Report
            // in now if there is anyone to report to; otherwise report in
            // the instant the opponent arrives.
            if (relay.OpponentPresent)
            {
                AnnounceRelaySetup();
            }
            else
            {
                relay.PeerJoined += AnnounceRelaySetup;
            }
        }

        /// <summary>
        /// This reads the live RelaySession rather than a captured one, and it returns quietly if
        /// the session or link is gone.
        /// </summary>
        private void AnnounceRelaySetup()
        {
            RelaySession relay = RelaySession.Active;
            if (relay == null || _relayLink == null)
            {
                return;
            }

            // It unsubscribes itself first, so an opponent joining again after a build cannot
            // reannounce through this handler.
            relay.PeerJoined -= AnnounceRelaySetup;
            // The announcement sends the local team choice, goal limit and nickname taken from
            // MatchSelection and PlayerProfile.
            _relayLink.AnnounceSetup(MatchSelection.PlayerTeam, MatchSelection.GoalLimit, PlayerProfile.Nickname);
        }

        private void OnRelayInitialState(RelayStateEnvelope envelope)
        {
            // This applies the same first-state-only guard as OnSnapshotReceived.
            if (_matchBuilt || _guestBuildPending)
            {
                return;
            }

            _relayLink.InitialStateAvailable -= OnRelayInitialState;
            _guestBuildPending = true;
            StartCoroutine(BuildRelayMatch(envelope, RelaySession.Active));
        }

        private IEnumerator BuildRelayMatch(RelayStateEnvelope envelope, RelaySession relay)
        {
            HideWaitingOverlay();
            yield return null;

            // If the session changed during the yield, or the link was dropped by
            // OnRelayLostWhileWaiting, the build stops.
            if (relay != RelaySession.Active || _relayLink == null)
            {
                yield break;
            }

            // The waiting handlers are removed before parsing, so a session loss from here on is
            // no longer handled by this component.
            relay.SessionLost -= OnRelayLostWhileWaiting;
            relay.PeerJoined -= AnnounceRelaySetup;

            MatchState state;
            MatchSnapshot snapshot;
            if (!RelayMatchLink.TryBuildState(envelope, out state, out snapshot))
            {
                Debug.LogError("[Relay] Nie udało się odczytać stanu meczu z relayu.");
                // An unreadable state is treated like a lost session: the link is detached, the
                // session destroyed and the menu loaded.
                OnRelayLostWhileWaiting("Nieczytelny stan meczu.");
                yield break;
            }

            // The state and setup are attached to the link before BuildMatch, so the link passed
            // to the controller already holds the state it will drive.
            _relayLink.AttachState(state, envelope.setup);
            // MatchSelection is overwritten with the received TeamA and TeamB, whatever this peer
            // picked in the menu.
            MatchSelection.PlayerTeam = (NationalTeam)snapshot.TeamAKitId;
            MatchSelection.ComputerTeam = (NationalTeam)snapshot.TeamBKitId;
            BuildMatch(state, (NationalTeam)snapshot.TeamAKitId, (NationalTeam)snapshot.TeamBKitId, _relayLink);
            _guestBuildPending = false;
        }

        /// <summary>
        /// Clearing _relayLink makes a BuildRelayMatch coroutine still waiting on its frame yield
        /// stop instead of building.
        /// </summary>
        private void OnRelayLostWhileWaiting(string reason)
        {
            Debug.LogWarning("[Relay] " + reason);
            _relayLink?.Detach();
            _relayLink = null;
            RelaySession.DestroyActive();
            SceneManager.LoadScene("MainMenu");
        }

        /// <summary>
        /// This drops the relay handlers that point at this component in case the scene unloads
        /// mid-wait. Removing a handler that is not subscribed does nothing in C#.
        /// </summary>
        private void OnDestroy()
        {
            RelaySession relay = RelaySession.Active;
            if (relay != null)
            {
                relay.SessionLost -= OnRelayLostWhileWaiting;
                relay.PeerJoined -= AnnounceRelaySetup;
            }
        }

        private void BuildMatch(MatchState state, NationalTeam nationA, NationalTeam nationB,
                                IMatchLink link, GoalClipPlayer replay = null)
        {
            if (_matchBuilt)
            {
                return;
            }

            // Flipped before the coroutine starts: every caller funnels
            // through here, and the setup that follows may suspend across
            // several frames.
            _matchBuilt = true;
            // The state and team choices are handed to the loading-screen coroutine; the rest of
            // setup happens there across frames.
            StartCoroutine(MatchLoadingScreen.RunGuarded(
                BuildMatchAsync(state, nationA, nationB, link, replay)));
        }

        /// <summary>
        /// worldVisible and startPreparedMatch are captured by the pre-match presentation's
        /// callbacks. The presentation can ask whether the world is shown and whether the match is
        /// ready, and can trigger the start. The start does nothing until startPreparedMatch is
        /// assigned at the very end. Replays skip the presentation and start directly.
        /// </summary>
        private IEnumerator BuildMatchAsync(MatchState state, NationalTeam nationA,
                                            NationalTeam nationB, IMatchLink link, GoalClipPlayer replay)
        {
            bool worldVisible = false;
            System.Action startPreparedMatch = null;

            // The curtain goes up before any heavy work: from here until the
            // scene is live the screen never shows an un-dressed field.
            MatchLoadingScreen loading = MatchLoadingScreen.Show(replay != null);
            BoardConfig boardConfig = state.Config;
            loading.UseMatchListener();
            Camera camera = BuildCamera(boardConfig, out CameraController cameraController);
            MatchKits kits = NationalTeams.KitsForMatch(nationA, nationB);
            TeamKit playerKit = kits.Home;
            TeamKit computerKit = kits.Guest;
            // Only a link whose local team is TeamB makes this peer the guest; local play and
            // replays treat TeamA as local.
            bool localIsGuest = link != null && link.LocalTeam == Team.TeamB;
            NationalTeam localNation = localIsGuest ? nationB : nationA;
            cameraController.SetLocalTeamSide(localIsGuest);
            if (replay == null)
            {
                // The presentation always receives the local side first, so for a guest the
                // nations and kits are swapped.
                new GameObject("PreMatchPresentation").AddComponent<PreMatchPresentation>()
                    .Play(camera, cameraController, localIsGuest ? nationB : nationA,
                        localIsGuest ? nationA : nationB, localIsGuest ? computerKit : playerKit,
                        localIsGuest ? playerKit : computerKit, boardConfig, link == null, () => startPreparedMatch?.Invoke(),
                        () => startPreparedMatch != null, () => worldVisible);
            }

            yield return null;

            MatchAssetPreloader preloader = MatchAssetPreloader.Ensure();
            yield return preloader.WaitForSelection(playerKit, computerKit);
            // A preloaded world is used only for offline local play. Networked matches and replays
            // discard it and build fresh.
            if (link != null || replay != null)
            {
                preloader.DiscardPreparedWorld();
            }

            BuildLights(boardConfig, camera);
            StylizedSkyController.CreateOrUpdate(camera, RenderSettings.sun);
            yield return null;

            BoardView board = null;
            List<PlayerView> playerViews = null;
            bool preparedWorldReady = false;
            if (link == null && replay == null)
            {
                loading.SetStage("Przygotowanie gotowego stadionu");
                yield return preloader.WaitForPreparedWorld(boardConfig, playerKit, computerKit);
                preparedWorldReady = preloader.TryTakePreparedWorld(
                    boardConfig, playerKit, computerKit, out board, out playerViews);
            }

            // This is also the fallback when offline play found no matching prepared world.
            if (!preparedWorldReady)
            {
                board = new GameObject("Board").AddComponent<BoardView>();
                loading.SetStage("Przygotowanie boiska");
                // Linked matches pass the match RNG seed to the board build; offline play passes
                // null.
                yield return board.BuildAsync(boardConfig, GoalNetBandColor(playerKit), GoalNetBandColor(computerKit),
                    playerKit.NationalTeam, computerKit.NationalTeam, link == null ? (int?)null : state.Rng.Seed);

                loading.SetStage("Przygotowanie stadionu");
                yield return null;
                yield return TabletopEnvironment.CreateOrUpdateAsync(board, playerKit.NationalTeam, computerKit.NationalTeam, false);
            }

            BallView ball = BuildBall();
            cameraController.SetBallTarget(ball.transform);
            // The ball starts at the board centre, for example (9, 0, 6) on the default 18 by 12
            // board.
            ball.PlaceAt(new Vector3(boardConfig.Width * 0.5f, 0f, boardConfig.Height * 0.5f));
            // From here the presentation's visibility callback reports true.
            worldVisible = true;
            yield return null;

            TabletopEnvironment environment = TabletopEnvironment.Current;
            if (!preparedWorldReady && environment != null)
            {
                // The crowd fills in the background and only for a freshly built environment,
                // never for a taken prepared world.
                StartCoroutine(StadiumEnvironment.PopulateCrowdAsync(environment, playerKit.NationalTeam, computerKit.NationalTeam));
            }

            loading.SetStage("Przygotowanie drużyn");
            // A taken prepared world already supplies player views, so they are built only when it
            // did not.
            if (playerViews == null)
            {
                playerViews = new List<PlayerView>();
                yield return BuildPlayers(state, board, playerKit, computerKit, playerViews);
            }

            loading.SetStage("Przygotowanie meczu");
            yield return null;

            MatchAudio audio = new GameObject("MatchAudio").AddComponent<MatchAudio>();
            if (replay != null)
            {
                audio.BuildForReplay(localNation);
            }
            else
            {
                audio.Build();
            }

            yield return null;

            GameHud hud = new GameObject("Hud").AddComponent<GameHud>();
            hud.Build(playerKit, computerKit);
            // Live matches hide the match HUD until StartMatch shows it; replays keep it visible.
            if (replay == null) hud.SetMatchHudVisible(false);
            hud.RotateLeftRequested += cameraController.RotateLeft;
            hud.RotateRightRequested += cameraController.RotateRight;
            hud.ZoomInRequested += cameraController.ZoomIn;
            hud.ZoomOutRequested += cameraController.ZoomOut;
            hud.CameraViewChanged += cameraController.SetView;

            // A replay starts immediately once loading finishes, without waiting for any
            // presentation.
            if (replay != null)
            {
                loading.Finish();
                StartMatch();
                yield break;
            }

            // The controller is created only when the match starts. The nation theme plays for
            // live matches, not replays.
            void StartMatch()
            {
                hud.SetMatchHudVisible(true);
                GameObject matchObject = new GameObject("MatchController");
                MatchController controller = matchObject.AddComponent<MatchController>();
                controller.Init(state, board, camera, cameraController, hud, ball, audio,
                                playerViews, link, replay);
                audio.PlayOpeningWhistle();
                if (replay == null)
                {
                    audio.CrossfadeToNationTheme(localNation);
                }
            }

            // The ball is placed at the centre again right before starting becomes possible.
            ball.PlaceAt(new Vector3(boardConfig.Width * 0.5f, 0f, boardConfig.Height * 0.5f));
            loading.Finish();
            // Assigning this flips the presentation's ready check to true; StartMatch runs when
            // the presentation invokes its start callback.
            startPreparedMatch = StartMatch;
            yield break;
        }

        /// <summary>
        /// Picks the colour of a goal's net bands from the kit: the interface
        /// colour when it is dark enough, otherwise the trim when that is dark
        /// enough, otherwise the goalkeeper shirt.
        /// </summary>
        private static Color GoalNetBandColor(TeamKit kit)
        {
            Color preferred = kit.InterfaceColor;
            if (GoalNetBandLuminance(preferred) <= 0.8f)
            {
                return preferred;
            }

            Color trim = kit.Trim;
            return GoalNetBandLuminance(trim) <= 0.8f ? trim : kit.GoalkeeperShirt;
        }

        private static float GoalNetBandLuminance(Color color)
        {
            // This uses the Rec. 601 luma weights: white gives 1.0 and yellow (1, 1, 0) gives
            // 0.886, both over 0.8 and rejected, while pure red gives 0.299 and is kept.
            return color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
        }

        private void ShowWaitingOverlay(string message)
        {
            UiSupport.EnsureEventSystem();
            // A fallback camera with an audio listener is made only when the scene has no main
            // camera, so the screen clears to a dark colour behind the text.
            if (Camera.main == null)
            {
                _waitingCamera = new GameObject("Main Camera") { tag = "MainCamera" };
                Camera camera = _waitingCamera.AddComponent<Camera>();
                camera.clearFlags = CameraClearFlags.SolidColor;
                camera.backgroundColor = new Color(0.06f, 0.07f, 0.09f);
                _waitingCamera.AddComponent<AudioListener>();
            }

            // The message is centred in a 900 by 80 box in bold 26-point text.
            Canvas canvas = UiSupport.CreateCanvas("WaitingOverlay", CanvasScaleProfile.Match);
            _waitingOverlay = canvas.gameObject;
            Text text = UiSupport.CreateText(canvas.transform, message, 26, TextAnchor.MiddleCenter,
                                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                                Vector2.zero, new Vector2(900f, 80f), new Color(0.35f, 0.92f, 0.72f));
            text.fontStyle = FontStyle.Bold;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, which is why the build coroutines yield
        /// once after calling this.
        /// </summary>
        private void HideWaitingOverlay()
        {
            if (_waitingOverlay != null)
            {
                Destroy(_waitingOverlay);
                _waitingOverlay = null;
            }

            if (_waitingCamera != null)
            {
                Destroy(_waitingCamera);
                _waitingCamera = null;
            }
        }

        private BallView BuildBall()
        {
            GameObject ballObject = RuntimePrimitive.CreateVisual(PrimitiveType.Sphere);
            ballObject.name = "Ball";
            BallView ball = ballObject.AddComponent<BallView>();
            ball.Init();
            return ball;
        }

        private Camera BuildCamera(BoardConfig config, out CameraController cameraController)
        {
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.Skybox;
            camera.backgroundColor = new Color(0.06f, 0.07f, 0.09f);
            camera.nearClipPlane = 0.3f;
            camera.farClipPlane = 1000f;
            // The viewport starts 1/18 of the screen height up and fills the rest; on a
            // 1080-pixel-tall screen that leaves a 60-pixel strip at the bottom.
            camera.rect = new Rect(0f, 1f / 18f, 1f, 17f / 18f);
            camera.allowMSAA = true;
            cameraObject.AddComponent<AudioListener>();

            cameraController = cameraObject.AddComponent<CameraController>();
            cameraController.Configure(camera, config);
            return camera;
        }

        private void BuildLights(BoardConfig config, Camera matchCamera)
        {
            // Flat ambient light plus one soft-shadowed directional main light, registered as
            // RenderSettings.sun for the sky controller called next.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.40f, 0.41f, 0.44f);

            Light main = new GameObject("StadiumMainLight").AddComponent<Light>();
            main.type = LightType.Directional;
            main.color = new Color(1f, 0.98f, 0.95f);
            main.intensity = 1.15f;
            main.shadows = LightShadows.Soft;
            main.shadowStrength = 0.9f;
            main.shadowBias = 0.008f;
            main.shadowNormalBias = 0.04f;
            // The main light is bound to the match camera through CameraRelativeShadowLight.
            CameraRelativeShadowLight stableLight = main.gameObject.AddComponent<CameraRelativeShadowLight>();
            stableLight.Configure(matchCamera);
            RenderSettings.sun = main;

            // These are four unshadowed fills: low right, left and back lights, plus a faint one
            // pointing upward; LookRotation aims each light along its vector.
            Vector3[] fillDirections =
            {
                new Vector3(1f, -0.35f, 0.6f),
                new Vector3(-1f, -0.35f, 0.6f),
                new Vector3(0.2f, -0.3f, -1f),
                new Vector3(0f, 1f, 0.1f)
            };
            float[] fillIntensities = { 0.24f, 0.24f, 0.22f, 0.06f };
            string[] fillNames = { "Right", "Left", "Back", "Bounce" };
            Transform lightRoot = new GameObject("Floodlights").transform;
            for (int index = 0; index < fillDirections.Length; index++)
            {
                Light fill = new GameObject("StudioFill_" + fillNames[index]).AddComponent<Light>();
                fill.transform.SetParent(lightRoot, false);
                fill.type = LightType.Directional;
                fill.color = new Color(1f, 0.99f, 0.97f);
                fill.intensity = fillIntensities[index];
                fill.shadows = LightShadows.None;
                fill.transform.rotation = Quaternion.LookRotation(fillDirections[index].normalized);
            }
        }

        /// <summary>
        /// One player is created per frame. TeamA gets the player kit and TeamB the computer kit,
        /// and each is placed at its grid cell at height 0.
        /// </summary>
        private IEnumerator BuildPlayers(MatchState state, BoardView board, TeamKit playerKit, TeamKit computerKit, List<PlayerView> views)
        {
            Transform root = new GameObject("Players").transform;

            foreach (PlayerState player in state.Players)
            {
                GameObject playerObject = new GameObject { name = string.Format("Player_{0}_{1}", player.Id, player.Team) };
                playerObject.transform.SetParent(root, false);

                CapsuleCollider collider = playerObject.AddComponent<CapsuleCollider>();
                // The collider is 2 units tall with radius 0.48, just under half a grid cell if
                // cells are one unit wide.
                collider.height = 2f;
                collider.radius = 0.48f;

                PlayerView view = playerObject.AddComponent<PlayerView>();
                view.Init(player, player.Team == Team.TeamA ? playerKit : computerKit);
                view.SetWorldPosition(board.GridToWorld(player.Coord, 0f));
                views.Add(view);
                yield return null;
            }
        }
    }
}
