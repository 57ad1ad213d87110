/*
 * Implements IMatchLink over a relay session in which one peer, the simulation authority, runs the
 * rules for both sides. Submit validates a local command against the attached state and sends it
 * as a proposal. The authority queues incoming proposals in _commands, simulates them one at a
 * time, and publishes a result carrying the next revision, a full state envelope and a checksum.
 * Every peer, the authority included, receives those results into _results and applies them
 * through TryDequeue, which restores the published live state and hands back the command, its
 * result and its context. The authority builds kick-off once both setup proposals are in, and
 * presentation phases pause simulation until they are acknowledged.
 */
using System;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game.Relay
{
    public sealed class RelayMatchLink : IMatchLink
    {
        /// <summary>
        /// Command types this link can carry. Submit refuses the others locally, and Simulate
        /// refuses them on the authority.
        /// </summary>
        private static readonly HashSet<MatchCommandType> Ported = new HashSet<MatchCommandType>
        {
            MatchCommandType.EndActivation,
            MatchCommandType.Deselect,
            MatchCommandType.Move,
            MatchCommandType.SelectPlayer,
            MatchCommandType.UndoMove,
            MatchCommandType.Pass,
            MatchCommandType.Tackle,
            MatchCommandType.Shoot,
            MatchCommandType.Lob
        };

        /// <summary>
        /// An accepted command of one of these types opens a PRESENTATION phase. During it the
        /// authority simulates nothing further until the session reports the presentation finished.
        /// </summary>
        private static readonly HashSet<MatchCommandType> Presented = new HashSet<MatchCommandType>
        {
            MatchCommandType.Pass,
            MatchCommandType.Tackle,
            MatchCommandType.Shoot,
            MatchCommandType.Lob
        };

        private readonly RelaySession _session;
        /// <summary>
        /// Proposals from the session waiting to be simulated. Only TrySimulateNext drains this
        /// queue.
        /// </summary>
        private readonly Queue<RelayEventDto> _commands = new Queue<RelayEventDto>();
        /// <summary>
        /// Published results waiting for TryDequeue to apply them to _state. While any remain, the
        /// authority does not simulate the next proposal.
        /// </summary>
        private readonly Queue<RelayEventDto> _results = new Queue<RelayEventDto>();
        private readonly BoardConfig _config;
        /// <summary>
        /// Holds the latest setup proposal per sender peer id, with a null id stored under the
        /// empty key. TryKickoff picks one entry for each team.
        /// </summary>
        private readonly Dictionary<string, RelayCommandPayload> _setups = new Dictionary<string, RelayCommandPayload>();
        private MatchState _state;
        private string _setupText;
        /// <summary>
        /// Presentation id to acknowledge at the start of the next TryDequeue call, after the
        /// caller has taken the result that opened it. It is empty when nothing is pending.
        /// </summary>
        private string _presentationToAck = "";
        /// <summary>
        /// Revision of the result this peer published and has not yet seen come back. While it is
        /// nonzero, TrySimulateNext does nothing, so only one result is in flight at a time.
        /// </summary>
        private long _inFlightRevision;
        /// <summary>
        /// Set once an initial state has been surfaced or taken, so InitialStateAvailable fires at
        /// most once and TryKickoff stops trying.
        /// </summary>
        private bool _kickoffAnnounced;
        /// <summary>
        /// The local proposal still waiting for its published result. It is cleared when a result
        /// from this peer arrives or when sending fails, and it is resent if authority moves.
        /// </summary>
        private RelayCommandPayload _outstanding;
        private GoalClipRecorder _recorder;
        private IMatchStatistics _statistics;

        public event Action<CommandRejection> LocalCommandRejected;
        public event Action<bool> OpponentConnectionChanged;
        public event Action StateReplaced;
        public event Action<RelayStateEnvelope> InitialStateAvailable;

        public Team LocalTeam => _session.LocalTeam;
        public bool IsHost => _session.IsCreator;
        public bool IsSimulationAuthority => _session.IsSimulationAuthority;
        public bool SubmitsMatchReport => _session.IsUploadOwner;
        public bool WaitingForPeers => _session.PresentationOpen;
        public string LocalNickname => _session.LocalNickname;
        public string OpponentNickname => _session.OpponentNickname;
        public string TranscriptLabel => $"relay ({(IsHost ? "twórca" : "dołączający")}, Ty = {LocalTeam}, authority = {(IsSimulationAuthority ? "lokalnie" : "zdalnie")})";
        public bool OpponentConnected => _session.OpponentConnected;
        public GoalClipRecorder Recorder => _recorder;
        public bool HasState => _state != null;

        public RelayMatchLink(RelaySession session, BoardConfig config)
        {
            _session = session;
            _config = config;
            _session.GameCommandReceived += OnGameCommand;
            _session.GameResultReceived += OnGameResult;
            _session.Resynced += OnResynced;
            _session.AuthorityChanged += OnAuthorityChanged;
            _session.OpponentConnectionChanged += OnOpponentConnectionChanged;
            _session.PresentationFinished += OnPresentationFinished;
            // Subscribing before draining means commands that arrive afterwards also reach
            // OnGameCommand, and the drained ones go through the same queue.
            _session.DrainPendingCommands(OnGameCommand);
        }

        public void Detach()
        {
            _session.GameCommandReceived -= OnGameCommand;
            _session.GameResultReceived -= OnGameResult;
            _session.Resynced -= OnResynced;
            _session.AuthorityChanged -= OnAuthorityChanged;
            _session.OpponentConnectionChanged -= OnOpponentConnectionChanged;
            _session.PresentationFinished -= OnPresentationFinished;
        }

        public bool Supports(MatchCommandType type)
        {
            return Ported.Contains(type);
        }

        public void RecordGoalClips(IMatchStatistics statistics)
        {
            _recorder = new GoalClipRecorder();
            _statistics = statistics;
        }

        public static bool TryBuildState(RelayStateEnvelope envelope, out MatchState state, out MatchSnapshot setup)
        {
            state = null;
            setup = null;
            if (envelope == null || envelope.IsEmpty)
            {
                return false;
            }
            // If the live state fails to decode, setup may already be filled in while state stays
            // null, so callers must rely on the return value.
            if (!MatchSnapshot.TryDeserialize(envelope.setup, out setup) || !LiveStateCodec.TryDeserialize(envelope.live, out var live))
            {
                return false;
            }
            state = setup.CreateState();
            state.RestoreLiveState(live);
            return true;
        }

        /// Gdy stan przyszedł zapisany (resume / dołączenie do spotkania w toku), inauguracja nie nastąpi.
        public RelayStateEnvelope TakeInitialState()
        {
            var envelope = _session.LatestState;
            if (envelope != null && !envelope.IsEmpty)
            {
                // The match resumes from a stored state. Marking kick-off here stops a later
                // result or resync from raising InitialStateAvailable again, and stops TryKickoff
                // from creating a new match.
                _kickoffAnnounced = true;
                return envelope;
            }
            return null;
        }

        public void AttachState(MatchState state, string setupText)
        {
            // Results queued before this call stay in _results, because TryDequeue applies them
            // only while a state is attached. The setup text becomes part of every envelope the
            // authority publishes.
            _state = state;
            _setupText = setupText;
        }

        /// Gracz rozgłasza wybór drużyny i reszty ustawień; od obu wyborów zależy rozegranie.
        public void AnnounceSetup(NationalTeam nation, int goalLimit, string nickname)
        {
            _session.SendCommand(new RelayCommandPayload { kind = "setup", nation = (int)nation, goalLimit = goalLimit, nickname = nickname }, null, null);
        }

        public void Submit(MatchCommand command)
        {
            // The issuer is always replaced with the local team, whatever the caller set.
            command = command.WithIssuer(LocalTeam);
            if (!Supports(command.Type))
            {
                LocalCommandRejected?.Invoke(CommandRejection.None);
                return;
            }
            // Without an attached state the proposal is sent unvalidated, and the authority's
            // Simulate still decides whether it is accepted.
            if (_state != null)
            {
                var verdict = MatchCommandProcessor.Validate(_state, command);
                if (verdict != CommandRejection.None)
                {
                    LocalCommandRejected?.Invoke(verdict);
                    return;
                }
            }
            // Only one outstanding proposal is tracked, so a second Submit before the first result
            // arrives replaces it.
            _outstanding = new RelayCommandPayload
            {
                kind = "command",
                type = (int)command.Type,
                targetPlayerId = command.TargetPlayerId,
                targetX = command.TargetX,
                targetY = command.TargetY
            };
            // A send failure is reported as a rejection with no specific reason. The proposal is
            // also forgotten, so an authority change will not resend it.
            _session.SendCommand(_outstanding, null, failure =>
            {
                _outstanding = null;
                LocalCommandRejected?.Invoke(CommandRejection.None);
            });
        }

        private void OnGameCommand(RelayEventDto ev)
        {
            _commands.Enqueue(ev);
            TrySimulateNext();
        }

        private void OnGameResult(RelayEventDto ev)
        {
            var payload = ev.payload;
            if (payload == null)
            {
                return;
            }
            // The first result that carries a state, before any initial state was surfaced, is
            // handed to InitialStateAvailable subscribers. A kickoff result stops there because
            // receivers build their state from this envelope, while any other first result is
            // still queued for TryDequeue.
            if (!_kickoffAnnounced && payload.state != null && !payload.state.IsEmpty)
            {
                _kickoffAnnounced = true;
                InitialStateAvailable?.Invoke(payload.state);
                if (payload.@event != null && payload.@event.kind == "kickoff")
                {
                    ClearInFlight(payload.revision);
                    return;
                }
            }
            _results.Enqueue(ev);
        }

        private void OnResynced(RelaySessionDto dto)
        {
            // A resync discards everything queued or in flight. _outstanding is kept, so a later
            // authority change can still resend it.
            _commands.Clear();
            _results.Clear();
            _inFlightRevision = 0;
            var envelope = dto.lastState;
            if (envelope == null || envelope.IsEmpty)
            {
                return;
            }
            if (_state == null)
            {
                if (!_kickoffAnnounced)
                {
                    _kickoffAnnounced = true;
                    InitialStateAvailable?.Invoke(envelope);
                }
                return;
            }
            if (RestoreLive(envelope))
            {
                StateReplaced?.Invoke();
            }
        }

        private void OnAuthorityChanged(string authorityPeerId)
        {
            // A peer that is not the authority drops the proposals it would have simulated and
            // clears its in-flight marker. A peer that is the authority keeps whatever is queued.
            if (!IsSimulationAuthority)
            {
                _inFlightRevision = 0;
                _commands.Clear();
            }
            // The outstanding proposal is sent again so the current authority receives it. A
            // failure clears it and reports a rejection with no reason.
            if (_outstanding != null)
            {
                Debug.Log("[Relay] Authority moved; resending the outstanding command.");
                _session.SendCommand(_outstanding, null, _ =>
                {
                    _outstanding = null;
                    LocalCommandRejected?.Invoke(CommandRejection.None);
                });
            }
        }

        private void OnPresentationFinished(string presentationId)
        {
            // Only a matching id is cleared, so an acknowledgement owed for a different
            // presentation is not lost. TrySimulateNext runs next because PresentationOpen may now
            // be false.
            if (_presentationToAck == presentationId)
            {
                _presentationToAck = "";
            }
            TrySimulateNext();
        }

        private void OnOpponentConnectionChanged(bool connected)
        {
            OpponentConnectionChanged?.Invoke(connected);
        }

        private void ClearInFlight(long revision)
        {
            // An older echo does not clear the marker. With 12 in flight, a result at revision 11
            // leaves it set, while revision 12 or later clears it.
            if (_inFlightRevision != 0 && revision >= _inFlightRevision)
            {
                _inFlightRevision = 0;
            }
        }

        private bool RestoreLive(RelayStateEnvelope envelope)
        {
            // Returns false without logging when there is nothing to restore. Only a live state
            // that cannot be decoded is logged.
            if (_state == null || envelope == null || string.IsNullOrEmpty(envelope.live))
            {
                return false;
            }
            if (!LiveStateCodec.TryDeserialize(envelope.live, out var live))
            {
                Debug.LogError("[Relay] Unreadable live state in game_result.");
                return false;
            }
            _state.RestoreLiveState(live);
            return true;
        }

        public bool TryDequeue(out MatchCommand command, out CommandResult result, out CommandContext context)
        {
            while (true)
            {
                // The acknowledgement for the presentation returned by the previous call is sent
                // now, once the caller comes back for the next item.
                if (_presentationToAck != "")
                {
                    var id = _presentationToAck;
                    _presentationToAck = "";
                    _session.SendPresentationDone(id);
                }

                // Results are held until a state is attached. Each one first settles the in-flight
                // marker and this peer's outstanding proposal.
                while (_state != null && _results.Count > 0)
                {
                    var ev = _results.Dequeue();
                    var payload = ev.payload;
                    var resultEvent = payload.@event;
                    ClearInFlight(payload.revision);
                    if (resultEvent != null && resultEvent.fromPeerId == _session.PeerId)
                    {
                        _outstanding = null;
                    }
                    // Kick-off results and results without an event only refresh the live state
                    // and give the caller nothing.
                    if (resultEvent == null || string.IsNullOrEmpty(resultEvent.kind) || resultEvent.kind == "kickoff")
                    {
                        RestoreLive(payload.state);
                        continue;
                    }
                    // A rejection also restores the published state, and only the peer that
                    // proposed the command is told the reason.
                    if (resultEvent.kind == "rejected")
                    {
                        RestoreLive(payload.state);
                        if (resultEvent.fromPeerId == _session.PeerId)
                        {
                            LocalCommandRejected?.Invoke((CommandRejection)resultEvent.rejection);
                        }
                        continue;
                    }
                    if (payload.phase == "PRESENTATION" && !string.IsNullOrEmpty(payload.presentationId))
                    {
                        _presentationToAck = payload.presentationId;
                    }
                    command = new MatchCommand((MatchCommandType)resultEvent.commandType, (Team)resultEvent.issuerTeam, resultEvent.targetPlayerId, resultEvent.targetX, resultEvent.targetY);
                    context = new CommandContext(
                        resultEvent.actorId,
                        new GridCoord(resultEvent.actorFromX, resultEvent.actorFromY),
                        new GridCoord(resultEvent.receiverX, resultEvent.receiverY),
                        resultEvent.actorHadBall,
                        resultEvent.actorWasUnderPressure);
                    // The recorder sees the state as it was before this result.
                    _recorder?.BeforeCommand(_state, command);
                    // The live state has no reaction, tackle or weakened flags, which the checksum
                    // covers: a peer that did not simulate gets them by applying the command too.
                    if (!IsSimulationAuthority)
                    {
                        MatchCommandProcessor.Apply(_state, command);
                    }
                    // If the published live state cannot be restored, the loop moves on and the
                    // caller never receives that command.
                    if (RestoreLive(payload.state))
                    {
                        _recorder?.AfterCommand(_state, _statistics);
                        // A checksum of 0 skips the comparison. A mismatch is only logged, and the
                        // result is still returned.
                        if (resultEvent.checksum != 0 && resultEvent.checksum != NetworkRules.ComputeChecksum(_state))
                        {
                            Debug.LogError("[Relay] Desynchronizacja: suma kontrolna stanu nie zgadza się z authority.");
                        }
                        result = ResultFrom(resultEvent);
                        return true;
                    }
                }
                // Nothing is ready, so the outputs are defaulted. An empty _results is one of
                // TrySimulateNext's conditions, so this is where the authority resumes simulating
                // once the caller has drained every result.
                command = default;
                result = default;
                context = default;
                TrySimulateNext();
                return false;
            }
        }

        private void TrySimulateNext()
        {
            // Simulation waits while a result is in flight, results are still unapplied, a
            // presentation is open, or the match is over. This keeps the authority one published
            // revision ahead at most.
            if (!IsSimulationAuthority || _inFlightRevision != 0 || _results.Count > 0
                || _session.PresentationOpen || (_state != null && _state.IsMatchOver))
            {
                return;
            }
            while (_commands.Count > 0)
            {
                var ev = _commands.Dequeue();
                var payload = ev.payload;
                var proposal = payload != null ? payload.payload : null;
                // A setup proposal is stored and may trigger kick-off. A later setup from the same
                // peer replaces the earlier one.
                if (proposal != null && proposal.kind == "setup")
                {
                    _setups[payload.fromPeerId ?? ""] = proposal;
                    if (TryKickoff())
                    {
                        return;
                    }
                    continue;
                }
                // Proposals that are neither setup nor command are dropped here, and so are
                // commands that arrive before a state is attached.
                if (proposal == null || proposal.kind != "command" || _state == null)
                {
                    continue;
                }
                // At most one command is simulated per call, because Publish sets the in-flight
                // marker.
                Simulate(payload.fromPeerId, proposal, payload.actionId);
                return;
            }
        }

        private void Simulate(string fromPeerId, RelayCommandPayload payload, string actionId)
        {
            // The issuing team comes from the sender's peer id through the session; the payload
            // carries no team.
            var team = _session.TeamOf(fromPeerId);
            var command = new MatchCommand((MatchCommandType)payload.type, team, payload.targetPlayerId, payload.targetX, payload.targetY);
            var context = CommandContext.Capture(_state, command);
            // The live state is captured before applying the command, the envelope and checksum
            // are built after applying it, and then the captured live state is restored. The
            // authority's match therefore advances only when the published result comes back
            // through TryDequeue, as on every other peer. Flags outside the live state that Apply
            // sets remain, which is why TryDequeue skips Apply on the authority.
            var live = _state.CaptureLiveState();
            var verdict = Supports(command.Type)
                ? MatchCommandProcessor.Apply(_state, command)
                : CommandResult.Refuse(CommandRejection.None);
            var checksum = NetworkRules.ComputeChecksum(_state);
            var envelope = Envelope(_session.CurrentRevision + 1);
            _state.RestoreLiveState(live);
            var evt = EventFrom(command, context, verdict, fromPeerId, checksum);
            var phase = "INPUT";
            // FINISHED takes priority over PRESENTATION, and a rejected command always stays in
            // INPUT.
            if (IsOver(envelope))
            {
                phase = "FINISHED";
            }
            else if (verdict.Accepted && Presented.Contains(command.Type))
            {
                phase = "PRESENTATION";
            }
            Publish(actionId, envelope, evt, phase);
        }

        private static bool IsOver(RelayStateEnvelope envelope)
        {
            // A live state that fails to decode counts as not over.
            return LiveStateCodec.TryDeserialize(envelope.live, out var live) && live.Winner.HasValue;
        }

        private static RelayResultEvent EventFrom(MatchCommand command, CommandContext context, CommandResult verdict, string fromPeerId, uint checksum)
        {
            // Every sub-result is written whatever the command type, so unused ones carry their
            // default values. When there is no loose ball, its coordinates are 0 and its Has flag
            // is false.
            var e = new RelayResultEvent
            {
                kind = verdict.Accepted ? "command" : "rejected",
                fromPeerId = fromPeerId,
                commandType = (int)command.Type,
                issuerTeam = (int)command.IssuerTeam,
                targetPlayerId = command.TargetPlayerId,
                targetX = command.TargetX,
                targetY = command.TargetY,
                accepted = verdict.Accepted,
                rejection = (int)verdict.Rejection,
                moveResult = (int)verdict.MoveResult,
                actorId = context.ActorId,
                actorFromX = context.ActorFrom.X,
                actorFromY = context.ActorFrom.Y,
                receiverX = context.ReceiverCoord.X,
                receiverY = context.ReceiverCoord.Y,
                actorHadBall = context.ActorHadBall,
                actorWasUnderPressure = context.ActorWasUnderPressure,
                checksum = checksum
            };
            var pass = verdict.PassAttempt;
            e.passOutcome = (int)pass.Outcome;
            e.passRejection = (int)pass.Rejection;
            e.passChance = pass.Chance;
            e.passReceiverId = pass.ReceiverId;
            e.passInterceptorId = pass.InterceptorId;
            e.passHasLoose = pass.LooseBallCoord.HasValue;
            e.passLooseX = pass.LooseBallCoord?.X ?? 0;
            e.passLooseY = pass.LooseBallCoord?.Y ?? 0;
            var tackle = verdict.TackleAttempt;
            e.tackleOutcome = (int)tackle.Outcome;
            e.tackleRejection = (int)tackle.Rejection;
            e.tackleTargetId = tackle.TargetId;
            e.tackleApproach = (int)tackle.Approach;
            e.tackleCleanWin = tackle.Forecast.CleanWin;
            e.tackleBallLoose = tackle.Forecast.BallLoose;
            e.tackleAttackerKeeps = tackle.Forecast.AttackerKeeps;
            e.tackleDefenderBeaten = tackle.Forecast.DefenderBeaten;
            e.tackleHasLoose = tackle.LooseBallCoord.HasValue;
            e.tackleLooseX = tackle.LooseBallCoord?.X ?? 0;
            e.tackleLooseY = tackle.LooseBallCoord?.Y ?? 0;
            var shot = verdict.ShotAttempt;
            e.shotOutcome = (int)shot.Outcome;
            e.shotRejection = (int)shot.Rejection;
            e.shotGoal = shot.Forecast.Goal;
            e.shotSave = shot.Forecast.Save;
            e.shotBlock = shot.Forecast.Block;
            e.shotOffTarget = shot.Forecast.OffTarget;
            e.shotHasLoose = shot.LooseBallCoord.HasValue;
            e.shotLooseX = shot.LooseBallCoord?.X ?? 0;
            e.shotLooseY = shot.LooseBallCoord?.Y ?? 0;
            e.goalScored = shot.GoalScored;
            e.scoringTeam = (int)shot.ScoringTeam;
            e.missKind = (int)shot.Miss.Kind;
            e.missSide = shot.Miss.Side;
            e.ricochetOffset = shot.Miss.RicochetOffset;
            e.goalKind = (int)shot.GoalKind;
            return e;
        }

        public static CommandResult ResultFrom(RelayResultEvent e)
        {
            // Rebuilds a CommandResult from the flat fields EventFrom wrote. Shoot and Lob share
            // the shot fields, and every other type, such as SelectPlayer, gets a plain Ok.
            switch ((MatchCommandType)e.commandType)
            {
                case MatchCommandType.Move:
                    return CommandResult.OkMove((MoveResult)e.moveResult);
                case MatchCommandType.Pass:
                {
                    var pass = new PassAttempt(
                        (PassOutcome)e.passOutcome,
                        (PassRejection)e.passRejection,
                        e.passChance,
                        e.passReceiverId,
                        e.passHasLoose ? new GridCoord(e.passLooseX, e.passLooseY) : (GridCoord?)null,
                        e.passInterceptorId);
                    return CommandResult.OkPass(pass);
                }
                case MatchCommandType.Tackle:
                    return CommandResult.OkTackle(new TackleAttempt(
                        (TackleOutcome)e.tackleOutcome,
                        (TackleRejection)e.tackleRejection,
                        new TackleForecast(e.tackleCleanWin, e.tackleBallLoose, e.tackleAttackerKeeps, e.tackleDefenderBeaten),
                        e.tackleTargetId,
                        e.tackleHasLoose ? new GridCoord(e.tackleLooseX, e.tackleLooseY) : (GridCoord?)null,
                        (TackleApproach)e.tackleApproach));
                case MatchCommandType.Shoot:
                case MatchCommandType.Lob:
                    return CommandResult.OkShot(new ShotAttempt(
                        (ShotOutcome)e.shotOutcome,
                        (ShotRejection)e.shotRejection,
                        new ShotForecast(e.shotGoal, e.shotSave, e.shotBlock, e.shotOffTarget),
                        e.shotHasLoose ? new GridCoord(e.shotLooseX, e.shotLooseY) : (GridCoord?)null,
                        e.goalScored,
                        (Team)e.scoringTeam,
                        new ShotMiss((ShotMissKind)e.missKind, e.missSide, e.ricochetOffset),
                        (ShotGoalKind)e.goalKind));
                default:
                    return CommandResult.Ok();
            }
        }

        private bool TryKickoff()
        {
            // Kick-off requires that no state is attached, none was announced, the session holds
            // no stored state, and the opponent is present.
            if (_state != null || _kickoffAnnounced || _session.LatestState != null || !_session.OpponentPresent)
            {
                return false;
            }
            RelayCommandPayload creator = null, joiner = null;
            foreach (var pair in _setups)
            {
                // The TeamA setup is taken as the creator's, and every other team counts as the
                // joiner.
                if (_session.TeamOf(pair.Key) == Team.TeamA)
                {
                    creator = pair.Value;
                }
                else
                {
                    joiner = pair.Value;
                }
            }
            if (creator == null || joiner == null)
            {
                return false;
            }
            var homeNation = (NationalTeam)creator.nation;
            var awayNation = (NationalTeam)joiner.nation;
            // Only the creator's goal limit is used, clamped to 1..9; for example, 0 becomes 1 and
            // 12 becomes 9.
            var goalLimit = Mathf.Clamp(creator.goalLimit, 1, 9);
            // The seed exists only on the authority. Other peers get the resulting match from the
            // serialized setup and live state, not by reseeding.
            var seed = Environment.TickCount;
            var state = MatchFactory.CreateDefaultMatch(_config, seed, goalLimit);
            NationalTeams.ApplyDefinition(state, Team.TeamA, homeNation);
            NationalTeams.ApplyDefinition(state, Team.TeamB, awayNation);
            var setup = MatchSnapshot.Capture(state, (int)homeNation, (int)awayNation, creator.nickname ?? "", joiner.nickname ?? "");
            _setupText = setup.Serialize();
            var envelope = new RelayStateEnvelope
            {
                revision = _session.CurrentRevision + 1,
                gameplayBuildUuid = "2b573b54-e42f-4aa1-b9ed-14f3aa983d6b",
                setup = _setupText,
                live = LiveStateCodec.Serialize(state.CaptureLiveState())
            };
            Debug.Log($"[Relay] Kick-off: {homeNation} vs {awayNation}, seed={seed}, goals={goalLimit}");
            // Kick-off is published like a command result, so it goes through the same in-flight
            // tracking. Peers build their state from its envelope in OnGameResult.
            Publish("kickoff", envelope, new RelayResultEvent { kind = "kickoff" }, "INPUT");
            return true;
        }

        private RelayStateEnvelope Envelope(long revision)
        {
            // Every envelope repeats the setup text next to the live state, so TryBuildState can
            // rebuild a whole match from a single envelope.
            return new RelayStateEnvelope
            {
                revision = revision,
                gameplayBuildUuid = "2b573b54-e42f-4aa1-b9ed-14f3aa983d6b",
                setup = _setupText,
                live = LiveStateCodec.Serialize(_state.CaptureLiveState())
            };
        }

        private void Publish(string actionId, RelayStateEnvelope state, RelayResultEvent evt, string phase)
        {
            // The marker is set before sending so TrySimulateNext holds off until this revision
            // comes back. A failed send clears it so simulation can continue.
            _inFlightRevision = state.revision;
            _session.SendResult(new RelayResultRequest { actionId = actionId, revision = state.revision, phase = phase, state = state, @event = evt }, null, err =>
            {
                _inFlightRevision = 0;
                Debug.LogWarning($"[Relay] Result {state.revision} not accepted ({err.Code}).");
            });
        }
    }
}
