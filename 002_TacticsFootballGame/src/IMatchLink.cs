/*
 * Abstracts the match's link to its opponent. It exposes the local team, host and report flags,
 * nicknames and connection state. It offers command submission and a dequeue that returns each
 * command together with its result and context. Events report rejected local commands, opponent
 * connection changes and replaced state.
 */
using System;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    public interface IMatchLink
    {
        Team LocalTeam { get; }

        bool IsHost { get; }

        bool SubmitsMatchReport { get; }

        string LocalNickname { get; }

        string OpponentNickname { get; }

        string TranscriptLabel { get; }

        bool OpponentConnected { get; }

        bool WaitingForPeers { get; }

        GoalClipRecorder Recorder { get; }

        event Action<CommandRejection> LocalCommandRejected;

        event Action<bool> OpponentConnectionChanged;

        event Action StateReplaced;

        bool Supports(MatchCommandType type);

        void RecordGoalClips(IMatchStatistics statistics);

        void Submit(MatchCommand command);

        bool TryDequeue(out MatchCommand command, out CommandResult result, out CommandContext context);

        void Detach();
    }
}
