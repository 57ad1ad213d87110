/*
 * Drives match states through MatchCommandProcessor to check the turn order: each EndActivation
 * hands the turn to the other team, a team with nobody left is passed over, and the round number
 * rises once every player has activated. The third test checks where a selected player may move: a
 * keeper stays in his own half, occupied cells are stepped around, a loose ball is picked up by
 * moving onto it, and UndoMove reverses all of it.
 */
using System.Linq;
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class ActivationTests
    {
        [Fact]
        public void SelectMoveUndoAndEndActivationHandTheTurnOnUntilTheRoundRolls()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 1);
            Assert.True(Apply(state, MatchCommand.Select(Team.TeamA, 3)).Accepted);

            // Player 3, Team A's ball holder in the default line-up, moves from (4,6) to (6,6).
            // The move costs one of the two action points, and the ball stays his.
            Assert.True(Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(6, 6))).Accepted);
            Assert.Equal((new GridCoord(6, 6), 1, 3), (state.GetPlayer(3).Coord, state.ActionPointsRemaining, state.BallOwnerId.Value));
            Assert.False(state.CanMoveThisActivation);
            Assert.Equal(CommandRejection.MoveAlreadyUsed, Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(7, 6))).Rejection);

            // Undo puts back the cell, the action point and the move allowance, which is why a
            // longer move to (8,6) is accepted afterwards.
            Assert.True(Apply(state, MatchCommand.UndoMove(Team.TeamA)).Accepted);
            Assert.Equal((new GridCoord(4, 6), 2, false), (state.GetPlayer(3).Coord, state.ActionPointsRemaining, state.HasSpentActionPoints));
            Assert.True(Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(8, 6))).Accepted);
            Assert.True(Apply(state, MatchCommand.EndActivation(Team.TeamA)).Accepted);

            Assert.Equal((Team.TeamB, (int?)null, true), (state.ActiveTeam, state.SelectedPlayerId, state.GetPlayer(3).HasActivated));
            // After every activation the other team is active, and it may pick any of its players
            // that haven't activated yet, not a fixed next one.
            foreach ((Team team, int id) in new[] { (Team.TeamB, 4), (Team.TeamA, 0), (Team.TeamB, 5), (Team.TeamA, 1), (Team.TeamB, 6), (Team.TeamA, 2) })
            {
                Assert.Equal(team, state.ActiveTeam);
                Skip(state, team, id);
            }

            Assert.Equal(1, state.RoundNumber);
            // The eighth activation rolls the round to 2 and clears the activation count. Team A
            // starts the new round, and its player 3 still holds the ball because no pass was
            // made.
            Skip(state, Team.TeamB, 7);
            Assert.Equal((2, Team.TeamA, 0), (state.RoundNumber, state.ActiveTeam, state.CountActivated()));
        }

        [Fact]
        public void ATeamWithNobodyLeftIsSkippedAndTheSideOnTheBallStartsTheNextRound()
        {
            MatchState state = Match(1, 1, Player(0, Team.TeamA, 2, 6), Player(1, Team.TeamB, 12, 6), Player(2, Team.TeamB, 12, 2));

            Skip(state, Team.TeamA, 0);
            Skip(state, Team.TeamB, 1);
            // Team A's only player is spent, so the turn stays with Team B instead of passing
            // across.
            Assert.Equal((Team.TeamB, 1), (state.ActiveTeam, state.RoundNumber));
            Assert.False(state.CanActivate(state.GetPlayer(0)));
            Skip(state, Team.TeamB, 2);
            Assert.Equal((Team.TeamB, 2), (state.ActiveTeam, state.RoundNumber));
        }

        [Fact]
        public void MovesKeepKeepersInTheirHalfGoAroundPlayersAndPickUpTheLooseBall()
        {
            // No ball holder: the ball lies loose on the centre spot (9,6).
            MatchState state = Match(1, null, Player(0, Team.TeamA, 7, 3, keeper: true), Player(1, Team.TeamA, 7, 6), Player(2, Team.TeamB, 8, 6));
            Assert.Equal(new GridCoord(9, 6), state.LooseBallCoord);

            Apply(state, MatchCommand.Select(Team.TeamA, 0));
            Assert.Contains(new GridCoord(8, 3), state.GetReachableCellsForSelected().Keys);
            Assert.All(state.GetReachableCellsForSelected().Keys, c => Assert.True(c.X < 9));
            Assert.True(Apply(state, new MatchCommand(MatchCommandType.Deselect, Team.TeamA)).Accepted);

            Apply(state, MatchCommand.Select(Team.TeamA, 1));
            // (8,6) holds player 2 and can't be a destination, yet (9,6) behind him is reached by
            // going around.
            Assert.DoesNotContain(new GridCoord(8, 6), state.GetReachableCellsForSelected().Keys);
            Assert.Equal(CommandRejection.IllegalMove, Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(11, 6))).Rejection);
            Assert.True(Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(9, 6))).Accepted);
            Assert.Equal((1, (GridCoord?)null), (state.BallOwnerId.Value, state.LooseBallCoord));

            Apply(state, MatchCommand.UndoMove(Team.TeamA));
            Assert.Equal((new GridCoord(7, 6), (int?)null, new GridCoord(9, 6)), (state.GetPlayer(1).Coord, state.BallOwnerId, state.LooseBallCoord.Value));
        }
    }
}
