/*
 * Keeps one relay multiplayer session per process and mirrors its server-side state locally.
 * Create or Join spawns the component on a persistent object, waits for the server's session
 * snapshot and then opens it: credentials are built, the snapshot is applied and an event stream
 * is started. Receive takes event batches, drops any event already seen by sequence, and
 * dispatches the rest into peer, authority, phase, revision and presentation fields plus matching
 * events. ApplyReconnect replaces credentials and state wholesale. Commands, results, presentation
 * acknowledgements and latency probes run as coroutines on this component, so they stop when it is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game.Relay
{
    public enum RelayConnectionState { Connecting, Connected, Reconnecting, Resyncing, Closed }

    public sealed class RelaySession : MonoBehaviour, ILatencyProbe
    {
        /// <summary>
        /// Set by Spawn and cleared by DestroyActive, or by OnDestroy of the same instance.
        /// </summary>
        public static RelaySession Active { get; private set; }
        public RelayCredentials Credentials { get; private set; }
        public string SessionId => Credentials?.SessionId;
        public string PeerId => Credentials?.PeerId;
        public string JoinCode { get; private set; } = "";
        public string RoomName { get; private set; } = "";
        public string AuthorityPeerId { get; private set; } = "";
        public bool IsCreator { get; private set; }
        /// <summary>
        /// The creator plays TeamA and the joiner TeamB; IsCreator comes from the local peer entry
        /// of the latest snapshot.
        /// </summary>
        public Team LocalTeam => IsCreator ? Team.TeamA : Team.TeamB;
        /// <summary>
        /// The empty check keeps this false when PeerId is empty, even though AuthorityPeerId also
        /// starts empty.
        /// </summary>
        public bool IsSimulationAuthority => !string.IsNullOrEmpty(PeerId) && PeerId == AuthorityPeerId;
        /// <summary>
        /// Starts at LOBBY and is replaced only by non-empty phases from snapshots or events.
        /// </summary>
        public string CurrentPhase { get; private set; } = "LOBBY";
        public long LastSeq { get; private set; }
        public long CurrentRevision { get; private set; }
        public string LocalNickname { get; private set; } = "";
        public string OpponentNickname { get; private set; } = "";
        public string OpponentPeerId { get; private set; } = "";
        public bool OpponentPresent => !string.IsNullOrEmpty(OpponentPeerId);
        public bool OpponentConnected { get; private set; }
        public RelayStateEnvelope LatestState { get; private set; }
        public string OpenPresentationId { get; private set; } = "";
        public bool PresentationOpen => !string.IsNullOrEmpty(OpenPresentationId);
        /// <summary>
        /// Replaced wholesale by each snapshot and patched in place by peer events.
        /// </summary>
        readonly List<RelayPeerDto> _peers = new List<RelayPeerDto>();
        /// <summary>
        /// Holds game_command events that arrive while nothing subscribes to GameCommandReceived;
        /// ApplyReconnect discards them.
        /// </summary>
        readonly List<RelayEventDto> _pendingCommands = new List<RelayEventDto>();
        RelayEventStream _stream;
        /// <summary>
        /// Allows at most one latency probe at a time.
        /// </summary>
        bool _latencySampleInFlight;
        /// <summary>
        /// Counter behind NextActionId; it starts again at zero with each new component.
        /// </summary>
        int _actionCounter;

        public event Action PeerJoined;
        public event Action<string> AuthorityChanged;
        public event Action<bool> OpponentConnectionChanged;
        public event Action<RelayEventDto> GameCommandReceived;
        public event Action<RelayEventDto> GameResultReceived;
        public event Action<RelaySessionDto> Resynced;
        public event Action<string> PresentationFinished;
        public event Action<RelayConnectionState> ConnectionStateChanged;
        public event Action<string> SessionLost;

        /// <summary>
        /// Picks the creator when it advertises goal clip upload, otherwise the first capable peer
        /// in list order, and an empty string when no peer is capable. With [B capable, A creator
        /// capable], the loop sets B and then overrides it with A. With [A creator capable, B
        /// capable], A stays.
        /// </summary>
        public string UploadOwnerPeerId
        {
            get
            {
                string owner = "";
                foreach (var peer in _peers)
                {
                    if (peer.capabilities == null || !peer.capabilities.goalClipUpload) continue;
                    if (owner == "" || peer.isCreator) owner = peer.peerId;
                }
                return owner;
            }
        }

        public bool IsUploadOwner => UploadOwnerPeerId == PeerId;

        public IReadOnlyList<RelayPeerDto> Peers => _peers;

        /// <summary>
        /// Reports Closed while no stream exists, that is before Open and after Shutdown.
        /// </summary>
        public RelayConnectionState ConnectionState => _stream?.State ?? RelayConnectionState.Closed;

        // ---- Creation ---------------------------------------------------------------------

        public static IEnumerator Create(string nickname, string roomName, NationalTeam team, int goalLimit,
                                         Action<RelaySession> success, Action<string> failure)
        {
            // Spawn first destroys any previous session, which also sends that session's leave,
            // before the server call starts.
            RelaySession session = Spawn();
            session.LocalNickname = nickname;
            RelaySessionDto dto = null;
            string error = null;
            yield return RelayMultiplayerClient.CreateSession(nickname, roomName, (int)team, goalLimit,
                value => dto = value,
                fail => error = RelayMultiplayerClient.FriendlyMessage(fail));
            // When no snapshot arrives, the new component is destroyed and failure receives the
            // client's friendly message, or a fixed fallback text if there is none.
            if (dto == null)
            {
                DestroyActive();
                failure?.Invoke(error ?? "Nie udało się utworzyć sesji.");
                yield break;
            }
            session.Open(dto);
            success?.Invoke(session);
        }

        /// <summary>
        /// Mirrors Create with a join code in place of room settings. The team is not chosen here;
        /// it follows later from the creator flag in the snapshot.
        /// </summary>
        public static IEnumerator Join(string joinCode, string nickname,
                                       Action<RelaySession> success, Action<string> failure)
        {
            RelaySession session = Spawn();
            session.LocalNickname = nickname;
            RelaySessionDto dto = null;
            string error = null;
            yield return RelayMultiplayerClient.JoinSession(joinCode, nickname,
                value => dto = value,
                fail => error = RelayMultiplayerClient.FriendlyMessage(fail));
            if (dto == null)
            {
                DestroyActive();
                failure?.Invoke(error ?? "Nie udało się dołączyć do sesji.");
                yield break;
            }
            session.Open(dto);
            success?.Invoke(session);
        }

        /// <summary>
        /// Destroys any existing session before making a new one, so Active points at the new
        /// instance. DontDestroyOnLoad keeps the session alive across scene loads.
        /// </summary>
        private static RelaySession Spawn()
        {
            DestroyActive();
            var go = new GameObject("RelaySession");
            DontDestroyOnLoad(go);
            var session = go.AddComponent<RelaySession>();
            Active = session;
            return session;
        }

        public static void DestroyActive()
        {
            if (Active == null) return;
            // The leave request goes out before the stream stops. Active is cleared at once, even
            // though Unity destroys the object only at the end of the frame.
            RelayMultiplayerClient.SendLeaveAndForget(Active.Credentials);
            Active.Shutdown();
            Destroy(Active.gameObject);
            Active = null;
        }

        // ---- Lifecycle --------------------------------------------------------------------

        private void OnDestroy()
        {
            // Shutdown may already have run through DestroyActive; the second call finds no stream
            // and does nothing. Active is cleared only if it still points here, so a late
            // OnDestroy of an older instance cannot drop a newer one.
            Shutdown();
            if (Active == this) Active = null;
        }

        private void Shutdown()
        {
            _stream?.Stop();
            _stream = null;
        }

        private void Open(RelaySessionDto dto)
        {
            // Credentials must exist before ApplySnapshot, because it finds the local peer by
            // comparing against PeerId; without them every peer would count as the opponent.
            Credentials = new RelayCredentials(dto.sessionId, dto.peerId, dto.peerSecret);
            ApplySnapshot(dto);
            Debug.Log($"[Relay] Session open: {Credentials} code={JoinCode} creator={IsCreator} authority={AuthorityPeerId}");
            // The stream is given this session, and its state and loss notifications are forwarded
            // to ConnectionStateChanged and SessionLost.
            _stream = new RelayEventStream(this);
            _stream.StateChanged += state => ConnectionStateChanged?.Invoke(state);
            _stream.Lost += reason => SessionLost?.Invoke(reason);
            _stream.Start();
            gameObject.AddComponent<RelayDevOverlay>();
        }

        private void ApplySnapshot(RelaySessionDto dto)
        {
            // A null join code or room name keeps the previous value instead of blanking it.
            JoinCode = dto.joinCode ?? JoinCode;
            RoomName = dto.roomName ?? RoomName;
            _peers.Clear();
            if (dto.peers != null) _peers.AddRange(dto.peers);
            RelayPeerDto self = null;
            RelayPeerDto opponent = null;
            foreach (var peer in _peers)
            {
                if (peer.peerId == PeerId) self = peer;
                else opponent = peer;
            }
            // Without a local peer entry, IsCreator keeps its previous value, so LocalTeam does
            // not flip on an incomplete snapshot.
            IsCreator = self != null ? self.isCreator : IsCreator;
            OpponentPeerId = opponent?.peerId ?? "";
            OpponentNickname = opponent?.playerName ?? "";
            OpponentConnected = opponent?.connected ?? false;
            AuthorityPeerId = dto.authorityPeerId ?? "";
            // Unlike game_result handling, a snapshot sets the revision outright, so it can move
            // backwards.
            CurrentRevision = dto.currentRevision;
            CurrentPhase = string.IsNullOrEmpty(dto.currentPhase) ? CurrentPhase : dto.currentPhase;
            // Max keeps an already advanced sequence from being rolled back by an older snapshot.
            LastSeq = Math.Max(LastSeq, dto.lastEventSeq);
            if (dto.lastState != null && !dto.lastState.IsEmpty) LatestState = dto.lastState;
            OpenPresentationId = dto.presentation != null && !string.IsNullOrEmpty(dto.presentation.presentationId)
                ? dto.presentation.presentationId : "";
        }

        internal void ApplyReconnect(RelaySessionDto dto)
        {
            Credentials = new RelayCredentials(dto.sessionId, dto.peerId, dto.peerSecret);
            // Setting LastSeq before ApplySnapshot bypasses its Max, so the server's sequence wins
            // even when lower. Going from 40 to 35 lets events 36 to 40 pass Receive's check
            // again.
            LastSeq = dto.lastEventSeq;
            ApplySnapshot(dto);
            // Buffered commands belong to the state before the reconnect and are dropped. Resynced
            // fires last, once every field reflects the new snapshot.
            _pendingCommands.Clear();
            Debug.Log($"[Relay] Resynced at seq={LastSeq} revision={CurrentRevision} authority={AuthorityPeerId}");
            Resynced?.Invoke(dto);
        }

        internal void Receive(RelayEventsResponse response)
        {
            if (response.events != null)
            {
                foreach (var ev in response.events)
                {
                    if (ev == null || ev.seq <= LastSeq) continue;
                    // LastSeq advances before Dispatch, so a handler reading it sees this event's
                    // seq. An event that arrives behind a higher seq in the same batch is skipped.
                    LastSeq = ev.seq;
                    Dispatch(ev);
                }
            }
            // Even an empty batch can move LastSeq forward to the server's last sequence.
            if (response.lastSeq > LastSeq) LastSeq = response.lastSeq;
        }

        private void Dispatch(RelayEventDto ev)
        {
            var p = ev.payload ?? new RelayEventPayload();
            switch (ev.type)
            {
                case "peer_joined":
                    // The local peer's own join is ignored. Any other joiner becomes the opponent,
                    // is recorded as connected, and fires PeerJoined before
                    // OpponentConnectionChanged.
                    if (p.peerId == PeerId) break;
                    OpponentPeerId = p.peerId ?? "";
                    OpponentNickname = p.playerName ?? "";
                    OpponentConnected = true;
                    UpsertPeer(p, true);
                    PeerJoined?.Invoke();
                    OpponentConnectionChanged?.Invoke(true);
                    break;
                case "peer_left":
                case "peer_reconnected":
                case "peer_timeout":
                {
                    // Only a reconnect marks the peer connected; leave and timeout both mark it
                    // disconnected. The opponent fields and event change only for the tracked
                    // opponent.
                    bool connected = ev.type == "peer_reconnected";
                    UpsertPeer(p, connected);
                    if (p.peerId == OpponentPeerId)
                    {
                        OpponentConnected = connected;
                        OpponentConnectionChanged?.Invoke(connected);
                    }
                    break;
                }
                case "authority_changed":
                    // A null authority becomes empty, which leaves IsSimulationAuthority false
                    // until a later event or snapshot names a peer.
                    AuthorityPeerId = p.authorityPeerId ?? "";
                    Debug.Log($"[Relay] Authority is now {(IsSimulationAuthority ? "LOCAL" : "REMOTE")} ({AuthorityPeerId}, {p.reason})");
                    AuthorityChanged?.Invoke(AuthorityPeerId);
                    break;
                case "game_command":
                    if (GameCommandReceived != null) GameCommandReceived(ev);
                    else _pendingCommands.Add(ev);    // authority host has no consumer yet
                    break;
                case "game_result":
                    // Here the revision only moves forward, and phase and state change only when
                    // the event carries them.
                    if (p.revision > CurrentRevision) CurrentRevision = p.revision;
                    if (!string.IsNullOrEmpty(p.phase)) CurrentPhase = p.phase;
                    if (p.state != null && !p.state.IsEmpty) LatestState = p.state;
                    // The presentation id is set only for a PRESENTATION phase and cleared
                    // otherwise. This includes an event with no phase, where CurrentPhase itself
                    // is left unchanged.
                    OpenPresentationId = p.phase == "PRESENTATION" ? (p.presentationId ?? "") : "";
                    GameResultReceived?.Invoke(ev);
                    break;
                case "presentation_finished":
                    if (!string.IsNullOrEmpty(p.phase)) CurrentPhase = p.phase;
                    OpenPresentationId = "";
                    Debug.Log($"[Relay] Presentation {p.presentationId} finished ({p.reason}), phase {CurrentPhase}");
                    PresentationFinished?.Invoke(p.presentationId);
                    break;
            }
        }

        private void UpsertPeer(RelayEventPayload p, bool connected)
        {
            foreach (var peer in _peers)
            {
                // An existing peer keeps its name, capabilities and creator flag; only connected
                // changes.
                if (peer.peerId != p.peerId) continue;
                peer.connected = connected;
                return;
            }
            // Peers learned from events are added as non-creators, so TeamOf places them in TeamB.
            _peers.Add(new RelayPeerDto
            {
                peerId = p.peerId, playerName = p.playerName, platform = p.platform,
                connected = connected, isCreator = false, capabilities = p.capabilities
            });
        }

        // Commands received before a RelayMatchLink subscribes would otherwise be lost.
        public void DrainPendingCommands(Action<RelayEventDto> consumer)
        {
            if (_pendingCommands.Count == 0) return;
            // Copying and clearing before the callbacks means the consumer can cause new buffering
            // without altering the list being iterated, and no event is handed over twice.
            var pending = new List<RelayEventDto>(_pendingCommands);
            _pendingCommands.Clear();
            foreach (var ev in pending) consumer(ev);
        }

        // ---- Latency sample ---------------------------------------------------------------

        public int CurrentLatencyMs { get; private set; } = -1;
        /// <summary>
        /// Increments after every finished probe, success or failure, so a reader can notice a new
        /// sample even when the value repeats.
        /// </summary>
        public int LatencySampleRevision { get; private set; }

        /// <summary>
        /// Times a session fetch with real time, which ignores time scale; -1 means there is no
        /// reading yet or the last probe failed. A reply after 0.0834 s gives 83 ms, while one
        /// after 0.0002 s rounds to 0 and is raised to 1, so a success stays distinct from zero and
        /// from -1.
        /// </summary>
        public void RequestLatencySample()
        {
            // If a probe is already running or the session has no credentials, the call returns
            // without recording anything.
            if (_latencySampleInFlight || Credentials == null) return;
            _latencySampleInFlight = true;
            float sentAt = Time.realtimeSinceStartup;
            StartCoroutine(RelayMultiplayerClient.GetSession(Credentials,
                _ =>
                {
                    _latencySampleInFlight = false;
                    CurrentLatencyMs = Mathf.Max(1, Mathf.RoundToInt((Time.realtimeSinceStartup - sentAt) * 1000f));
                    LatencySampleRevision++;
                },
                _ =>
                {
                    _latencySampleInFlight = false;
                    CurrentLatencyMs = -1;
                    LatencySampleRevision++;
                }));
        }

        // ---- Commands & results ------------------------------------------------------------

        public Team TeamOf(string peerId)
        {
            // The peer list decides first. An unknown id falls back to the local team for the
            // local PeerId and to its opponent for any other id.
            foreach (var peer in _peers)
                if (peer.peerId == peerId) return peer.isCreator ? Team.TeamA : Team.TeamB;
            return peerId == PeerId ? LocalTeam : LocalTeam.Opponent();
        }

        public string NextActionId()
        {
            // Combines the peer id with a counter starting at 1, giving p7-1 and then p7-2, so ids
            // are unique per peer within one component.
            return PeerId + "-" + (++_actionCounter);
        }

        public void SendCommand(RelayCommandPayload payload, Action<RelayCommandResponse> success = null, Action<RelayFailure> failure = null)
        {
            // The command carries the revision known at send time. A failure is logged before the
            // caller's failure callback runs.
            var request = new RelayCommandRequest { actionId = NextActionId(), revision = CurrentRevision, payload = payload };
            StartCoroutine(RelayMultiplayerClient.SendCommand(Credentials, request,
                ok => success?.Invoke(ok),
                err => { Debug.LogWarning($"[Relay] Command {request.actionId} failed: {err}"); failure?.Invoke(err); }));
        }

        public void SendPresentationDone(string presentationId)
        {
            // OpenPresentationId is cleared only when the server reports the presentation as
            // finished.
            StartCoroutine(RelayMultiplayerClient.SendPresentationDone(Credentials, presentationId,
                ok => { if (ok.finished) OpenPresentationId = ""; },
                err => Debug.LogWarning($"[Relay] presentation_done {presentationId} failed: {err}")));
        }

        public void SendResult(RelayResultRequest result, Action<RelayResultResponse> success = null, Action<RelayFailure> failure = null)
        {
            StartCoroutine(RelayMultiplayerClient.SendResult(Credentials, result,
                ok =>
                {
                    if (ok.currentRevision > CurrentRevision) CurrentRevision = ok.currentRevision;
                    success?.Invoke(ok);
                },
                err => { Debug.LogWarning($"[Relay] Result revision {result.revision} refused: {err}"); failure?.Invoke(err); }));
        }
    }
}
