/*
 * Checks that a match captured on one side and rebuilt on the other plays on identically. A host
 * match is given a non-default skill and player identity, captured, serialized and deserialized
 * into a guest. The same three commands are then applied to both matches, and their checksums must
 * still agree.
 */
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class SnapshotTests
    {
        [Fact]
        public void SnapshotRebuildsAMatchThatPlaysIdentically()
        {
            // A changed pass skill and a changed identity make sure the snapshot carries
            // per-player data beyond the defaults.
            MatchState host = MatchFactory.CreateDefaultMatch(seed: 11);
            host.GetPlayer(6).PassSkill = 0.83;
            host.GetPlayer(2).ApplyMatchIdentity("Lewy", 185, PlayerSkinTone.Olive, 9, PreferredFoot.Left);

            // The snapshot round-trips through its serialized form rather than being passed to
            // CreateState directly.
            Assert.True(MatchSnapshot.TryDeserialize(MatchSnapshot.Capture(host, 2, 5, "gosp", "gość").Serialize(), out MatchSnapshot copy));
            MatchState guest = copy.CreateState();

            Assert.Equal((11, 3, 3), (guest.Rng.Seed, guest.WinningScore, guest.BallOwnerId.Value));
            // The guest's random generator resumes from the host's current state, not just the
            // same seed, so both draw the same dice.
            Assert.Equal(host.Rng.State, guest.Rng.State);
            Assert.Equal(0.83, guest.GetPlayer(6).PassSkill);
            Assert.Equal(("Lewy", 185, PreferredFoot.Left), (guest.GetPlayer(2).DisplayName, guest.GetPlayer(2).HeightCm, guest.GetPlayer(2).PreferredFoot));
            Assert.Equal(NetworkRules.ComputeChecksum(host), NetworkRules.ComputeChecksum(guest));
            // Select, move and pass on both matches; the pass rolls dice, so matching checksums
            // afterwards show the copied generator state stays in step.
            foreach (MatchState state in new[] { host, guest })
            {
                Apply(state, MatchCommand.Select(Team.TeamA, 3));
                Apply(state, MatchCommand.Move(Team.TeamA, new GridCoord(7, 6)));
                Apply(state, MatchCommand.Pass(Team.TeamA, 1));
            }

            Assert.Equal(NetworkRules.ComputeChecksum(host), NetworkRules.ComputeChecksum(guest));
        }
    }
}
