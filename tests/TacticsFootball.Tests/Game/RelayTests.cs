/*
 * Tests the relay multiplayer path against the in-process server: creating and joining sessions,
 * the event stream, commands and results through RelayMatchLink, and the menu's room list.
 * StartServer maps the relay base URL to the server through UNITY_URL_MAP and turns UPnP off. Stop
 * destroys the active RelaySession and the coroutine host, runs a frame, clears the client id and
 * shuts the server down. Raw calls go through Fetch, which starts a client coroutine on the host
 * component and runs frames until its success or failure callback fires. PollUntil repeats
 * long-polls from sequence 0. The client id is read from the environment, so CreateRaw, JoinRaw
 * and the tests set TF_RELAY_CLIENT_ID just before a player's first request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using TacticsFootball.Core;
using TacticsFootball.Game;
using TacticsFootball.Game.Relay;
using TacticsFootball.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// Relay sessions, the match link and the GRA SIECIOWA screen against the replacement relay
    /// server started in-process. Only one RelaySession can live in a process (creating or joining
    /// destroys the active one and sends its leave), so the second player of each test talks to
    /// the server through RelayMultiplayerClient directly; the two players get distinct client ids
    /// from TF_RELAY_CLIENT_ID, set before each one's first request.
    /// </summary>
    public sealed class RelayTests
    {
        [Fact]
        public void InstallationIdIsStableAndTheEnvironmentOverridesIt()
        {
            // Cleared so the id comes from the installation and not from a value left by another
            // test.
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", null);
            string id = MultiplayerFingerprint.Installation();
            // The installation id is 32 characters long and the same on a second call.
            Assert.Equal(32, id.Length);
            Assert.Equal(id, MultiplayerFingerprint.Installation());
            Assert.Equal(id, RelayProtocol.LocalClientId());
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", "  drugi-klient ");
            // The override is trimmed of surrounding spaces before use.
            Assert.Equal("drugi-klient", RelayProtocol.LocalClientId());
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", null);
        }

        [Fact]
        public void JoinedSessionKnowsTheCreatorAndEventsReachBothSides()
        {
            WebApplication app = StartServer();
            var host = new GameObject("RelayTestHost").AddComponent<CoroutineHost>();
            try
            {
                // The creator is made over the raw client, leaving the game's single RelaySession
                // for the joiner.
                RelaySessionDto creator = CreateRaw(host, "relay-test-creator", "Ola", "Pokój Oli");
                var creatorCredentials = new RelayCredentials(creator.sessionId, creator.peerId, creator.peerSecret);
                RelayRoomDto room = Assert.Single(Fetch<RelayRoomDto[]>(host, RelayMultiplayerClient.ListSessions));
                // The listed room carries the creator's code and names, the team as its int value
                // and the goal limit 3 that CreateRaw always sends.
                Assert.Equal((creator.joinCode, "Pokój Oli", "Ola", (int)NationalTeam.Poland, 3),
                    (room.joinCode, room.roomName, room.hostName, room.team, room.goalLimit));

                Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", "relay-test-joiner");
                RelaySession session = null;
                string failure = null;
                // The code is lowercased to check that a join still succeeds with the code in
                // another case.
                Run(host, RelaySession.Join(creator.joinCode.ToLowerInvariant(), "Kuba", s => session = s, f => failure = f),
                    () => session != null || failure != null);
                Assert.Null(failure);
                Assert.Same(session, RelaySession.Active);
                // The joiner plays TeamB, and the simulation authority stays with the creator's
                // peer.
                Assert.Equal((false, Team.TeamB, "Pokój Oli", "Ola", creator.peerId),
                    (session.IsCreator, session.LocalTeam, session.RoomName, session.OpponentNickname, session.AuthorityPeerId));
                Assert.False(session.IsSimulationAuthority);

                // Reads the creator's stream from its start; Last picks the newest peer_joined in
                // case more than one was read.
                RelayEventDto joined = PollUntil(host, creatorCredentials, e => e.type == "peer_joined").Last(e => e.type == "peer_joined");
                Assert.Equal((session.PeerId, "Kuba"), (joined.payload.peerId, joined.payload.playerName));

                // The creator leaves: the joiner hears it and takes over the simulation.
                string authority = null;
                // Subscribed before the creator leaves, so the authority change is not missed.
                session.AuthorityChanged += peer => authority = peer;
                // The creator leaves through the raw client; the session must then see both the
                // opponent gone and the authority handed to itself.
                RelayMultiplayerClient.SendLeaveAndForget(creatorCredentials);
                RunUntil(() => authority != null && !session.OpponentConnected, "peer_left and authority_changed");
                Assert.Equal(session.PeerId, authority);
                Assert.True(session.IsSimulationAuthority);
            }
            finally
            {
                Stop(app, host);
            }
        }

        [Fact]
        public void KickoffAndOneCommandTravelThroughTheRelay()
        {
            WebApplication app = StartServer();
            var host = new GameObject("RelayTestHost").AddComponent<CoroutineHost>();
            try
            {
                // The game's session here is the creator, so its id is set before Create sends
                // anything.
                Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", "relay-test-creator");
                RelaySession session = null;
                string failure = null;
                Run(host, RelaySession.Create("Ola", "Pokój Oli", NationalTeam.Poland, 3, s => session = s, f => failure = f),
                    () => session != null || failure != null);
                Assert.Null(failure);
                Assert.True(session.IsCreator && session.IsSimulationAuthority);
                // Join codes are six characters long.
                Assert.Equal(6, session.JoinCode.Length);

                RelaySessionDto guest = JoinRaw(host, "relay-test-guest", session.JoinCode, "Kuba");
                var guestCredentials = new RelayCredentials(guest.sessionId, guest.peerId, guest.peerSecret);
                var link = new RelayMatchLink(session, new BoardConfig());
                RelayStateEnvelope initial = null;
                link.InitialStateAvailable += envelope => initial = envelope;
                // Bound now so that the check at the end can find the overlay's text under the
                // session object.
                RelayDevOverlay.Bind(link);
                // Waits until the guest's raw join has reached the session.
                RunUntil(() => session.OpponentPresent, "peer_joined");

                // Both players report their setup, as GameBootstrap does; the creator's goal limit wins.
                link.AnnounceSetup(NationalTeam.Poland, 3, "Ola");
                var setup = new RelayCommandRequest
                {
                    actionId = guest.peerId + "-1",
                    payload = new RelayCommandPayload { kind = "setup", nation = (int)NationalTeam.England, goalLimit = 5, nickname = "Kuba" }
                };
                // The guest's setup goes through the raw command endpoint, proposing England, a
                // limit of 5 and its nickname; kickoff follows once both setups are in.
                Fetch<RelayCommandResponse>(host, (sent, failed) => RelayMultiplayerClient.SendCommand(guestCredentials, setup, sent, failed));
                RunUntil(() => initial != null, "kickoff");

                // Kit ids are the nations' int values, Poland for Team A and England for Team B,
                // and the limit is 3, not the guest's 5.
                Assert.True(RelayMatchLink.TryBuildState(initial, out MatchState state, out MatchSnapshot snapshot));
                Assert.Equal(((int)NationalTeam.Poland, (int)NationalTeam.England, 3, "Ola", "Kuba"),
                    (snapshot.TeamAKitId, snapshot.TeamBKitId, snapshot.WinningScore, snapshot.HostNickname, snapshot.GuestNickname));
                // The built state is attached so that later results are applied to the same object
                // the assertions read.
                link.AttachState(state, initial.setup);

                // Team A's forward (player 3) starts with the ball; the creator plays Team A.
                link.Submit(MatchCommand.Select(Team.TeamA, 3));
                MatchCommand command = default;
                CommandResult result = default;
                bool dequeued = false;
                // Polled each frame as the match controller does; a dequeued result is gone, hence the flag.
                RunUntil(() => dequeued = dequeued || link.TryDequeue(out command, out result, out _), "the command's result");
                Assert.Equal(MatchCommand.Select(Team.TeamA, 3), command);
                Assert.True(result.Accepted);
                Assert.Equal(3, state.SelectedPlayerId);
                // Revision 1 was the kickoff, so the first command's result is revision 2.
                Assert.Equal(2, session.CurrentRevision);

                // The guest's stream, read from its start, holds both the kickoff result and the
                // selection at revision 2.
                List<RelayEventDto> seen = PollUntil(host, guestCredentials, e => e.type == "game_result" && e.payload.revision == 2);
                Assert.Contains(seen, e => e.type == "game_result" && e.payload.actionId == "kickoff");
                RelayResultEvent selected = seen.First(e => e.type == "game_result" && e.payload.revision == 2).payload.@event;
                Assert.Equal((session.PeerId, (int)MatchCommandType.SelectPlayer, true),
                    (selected.fromPeerId, selected.commandType, selected.accepted));

                // The overlay shows the session and samples the ping.
                RunUntil(() => session.CurrentLatencyMs > 0
                    && session.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith("RELAY " + session.JoinCode)), "the overlay");
            }
            finally
            {
                Stop(app, host);
            }
        }

        [Fact]
        public void GuestKeepsTheAuthoritysChecksumThroughATackle()
        {
            WebApplication app = StartServer();
            var host = new GameObject("RelayTestHost").AddComponent<CoroutineHost>();
            try
            {
                // The test plays the authority over the raw client; the guest is the game's own session and link.
                RelaySessionDto creator = CreateRaw(host, "relay-test-creator", "Ola", "Pokój Oli");
                var authority = new RelayCredentials(creator.sessionId, creator.peerId, creator.peerSecret);
                // The guest is the game's own session, so its id is set before Join.
                Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", "relay-test-guest");
                RelaySession session = null;
                string failure = null;
                Run(host, RelaySession.Join(creator.joinCode, "Kuba", s => session = s, f => failure = f), () => session != null || failure != null);
                Assert.Null(failure);
                var link = new RelayMatchLink(session, new BoardConfig());
                RelayStateEnvelope initial = null;
                link.InitialStateAvailable += envelope => initial = envelope;

                // The setup is a serialized snapshot of a seed-7 default match, round-tripped so
                // the authority simulates from exactly what the guest will build.
                string setup = MatchSnapshot.Capture(MatchFactory.CreateDefaultMatch(new BoardConfig(), 7), 0, 1, "Ola", "Kuba").Serialize();
                Assert.True(MatchSnapshot.TryDeserialize(setup, out MatchSnapshot snapshot));
                MatchState simulated = snapshot.CreateState();
                // Publishes the authority's current live state with the fixed setup as the result
                // at the given revision, with an action id derived from that revision.
                void Publish(long revision, RelayResultEvent evt)
                {
                    var envelope = new RelayStateEnvelope { revision = revision, setup = setup, live = LiveStateCodec.Serialize(simulated.CaptureLiveState()) };
                    var request = new RelayResultRequest { actionId = "a" + revision, revision = revision, phase = "INPUT", state = envelope, @event = evt };
                    Fetch<RelayResultResponse>(host, (sent, failed) => RelayMultiplayerClient.SendResult(authority, request, sent, failed));
                }
                // Revision 1 is the kickoff, which makes the guest link raise
                // InitialStateAvailable.
                Publish(1, new RelayResultEvent { kind = "kickoff" });
                RunUntil(() => initial != null, "kickoff");
                Assert.True(RelayMatchLink.TryBuildState(initial, out MatchState state, out _));
                link.AttachState(state, initial.setup);

                // Team A's forward carries the ball to i7; Team B's forward steps next to him and tackles,
                // which marks the tackler: a flag the live state does not carry but the checksum does.
                MatchCommand[] commands =
                {
                    MatchCommand.Select(Team.TeamA, 3), MatchCommand.Move(Team.TeamA, new GridCoord(8, 6)), MatchCommand.EndActivation(Team.TeamA),
                    MatchCommand.Select(Team.TeamB, 7), MatchCommand.Move(Team.TeamB, new GridCoord(9, 6)), MatchCommand.Tackle(Team.TeamB)
                };
                // Each command is applied to the authority's copy first, and its result carries
                // the checksum after that command; revisions run from 2 to 7.
                for (int index = 0; index < commands.Length; index++)
                {
                    MatchCommand command = commands[index];
                    Assert.True(MatchCommandProcessor.Apply(simulated, command).Accepted);
                    Publish(index + 2, new RelayResultEvent
                    {
                        kind = "command", commandType = (int)command.Type, issuerTeam = (int)command.IssuerTeam, accepted = true,
                        targetPlayerId = command.TargetPlayerId, targetX = command.TargetX, targetY = command.TargetY,
                        checksum = NetworkRules.ComputeChecksum(simulated)
                    });
                    bool dequeued = false;
                    // Checking after each dequeue pins any drift to the command that caused it.
                    RunUntil(() => dequeued = dequeued || link.TryDequeue(out _, out _, out _), "result " + (index + 2));
                    Assert.Equal(NetworkRules.ComputeChecksum(simulated), NetworkRules.ComputeChecksum(state));
                }
                // The tackler's flag is set on the guest's own state, not only on the authority's.
                Assert.True(state.GetPlayer(7).HasTackledThisActivation);
            }
            finally
            {
                Stop(app, host);
            }
        }

        [Fact]
        public void MenuListsOpenRoomsAndShowsWhyAJoinFailed()
        {
            WebApplication app = StartServer();
            var host = new GameObject("RelayTestHost").AddComponent<CoroutineHost>();
            Canvas canvas = UiSupport.CreateCanvas("RelayTestMenu", CanvasScaleProfile.MainMenu);
            try
            {
                // A room must exist before the menu opens so that its list has something to show.
                CreateRaw(host, "relay-test-creator", "Ola", "Pokój Oli");
                // Set before the menu makes any request, so its calls use the joiner's id.
                Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", "relay-test-joiner");
                var menu = host.gameObject.AddComponent<MultiplayerMenu>();
                menu.Build(canvas.transform);
                menu.Open();
                // Only the room and host name at the start of the line are checked.
                RunUntil(() => Texts(canvas).Any(t => t.StartsWith("Pokój Oli · Ola · ")), "the room list");

                // No code has a '1' in it, so this one names no room.
                canvas.GetComponentInChildren<InputField>().text = "zzzz11";
                canvas.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == "DOŁĄCZ").onClick.Invoke();
                // Waits for the menu's error text, then checks that the failed join left no active
                // session.
                RunUntil(() => Texts(canvas).Contains("Nie ma sesji o takim kodzie."), "the join error");
                Assert.Null(RelaySession.Active);
            }
            finally
            {
                UnityEngine.Object.Destroy(canvas.gameObject);
                Stop(app, host);
            }
        }

        // ---------------------------------------------------------------- helpers ------

        /// <summary>The replacement servers on a free port, with the relay's base URL mapped to it.</summary>
        private static WebApplication StartServer()
        {
            // UPnP is turned off, as the relay tests need no gateway.
            WebApplication app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--TF_UPNP_SSDP=off", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            // Points the relay base URL at the port the server actually bound.
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://relay.example=" + app.Urls.First());
            return app;
        }

        private static void Stop(WebApplication app, CoroutineHost host)
        {
            // The session is destroyed while the server still runs, and one frame lets the
            // destroys take effect before the server stops.
            RelaySession.DestroyActive();
            UnityEngine.Object.Destroy(host.gameObject);
            PlayerLoopDriver.RunFrame();
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", null);
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        private static RelaySessionDto CreateRaw(MonoBehaviour host, string clientId, string nickname, string roomName)
        {
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", clientId);
            return Fetch<RelaySessionDto>(host, (read, failed) =>
                RelayMultiplayerClient.CreateSession(nickname, roomName, (int)NationalTeam.Poland, 3, read, failed));
        }

        private static RelaySessionDto JoinRaw(MonoBehaviour host, string clientId, string joinCode, string nickname)
        {
            Environment.SetEnvironmentVariable("TF_RELAY_CLIENT_ID", clientId);
            return Fetch<RelaySessionDto>(host, (read, failed) => RelayMultiplayerClient.JoinSession(joinCode, nickname, read, failed));
        }

        /// <summary>Long-polls a peer's events from the start until one matches; returns all read so far.</summary>
        private static List<RelayEventDto> PollUntil(MonoBehaviour host, RelayCredentials credentials, Func<RelayEventDto, bool> match)
        {
            var seen = new List<RelayEventDto>();
            long after = 0;
            Stopwatch watch = Stopwatch.StartNew();
            while (!seen.Any(match) && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                RelayEventsResponse response = Fetch<RelayEventsResponse>(host, (read, failed) =>
                    RelayMultiplayerClient.PollEvents(credentials, after, 1, new RelayRequestHandle(), read, failed));
                seen.AddRange(response.events);
                after = response.lastSeq;
            }
            // Fails if no matching event came within ten seconds.
            Assert.Contains(seen, e => match(e));
            return seen;
        }

        /// <summary>Runs one of the client's coroutines to its answer, which must be a success.</summary>
        private static T Fetch<T>(MonoBehaviour host, Func<Action<T>, Action<RelayFailure>, IEnumerator> request) where T : class
        {
            T value = null;
            RelayFailure? failure = null;
            // Waits for either callback, so a failure ends the wait at once and is then reported
            // by Assert.Null.
            Run(host, request(read => value = read, failed => failure = failed), () => value != null || failure != null);
            Assert.Null(failure);
            return value;
        }

        private static void Run(MonoBehaviour host, IEnumerator routine, Func<bool> done)
        {
            host.StartCoroutine(routine);
            // The routine advances only while RunUntil runs frames.
            RunUntil(done, "the request");
        }

        /// <summary>Runs frames until the condition holds (at most 10 s of wall clock).</summary>
        private static void RunUntil(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                PlayerLoopDriver.RunFrame();
                Thread.Sleep(1);
            }
            // The condition is checked once more, so a condition met on the final frame still
            // passes.
            Assert.True(done(), "Waited 10 s for " + what + ".");
        }

        private static List<string> Texts(Canvas canvas)
        {
            return canvas.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        }

        /// <summary>
        /// Empty component used only to own StartCoroutine calls.
        /// </summary>
        private sealed class CoroutineHost : MonoBehaviour
        {
        }
    }
}
