/*
 * Exercises direct network play and the server-facing side of hosting, driving Unity frames by
 * hand on the test thread. Each session test starts a host on port 0 and joins a guest to the
 * host's reported Port on loopback. RunUntil then pumps PlayerLoopDriver frames until a condition
 * holds or ten seconds pass, and End destroys both session objects and runs one more frame. The
 * port-mapping and menu tests start the in-process server app and point TF_UPNP_SSDP (and, for the
 * menu, UNITY_URL_MAP) at it through environment variables. They then read its HTTP endpoints with
 * Get to see what the game registered and removed. Both finally blocks clear TF_UPNP_SSDP before
 * stopping the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TacticsFootball.Core;
using TacticsFootball.Game;
using TacticsFootball.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// Direct network play: a host and a guest NetworkSession in one process, talking over
    /// 127.0.0.1 on a free port, with the frames driven by hand; and the host's port mapping and
    /// lobby listing against the replacement servers (lobby, UPnP gateway) started in-process.
    /// </summary>
    public sealed class NetworkTests
    {
        [Fact]
        public void GuestReadyBringsTheHostsSnapshot()
        {
            // The host is given port 0 and the guest joins host.Port, so the port actually bound
            // is read back rather than chosen here.
            NetworkSession host = NetworkSession.Host(0, "Ala");
            NetworkSession guest = NetworkSession.Join("127.0.0.1", host.Port, "Ola");
            try
            {
                // Both sides must report the opponent before the nickname and team checks, which
                // read what each side has received from the other.
                RunUntil(() => host.OpponentConnected && guest.OpponentConnected, "the greetings");
                Assert.Equal(("Ola", "Ala"), (host.GuestNickname, guest.OpponentNickname));
                // The host plays TeamA and the joining guest TeamB, the split the later tests rely
                // on when they pick players for each side.
                Assert.Equal((Team.TeamA, Team.TeamB), (host.LocalTeam, guest.LocalTeam));

                // A counter rather than a flag, so a ready delivered twice would fail the Equal(1)
                // check below.
                int readyEvents = 0;
                host.GuestReady += () => readyEvents++;
                MatchSnapshot received = null;
                // Subscribed before the host sends, so the snapshot cannot arrive before anyone
                // listens.
                guest.SnapshotReceived += snapshot => received = snapshot;
                guest.SendReadyToHost();
                RunUntil(() => host.GuestReadyReceived, "the guest's ready");
                Assert.Equal(1, readyEvents);

                // The seed only has to give a state worth shipping; it is serialized and compared,
                // not played.
                MatchState state = MatchFactory.CreateDefaultMatch(new BoardConfig(), 4242, 3);
                MatchSnapshot sent = MatchSnapshot.Capture(state, 1, 2, host.LocalNickname, host.GuestNickname);
                host.SendSnapshotToGuest(sent);
                RunUntil(() => received != null, "the snapshot");
                // The serialized text checks the snapshot as a whole, and the checksum check shows
                // that the state rebuilt on the guest equals the one captured on the host.
                Assert.Equal(sent.Serialize(), received.Serialize());
                Assert.Equal(NetworkRules.ComputeChecksum(state), NetworkRules.ComputeChecksum(received.CreateState()));
            }
            finally
            {
                // Runs even when an assertion fails, so the sessions do not outlive the test.
                End(host, guest);
            }
        }

        [Fact]
        public void GuestCommandIsAppliedByTheHostAndComesBackWithTheSameChecksum()
        {
            NetworkSession host = NetworkSession.Host(0, "Ala");
            NetworkSession guest = NetworkSession.Join("127.0.0.1", host.Port, "Ola");
            try
            {
                RunUntil(() => host.OpponentConnected && guest.OpponentConnected, "the greetings");
                MatchState hostState = MatchFactory.CreateDefaultMatch(new BoardConfig(), 777, 3);
                // The guest's state is rebuilt from a snapshot of the host's, so both links start
                // from identical states.
                MatchState guestState = MatchSnapshot.Capture(hostState, 1, 2, "Ala", "Ola").CreateState();
                var hostLink = new NetworkMatchLink(host, hostState);
                var guestLink = new NetworkMatchLink(guest, guestState);
                CommandRejection? guestRejection = null;
                guestLink.LocalCommandRejected += rejection => guestRejection = rejection;

                // TeamA opens: the host picks a player and ends his activation, handing the turn on.
                int hostPlayer = hostState.Players.First(p => p.Team == Team.TeamA).Id;
                hostLink.Submit(MatchCommand.Select(Team.TeamA, hostPlayer));
                // Each command is taken from the host link before the next is submitted; the guest
                // link then hands out the same two in the same order.
                Assert.Equal(MatchCommandType.SelectPlayer, Dequeue(hostLink).Type);
                hostLink.Submit(MatchCommand.EndActivation(Team.TeamA));
                Assert.Equal(MatchCommandType.EndActivation, Dequeue(hostLink).Type);
                Assert.Equal(MatchCommandType.SelectPlayer, Dequeue(guestLink).Type);
                Assert.Equal(MatchCommandType.EndActivation, Dequeue(guestLink).Type);
                // Once the guest has both commands, the turn belongs to TeamB, which the guest's
                // own commands below need.
                Assert.Equal(Team.TeamB, guestState.ActiveTeam);

                // A command for the host's team is refused on the guest before it is sent.
                guestLink.Submit(MatchCommand.Select(Team.TeamB, hostPlayer));
                // No frame runs between Submit and this check, so the refusal is raised inside
                // Submit itself: hostPlayer belongs to TeamA, not to the guest's TeamB.
                Assert.Equal(CommandRejection.NotYourPlayer, guestRejection);

                int guestPlayer = guestState.Players.First(p => p.Team == Team.TeamB).Id;
                guestLink.Submit(MatchCommand.Select(Team.TeamB, guestPlayer));
                // Both links hand out the command exactly as the guest submitted it.
                Assert.Equal(MatchCommand.Select(Team.TeamB, guestPlayer), Dequeue(hostLink));
                Assert.Equal(MatchCommand.Select(Team.TeamB, guestPlayer), Dequeue(guestLink));
                Assert.Equal(guestPlayer, hostState.SelectedPlayerId);
                // Equal checksums show that both states reached the same result after the same
                // three commands.
                Assert.Equal(NetworkRules.ComputeChecksum(hostState), NetworkRules.ComputeChecksum(guestState));
                // Only the host's link reports the match result.
                Assert.True(hostLink.SubmitsMatchReport);
                Assert.False(guestLink.SubmitsMatchReport);
            }
            finally
            {
                End(host, guest);
            }
        }

        [Fact]
        public void HostLeavingRaisesHostLeftAndHaltsTheGuestsMatch()
        {
            NetworkSession host = NetworkSession.Host(0, "Ala");
            NetworkSession guest = NetworkSession.Join("127.0.0.1", host.Port, "Ola");
            try
            {
                RunUntil(() => host.OpponentConnected && guest.OpponentConnected, "the greetings");
                // The link exists so that its OpponentConnectionChanged event can be observed; its
                // match state is never used.
                var guestLink = new NetworkMatchLink(guest, MatchFactory.CreateDefaultMatch(new BoardConfig(), 1, 3));
                bool hostLeft = false;
                // Nullable, so the assertion below fails if the event never fired, not only if it
                // fired with true.
                bool? opponentConnected = null;
                guest.HostLeft += () => hostLeft = true;
                guestLink.OpponentConnectionChanged += connected => opponentConnected = connected;

                // Destroying the host's object closes its side; the guest can only notice it
                // through the frames run below.
                UnityEngine.Object.Destroy(host.gameObject);
                RunUntil(() => hostLeft, "HostLeft");
                Assert.False(guest.OpponentConnected);
                Assert.False(opponentConnected);
            }
            finally
            {
                End(host, guest);
            }
        }

        [Fact]
        public void PortMappingIsAddedAndDeletedAtTheGatewayFoundBySearch()
        {
            // Port 0 for both the HTTP URL and the SSDP endpoint lets the server pick free ports,
            // and the warning level keeps the test output short.
            WebApplication app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--TF_UPNP_SSDP=127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            // A bare component whose only job is to run the mapping's coroutine.
            var host = new GameObject("UpnpTestHost").AddComponent<CoroutineHost>();
            try
            {
                // Set to the endpoint the gateway actually bound, so the mapping's search reaches
                // this server.
                Environment.SetEnvironmentVariable("TF_UPNP_SSDP", app.Services.GetRequiredService<UpnpGateway>().SsdpEndpoint.ToString());
                var mapping = new UpnpPortMapping();
                bool done = false;
                // Then wraps the coroutine so that its end flips done, which RunUntil waits for.
                host.StartCoroutine(Then(mapping.Add(47999), () => done = true));
                RunUntil(() => done, "the mapping");
                Assert.True(mapping.IsMapped);
                // The server lists mappings as JSON, so the check looks for the exact field and
                // value.
                Assert.Contains("\"externalPort\":47999", Get(app, "/upnp/mappings"));

                // DeleteAndForget returns before the server has the deletion, hence polling the
                // list until the port is gone.
                mapping.DeleteAndForget();
                RunUntil(() => !Get(app, "/upnp/mappings").Contains("47999"), "the deletion");
            }
            finally
            {
                // The variable is cleared first so no later test searches this server.
                Environment.SetEnvironmentVariable("TF_UPNP_SSDP", null);
                UnityEngine.Object.Destroy(host.gameObject);
                // Destroy takes effect at the end of a frame, so one frame runs before the app
                // stops.
                PlayerLoopDriver.RunFrame();
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void HostingFromTheMenuListsTheGameUntilTheHostLeaves()
        {
            WebApplication app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--TF_UPNP_SSDP=127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            var host = new GameObject("DirectMenuTestHost");
            Canvas canvas = UiSupport.CreateCanvas("DirectTestMenu", CanvasScaleProfile.MainMenu);
            try
            {
                // Both the lobby and relay base addresses are mapped to this server, so the menu's
                // requests land here.
                string url = app.Urls.First();
                Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://lobby.example=" + url + ";https://relay.example=" + url);
                Environment.SetEnvironmentVariable("TF_UPNP_SSDP", app.Services.GetRequiredService<UpnpGateway>().SsdpEndpoint.ToString());
                var menu = host.AddComponent<MultiplayerMenu>();
                menu.Build(canvas.transform);
                menu.Open();
                // Picked in advance so that the expected status text and the listed port can be
                // built from it.
                string port = FreePort().ToString();
                // The host-port field is found by its object name and filled in before the host
                // button is clicked.
                canvas.GetComponentsInChildren<InputField>().First(f => f.name == "HostPortInput").text = port;
                Click(canvas, "ZAŁÓŻ GRĘ");
                // The status line appears only after the game is listed, so the lobby and session
                // checks below can run at once.
                RunUntil(() => Texts(canvas).Contains("Czekamy na gracza na porcie " + port + ". Gra jest widoczna w lobby."), "the lobby listing");
                Assert.True(NetworkSession.Active.IsHost);
                Assert.Contains("\"port\":" + port, Get(app, "/tf-lobby/v1/games"));
                RunUntil(() => Get(app, "/upnp/mappings").Contains("\"externalPort\":" + port), "the port mapping");
                Assert.True(NetworkSession.Active.PortMapping.IsMapped);

                Click(canvas, "WRÓĆ");
                // The back button must both delist the game and drop the mapping; the lobby
                // answers with an empty games array once the game is gone.
                RunUntil(() => Get(app, "/tf-lobby/v1/games").Contains("\"games\":[]") && !Get(app, "/upnp/mappings").Contains(port), "the listing and mapping to go");
                Assert.Null(NetworkSession.Active);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TF_UPNP_SSDP", null);
                // Clears a session still left alive if an assertion failed before the back click.
                NetworkSession.DestroyActive();
                UnityEngine.Object.Destroy(canvas.gameObject);
                UnityEngine.Object.Destroy(host);
                PlayerLoopDriver.RunFrame();
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        // ---------------------------------------------------------------- helpers ------

        private static int FreePort()
        {
            // Binding port 0 on loopback lets the system pick a free port; the listener is stopped
            // at once so the menu can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void Click(Canvas canvas, string label)
        {
            // Takes the first button whose child text equals the label exactly; First throws if
            // none matches.
            canvas.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label).onClick.Invoke();
        }

        private static List<string> Texts(Canvas canvas)
        {
            return canvas.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        }

        private static string Get(WebApplication app, string path)
        {
            using (var http = new HttpClient())
            {
                // Blocks on the request, since the tests run frames synchronously on this thread.
                return http.GetStringAsync(app.Urls.First() + path).GetAwaiter().GetResult();
            }
        }

        private static IEnumerator Then(IEnumerator routine, Action done)
        {
            // Yielding the inner IEnumerator makes Unity run it as a nested coroutine to its end
            // before done is called.
            yield return routine;
            done();
        }

        /// <summary>Runs frames until the link hands over a command (at most 10 s of wall clock).</summary>
        private static MatchCommand Dequeue(NetworkMatchLink link)
        {
            MatchCommand command = default;
            bool taken = false;
            // The short-circuit stops TryDequeue being called again once a command is taken,
            // because a second call would take the next command and overwrite this one.
            RunUntil(() => taken || (taken = link.TryDequeue(out command, out _, out _)), "a command");
            return command;
        }

        /// <summary>Runs frames until the condition holds (at most 10 s of wall clock).</summary>
        private static void RunUntil(Func<bool> done, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Each pass runs one frame so sessions and coroutines advance, and sleeps 1 ms to give
            // socket and server threads time.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                PlayerLoopDriver.RunFrame();
                Thread.Sleep(1);
            }
            // The condition is checked once more, so a condition met on the final frame still
            // passes; the message names what timed out.
            Assert.True(done(), "Waited 10 s for " + what + ".");
        }

        private static void End(NetworkSession host, NetworkSession guest)
        {
            if (host != null)
            {
                UnityEngine.Object.Destroy(host.gameObject);
            }
            if (guest != null)
            {
                UnityEngine.Object.Destroy(guest.gameObject);
            }
            // One frame runs so the deferred destroys take effect before the next test.
            PlayerLoopDriver.RunFrame();
        }

        /// <summary>
        /// Empty component used only to own StartCoroutine calls.
        /// </summary>
        private sealed class CoroutineHost : MonoBehaviour
        {
        }
    }
}
