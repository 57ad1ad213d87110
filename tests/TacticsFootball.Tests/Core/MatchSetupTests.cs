/*
 * Checks the default four-a-side match and the board geometry that the rules read. Ids run 0 to 7,
 * roles follow id modulo 4, Team A's forward holds the ball, and heights are fixed by the seed.
 * The second test checks penalty areas, goal cells and halves on the 18 by 12 board.
 */
using System.Linq;
using TacticsFootball.Core;
using Xunit;

namespace TacticsFootball.Tests.Core
{
    public class MatchSetupTests
    {
        [Fact]
        public void DefaultMatchLinesUpFourASideWithTheTeamAForwardOnTheBall()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 7);
            MatchState again = MatchFactory.CreateDefaultMatch(seed: 7);

            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, state.Players.Select(p => p.Id));
            Assert.Equal(3, state.BallOwnerId);
            Assert.Null(state.LooseBallCoord);
            Assert.Equal((Team.TeamA, 1, 7, 3), (state.ActiveTeam, state.RoundNumber, state.Rng.Seed, state.WinningScore));
            Assert.Equal(new GridCoord(16, 6), state.Goalkeeper(Team.TeamB).Coord);
            Assert.Equal(state.Config.ActionPointsPerActivation, state.ActionPointsRemaining);
            PlayerRole[] roles = { PlayerRole.Goalkeeper, PlayerRole.Defender, PlayerRole.Midfielder, PlayerRole.Forward };
            foreach (PlayerState player in state.Players)
            {
                // Id 0 is the keeper, 1 a defender, 2 a midfielder and 3 a forward, and the
                // pattern repeats for ids 4 to 7.
                Assert.Equal(roles[player.Id % 4], player.Role);
                // Keepers are 190 to 210 cm tall, defenders 180 to 200 and the rest 170 to 190. A
                // second match with seed 7 gets the same heights.
                int min = player.IsGoalkeeper ? 190 : player.Role == PlayerRole.Defender ? 180 : 170;
                Assert.InRange(player.HeightCm, min, min + 20);
                Assert.Equal(player.HeightCm, again.GetPlayer(player.Id).HeightCm);
            }
        }

        [Fact]
        public void PenaltyAreasGoalLanesAndHalvesFollowTheBoard()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 1);

            // Team A's area spans columns 0 to 3 and rows 2 to 9: (4,5) is one column outside and
            // (3,10) one row outside. Team B's area mirrors it on the far columns.
            Assert.True(state.IsInOwnPenaltyArea(Team.TeamA, new GridCoord(3, 2)));
            Assert.True(state.IsInOwnPenaltyArea(Team.TeamA, new GridCoord(0, 9)));
            Assert.False(state.IsInOwnPenaltyArea(Team.TeamA, new GridCoord(4, 5)));
            Assert.False(state.IsInOwnPenaltyArea(Team.TeamA, new GridCoord(3, 10)));
            Assert.True(state.IsInOwnPenaltyArea(Team.TeamB, new GridCoord(14, 5)));
            Assert.False(state.IsInOwnPenaltyArea(Team.TeamB, new GridCoord(3, 5)));
            Assert.True(state.IsWithinOneCellOfOwnPenaltyArea(Team.TeamA, new GridCoord(4, 10)));
            Assert.False(state.IsWithinOneCellOfOwnPenaltyArea(Team.TeamA, new GridCoord(5, 5)));
            // Range(3, 6) yields rows 3 to 8: Team A aims at column 17 and Team B at column 0.
            Assert.Equal(Enumerable.Range(3, 6).Select(y => new GridCoord(17, y)), state.GetGoalTargetCells(Team.TeamA));
            Assert.Equal(Enumerable.Range(3, 6).Select(y => new GridCoord(0, y)), state.GetGoalTargetCells(Team.TeamB));
            Assert.False(state.IsInOpponentHalf(state.GetPlayer(3)));
            Assert.False(state.IsInOpponentHalf(state.GetPlayer(7)));
            state.GetPlayer(7).Coord = new GridCoord(8, 6);
            // Column 8 counts as Team B's opponent half, so that half runs from column 0 to 8.
            Assert.True(state.IsInOpponentHalf(state.GetPlayer(7)));
        }
    }
}
