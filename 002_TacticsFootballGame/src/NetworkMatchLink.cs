using System;
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Match link over a direct NetworkSession. The host is the authority: it validates and applies
    /// both sides' commands in one order and sends every applied command on with the state's
    /// checksum. The guest submits its commands to the host and applies what the host sends back,
    /// in order, logging any checksum that differs from its own.
    /// </summary>
    public sealed class NetworkMatchLink : IMatchLink
    {
        // Match message layout: kind, the command's five ints (MatchCommand.WriteTo), then the
        // checksum or the rejection.
        private const int CommandKind = 0;
        private const int AppliedKind = 1;
        private const int RejectedKind = 2;
        private const int MessageLength = 7;

        private readonly NetworkSession _session;
        private readonly MatchState _state;
        // Host only: commands waiting to be applied, with true for this side's own.
        private readonly Queue<KeyValuePair<MatchCommand, bool>> _pending = new Queue<KeyValuePair<MatchCommand, bool>>();
        private GoalClipRecorder _recorder;
        private IMatchStatistics _statistics;

        public event Action<CommandRejection> LocalCommandRejected;
        public event Action<bool> OpponentConnectionChanged;
        public event Action StateReplaced;

        public Team LocalTeam => _session.LocalTeam;
        public bool IsHost => _session.IsHost;
        /// <summary>The host sends the report, so a match is counted once.</summary>
        public bool SubmitsMatchReport => IsHost;
        public string LocalNickname => _session.LocalNickname;
        public string OpponentNickname => _session.OpponentNickname;
        public string TranscriptLabel => $"sieć bezpośrednia ({(IsHost ? "gospodarz" : "gość")}, Ty = {LocalTeam})";
        public bool OpponentConnected => _session.OpponentConnected;
        /// <summary>Commands are shown as they arrive; nothing waits for the other side's screen.</summary>
        public bool WaitingForPeers => false;
        public GoalClipRecorder Recorder => _recorder;

        public NetworkMatchLink(NetworkSession session, MatchState state)
        {
            _session = session;
            _state = state;
            _session.HostLeft += OnOpponentLeft;
            _session.GuestLeft += OnOpponentLeft;
        }

        public void Detach()
        {
            _session.HostLeft -= OnOpponentLeft;
            _session.GuestLeft -= OnOpponentLeft;
        }

        /// <summary>Every command type travels as its five ints.</summary>
        public bool Supports(MatchCommandType type)
        {
            return true;
        }

        public void RecordGoalClips(IMatchStatistics statistics)
        {
            _recorder = new GoalClipRecorder();
            _statistics = statistics;
        }

        public void Submit(MatchCommand command)
        {
            command = command.WithIssuer(LocalTeam);
            CommandRejection verdict = MatchCommandProcessor.Validate(_state, command);
            if (verdict != CommandRejection.None)
            {
                LocalCommandRejected?.Invoke(verdict);
                return;
            }
            if (IsHost)
            {
                _pending.Enqueue(new KeyValuePair<MatchCommand, bool>(command, true));
            }
            else
            {
                _session.SendMatchMessage(Message(CommandKind, command, 0));
            }
        }

        public bool TryDequeue(out MatchCommand command, out CommandResult result, out CommandContext context)
        {
            return IsHost
                ? TryApplyAsHost(out command, out result, out context)
                : TryApplyAsGuest(out command, out result, out context);
        }

        private bool TryApplyAsHost(out MatchCommand command, out CommandResult result, out CommandContext context)
        {
            while (_session.TryTakeMatchMessage(out int[] message))
            {
                if (message.Length == MessageLength && message[0] == CommandKind)
                {
                    // The guest only ever plays its own team, whatever the message claims.
                    MatchCommand received = MatchCommand.ReadFrom(message, 1).WithIssuer(NetworkRules.TeamFor(NetworkRole.Guest));
                    _pending.Enqueue(new KeyValuePair<MatchCommand, bool>(received, false));
                }
            }
            while (_pending.Count > 0)
            {
                KeyValuePair<MatchCommand, bool> next = _pending.Dequeue();
                command = next.Key;
                result = Apply(command, out context);
                if (result.Accepted)
                {
                    _session.SendMatchMessage(Message(AppliedKind, command, unchecked((int)NetworkRules.ComputeChecksum(_state))));
                    return true;
                }
                if (next.Value)
                {
                    LocalCommandRejected?.Invoke(result.Rejection);
                }
                else
                {
                    _session.SendMatchMessage(Message(RejectedKind, command, (int)result.Rejection));
                }
            }
            command = default;
            result = default;
            context = default;
            return false;
        }

        private bool TryApplyAsGuest(out MatchCommand command, out CommandResult result, out CommandContext context)
        {
            while (_session.TryTakeMatchMessage(out int[] message))
            {
                if (message.Length != MessageLength)
                {
                    continue;
                }
                command = MatchCommand.ReadFrom(message, 1);
                if (message[0] == RejectedKind)
                {
                    LocalCommandRejected?.Invoke((CommandRejection)message[6]);
                    continue;
                }
                if (message[0] != AppliedKind)
                {
                    continue;
                }
                result = Apply(command, out context);
                if (!result.Accepted)
                {
                    Debug.LogError($"[Sieć] Desynchronizacja: gospodarz zastosował {command}, a tu została odrzucona ({result.Rejection}).");
                    continue;
                }
                if (unchecked((uint)message[6]) != NetworkRules.ComputeChecksum(_state))
                {
                    Debug.LogError($"[Sieć] Desynchronizacja: suma kontrolna stanu po {command} nie zgadza się z gospodarzem.");
                }
                return true;
            }
            command = default;
            result = default;
            context = default;
            return false;
        }

        /// <summary>Applies a command the way a local match does, recording it for goal clips.</summary>
        private CommandResult Apply(MatchCommand command, out CommandContext context)
        {
            // Captured before Apply: presentation needs the actor's position and ball from before.
            context = CommandContext.Capture(_state, command);
            _recorder?.BeforeCommand(_state, command);
            CommandResult result = MatchCommandProcessor.Apply(_state, command);
            if (result.Accepted)
            {
                _recorder?.AfterCommand(_state, _statistics);
            }
            return result;
        }

        private static int[] Message(int kind, MatchCommand command, int last)
        {
            var message = new int[MessageLength];
            message[0] = kind;
            command.WriteTo(message, 1);
            message[6] = last;
            return message;
        }

        private void OnOpponentLeft()
        {
            OpponentConnectionChanged?.Invoke(false);
        }
    }
}
