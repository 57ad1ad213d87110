/*
 * Describes the local client to the relay service and defines the data shapes exchanged with it.
 * The three static helpers produce capability flags, a platform label and a client id, matching
 * the capabilities, platform and clientId fields of the identity, create and join requests. The
 * remaining classes are serializable containers whose values RelaySession reads to track peers,
 * events, revisions, presentations and authority. Several arrays start as empty instances, and id
 * and target integers start at -1, so objects built in code avoid null collections and keep unset
 * targets apart from a real 0.
 */
using System;
using UnityEngine;

namespace TacticsFootball.Game.Relay
{
    public static class RelayProtocol
    {
        /// <summary>
        /// Builds a new flags object on each call, so a caller may change it without affecting
        /// later results. Replay playback and goal clip upload are on and stats presentation is
        /// off. RelaySession.UploadOwnerPeerId only considers peers whose reported goalClipUpload
        /// is true.
        /// </summary>
        public static RelayCapabilities LocalCapabilities()
        {
            return new RelayCapabilities
            {
                replayPlayback = true,
                matchStatsPresentation = false,
                goalClipUpload = true
            };
        }

        /// <summary>
        /// Maps the running platform to a short label. Editor and standalone player of the same
        /// operating system share one label, tvOS reports "appletv" and every IPhonePlayer build
        /// reports "ipad". Any other platform falls back to its lowercased enum name, so
        /// RuntimePlatform.Android yields "android" and LinuxPlayer yields "linuxplayer".
        /// </summary>
        public static string LocalPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "macos";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "windows";
                case RuntimePlatform.tvOS:
                    return "appletv";
                case RuntimePlatform.IPhonePlayer:
                    return "ipad";
                default:
                    return Application.platform.ToString().ToLowerInvariant();
            }
        }

        public static string LocalClientId()
        {
            // The environment override wins whenever it holds anything besides whitespace, and it
            // is returned trimmed, so "  host-2 " becomes "host-2". An unset, empty or blank
            // variable falls through to MultiplayerFingerprint.Installation.
            string overrideId = Environment.GetEnvironmentVariable("TF_RELAY_CLIENT_ID");
            if (!string.IsNullOrWhiteSpace(overrideId)) return overrideId.Trim();
            return MultiplayerFingerprint.Installation();
        }
    }

    /// <summary>
    /// Feature flags a peer advertises. RelaySession reads goalClipUpload from each peer's copy to
    /// pick the upload owner, and UpsertPeer stores the copy carried by a join event.
    /// </summary>
    [Serializable]
    public sealed class RelayCapabilities
    {
        public bool replayPlayback;
        public bool matchStatsPresentation;
        public bool goalClipUpload;
    }

    /// <summary>
    /// Carries the same client description as the create and join requests, without room or join
    /// details.
    /// </summary>
    [Serializable]
    public sealed class RelayIdentityRequest
    {
        public string clientId;
        public string playerName;
        public string platform;
        public string gameplayBuildUuid;
        public string multiplayerProtocolUuid;
        public RelayCapabilities capabilities;
    }

    /// <summary>
    /// Adds room name, team and goal limit to the client description. RelaySession.Create hands the
    /// client call the chosen NationalTeam cast to int, together with the goal limit.
    /// </summary>
    [Serializable]
    public sealed class RelayCreateRequest
    {
        public string clientId;
        public string playerName;
        public string platform;
        public string gameplayBuildUuid;
        public string multiplayerProtocolUuid;
        public RelayCapabilities capabilities;
        public string roomName;
        public int team;
        public int goalLimit;
    }

    [Serializable]
    public sealed class RelayRoomDto
    {
        public string sessionId;
        public string joinCode;
        public string roomName;
        public string hostName;
        public string platform;
        public int team;
        public int goalLimit;
        public string gameplayBuildUuid;
    }

    [Serializable]
    public sealed class RelayRoomListResponse
    {
        public string multiplayerProtocolUuid;
        /// <summary>
        /// Starts as an empty array, so a response built in code can be enumerated without a null
        /// check.
        /// </summary>
        public RelayRoomDto[] sessions = Array.Empty<RelayRoomDto>();
    }

    [Serializable]
    public sealed class RelayJoinRequest
    {
        public string joinCode;
        public string clientId;
        public string playerName;
        public string platform;
        public string gameplayBuildUuid;
        public string multiplayerProtocolUuid;
        public RelayCapabilities capabilities;
    }

    [Serializable]
    public sealed class RelayPresentationDoneRequest
    {
        public string presentationId;
    }

    [Serializable]
    public sealed class RelayReconnectRequest
    {
        public string clientId;
        public string multiplayerProtocolUuid;
    }

    /// <summary>
    /// RelaySession.SendCommand fills actionId from NextActionId and revision from the session's
    /// CurrentRevision at the moment of sending.
    /// </summary>
    [Serializable]
    public sealed class RelayCommandRequest
    {
        public string actionId;
        public long revision;
        public RelayCommandPayload payload;
    }

    /// <summary>
    /// Sent through RelaySession.SendResult; its revision appears in the warning logged when the
    /// result is refused.
    /// </summary>
    [Serializable]
    public sealed class RelayResultRequest
    {
        public string actionId;
        public long revision;
        public string phase;
        public RelayStateEnvelope state;
        public RelayResultEvent @event;
    }

    /// <summary>
    /// isCreator decides the team in RelaySession.TeamOf (creator is TeamA, anyone else TeamB) and
    /// takes priority in the upload owner choice. UpsertPeer overwrites connected in place when
    /// leave, timeout or reconnect events arrive.
    /// </summary>
    [Serializable]
    public sealed class RelayPeerDto
    {
        public string peerId;
        public string playerName;
        public string platform;
        public int priority;
        public bool connected;
        public bool isCreator;
        public RelayCapabilities capabilities;
    }

    /// <summary>
    /// ApplySnapshot treats a presentation as open only when this object is present and its
    /// presentationId is non-empty.
    /// </summary>
    [Serializable]
    public sealed class RelayPresentationDto
    {
        public string presentationId;
        public long revision;
        public string[] requiredPeers = Array.Empty<string>();
        public string[] readyPeers = Array.Empty<string>();
    }

    [Serializable]
    public sealed class RelaySessionDto
    {
        public string sessionId;
        public string joinCode;
        public string roomName;
        public int team;
        public int goalLimit;
        public string multiplayerProtocolUuid;
        public string gameplayBuildUuid;
        /// <summary>
        /// A null value becomes an empty string in the session, which makes IsSimulationAuthority
        /// false for the local peer.
        /// </summary>
        public string authorityPeerId;
        public long currentRevision;
        public string currentPhase;
        /// <summary>
        /// Replaces the session's LatestState only when neither setup nor live is empty.
        /// </summary>
        public RelayStateEnvelope lastState;
        /// <summary>
        /// Open merges this with the highest sequence already seen, while ApplyReconnect sets it
        /// outright, even when it is lower.
        /// </summary>
        public long lastEventSeq;
        public RelayPresentationDto presentation;
        /// <summary>
        /// RelaySession builds RelayCredentials from these two fields plus sessionId, both on open
        /// and on reconnect.
        /// </summary>
        public string peerId;
        public string peerSecret;
        /// <summary>
        /// Every peer whose id differs from the local PeerId is treated as the opponent; when there
        /// are several such entries, the last one in the array wins.
        /// </summary>
        public RelayPeerDto[] peers = Array.Empty<RelayPeerDto>();
    }

    [Serializable]
    public sealed class RelayEventsResponse
    {
        /// <summary>
        /// Receive raises the session's LastSeq to this value after the events are processed, even
        /// when the event array is empty.
        /// </summary>
        public long lastSeq;
        public RelayEventDto[] events = Array.Empty<RelayEventDto>();
    }

    /// <summary>
    /// Has no fields; SendCommand passes it to the success callback only after a successful send.
    /// </summary>
    [Serializable]
    public sealed class RelayCommandResponse
    {
    }

    [Serializable]
    public sealed class RelayResultResponse
    {
        /// <summary>
        /// SendResult raises CurrentRevision to this value only when it is higher, so an older
        /// reply cannot move the revision back.
        /// </summary>
        public long currentRevision;
    }

    [Serializable]
    public sealed class RelayPresentationDoneResponse
    {
        /// <summary>
        /// When true, SendPresentationDone clears OpenPresentationId. When false, the id stays
        /// until a presentation_finished event or a non-presentation game_result clears it.
        /// </summary>
        public bool finished;
    }

    [Serializable]
    public sealed class RelayErrorDto
    {
        public string error;
        public string message;
        public long currentRevision;
        public long lastSeq;
    }

    [Serializable]
    public sealed class RelayEventDto
    {
        /// <summary>
        /// Receive dispatches an event only when seq exceeds the last one handled. With a last
        /// value of 10, a batch of 9, 11 and 12 dispatches 11 and 12 and leaves LastSeq at 12.
        /// </summary>
        public long seq;
        /// <summary>
        /// RelaySession.Dispatch acts on eight type strings and ignores any other, although an
        /// ignored event still advances LastSeq.
        /// </summary>
        public string type;
        public string at;
        /// <summary>
        /// May be null; Dispatch then substitutes an empty payload, so field reads do not throw and
        /// see null strings and zero numbers.
        /// </summary>
        public RelayEventPayload payload;
    }

    /// <summary>
    /// A union of the fields used by every event type; each type reads only its own subset. Unlike
    /// the arrays in the response classes, readyPeers has no empty default.
    /// </summary>
    [Serializable]
    public sealed class RelayEventPayload
    {
        public string peerId;
        public string playerName;
        public string platform;
        public string authorityPeerId;
        public string previousAuthorityPeerId;
        public string reason;
        public RelayCapabilities capabilities;
        public string actionId;
        public long revision;
        public string fromPeerId;
        public RelayCommandPayload payload;
        public string phase;
        public string presentationId;
        public RelayStateEnvelope state;
        public RelayResultEvent @event;
        public string[] readyPeers;
    }

    [Serializable]
    public sealed class RelayCommandPayload
    {
        public string kind;
        public int type;
        public int nation;
        public int goalLimit;
        public string nickname;
        /// <summary>
        /// Target fields default to -1 rather than zero, so a payload that never sets them stays
        /// distinct from one whose target id or coordinate is 0.
        /// </summary>
        public int targetPlayerId = -1;
        public int targetX = -1;
        public int targetY = -1;
    }

    [Serializable]
    public sealed class RelayStateEnvelope
    {
        public long revision;
        public string gameplayBuildUuid;
        public string setup;
        public string live;

        /// <summary>
        /// True when either half is null or empty. In that case the session keeps its previous
        /// LatestState instead of storing a partial envelope.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(setup) || string.IsNullOrEmpty(live);
    }

    [Serializable]
    public sealed class RelayResultEvent
    {
        public string kind;
        public string fromPeerId;
        public int commandType;
        public int issuerTeam;
        public bool accepted;
        public int rejection;
        public int moveResult;
        public int actorFromX;
        public int actorFromY;
        public int receiverX;
        public int receiverY;
        public bool actorHadBall;
        public bool actorWasUnderPressure;
        public int passOutcome;
        public int passRejection;
        public double passChance;
        public bool passHasLoose;
        public int passLooseX;
        public int passLooseY;
        public int tackleOutcome;
        public int tackleRejection;
        public int tackleApproach;
        public double tackleCleanWin;
        public double tackleBallLoose;
        public double tackleAttackerKeeps;
        public double tackleDefenderBeaten;
        public bool tackleHasLoose;
        public int tackleLooseX;
        public int tackleLooseY;
        public int shotOutcome;
        public int shotRejection;
        public double shotGoal;
        public double shotSave;
        public double shotBlock;
        public double shotOffTarget;
        public bool shotHasLoose;
        public int shotLooseX;
        public int shotLooseY;
        public bool goalScored;
        public int scoringTeam;
        public int missKind;
        public int missSide;
        public int ricochetOffset;
        public int goalKind;
        /// <summary>
        /// These ids and targets default to -1, like those in RelayCommandPayload, which keeps an
        /// unset value apart from a real 0.
        /// </summary>
        public int targetPlayerId = -1;
        public int targetX = -1;
        public int targetY = -1;
        public int actorId = -1;
        public int passReceiverId = -1;
        public int passInterceptorId = -1;
        public int tackleTargetId = -1;
        public uint checksum;
    }
}
