/*
 * Keeps one persistent object alive across scene loads that loads shared and per-team assets in
 * the background, then builds a match world (board, stadium and players) ahead of time and parks
 * it far below the scene. Ensure creates the singleton and starts LoadCommon. SelectTeams and the
 * Wait methods start per-kit loads and call PrepareWorld, which keeps the current build, queues a
 * restyle, restyles the finished static world, or tears everything down and rebuilds. Every
 * coroutine rechecks _preparedMatchKey and _preparedWorld after its yields and quits once a newer
 * request has replaced them. TryTakePreparedWorld moves the world to the origin for play, and
 * loading the MainMenu scene parks it again and rebuilds its players for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TacticsFootball.Game
{
    public sealed class MatchAssetPreloader : MonoBehaviour
    {
        const string PreparedWorldName = "PreparedMatchWorld";
        /// <summary>
        /// The prepared world sits here while idle; it is moved to the origin while it is restyled,
        /// refreshed or in play.
        /// </summary>
        static readonly Vector3 ParkedWorldPosition = new Vector3(0f, -10000f, 0f);
        static MatchAssetPreloader _instance;
        /// <summary>
        /// Loaded shared assets are referenced here so they stay loaded while this object lives.
        /// </summary>
        readonly List<Object> _common = new List<Object>();
        /// <summary>
        /// Per-kit load state keyed by Key(kit); after SelectTeams only the current home and away
        /// keys remain.
        /// </summary>
        readonly Dictionary<string, Selection> _selected = new Dictionary<string, Selection>();
        bool _commonReady;
        GameObject _bakedStadiumPrefab;
        /// <summary>
        /// The running build, restyle or refresh routine; null means none is running, which
        /// PrepareWorld uses to choose its case.
        /// </summary>
        Coroutine _prepareWorldRoutine;
        GameObject _preparedWorld;
        BoardView _preparedBoard;
        List<PlayerView> _preparedPlayers;
        BoardConfig _preparedConfig;
        /// <summary>
        /// The "home|away" key the world is built for; routines stop at their next check once it
        /// changes.
        /// </summary>
        string _preparedMatchKey;
        /// <summary>
        /// True only when the parked world is complete and may be taken; it is cleared on take and
        /// during restyles.
        /// </summary>
        bool _preparedWorldReady;
        /// <summary>
        /// Set once board and stadium are built, so a later request with the same config can
        /// restyle instead of rebuilding.
        /// </summary>
        bool _staticWorldReady;
        /// <summary>
        /// True from TryTakePreparedWorld until MainMenu loads again; while set, the restyle and
        /// queue cases in PrepareWorld are skipped.
        /// </summary>
        bool _worldInUse;
        /// <summary>
        /// Kits the world is styled for; a restyle compares them with the new kits to decide which
        /// side's players to rebuild.
        /// </summary>
        TeamKit _preparedHome;
        TeamKit _preparedAway;
        /// <summary>
        /// A request that arrived while the first build was still running; BuildPreparedWorld
        /// applies it once the static world is ready.
        /// </summary>
        bool _hasPendingStyle;
        BoardConfig _pendingConfig;
        TeamKit _pendingHome;
        TeamKit _pendingAway;
        string _pendingMatchKey;
        /// <summary>
        /// True as soon as a world object exists, whether it is still building, ready or in play.
        /// </summary>
        public static bool HasReusableWorld => _instance != null && _instance._preparedWorld != null;

        /// <summary>
        /// Assets loaded for one kit. Ready is set only after every load has been attempted, and
        /// the list keeps the assets loaded.
        /// </summary>
        sealed class Selection
        {
            public TeamKit Kit;
            public readonly List<Object> Assets = new List<Object>();
            public bool Ready;
        }

        /// <summary>
        /// Returns the singleton, creating it on first use. DontDestroyOnLoad lets it survive scene
        /// changes, and the first call also subscribes to sceneLoaded and starts LoadCommon.
        /// </summary>
        public static MatchAssetPreloader Ensure()
        {
            if (_instance != null) return _instance;
            var go = new GameObject("MatchAssetPreloader");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<MatchAssetPreloader>();
            SceneManager.sceneLoaded += _instance.OnSceneLoaded;
            _instance.StartCoroutine(_instance.LoadCommon());
            return _instance;
        }

        /// <summary>
        /// The key is the team plus home or away, so two kits that differ only in Variant share one
        /// key; e.g. a home kit gives "&lt;team&gt;/home".
        /// </summary>
        static string Key(TeamKit kit) => $"{kit.NationalTeam}/{(kit.IsAway ? "away" : "home")}";
        /// <summary>
        /// Drops selections for any other kit first, so their load routines stop at their next
        /// check, then starts loads for both kits and prepares a world with a fixed default config.
        /// </summary>
        public void SelectTeams(TeamKit home, TeamKit away)
        {
            string homeKey = Key(home), awayKey = Key(away);
            // The keys are copied because removing from the dictionary while enumerating it would
            // throw.
            foreach (var key in new List<string>(_selected.Keys))
                if (key != homeKey && key != awayKey) _selected.Remove(key);
            Select(home); Select(away);
            // A later WaitForPreparedWorld whose config fails SameBoardConfig against this one
            // causes a full rebuild.
            PrepareWorld(new BoardConfig(18, 12, 10, 14, 40, 2, 1, 1, 12d, 0.95, 0.4, 0.05, 0.98), home, away);
        }
        void Select(TeamKit kit)
        {
            string key = Key(kit);
            // A repeated key reuses the existing selection, so a kit that differs only in Variant
            // keeps the first kit's assets.
            if (_selected.ContainsKey(key)) return;
            var selection = new Selection { Kit = kit }; _selected.Add(key, selection);
            StartCoroutine(LoadSelection(key, selection));
        }
        /// <summary>
        /// Loads the kit's model assets, then four portraits, one request per frame, and stops as
        /// soon as this selection is no longer current.
        /// </summary>
        IEnumerator LoadSelection(string key, Selection selection)
        {
            // The first load is deferred one frame, so Select returns before any loading starts.
            yield return null;
            foreach (var path in BipedFootballerModel.ResourcePathsForKit(selection.Kit))
            {
                // Identity comparison catches both removal and a replacement selection under the
                // same key; an abandoned selection never becomes Ready.
                if (!_selected.TryGetValue(key, out var current) || current != selection) yield break;
                var request = Resources.LoadAsync<Object>(path);
                yield return request;
                if (request.asset != null) selection.Assets.Add(request.asset);
                yield return null;
            }
            var definition = NationalTeams.Definition(selection.Kit.NationalTeam);
            foreach (var identity in new[] { definition.GoalkeeperIdentity, definition.DefenderIdentity, definition.MidfielderIdentity, definition.ForwardIdentity })
            {
                if (!_selected.TryGetValue(key, out var current) || current != selection) yield break;
                string baseName = GameHud.PortraitResourceKey(identity.Surname);
                // The large portrait is tried first and the small one is the fallback; when both
                // are missing, that player is skipped.
                var request = Resources.LoadAsync<Texture2D>($"Portraits/{selection.Kit.NationalTeam}/Large/{baseName}");
                yield return request;
                if (request.asset == null)
                {
                    request = Resources.LoadAsync<Texture2D>($"Portraits/{selection.Kit.NationalTeam}/Small/{baseName}");
                    yield return request;
                }
                if (request.asset != null) selection.Assets.Add(request.asset);
                yield return null;
            }
            // Set even when some loads returned null, so waiters are not held up by missing
            // resources.
            selection.Ready = true;
        }
        /// <summary>
        /// Selects the kits, then waits until the common assets and both captured selections report
        /// Ready.
        /// </summary>
        public IEnumerator WaitForSelection(TeamKit home, TeamKit away)
        {
            SelectTeams(home, away);
            var homeSelection = _selected[Key(home)]; var awaySelection = _selected[Key(away)];
            while (!_commonReady || !homeSelection.Ready || !awaySelection.Ready) yield return null;
        }

        /// <summary>
        /// Only the key and readiness are checked here; TryTakePreparedWorld checks the config
        /// again.
        /// </summary>
        public IEnumerator WaitForPreparedWorld(BoardConfig config, TeamKit home, TeamKit away)
        {
            PrepareWorld(config, home, away);
            string matchKey = MatchKey(home, away);
            while (_preparedMatchKey != matchKey || !_preparedWorldReady) yield return null;
        }

        /// <summary>
        /// Clearing the key as well means the next PrepareWorld cannot match case one and always
        /// builds again.
        /// </summary>
        public void DiscardPreparedWorld()
        {
            CancelPreparedWorld();
            _preparedMatchKey = null;
        }

        /// <summary>
        /// Succeeds only when the ready world matches both the key and the config. The world stays
        /// parented to this persistent object, moves to the origin and is marked in use until
        /// MainMenu loads. On failure the outputs are null and nothing changes.
        /// </summary>
        public bool TryTakePreparedWorld(
            BoardConfig config,
            TeamKit home,
            TeamKit away,
            out BoardView board,
            out List<PlayerView> players)
        {
            board = null; players = null;
            if (!_preparedWorldReady || _preparedWorld == null || _preparedBoard == null ||
                _preparedPlayers == null || _preparedMatchKey != MatchKey(home, away) ||
                !SameBoardConfig(_preparedConfig, config))
                return false;
            var world = _preparedWorld;
            board = _preparedBoard; players = _preparedPlayers;
            _preparedWorldReady = false;
            _worldInUse = true;
            // Clearing this keeps PrepareWorld from treating the handed-over world as still being
            // built.
            _prepareWorldRoutine = null;
            world.transform.position = Vector3.zero;
            ActiveViewCamera.Invalidate();
            return true;
        }

        /// <summary>
        /// Chooses one of four cases in a fixed order: same match already covered, queue behind an
        /// unfinished first build, restyle an idle static world, or rebuild from scratch.
        /// </summary>
        void PrepareWorld(BoardConfig config, TeamKit home, TeamKit away)
        {
            string matchKey = MatchKey(home, away);
            // Case one: the same match and config is already being built, is ready or is in play.
            // If a different request was queued meanwhile, it is overwritten with this one, so the
            // queued restyle returns to this match.
            if (_preparedMatchKey == matchKey && SameBoardConfig(_preparedConfig, config) &&
                (_prepareWorldRoutine != null || _preparedWorldReady || _worldInUse))
            {
                if (_hasPendingStyle)
                {
                    _pendingConfig = config;
                    _pendingHome = home;
                    _pendingAway = away;
                    _pendingMatchKey = matchKey;
                }
                return;
            }
            // Case two: the first build has not finished its static world. Rather than restart,
            // the latest request is queued, and only the last one is kept.
            if (_preparedWorld != null && !_staticWorldReady && !_worldInUse &&
                _prepareWorldRoutine != null && SameBoardConfig(_preparedConfig, config))
            {
                _hasPendingStyle = true;
                _pendingConfig = config;
                _pendingHome = home;
                _pendingAway = away;
                _pendingMatchKey = matchKey;
                return;
            }
            // Case three: board and stadium are finished and idle, so they are restyled in place
            // and only players are touched as needed.
            if (_staticWorldReady && !_worldInUse && _preparedWorld != null &&
                _preparedBoard != null && SameBoardConfig(_preparedConfig, config))
            {
                // A previous restyle is stopped mid-way. The new restyle repaints everything, and
                // rebuilds players of both sides if a routine was stopped, otherwise of any side
                // whose key changed.
                bool interrupted = _prepareWorldRoutine != null;
                if (interrupted) StopCoroutine(_prepareWorldRoutine);
                // E.g. the world was built for home A and away B and the request is A against C
                // with no routine running: changedHome is false and changedAway is true, so only
                // TeamB players are replaced.
                bool changedHome = interrupted || Key(_preparedHome) != Key(home);
                bool changedAway = interrupted || Key(_preparedAway) != Key(away);
                _preparedMatchKey = matchKey;
                _preparedConfig = config;
                _preparedHome = home;
                _preparedAway = away;
                // Cleared so TryTakePreparedWorld refuses a half-restyled world.
                _preparedWorldReady = false;
                _prepareWorldRoutine = StartCoroutine(RestylePreparedWorld(
                    config, home, away, matchKey, changedHome, changedAway));
                return;
            }
            // Case four: no usable world, a different board config, or a world in play with
            // another key. Everything is destroyed and built again.
            CancelPreparedWorld();
            _preparedMatchKey = matchKey;
            _preparedConfig = config;
            _preparedHome = home;
            _preparedAway = away;
            _prepareWorldRoutine = StartCoroutine(BuildPreparedWorld(config, home, away, matchKey));
        }

        /// <summary>
        /// Waits briefly and for the assets, builds the board, then either restores the baked
        /// stadium or generates the environment. It then applies any queued request as a restyle,
        /// or builds the players, and finally parks the world as ready.
        /// </summary>
        IEnumerator BuildPreparedWorld(BoardConfig config, TeamKit home, TeamKit away, string matchKey)
        {
            // Let the MainMenu render before heavyweight board and pitch work starts.
            float startAt = Time.unscaledTime + 0.2f;
            while (Time.unscaledTime < startAt) yield return null;
            while (!_commonReady || !SelectionReady(home) || !SelectionReady(away)) yield return null;
            // Nothing has been built yet, so a superseded request can simply quit here.
            if (_preparedMatchKey != matchKey) yield break;

            var world = new GameObject(PreparedWorldName);
            // Parenting to the persistent object keeps the world across scene loads.
            world.transform.SetParent(transform, false);
            _preparedWorld = world;
            var board = new GameObject("Board").AddComponent<BoardView>();
            board.transform.SetParent(world.transform, false);
            _preparedBoard = board;
            // Derived from both teams, so the same pairing always gets the same pattern.
            int pitchPatternIndex = PitchPatternIndex(home, away);
            yield return board.BuildAsync(
                config,
                GoalNetBandColor(home),
                GoalNetBandColor(away),
                home.NationalTeam,
                away.NationalTeam,
                pitchPatternIndex);
            yield return board.PrebuildPitchPatterns();
            bool restoredBake = false;
            var bakedMarker = _bakedStadiumPrefab != null
                ? _bakedStadiumPrefab.GetComponent<PreparedStadiumBake>() : null;
            // The baked prefab is used only if it carries the marker component and that marker
            // accepts this config; otherwise the environment is generated.
            if (bakedMarker != null && bakedMarker.IsCompatible(config))
            {
                // Incremental integration reserves time for in-flight URP uploads.
                // A small reserve keeps the scene alive while avoiding a long hitch.
                var instantiateParameters = new InstantiateParameters
                {
                    parent = world.transform,
                    worldSpace = false,
                    originalImmutable = true
                };
                AsyncInstantiateOperation.SetIntegrationTimeMS(2f);
                var operation = Object.InstantiateAsync(_bakedStadiumPrefab, instantiateParameters);
                yield return operation;
                // An empty result falls through to the generated environment.
                if (operation.Result != null && operation.Result.Length > 0)
                {
                    var bakedWorld = operation.Result[0];
                    bakedWorld.name = "PreparedStadiumStatic";
                    var bakedCrowd = bakedWorld.GetComponentInChildren<StadiumCrowd>(true);
                    var tabletop = bakedWorld.GetComponentInChildren<TabletopEnvironment>(true);
                    yield return StadiumEnvironment.RestyleAsync(tabletop, home.NationalTeam, away.NationalTeam);
                    // The baked copy counts only when it has both a tabletop and a crowd.
                    // Otherwise it is destroyed and a frame passes before the fallback builds.
                    restoredBake = tabletop != null && bakedCrowd != null;
                    if (restoredBake)
                        bakedCrowd.StartCoroutine(bakedCrowd.LoadPreparedCrowdAsync(
                            home.NationalTeam, away.NationalTeam));
                    if (!restoredBake)
                    {
                        Object.Destroy(bakedWorld);
                        yield return null;
                    }
                }
            }
            // Fallback: the environment is generated under the world from the board and both
            // teams.
            if (!restoredBake)
            {
                var shared = new GameObject("TabletopEnvironment");
                shared.transform.SetParent(world.transform, false);
                var stadium = new GameObject("StadiumEnvironment");
                stadium.transform.SetParent(world.transform, false);
                yield return TabletopEnvironment.CreateOrUpdateAsync(board, home.NationalTeam, away.NationalTeam, true);
            }
            // Rechecked after the long async work, because a newer request may have replaced this
            // world or key.
            if (_preparedMatchKey != matchKey || _preparedWorld != world) yield break;
            _staticWorldReady = true;
            // A queued request wins over the kits this build started with. Rebuild flags compare
            // the built kits with the queued ones, and the restyle runs inside this routine, which
            // then clears _prepareWorldRoutine when done.
            if (_hasPendingStyle)
            {
                var queuedConfig = _pendingConfig;
                var queuedHome = _pendingHome;
                var queuedAway = _pendingAway;
                var queuedMatchKey = _pendingMatchKey;
                _hasPendingStyle = false;
                bool rebuildHome = Key(home) != Key(queuedHome);
                bool rebuildAway = Key(away) != Key(queuedAway);
                _preparedConfig = queuedConfig;
                _preparedHome = queuedHome;
                _preparedAway = queuedAway;
                _preparedMatchKey = queuedMatchKey;
                yield return RestylePreparedWorld(
                    queuedConfig, queuedHome, queuedAway, queuedMatchKey,
                    rebuildHome, rebuildAway);
                yield break;
            }
            yield return RebuildPreparedPlayers(world, board, config, home, away, matchKey);
            if (_preparedMatchKey != matchKey || _preparedWorld != world) yield break;
            // Parking and clearing the routine together tell TryTakePreparedWorld and PrepareWorld
            // that the world is finished.
            world.transform.position = ParkedWorldPosition;
            _preparedWorldReady = true;
            _prepareWorldRoutine = null;
        }

        /// <summary>
        /// The world is at the origin for the whole restyle and is parked again only if the restyle
        /// completes for the same key and world.
        /// </summary>
        IEnumerator RestylePreparedWorld(
            BoardConfig config, TeamKit home, TeamKit away, string matchKey,
            bool rebuildHome, bool rebuildAway)
        {
            while (!_commonReady || !SelectionReady(home) || !SelectionReady(away)) yield return null;
            // The world may have been destroyed by CancelPreparedWorld while this routine waited
            // for assets.
            if (_preparedMatchKey != matchKey || _preparedWorld == null || _preparedBoard == null)
                yield break;
            var world = _preparedWorld;
            world.transform.position = Vector3.zero;
            yield return _preparedBoard.RestylePreparedMatch(
                GoalNetBandColor(home), GoalNetBandColor(away),
                home.NationalTeam, away.NationalTeam, PitchPatternIndex(home, away));
            var tabletop = world.GetComponentInChildren<TabletopEnvironment>(true);
            yield return StadiumEnvironment.RestyleAsync(
                tabletop, home.NationalTeam, away.NationalTeam);
            yield return UpdatePreparedPlayers(
                world, _preparedBoard, config, home, away, matchKey,
                rebuildHome, rebuildAway);
            if (_preparedMatchKey != matchKey || _preparedWorld != world) yield break;
            world.transform.position = ParkedWorldPosition;
            _preparedWorldReady = true;
            _prepareWorldRoutine = null;
        }

        /// <summary>
        /// Destroys views of the sides flagged for rebuild, then creates views only for player ids
        /// still missing. E.g. with rebuildHome true and rebuildAway false, TeamA views go, TeamB
        /// views stay, and TeamA ids are recreated with the new home kit.
        /// </summary>
        IEnumerator UpdatePreparedPlayers(
            GameObject world, BoardView board, BoardConfig config,
            TeamKit home, TeamKit away, string matchKey,
            bool rebuildHome, bool rebuildAway)
        {
            var playersRoot = world.transform.Find("Players");
            // Without a Players root there is nothing to keep, so everything is built fresh.
            if (playersRoot == null)
            {
                yield return RebuildPreparedPlayers(world, board, config, home, away, matchKey);
                yield break;
            }
            foreach (var view in playersRoot.GetComponentsInChildren<PlayerView>(true))
            {
                // TeamA is the home side and TeamB the away side, matching the ApplyDefinition
                // calls below.
                bool replaced = view.Team == Team.TeamA ? rebuildHome : rebuildAway;
                if (replaced) Object.Destroy(view.gameObject);
            }
            // Object.Destroy takes effect at the end of the frame; yielding lets the second scan
            // find only the surviving views.
            yield return null;
            if (_preparedMatchKey != matchKey) yield break;
            if (_preparedWorld != world) yield break;
            // A fresh default match supplies ids, teams and coordinates for the views; the state
            // itself is not kept.
            var state = MatchFactory.CreateDefaultMatch(config, 1, 3);
            NationalTeams.ApplyDefinition(state, Team.TeamA, home.NationalTeam);
            NationalTeams.ApplyDefinition(state, Team.TeamB, away.NationalTeam);
            var existing = new Dictionary<int, PlayerView>();
            foreach (var view in playersRoot.GetComponentsInChildren<PlayerView>(true))
                existing[view.PlayerId] = view;
            foreach (var player in state.Players)
            {
                if (existing.ContainsKey(player.Id)) continue;
                var view = CreatePreparedPlayer(
                    playersRoot, board, player,
                    player.Team == Team.TeamA ? home : away);
                existing[player.Id] = view;
                yield return null;
            }
            // The list follows the dictionary's order, which need not match state.Players.
            _preparedPlayers = new List<PlayerView>(existing.Values);
        }

        /// <summary>
        /// Replaces the whole Players root with one new view per player in a fresh default match,
        /// creating one per frame.
        /// </summary>
        IEnumerator RebuildPreparedPlayers(
            GameObject world, BoardView board, BoardConfig config,
            TeamKit home, TeamKit away, string matchKey)
        {
            var old = world.transform.Find("Players");
            // The frame passes so the old root is gone before the new "Players" root is created,
            // and later Find calls return the new one.
            if (old != null) { Object.Destroy(old.gameObject); yield return null; }
            if (_preparedMatchKey != matchKey) yield break;
            if (_preparedWorld != world) yield break;
            var state = MatchFactory.CreateDefaultMatch(config, 1, 3);
            NationalTeams.ApplyDefinition(state, Team.TeamA, home.NationalTeam);
            NationalTeams.ApplyDefinition(state, Team.TeamB, away.NationalTeam);
            var playersRoot = new GameObject("Players").transform;
            playersRoot.SetParent(world.transform, false);
            // Replaced at the start and filled as players are created, so it is partial until the
            // routine ends; readiness flags keep it from being taken early.
            _preparedPlayers = new List<PlayerView>();
            foreach (var player in state.Players)
            {
                var view = CreatePreparedPlayer(
                    playersRoot, board, player,
                    player.Team == Team.TeamA ? home : away);
                _preparedPlayers.Add(view);
                yield return null;
            }
        }

        /// <summary>
        /// Creates a named player object under the root with a capsule collider (height 2, radius
        /// 0.48), initialises the view with its state and kit, and places it at its grid cell at
        /// height 0.
        /// </summary>
        static PlayerView CreatePreparedPlayer(
            Transform playersRoot, BoardView board, PlayerState player, TeamKit kit)
        {
            var go = new GameObject($"Player_{player.Id}_{player.Team}");
            go.transform.SetParent(playersRoot, false);
            var collider = go.AddComponent<CapsuleCollider>();
            collider.height = 2f; collider.radius = 0.48f;
            var view = go.AddComponent<PlayerView>();
            view.Init(player, kit);
            view.SetWorldPosition(board.GridToWorld(player.Coord, 0f));
            return view;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Reacts only when MainMenu loads while a taken world still exists; otherwise the
            // world is left as it is.
            if (scene.name != "MainMenu" || !_worldInUse || _preparedWorld == null ||
                _preparedBoard == null)
                return;

            // Keep this method small: it runs while Unity activates the scene.
            _worldInUse = false;
            _preparedWorld.transform.position = ParkedWorldPosition;
            _preparedBoard.ResetForPreparedMatch();
            _preparedWorld.GetComponentInChildren<StadiumCrowd>(true)?.ReleaseGoalReaction();
            // Players are rebuilt from a default state, returning them to their starting cells;
            // _preparedWorldReady stays false until that finishes.
            _prepareWorldRoutine = StartCoroutine(RefreshReusedWorld());
            ActiveViewCamera.Invalidate();
        }

        /// <summary>
        /// Rebuilds players of the returned world for its stored match and config, then parks it
        /// and marks it ready unless a newer request replaced it.
        /// </summary>
        IEnumerator RefreshReusedWorld()
        {
            var world = _preparedWorld;
            string matchKey = _preparedMatchKey;
            world.transform.position = Vector3.zero;
            yield return RebuildPreparedPlayers(
                world, _preparedBoard, _preparedConfig, _preparedHome,
                _preparedAway, matchKey);
            if (_preparedWorld != world || _preparedMatchKey != matchKey) yield break;
            world.transform.position = ParkedWorldPosition;
            _preparedWorldReady = true;
            _prepareWorldRoutine = null;
        }

        /// <summary>
        /// False for kits that were never selected or have been dropped, so builds wait until those
        /// kits are selected and loaded.
        /// </summary>
        bool SelectionReady(TeamKit kit)
        {
            return _selected.TryGetValue(Key(kit), out var selection) && selection.Ready;
        }

        /// <summary>
        /// Stops the running routine, destroys the world and resets every readiness and pending
        /// flag. The prepared key and kits are kept; DiscardPreparedWorld clears the key.
        /// </summary>
        void CancelPreparedWorld()
        {
            if (_prepareWorldRoutine != null) StopCoroutine(_prepareWorldRoutine);
            _prepareWorldRoutine = null;
            if (_preparedWorld != null) Destroy(_preparedWorld);
            _preparedWorld = null; _preparedBoard = null; _preparedPlayers = null;
            _preparedConfig = null; _preparedWorldReady = false;
            _staticWorldReady = false; _worldInUse = false;
            _hasPendingStyle = false; _pendingConfig = null; _pendingMatchKey = null;
        }

        /// <summary>
        /// The order matters: "A/home|B/away" and "B/away|A/home" are different matches.
        /// </summary>
        static string MatchKey(TeamKit home, TeamKit away) { return Key(home) + "|" + Key(away); }
        /// <summary>
        /// E.g. team values 2 and 5 with variants 0 and 1 give 2*31 + 5*17 + 0*7 + 1*3 = 150.
        /// </summary>
        static int PitchPatternIndex(TeamKit home, TeamKit away)
        {
            unchecked
            {
                int pick = (int)home.NationalTeam * 31 + (int)away.NationalTeam * 17 +
                           (int)home.Variant * 7 + (int)away.Variant * 3;
                // Clearing the sign bit keeps the result non-negative even when the unchecked sum
                // wraps.
                return pick & 0x7fffffff;
            }
        }
        /// <summary>
        /// A null config never matches. Only size, step costs and move budget are compared, so
        /// configs that differ in other fields still count as the same.
        /// </summary>
        static bool SameBoardConfig(BoardConfig left, BoardConfig right)
        {
            return left != null && right != null &&
                   left.Width == right.Width && left.Height == right.Height &&
                   left.StraightStepCost == right.StraightStepCost &&
                   left.DiagonalStepCost == right.DiagonalStepCost &&
                   left.MoveBudget == right.MoveBudget;
        }

        /// <summary>
        /// Uses the interface colour unless it is too bright, then trim, then the goalkeeper shirt.
        /// E.g. a white interface colour has luminance 1.0 &gt; 0.8, so trim is tried next.
        /// </summary>
        static Color GoalNetBandColor(TeamKit kit)
        {
            Color interfaceColor = kit.InterfaceColor;
            if (Luminance(interfaceColor) <= 0.8f) return interfaceColor;
            if (Luminance(kit.Trim) <= 0.8f) return kit.Trim;
            return kit.GoalkeeperShirt;
        }

        /// <summary>
        /// A weighted sum of the channels: white gives 1.0, pure green 0.587, pure red 0.299.
        /// </summary>
        static float Luminance(Color color)
        {
            return color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
        }

        /// <summary>
        /// Loads the baked stadium first because whether it exists decides if the crowd assets are
        /// skipped, then loads the fixed list one per frame.
        /// </summary>
        IEnumerator LoadCommon()
        {
            yield return null;
            var stadiumRequest = Resources.LoadAsync<GameObject>("Generated/PreparedStadium");
            yield return stadiumRequest;
            _bakedStadiumPrefab = stadiumRequest.asset as GameObject;
            if (_bakedStadiumPrefab != null) _common.Add(_bakedStadiumPrefab);
            yield return null;
            string[] paths = {
                "Characters/Parowczak", "Characters/ParowczakKeeper", "Models/GoalFrame",
                "Models/Stadium",
                "Characters/ParowczakOutfield/Albedo", "Characters/ParowczakOutfield/Normal",
                "Characters/ParowczakOutfield/Metallic", "Characters/ParowczakOutfield/Roughness",
                "Textures/Materials/SausageSkinNeutral",
                "Textures/Materials/GKModelingClayNeutral",
                "Textures/Materials/GKThickWoolNeutral",
                "Textures/Materials/GKThickWoolNormal",
                "Textures/Materials/GKBootLeatherNeutral",
                "Characters/CrowdSpectator/CrowdSpectator",
                "Characters/CrowdSpectator/CrowdSpectatorFemale",
                "Characters/CrowdSpectator/Albedo", "Characters/CrowdSpectator/Normal",
                "Characters/CrowdSpectator/FemaleAlbedo", "Characters/CrowdSpectator/FemaleNormal",
                "Models/StadiumProps/Ambulance", "Models/StadiumProps/AmbulanceMat",
                "Models/StadiumProps/TreeA", "Models/StadiumProps/TreeAMat",
                "Models/StadiumProps/TreeB", "Models/StadiumProps/TreeBMat",
                "Textures/VFX/ShotEnergyTrail",
                "Audio/Music/MainTheme", "Audio/Sfx/first_blow", "Audio/Sfx/final_blow", "Audio/Sfx/goal", "Audio/Sfx/boing"
            };
            foreach (string path in paths)
            {
                // The prebuilt stadium is instantiated asynchronously. Do not force all
                // clip/material references to load on its critical path.
                if (_bakedStadiumPrefab != null && path.StartsWith("Characters/CrowdSpectator/"))
                    continue;
                var request = Resources.LoadAsync<Object>(path);
                yield return request;
                if (request.asset != null) _common.Add(request.asset);
                // Crowd prefabs and stadium props are passed to their LOD helpers right after
                // loading.
                if (request.asset is GameObject crowdPrefab &&
                    (path == "Characters/CrowdSpectator/CrowdSpectator" ||
                     path == "Characters/CrowdSpectator/CrowdSpectatorFemale"))
                    CrowdLodMeshes.SharedVariants(crowdPrefab);
                if (request.asset is GameObject prop && path.StartsWith("Models/StadiumProps/"))
                    StadiumPropLod.Warm(prop);
                yield return null;
            }
            // Set even if some paths returned null, so builds waiting on it never stall on a
            // missing asset.
            _commonReady = true;
        }

        /// <summary>
        /// Unsubscribes, destroys any prepared world and clears the singleton only if it is this
        /// object, so a later Ensure creates a new one.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            CancelPreparedWorld();
            if (_instance == this) _instance = null;
        }
    }
}
