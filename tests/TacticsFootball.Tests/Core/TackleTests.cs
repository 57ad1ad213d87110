/*
 * Checks tackling on a four-player board where Team A's carrier 1 holds the ball at (8,6) and Team
 * B's defender 3 is selected after Team A has skipped a turn. The seeded theory covers one outcome
 * per seed from the front. The other tests rank the setup cells around the carrier and follow a
 * beaten defender into his next activation. TryGetTackleForecast and TryTackle are read beside the
 * command, because the command reports only IllegalTackle.
 */
using System.Collections.Generic;
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class TackleTests
    {
        /// <summary>
        /// Team A carrier 1 at (8,6); Team B defender 3 selected on the given cell once A has
        /// passed its turn.
        /// </summary>
        private static MatchState TackleBoard(int seed, GridCoord defender)
        {
            MatchState state = Match(seed, 1,
                Player(0, Team.TeamA, 1, 6, keeper: true), Player(1, Team.TeamA, 8, 6),
                Player(2, Team.TeamB, 16, 6, keeper: true), Player(3, Team.TeamB, defender.X, defender.Y));
            // Team A skips with its keeper so that Team B gets to act and can select defender 3.
            Skip(state, Team.TeamA, 0);
            Apply(state, MatchCommand.Select(Team.TeamB, 3));
            return state;
        }

        [Theory]
        [InlineData(1, TackleOutcome.CleanWin)]
        [InlineData(3, TackleOutcome.BallLoose)]
        [InlineData(11, TackleOutcome.AttackerKeeps)]
        [InlineData(4, TackleOutcome.DefenderBeaten)]
        public void TackleOnTheAdjacentCarrierResolvesOnceAnActivation(int seed, TackleOutcome expected)
        {
            // (9,6) is the carrier's neighbour on the side of the goal Team A attacks, which the
            // attempt reports as a front approach.
            MatchState state = TackleBoard(seed, new GridCoord(9, 6));
            Assert.True(state.TryGetTackleForecast(out TackleForecast forecast, out int victimId));

            CommandResult result = Apply(state, MatchCommand.Tackle(Team.TeamB));

            Assert.Equal((true, expected, 1, TackleApproach.Front), (result.Accepted, result.TackleAttempt.Outcome, victimId, result.TackleAttempt.Approach));
            Assert.Equal(forecast.CleanWin, result.TackleAttempt.Forecast.CleanWin);
            // A second tackle in the same activation is refused, whatever the first one's outcome.
            Assert.Equal(CommandRejection.IllegalTackle, Apply(state, MatchCommand.Tackle(Team.TeamB)).Rejection);
            // Only a beaten defender is left weakened.
            Assert.Equal(expected == TackleOutcome.DefenderBeaten, state.GetPlayer(3).IsDefenseWeakened);
            switch (expected)
            {
                case TackleOutcome.CleanWin:
                    Assert.Equal(3, state.BallOwnerId);
                    break;
                case TackleOutcome.BallLoose:
                    Assert.Equal(1, state.LooseBallCoord.Value.ChebyshevDistanceTo(new GridCoord(8, 6)));
                    Assert.Equal(result.TackleAttempt.LooseBallCoord, state.LooseBallCoord);
                    break;
                default:
                    // Both AttackerKeeps and DefenderBeaten leave the ball with the carrier.
                    Assert.Equal(1, state.BallOwnerId);
                    break;
            }
        }

        [Fact]
        public void TackleSetupChancesRankFrontSideDiagonalBehind()
        {
            // From (8,8) the defender is two rows from the carrier, so he cannot tackle yet but
            // can reach the cells around him.
            MatchState state = TackleBoard(1, new GridCoord(8, 8));

            IReadOnlyDictionary<GridCoord, double> chances = state.GetReachableTackleSetupChances();

            // Every listed cell touches the carrier, so the map holds only cells a tackle could
            // start from.
            Assert.All(chances.Keys, cell => Assert.Equal(1, cell.ChebyshevDistanceTo(new GridCoord(8, 6))));
            // Front (9,6) beats side (8,7), which beats diagonal (9,7), which beats behind (7,6).
            Assert.True(chances[new GridCoord(9, 6)] > chances[new GridCoord(8, 7)]);
            Assert.True(chances[new GridCoord(8, 7)] > chances[new GridCoord(9, 7)]);
            Assert.True(chances[new GridCoord(9, 7)] > chances[new GridCoord(7, 6)]);
            Assert.False(state.CanTackle());
        }

        [Fact]
        public void ABeatenDefenderSitsOutTacklesInHisNextActivation()
        {
            // Seed 4 beats the defender as in the theory. The three skips then run players 1, 2
            // and 0 until round 2 begins and defender 3 is due again.
            MatchState state = TackleBoard(4, new GridCoord(9, 6));
            Apply(state, MatchCommand.Tackle(Team.TeamB));
            Apply(state, MatchCommand.EndActivation(Team.TeamB));
            Skip(state, Team.TeamA, 1);
            Skip(state, Team.TeamB, 2);
            Skip(state, Team.TeamA, 0);
            Assert.Equal(2, state.RoundNumber);

            Apply(state, MatchCommand.Select(Team.TeamB, 3));
            // The command reports only IllegalTackle, while TryTackle gives the Weakened reason.
            Assert.Equal(CommandRejection.IllegalTackle, Apply(state, MatchCommand.Tackle(Team.TeamB)).Rejection);
            Assert.Equal(TackleRejection.Weakened, state.TryTackle().Rejection);
            Apply(state, MatchCommand.EndActivation(Team.TeamB));
            // Ending the activation in which he sat out clears the weakness.
            Assert.False(state.GetPlayer(3).IsDefenseWeakened);
        }
    }
}
