/*
 * Checks shooting and lobbing from a fixed board built by ShotBoard: the outcome each seed
 * produces, what a goal resets, when a goal ends the match, and the rules a shooter or lobber must
 * meet. Forecasts from TryGetShotForecast and TryGetLobForecast, taken before the attempt, are
 * compared with the forecast the attempt itself carries. A refused attempt shows up through
 * Validate only as IllegalShot, so TryShoot and TryLob are called to read the exact ShotRejection.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class ShotTests
    {
        /// <summary>
        /// A cell on the goal line that Team A attacks, in row 6 with both the shooter and the
        /// keeper.
        /// </summary>
        private static readonly GridCoord Target = new GridCoord(17, 6);

        /// <summary>
        /// Team A shooter 1 with the ball facing keeper 3: at (13,6) against a keeper on his line
        /// for a shot, at (12,6) with 0.9 skill against a keeper come out to (14,6) for a lob.
        /// </summary>
        private static MatchState ShotBoard(int seed, bool lob, int winningScore = 3)
        {
            MatchState state = MatchWithTarget(seed, 1, winningScore,
                Player(0, Team.TeamA, 1, 6, keeper: true),
                lob ? Player(1, Team.TeamA, 12, 6, shootSkill: 0.9) : Player(1, Team.TeamA, 13, 6),
                Player(2, Team.TeamA, 4, 3),
                Player(3, Team.TeamB, lob ? 14 : 16, 6, keeper: true),
                Player(4, Team.TeamB, 13, 9));
            Apply(state, MatchCommand.Select(Team.TeamA, 1));
            return state;
        }

        [Theory]
        [InlineData(false, 2, ShotOutcome.Goal)]
        [InlineData(false, 6, ShotOutcome.OffTarget)]
        [InlineData(true, 2, ShotOutcome.Goal)]
        [InlineData(true, 1, ShotOutcome.Caught)]
        public void ShotsAndLobsScoreAndRestartOrHandTheBallToTheKeeper(bool lob, int seed, ShotOutcome expected)
        {
            MatchState state = ShotBoard(seed, lob);
            // Moved off (4,3) so that a goal, which sends players back to their kick-off cells,
            // can be seen to return him there.
            state.GetPlayer(2).Coord = new GridCoord(5, 3);
            Assert.True(lob ? state.TryGetLobForecast(Target, out ShotForecast forecast) : state.TryGetShotForecast(Target, out forecast));

            CommandResult result = Apply(state, lob ? MatchCommand.Lob(Team.TeamA, Target) : MatchCommand.Shoot(Team.TeamA, Target));

            Assert.True(result.Accepted);
            Assert.Equal(expected, result.ShotAttempt.Outcome);
            // The attempt carries the same goal chance the preview gave before any dice were
            // rolled.
            Assert.Equal(forecast.Goal, result.ShotAttempt.Forecast.Goal);
            if (expected == ShotOutcome.Goal)
            {
                // Back to the kick-off cells, the conceding side's man nearest the centre on the
                // ball, and a new round for that side.
                Assert.True(result.ShotAttempt.GoalScored);
                // After Team A's goal, Team B's outfield player 4 restarts with the ball.
                Assert.Equal((1, 0, 4), (state.ScoreA, state.ScoreB, state.BallOwnerId.Value));
                Assert.Equal((Team.TeamB, 2, (int?)null), (state.ActiveTeam, state.RoundNumber, state.SelectedPlayerId));
                Assert.Equal(new GridCoord(4, 3), state.GetPlayer(2).Coord);
            }
            else
            {
                Assert.False(result.ShotAttempt.GoalScored);
                // Whether the shot goes off target or is caught, keeper 3 ends up with the ball.
                // Team A keeps its turn, and only the shot's action cost has been spent.
                Assert.Equal((0, 3, Team.TeamA), (state.ScoreA, state.BallOwnerId.Value, state.ActiveTeam));
                Assert.Equal(state.Config.ActionPointsPerActivation - state.Config.ShotActionCost, state.ActionPointsRemaining);
            }
        }

        [Fact]
        public void TheGoalThatReachesWinningScoreEndsTheMatch()
        {
            MatchState state = ShotBoard(2, false, winningScore: 1);

            Assert.True(Apply(state, MatchCommand.Shoot(Team.TeamA, Target)).ShotAttempt.GoalScored);

            // With winningScore 1 the first goal ends the match and no kick-off follows. The ball
            // belongs to nobody and is not loose, and the shooter stays at (13,6).
            Assert.Equal((true, Team.TeamA, 1), (state.IsMatchOver, state.Winner.Value, state.ScoreA));
            Assert.Equal(((int?)null, (GridCoord?)null), (state.BallOwnerId, state.LooseBallCoord));
            Assert.Equal(new GridCoord(13, 6), state.GetPlayer(1).Coord);
            // A finished match refuses even a Team B selection with MatchOver, not with a turn
            // error.
            Assert.Equal(CommandRejection.MatchOver, MatchCommandProcessor.Validate(state, MatchCommand.Select(Team.TeamB, 4)));
        }

        [Fact]
        public void ShotsNeedTheOpponentHalfAndALaneTheShooterCanAim()
        {
            MatchState state = ShotBoard(1, false);
            PlayerState shooter = state.GetPlayer(1);

            // Skill 0.5 leaves the corner lanes 3 and 8 out of reach; snapping is idempotent.
            GridCoord aimed = state.GetAimedShotTarget(shooter, new GridCoord(9, 0));
            // (9,0) is off the goal line, and aiming at it lands on (17,4) on x = 17.
            Assert.Equal(new GridCoord(17, 4), aimed);
            Assert.Equal(aimed, state.GetAimedShotTarget(shooter, aimed));
            // At skill 0.5, Validate refuses the unreachable lane 3 as IllegalShot. Raising the
            // skill to 0.9 brings lane 3 within reach.
            Assert.Equal(CommandRejection.IllegalShot, MatchCommandProcessor.Validate(state, MatchCommand.Shoot(Team.TeamA, new GridCoord(17, 3))));
            shooter.ShootSkill = 0.9;
            Assert.True(state.TryGetShotForecast(new GridCoord(17, 3), out _));

            // (8,6) lies outside the opponent's half, so the forecast without a target fails and
            // TryShoot names OutsideOpponentHalf.
            shooter.Coord = new GridCoord(8, 6);
            Assert.False(state.TryGetShotForecast(out _));
            Assert.Equal(ShotRejection.OutsideOpponentHalf, state.TryShoot(Target).Rejection);
        }

        /// <summary>
        /// The lobber stands at (12,6). A keeper at (14,6) is two cells ahead and allowed, and
        /// skill 0.8 fails where 0.9 passes. A keeper at (16,6) is refused as too close to the goal
        /// line, the reason reported even though he is also four cells away. At (15,6), three cells
        /// away, he is too far. At (12,8) he is level with the shooter, not ahead of him.
        /// </summary>
        [Theory]
        [InlineData(0.9, 14, 6, ShotRejection.None)]
        [InlineData(0.8, 14, 6, ShotRejection.LobSkillTooLow)]
        [InlineData(0.9, 16, 6, ShotRejection.KeeperTooCloseToGoalLine)]
        [InlineData(0.9, 15, 6, ShotRejection.ShooterTooFarFromKeeper)]
        [InlineData(0.9, 12, 8, ShotRejection.KeeperNotAheadOfShooter)]
        public void LobsNeedSkillAndAKeeperOffHisLineCloseInFront(double skill, int keeperX, int keeperY, ShotRejection expected)
        {
            MatchState state = ShotBoard(1, true);
            state.GetPlayer(1).ShootSkill = skill;
            state.GetPlayer(3).Coord = new GridCoord(keeperX, keeperY);

            // A lob forecast exists only when nothing would refuse the lob. TryLob then names the
            // specific reason.
            Assert.Equal(expected == ShotRejection.None, state.TryGetLobForecast(out _));
            if (expected != ShotRejection.None)
            {
                Assert.Equal(expected, state.TryLob(Target).Rejection);
            }
        }
    }
}
