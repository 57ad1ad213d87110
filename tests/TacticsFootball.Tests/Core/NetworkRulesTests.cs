/*
 * Checks that NetworkRules.ComputeChecksum follows the play. Matches with equal seeds agree, and a
 * selection or a move changes the value. UndoMove returns it to its value before the move, and the
 * same command on the other match brings the two level again; the guest plays Team B.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class NetworkRulesTests
    {
        [Fact]
        public void ChecksumTracksEveryStepOfPlay()
        {
            MatchState left = MatchFactory.CreateDefaultMatch(seed: 21);
            MatchState right = MatchFactory.CreateDefaultMatch(seed: 21);
            Assert.Equal(NetworkRules.ComputeChecksum(left), NetworkRules.ComputeChecksum(right));

            Apply(left, MatchCommand.Select(Team.TeamA, 3));
            uint selected = NetworkRules.ComputeChecksum(left);
            // A selection alone is enough to change the checksum.
            Assert.NotEqual(NetworkRules.ComputeChecksum(right), selected);
            Apply(left, MatchCommand.Move(Team.TeamA, new GridCoord(5, 6)));
            Assert.NotEqual(selected, NetworkRules.ComputeChecksum(left));
            Apply(left, MatchCommand.UndoMove(Team.TeamA));
            Assert.Equal(selected, NetworkRules.ComputeChecksum(left));

            Apply(right, MatchCommand.Select(Team.TeamA, 3));
            Assert.Equal(selected, NetworkRules.ComputeChecksum(right));
            Assert.Equal(Team.TeamB, NetworkRules.TeamFor(NetworkRole.Guest));
        }
    }
}
