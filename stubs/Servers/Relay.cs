// Stand-in for the game's relay server (not any real server's code): written from the game's relay
// clients, Relay/RelayMultiplayerClient.cs, RelaySession.cs, RelayEventStream.cs,
// RelayProtocol.cs, RelayCredentials.cs and RelayMatchLink.cs. It keeps sessions in memory, one
// event log per session, forwards commands to the simulation authority and publishes its results.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// The relay under <c>/tf-lobby/v2</c>. Peers authenticate with <c>X-Peer-Id</c> and
    /// <c>X-Peer-Secret</c>. Events: peer_joined, peer_left, peer_timeout, peer_reconnected,
    /// authority_changed, game_command (to the authority only), game_result, presentation_finished.
    /// A connected peer that makes no request and holds no long-poll for
    /// TF_RELAY_PEER_TIMEOUT_SECONDS (default 60) times out; authority passes to the connected peer
    /// with the lowest priority (join order: creator 0). A session nobody is connected to for
    /// TF_RELAY_SESSION_IDLE_SECONDS (default 600) is dropped; all peers leaving drops it at once.
    /// </summary>
    public sealed class Relay
    {
        public const string ProtocolUuid = "c4b7e2a9-51d3-4f8e-9a6b-7d2c0e1f3a58";
        const string Base = "/tf-lobby/v2/sessions";
        const int MaxWaitSeconds = 25;
        const string JoinCodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        readonly object _gate = new object();
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly TimeSpan _peerTimeout;
        readonly TimeSpan _sessionIdle;
        readonly int _maxSessions;
        readonly int _eventsKept;
        Timer _sweeper;

        public Relay(IConfiguration configuration)
        {
            _peerTimeout = TimeSpan.FromSeconds(configuration.GetValue("TF_RELAY_PEER_TIMEOUT_SECONDS", 60.0));
            _sessionIdle = TimeSpan.FromSeconds(configuration.GetValue("TF_RELAY_SESSION_IDLE_SECONDS", 600.0));
            _maxSessions = configuration.GetValue("TF_RELAY_MAX_SESSIONS", 100);
            _eventsKept = Math.Max(1, configuration.GetValue("TF_RELAY_EVENTS_KEPT", 1000));
        }

        public void Map(WebApplication app)
        {
            app.MapGet(Base, ListSessions);
            app.MapPost(Base, CreateSession);
            app.MapPost(Base + "/join", JoinSession);
            app.MapPost(Base + "/{sid}/reconnect", Reconnect);
            app.MapGet(Base + "/{sid}", GetSession);
            app.MapGet(Base + "/{sid}/events", PollEvents);
            app.MapPost(Base + "/{sid}/command", Command);
            app.MapPost(Base + "/{sid}/result", Result);
            app.MapPost(Base + "/{sid}/presentation/done", PresentationDone);
            app.MapPost(Base + "/{sid}/leave", Leave);
            app.Lifetime.ApplicationStarted.Register(() => _sweeper = new Timer(_ => Sweep(DateTime.UtcNow), null, 1000, 1000));
            app.Lifetime.ApplicationStopping.Register(() => _sweeper?.Dispose());
        }

        // ---- Discovery, create, join, reconnect ----------------------------------------------

        /// <summary>
        /// Rooms open to join: still in the lobby, one peer, the creator connected.
        /// </summary>
        Task ListSessions(HttpContext context)
        {
            var rooms = new JsonArray();
            lock (_gate)
            {
                foreach (var s in _sessions.Values)
                {
                    var creator = s.Peers.FirstOrDefault(p => p.IsCreator);
                    if (s.Phase != "LOBBY" || creator == null || !creator.Connected || s.Peers.Count(p => !p.Left) >= 2) continue;
                    rooms.Add(new JsonObject
                    {
                        ["sessionId"] = s.Id,
                        ["joinCode"] = s.JoinCode,
                        ["roomName"] = s.RoomName,
                        ["hostName"] = creator.PlayerName,
                        ["platform"] = creator.Platform,
                        ["team"] = s.Team,
                        ["goalLimit"] = s.GoalLimit,
                        ["gameplayBuildUuid"] = s.GameplayBuildUuid
                    });
                }
            }
            return ServerApp.WriteJson(context, 200, new JsonObject { ["multiplayerProtocolUuid"] = ProtocolUuid, ["sessions"] = rooms });
        }

        /// <summary>
        /// Reads a create or join body; answers 400 when it can't be read and 426 when its protocol
        /// differs, and then returns null.
        /// </summary>
        async Task<JsonObject> ReadOpening(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context) as JsonObject;
            if (body == null)
            {
                await Fail(context, 400, "bad_request", "Nieczytelne zapytanie.", null);
                return null;
            }
            if (ServerApp.Str(body, "multiplayerProtocolUuid") != ProtocolUuid)
            {
                await Fail(context, 426, "multiplayer_protocol_mismatch", ProtocolUuid, null);
                return null;
            }
            return body;
        }

        async Task CreateSession(HttpContext context)
        {
            var body = await ReadOpening(context);
            if (body == null)
            {
                return;
            }
            JsonObject dto;
            lock (_gate)
            {
                if (_sessions.Count >= _maxSessions)
                {
                    dto = null;
                }
                else
                {
                    string playerName = ServerApp.Str(body, "playerName");
                    string roomName = ServerApp.Str(body, "roomName");
                    var session = new Session
                    {
                        Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(),
                        JoinCode = NewJoinCode(),
                        RoomName = roomName.Length > 0 ? roomName : playerName,
                        Team = ServerApp.Int(body, "team"),
                        GoalLimit = ServerApp.Int(body, "goalLimit"),
                        GameplayBuildUuid = ServerApp.Str(body, "gameplayBuildUuid")
                    };
                    var creator = NewPeer(body, 0, true);
                    session.Peers.Add(creator);
                    session.AuthorityPeerId = creator.Id;
                    _sessions[session.Id] = session;
                    dto = SessionDto(session, creator);
                }
            }
            if (dto == null) await Fail(context, 503, "too_many_sessions", "Serwer ma za dużo otwartych sesji.", null);
            else await ServerApp.WriteJson(context, 201, dto);
        }

        async Task JoinSession(HttpContext context)
        {
            var body = await ReadOpening(context);
            if (body == null)
            {
                return;
            }
            string code = ServerApp.Str(body, "joinCode").Trim().ToUpperInvariant();
            string clientId = ServerApp.Str(body, "clientId");
            int status = 200;
            string error = null;
            JsonObject dto = null;
            lock (_gate)
            {
                var session = _sessions.Values.FirstOrDefault(s => s.JoinCode == code);
                var known = session?.Peers.FirstOrDefault(p => clientId.Length > 0 && p.ClientId == clientId);
                if (session == null)
                {
                    status = 404;
                    error = "unknown_join_code";
                }
                else if (ServerApp.Str(body, "gameplayBuildUuid") != session.GameplayBuildUuid)
                {
                    status = 409;
                    error = "gameplay_build_mismatch";
                }
                else if (known != null)
                {
                    // The same client joining again takes back its own seat.
                    if (known.Left)
                    {
                        known.Left = false;
                        known.Connected = true;
                        Emit(session, "peer_joined", PeerJoinedPayload(known), null);
                    }
                    else
                    {
                        MarkAlive(session, known);
                    }
                    known.PlayerName = ServerApp.Str(body, "playerName");
                    dto = SessionDto(session, known);
                }
                else if (session.Peers.Count(p => !p.Left) >= 2)
                {
                    status = 409;
                    error = "session_full";
                }
                else
                {
                    session.Peers.RemoveAll(p => p.Left);
                    var peer = NewPeer(body, session.Peers.Max(p => p.Priority) + 1, false);
                    session.Peers.Add(peer);
                    Emit(session, "peer_joined", PeerJoinedPayload(peer), null);
                    if (Find(session, session.AuthorityPeerId)?.Connected != true) HandOver(session, "peer_joined");
                    dto = SessionDto(session, peer);
                }
            }
            if (dto == null) await Fail(context, status, error, MessageFor(error), null);
            else await ServerApp.WriteJson(context, 200, dto);
        }

        /// <summary>
        /// The client sends no credentials here: its clientId names its seat. 404 for an unknown
        /// session, 403 for a client with no seat (or one that left).
        /// </summary>
        async Task Reconnect(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context) as JsonObject;
            string sid = (string)context.Request.RouteValues["sid"];
            string clientId = ServerApp.Str(body, "clientId");
            if (body != null && ServerApp.Str(body, "multiplayerProtocolUuid") != ProtocolUuid)
            {
                await Fail(context, 426, "multiplayer_protocol_mismatch", ProtocolUuid, null);
                return;
            }
            int status = 200;
            JsonObject dto = null;
            lock (_gate)
            {
                Session session;
                if (!_sessions.TryGetValue(sid, out session))
                {
                    status = 404;
                }
                else
                {
                    var peer = session.Peers.FirstOrDefault(p => clientId.Length > 0 && p.ClientId == clientId && !p.Left);
                    if (peer == null)
                    {
                        status = 403;
                    }
                    else
                    {
                        MarkAlive(session, peer);
                        dto = SessionDto(session, peer);
                    }
                }
            }
            if (status == 404) await Fail(context, 404, "session_not_found", MessageFor("session_not_found"), null);
            else if (status == 403) await Fail(context, 403, "not_a_peer", "Ten klient nie jest graczem tej sesji.", null);
            else await ServerApp.WriteJson(context, 200, dto);
        }

        // ---- Authenticated calls ----------------------------------------------------------------

        Task GetSession(HttpContext context)
        {
            JsonObject dto = null;
            var failure = Authenticate(context, (session, peer) => dto = SessionDto(session, peer));
            return failure ?? ServerApp.WriteJson(context, 200, dto);
        }

        /// <summary>
        /// Long-poll: answers at once when events for this peer exist after <c>after</c>, else
        /// holds up to <c>wait</c> (at most 25) seconds and answers <c>{"lastSeq":cur,"events":[]}</c>.
        /// 410 with lastSeq when <c>after</c> is older than the kept log or newer than its end.
        /// </summary>
        async Task PollEvents(HttpContext context)
        {
            long after;
            int wait;
            if (!long.TryParse(context.Request.Query["after"], out after)) after = 0;
            if (!int.TryParse(context.Request.Query["wait"], out wait)) wait = MaxWaitSeconds;
            wait = Math.Clamp(wait, 0, MaxWaitSeconds);
            Session session = null;
            Peer peer = null;
            bool outOfRange = false;
            var failure = Authenticate(context, (s, p) =>
            {
                session = s;
                peer = p;
                long firstKept = s.Events.Count > 0 ? s.Events[0].Seq : s.LastSeq + 1;
                outOfRange = after < firstKept - 1 || after > s.LastSeq;
                if (!outOfRange) p.PollsInFlight++;
            });
            if (failure != null)
            {
                await failure;
                return;
            }
            if (outOfRange)
            {
                long lastSeq;
                lock (_gate)
                {
                    lastSeq = session.LastSeq;
                }
                await Fail(context, 410, "resync_required", "Zdarzenia po tym numerze nie są już dostępne.", lastSeq);
                return;
            }
            var deadline = DateTime.UtcNow.AddSeconds(wait);
            try
            {
                while (true)
                {
                    JsonObject answer = null;
                    Task changed;
                    bool gone;
                    lock (_gate)
                    {
                        gone = !_sessions.ContainsKey(session.Id);
                        var events = new JsonArray();
                        foreach (var e in session.Events)
                        {
                            if (e.Seq > after && (e.ToPeerId == null || e.ToPeerId == peer.Id)) events.Add(e.ToJson());
                        }
                        if (events.Count > 0 || DateTime.UtcNow >= deadline) answer = new JsonObject { ["lastSeq"] = session.LastSeq, ["events"] = events };
                        changed = session.Changed.Task;
                    }
                    if (gone)
                    {
                        await Fail(context, 404, "session_not_found", MessageFor("session_not_found"), null);
                        return;
                    }
                    if (answer != null)
                    {
                        await ServerApp.WriteJson(context, 200, answer);
                        return;
                    }
                    var remaining = deadline - DateTime.UtcNow;
                    if (remaining > TimeSpan.Zero)
                    {
                        await Task.WhenAny(changed, Task.Delay(remaining, context.RequestAborted));
                    }
                    if (context.RequestAborted.IsCancellationRequested) return;
                }
            }
            finally
            {
                lock (_gate)
                {
                    peer.PollsInFlight--;
                    peer.LastSeen = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Forwards a command to the authority as game_command, fromPeerId from X-Peer-Id.
        /// </summary>
        async Task Command(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context) as JsonObject;
            if (body == null)
            {
                await Fail(context, 400, "bad_request", "Nieczytelna komenda.", null);
                return;
            }
            var failure = Authenticate(context, (session, peer) =>
            {
                Emit(session, "game_command", new JsonObject
                {
                    ["actionId"] = ServerApp.Str(body, "actionId"),
                    ["revision"] = ServerApp.Long(body, "revision"),
                    ["fromPeerId"] = peer.Id,
                    ["payload"] = ServerApp.Copy(body, "payload") ?? new JsonObject()
                }, session.AuthorityPeerId);
            });
            await (failure ?? ServerApp.WriteJson(context, 200, new JsonObject()));
        }

        /// <summary>
        /// Accepts a result only from the authority and only for revision == current + 1; stores
        /// it and publishes game_result to every peer. PRESENTATION opens a presentation the
        /// connected peers must finish.
        /// </summary>
        async Task Result(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context) as JsonObject;
            if (body == null)
            {
                await Fail(context, 400, "bad_request", "Nieczytelny wynik.", null);
                return;
            }
            int status = 200;
            string error = null;
            long current = 0;
            var failure = Authenticate(context, (session, peer) =>
            {
                long revision = ServerApp.Long(body, "revision");
                string phase = ServerApp.Str(body, "phase");
                if (peer.Id != session.AuthorityPeerId)
                {
                    status = 403;
                    error = "not_authority";
                }
                else if (revision != session.CurrentRevision + 1)
                {
                    status = 409;
                    error = "revision_conflict";
                }
                else if (phase != "INPUT" && phase != "PRESENTATION" && phase != "FINISHED")
                {
                    status = 400;
                    error = "bad_phase";
                }
                else
                {
                    session.CurrentRevision = revision;
                    session.Phase = phase;
                    session.LastState = ServerApp.Copy(body, "state") as JsonObject ?? EmptyState();
                    session.Presentation = null;
                    if (phase == "PRESENTATION")
                    {
                        session.Presentation = new Presentation
                        {
                            Id = "pres-" + revision + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant(),
                            Revision = revision,
                            Required = session.Peers.Where(p => p.Connected).Select(p => p.Id).ToList()
                        };
                    }
                    Emit(session, "game_result", new JsonObject
                    {
                        ["actionId"] = ServerApp.Str(body, "actionId"),
                        ["revision"] = revision,
                        ["phase"] = phase,
                        ["presentationId"] = session.Presentation?.Id ?? string.Empty,
                        ["state"] = session.LastState.DeepClone(),
                        ["event"] = ServerApp.Copy(body, "event") ?? new JsonObject(),
                        ["fromPeerId"] = peer.Id
                    }, null);
                }
                current = session.CurrentRevision;
            });
            if (failure != null) await failure;
            else if (error != null) await Fail(context, status, error, MessageFor(error), null, current);
            else await ServerApp.WriteJson(context, 200, new JsonObject { ["currentRevision"] = current });
        }

        async Task PresentationDone(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context);
            string presentationId = ServerApp.Str(body, "presentationId");
            bool finished = true;
            var failure = Authenticate(context, (session, peer) =>
            {
                var presentation = session.Presentation;
                // A presentation that is no longer open is over, for this peer too.
                if (presentation == null || presentation.Id != presentationId) return;
                if (!presentation.Ready.Contains(peer.Id)) presentation.Ready.Add(peer.Id);
                finished = CheckPresentation(session, "all_ready");
            });
            await (failure ?? ServerApp.WriteJson(context, 200, new JsonObject { ["finished"] = finished }));
        }

        Task Leave(HttpContext context)
        {
            var failure = Authenticate(context, (session, peer) =>
            {
                peer.Left = true;
                peer.Connected = false;
                Emit(session, "peer_left", new JsonObject { ["peerId"] = peer.Id }, null);
                AfterDeparture(session, "left", "peer_left");
                if (session.Peers.All(p => p.Left)) Remove(session);
            });
            return failure ?? ServerApp.WriteJson(context, 200, new JsonObject());
        }

        // ---- State changes (all under _gate) -----------------------------------------------------

        /// <summary>
        /// Checks X-Peer-Id / X-Peer-Secret and runs <paramref name="action"/> under the lock,
        /// returning null; or writes 404 (unknown session) / 401 (bad or revoked credentials) and
        /// returns that write.
        /// </summary>
        Task Authenticate(HttpContext context, Action<Session, Peer> action)
        {
            string sid = (string)context.Request.RouteValues["sid"];
            string peerId = context.Request.Headers["X-Peer-Id"].ToString();
            string secret = context.Request.Headers["X-Peer-Secret"].ToString();
            long lastSeq;
            lock (_gate)
            {
                Session session;
                if (!_sessions.TryGetValue(sid, out session))
                {
                    return Fail(context, 404, "session_not_found", MessageFor("session_not_found"), null);
                }
                var peer = Find(session, peerId);
                if (peer != null && !peer.Left && peer.Secret == secret)
                {
                    MarkAlive(session, peer);
                    action(session, peer);
                    return null;
                }
                lastSeq = session.LastSeq;
            }
            return Fail(context, 401, "unauthorized", "Złe dane uwierzytelniające gracza.", lastSeq);
        }

        /// <summary>
        /// A request from a peer marks it seen; a timed-out peer coming back is reconnected, and
        /// takes the authority if the authority is not connected.
        /// </summary>
        void MarkAlive(Session session, Peer peer)
        {
            peer.LastSeen = DateTime.UtcNow;
            if (peer.Connected) return;
            peer.Connected = true;
            Emit(session, "peer_reconnected", new JsonObject { ["peerId"] = peer.Id }, null);
            if (Find(session, session.AuthorityPeerId)?.Connected != true) HandOver(session, "reconnect");
        }

        /// <summary>
        /// After a peer left or timed out: a new authority if it was the authority, and the open
        /// presentation no longer waits for it.
        /// </summary>
        void AfterDeparture(Session session, string authorityReason, string presentationReason)
        {
            var authority = Find(session, session.AuthorityPeerId);
            if (authority == null || !authority.Connected) HandOver(session, authorityReason);
            if (session.Presentation != null) CheckPresentation(session, presentationReason);
        }

        /// <summary>
        /// Gives the authority to the connected peer with the lowest priority; with none connected
        /// it stays where it is.
        /// </summary>
        void HandOver(Session session, string reason)
        {
            var next = session.Peers.Where(p => p.Connected).OrderBy(p => p.Priority).FirstOrDefault();
            if (next == null || next.Id == session.AuthorityPeerId) return;
            string previous = session.AuthorityPeerId;
            session.AuthorityPeerId = next.Id;
            Emit(session, "authority_changed", new JsonObject
            {
                ["authorityPeerId"] = next.Id,
                ["previousAuthorityPeerId"] = previous,
                ["reason"] = reason
            }, null);
        }

        /// <summary>
        /// Finishes the open presentation when every required peer still connected is ready:
        /// phase INPUT and presentation_finished to all.
        /// </summary>
        bool CheckPresentation(Session session, string reason)
        {
            var presentation = session.Presentation;
            foreach (var id in presentation.Required)
            {
                var peer = Find(session, id);
                if (peer != null && peer.Connected && !presentation.Ready.Contains(id)) return false;
            }
            session.Presentation = null;
            session.Phase = "INPUT";
            Emit(session, "presentation_finished", new JsonObject
            {
                ["presentationId"] = presentation.Id,
                ["phase"] = "INPUT",
                ["reason"] = reason,
                ["readyPeers"] = ServerApp.Strings(presentation.Ready)
            }, null);
            return true;
        }

        /// <summary>
        /// Appends to the session's log (to one peer when <paramref name="toPeerId"/> is set),
        /// drops the oldest past TF_RELAY_EVENTS_KEPT and wakes the long-polls.
        /// </summary>
        void Emit(Session session, string type, JsonObject payload, string toPeerId)
        {
            session.LastSeq++;
            session.Events.Add(new Event
            {
                Seq = session.LastSeq,
                Type = type,
                At = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                Payload = payload,
                ToPeerId = toPeerId
            });
            if (session.Events.Count > _eventsKept) session.Events.RemoveRange(0, session.Events.Count - _eventsKept);
            Wake(session);
        }

        static void Wake(Session session)
        {
            var changed = session.Changed;
            session.Changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            changed.TrySetResult(true);
        }

        void Remove(Session session)
        {
            _sessions.Remove(session.Id);
            Wake(session);
        }

        /// <summary>
        /// Times out peers that stopped polling, and drops sessions nobody has been connected to
        /// for a while. Runs every second; public so tests can drive it with their own clock.
        /// </summary>
        public void Sweep(DateTime now)
        {
            lock (_gate)
            {
                foreach (var session in _sessions.Values.ToList())
                {
                    foreach (var peer in session.Peers)
                    {
                        if (!peer.Connected || peer.PollsInFlight > 0 || now - peer.LastSeen <= _peerTimeout) continue;
                        peer.Connected = false;
                        Emit(session, "peer_timeout", new JsonObject { ["peerId"] = peer.Id }, null);
                        AfterDeparture(session, "timeout", "peer_timeout");
                    }
                    if (session.Peers.All(p => !p.Connected) && session.Peers.All(p => now - p.LastSeen > _sessionIdle)) Remove(session);
                }
            }
        }

        // ---- Shapes -----------------------------------------------------------------------------

        Peer NewPeer(JsonObject body, int priority, bool creator)
        {
            return new Peer
            {
                Id = "peer-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant(),
                Secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(),
                ClientId = ServerApp.Str(body, "clientId"),
                PlayerName = ServerApp.Str(body, "playerName"),
                Platform = ServerApp.Str(body, "platform"),
                Priority = priority,
                IsCreator = creator,
                Connected = true,
                Capabilities = ServerApp.Copy(body, "capabilities") as JsonObject ?? new JsonObject
                {
                    ["replayPlayback"] = false,
                    ["matchStatsPresentation"] = false,
                    ["goalClipUpload"] = false
                },
                LastSeen = DateTime.UtcNow
            };
        }

        string NewJoinCode()
        {
            while (true)
            {
                var letters = new char[6];
                for (int i = 0; i < letters.Length; i++) letters[i] = JoinCodeLetters[RandomNumberGenerator.GetInt32(JoinCodeLetters.Length)];
                string code = new string(letters);
                if (_sessions.Values.All(s => s.JoinCode != code)) return code;
            }
        }

        static JsonObject PeerJoinedPayload(Peer peer)
        {
            return new JsonObject
            {
                ["peerId"] = peer.Id,
                ["playerName"] = peer.PlayerName,
                ["platform"] = peer.Platform,
                ["capabilities"] = peer.Capabilities.DeepClone()
            };
        }

        /// <summary>
        /// The session as <paramref name="viewer"/> sees it, with its own peerId and peerSecret.
        /// </summary>
        static JsonObject SessionDto(Session session, Peer viewer)
        {
            var peers = new JsonArray();
            foreach (var p in session.Peers)
            {
                peers.Add(new JsonObject
                {
                    ["peerId"] = p.Id,
                    ["playerName"] = p.PlayerName,
                    ["platform"] = p.Platform,
                    ["priority"] = p.Priority,
                    ["connected"] = p.Connected,
                    ["isCreator"] = p.IsCreator,
                    ["capabilities"] = p.Capabilities.DeepClone()
                });
            }
            var presentation = session.Presentation;
            return new JsonObject
            {
                ["sessionId"] = session.Id,
                ["joinCode"] = session.JoinCode,
                ["roomName"] = session.RoomName,
                ["team"] = session.Team,
                ["goalLimit"] = session.GoalLimit,
                ["multiplayerProtocolUuid"] = ProtocolUuid,
                ["gameplayBuildUuid"] = session.GameplayBuildUuid,
                ["authorityPeerId"] = session.AuthorityPeerId,
                ["currentRevision"] = session.CurrentRevision,
                ["currentPhase"] = session.Phase,
                ["lastState"] = session.LastState.DeepClone(),
                ["lastEventSeq"] = session.LastSeq,
                ["presentation"] = new JsonObject
                {
                    ["presentationId"] = presentation?.Id ?? string.Empty,
                    ["revision"] = presentation?.Revision ?? 0,
                    ["requiredPeers"] = ServerApp.Strings(presentation?.Required ?? new List<string>()),
                    ["readyPeers"] = ServerApp.Strings(presentation?.Ready ?? new List<string>())
                },
                ["peerId"] = viewer.Id,
                ["peerSecret"] = viewer.Secret,
                ["peers"] = peers
            };
        }

        static JsonObject EmptyState()
        {
            return new JsonObject { ["revision"] = 0, ["gameplayBuildUuid"] = string.Empty, ["setup"] = string.Empty, ["live"] = string.Empty };
        }

        static Peer Find(Session session, string peerId)
        {
            return session.Peers.FirstOrDefault(p => p.Id == peerId);
        }

        static Task Fail(HttpContext context, int status, string code, string message, long? lastSeq, long currentRevision = 0)
        {
            return ServerApp.WriteJson(context, status, new JsonObject
            {
                ["error"] = code,
                ["message"] = message,
                ["currentRevision"] = currentRevision,
                ["lastSeq"] = lastSeq ?? 0
            });
        }

        static string MessageFor(string code)
        {
            switch (code)
            {
                case "unknown_join_code": return "Nie ma sesji o takim kodzie.";
                case "gameplay_build_mismatch": return "Gracze mają różne wersje gry.";
                case "session_full": return "Ta sesja ma już dwóch graczy.";
                case "session_not_found": return "Sesja nie istnieje.";
                case "not_authority": return "Wynik może wysłać tylko authority sesji.";
                case "revision_conflict": return "Rewizja wyniku nie jest następną po bieżącej.";
                case "bad_phase": return "Nieznana faza wyniku.";
                default: return code ?? string.Empty;
            }
        }

        sealed class Session
        {
            public string Id, JoinCode, RoomName, GameplayBuildUuid, AuthorityPeerId;
            public int Team, GoalLimit;
            public long CurrentRevision, LastSeq;
            public string Phase = "LOBBY";
            public JsonObject LastState = EmptyState();
            public Presentation Presentation;
            public readonly List<Peer> Peers = new List<Peer>();
            public readonly List<Event> Events = new List<Event>();
            public TaskCompletionSource<bool> Changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        sealed class Peer
        {
            public string Id, Secret, ClientId, PlayerName, Platform;
            public int Priority, PollsInFlight;
            public bool IsCreator, Connected, Left;
            public JsonObject Capabilities;
            public DateTime LastSeen;
        }

        sealed class Presentation
        {
            public string Id;
            public long Revision;
            public List<string> Required = new List<string>();
            public readonly List<string> Ready = new List<string>();
        }

        sealed class Event
        {
            public long Seq;
            public string Type, At, ToPeerId;
            public JsonObject Payload;

            public JsonObject ToJson()
            {
                return new JsonObject { ["seq"] = Seq, ["type"] = Type, ["at"] = At, ["payload"] = Payload.DeepClone() };
            }
        }
    }
}
