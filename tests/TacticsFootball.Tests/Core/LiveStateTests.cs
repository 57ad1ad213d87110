/*
 * Captures a match mid-activation, after a selection and a move, and checks that the
 * LiveStateCodec text restores it exactly: the same checksum, RNG state, selection, ball owner and
 * action points, with the move still undoable.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class LiveStateTests
    {
        [Fact]
        public void CapturedLiveStateSurvivesTheTextCodecAndRestoresPlayMidActivation()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 9);
            Apply(state, MatchCommand.Select(Team.TeamA, 3));
            Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(6, 6)));
            MatchState.LiveState captured = state.CaptureLiveState();
            uint checksum = NetworkRules.ComputeChecksum(state);
            string text = LiveStateCodec.Serialize(captured);

            Apply(state, MatchCommand.Pass(Team.TeamA, 2));
            Apply(state, MatchCommand.EndActivation(Team.TeamA));
            // The capture is a snapshot: later play changes the match's checksum but not the
            // captured player 3.
            Assert.NotEqual(checksum, NetworkRules.ComputeChecksum(state));
            Assert.Equal(new GridCoord(6, 6), captured.Players[3].Coord);
            Assert.False(captured.Players[3].HasMoved);

            Assert.True(LiveStateCodec.TryDeserialize(text, out MatchState.LiveState decoded));
            Assert.Equal(text, LiveStateCodec.Serialize(decoded));
            state.RestoreLiveState(decoded);

            Assert.Equal(checksum, NetworkRules.ComputeChecksum(state));
            Assert.Equal(captured.RngState, state.Rng.State);
            Assert.Equal((3, 3, 1), (state.SelectedPlayerId.Value, state.BallOwnerId.Value, state.ActionPointsRemaining));
            // Undo still works after a restore, so the captured state keeps (4,6), the cell player
            // 3 started the activation from.
            Assert.True(Apply(state, MatchCommand.UndoMove(Team.TeamA)).Accepted);
            Assert.Equal(new GridCoord(4, 6), state.GetPlayer(3).Coord);
        }
    }
}
