/*
 * Checks passing on a fixed five-player board where Team A's passer 1 is already selected: one
 * seeded pass for each outcome, then which teammates may be targeted and how a nearby opponent
 * lowers the chance. Every test builds its state through PassBoard, so in the theory the seed is
 * the only input that changes between cases. The asserted chance is the same for each seed and
 * only the dice choose the outcome. The second test reads legal targets and chances straight from
 * the state instead of applying a pass.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class PassTests
    {
        /// <summary>
        /// Passer (5,6) to receiver (10,6) with defender 4 standing on the line at (7,6).
        /// </summary>
        private static MatchState PassBoard(int seed)
        {
            // Receiver 2 is five cells along row 6 from the passer, and defender 4 at (7,6) stands
            // on the cells between them.
            MatchState state = Match(seed, 1,
                Player(0, Team.TeamA, 1, 6, keeper: true), Player(1, Team.TeamA, 5, 6), Player(2, Team.TeamA, 10, 6),
                Player(3, Team.TeamB, 16, 6, keeper: true), Player(4, Team.TeamB, 7, 6));
            Apply(state, MatchCommand.Select(Team.TeamA, 1));
            return state;
        }

        [Theory]
        [InlineData(4, PassOutcome.Completed)]
        [InlineData(1, PassOutcome.Intercepted)]
        [InlineData(33, PassOutcome.Failed)]
        public void PassResolvesAlongTheLineThenOnTheChance(int seed, PassOutcome expected)
        {
            MatchState state = PassBoard(seed);

            // The chance depends on distance and the two players' skills, not on the seed. The
            // seed only decides which outcome that chance produces.
            CommandResult result = Apply(state, MatchCommand.Pass(Team.TeamA, 2));

            Assert.True(result.Accepted);
            Assert.Equal(expected, result.PassAttempt.Outcome);
            // Five cells of twelve: 0.95 + (0.40 - 0.95) * 5 / 12 for two average players.
            Assert.Equal(0.720833, result.PassAttempt.Chance, 5);
            Assert.Equal(1, state.ActionPointsRemaining);
            // The defender on the line spends his reaction in every case, even when the pass
            // completes.
            Assert.True(state.GetPlayer(4).HasUsedReaction);
            switch (expected)
            {
                case PassOutcome.Completed:
                    Assert.Equal(2, state.BallOwnerId);
                    break;
                case PassOutcome.Intercepted:
                    // On an interception the ball goes to defender 4, and the attempt names him as
                    // the interceptor.
                    Assert.Equal((4, 4), (state.BallOwnerId.Value, result.PassAttempt.InterceptorId));
                    break;
                default:
                    Assert.Null(state.BallOwnerId);
                    Assert.Equal(result.PassAttempt.LooseBallCoord, state.LooseBallCoord);
                    // A failed pass leaves the ball loose on a free cell next to receiver 2, at
                    // Chebyshev distance 1 from (10,6), and nobody owns it.
                    Assert.Equal(1, state.LooseBallCoord.Value.ChebyshevDistanceTo(new GridCoord(10, 6)));
                    Assert.False(state.IsOccupied(state.LooseBallCoord.Value));
                    break;
            }
        }

        [Fact]
        public void PassTargetsAreTeammatesInRangeAndPressureCutsTheChance()
        {
            MatchState state = PassBoard(4);
            // Thirteen cells away: beyond MaxPassRange.
            state.GetPlayer(0).Coord = new GridCoord(17, 11);

            // Only 2 qualifies. 1 is the passer himself, 0 is out of range after the move and 4
            // plays for Team B, and Validate refuses both of the last two as IllegalPass.
            Assert.Equal(new[] { 2 }, System.Linq.Enumerable.Select(state.GetLegalPassTargets(), p => p.Id));
            Assert.Equal(CommandRejection.IllegalPass, MatchCommandProcessor.Validate(state, MatchCommand.Pass(Team.TeamA, 0)));
            Assert.Equal(CommandRejection.IllegalPass, MatchCommandProcessor.Validate(state, MatchCommand.Pass(Team.TeamA, 4)));
            Assert.True(state.TryGetPassChance(2, out double free));
            // (6,7) is next to the passer at (5,6) but off row 6, so the gap between the free and
            // pressed chances equals PassPressurePenalty and nothing else.
            state.GetPlayer(4).Coord = new GridCoord(6, 7);
            Assert.True(state.TryGetPassChance(2, out double pressed));
            Assert.Equal(state.Config.PassPressurePenalty, free - pressed, 6);
        }
    }
}
