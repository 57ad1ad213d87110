/*
 * Sends refused commands to the default match and checks that each one reports its own
 * CommandRejection while the state's checksum stays the same. It then walks an activation through
 * a move, the refusals while that move stands, an undo and a fresh selection. Validate is used
 * beside Apply to get a verdict without touching the state.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class RejectionTests
    {
        [Fact]
        public void RefusedCommandsNameTheirReasonAndLeaveTheStateAlone()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 3);
            uint before = NetworkRules.ComputeChecksum(state);

            // Team A opens the default match, so a Team B command is refused before its content is
            // looked at.
            CommandResult notYourTurn = Apply(state, MatchCommand.Select(Team.TeamB, 5));
            Assert.Equal((false, CommandRejection.NotYourTurn), (notYourTurn.Accepted, notYourTurn.Rejection));
            Assert.Equal(CommandRejection.NoSelection, Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(5, 6))).Rejection);
            Assert.Equal(CommandRejection.NoSelection, MatchCommandProcessor.Validate(state, MatchCommand.Pass(Team.TeamA, 2)));
            // Player 5 is not on Team A, so Team A cannot select him even on its own turn.
            Assert.Equal(CommandRejection.NotYourPlayer, Apply(state, MatchCommand.Select(Team.TeamA, 5)).Rejection);
            // An unchanged checksum shows that none of the refused commands altered the state it
            // covers.
            Assert.Equal(before, NetworkRules.ComputeChecksum(state));

            // A spent action point commits the activation until the move is undone.
            Apply(state, MatchCommand.Select(Team.TeamA, 3));
            Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(5, 6)));
            Assert.Equal(CommandRejection.ActivationCommitted, Apply(state, MatchCommand.Select(Team.TeamA, 2)).Rejection);
            Assert.Equal(CommandRejection.ActivationCommitted, Apply(state, new MatchCommand(MatchCommandType.Deselect, Team.TeamA)).Rejection);
            Apply(state, MatchCommand.UndoMove(Team.TeamA));
            // Only one move can be taken back, so the second undo finds nothing and is refused.
            Assert.Equal(CommandRejection.CannotUndoMove, Apply(state, MatchCommand.UndoMove(Team.TeamA)).Rejection);
            Assert.True(Apply(state, MatchCommand.Select(Team.TeamA, 2)).Accepted);
        }
    }
}
