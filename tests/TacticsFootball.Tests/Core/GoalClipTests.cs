/*
 * Records a goal clip as the live state captured after a selection plus the commands that follow.
 * The clip goes through SerializeAll and TryDeserializeAll and is then replayed on a fresh match
 * with the same seed. The replay must reach the same NetworkRules checksum as the match that was
 * played live.
 */
using System.Collections.Generic;
using TacticsFootball.Core;
using Xunit;
using static TacticsFootball.Tests.Core.CoreTestBoard;

namespace TacticsFootball.Tests.Core
{
    public class GoalClipTests
    {
        [Fact]
        public void GoalClipsRoundTripAndReplayToTheSameState()
        {
            MatchState live = MatchFactory.CreateDefaultMatch(seed: 13);
            Apply(live, MatchCommand.Select(Team.TeamA, 3));
            var clip = new GoalClip
            {
                ScoringTeam = Team.TeamA,
                Scorer = "Nowak|9",
                Minute = 12,
                Start = live.CaptureLiveState(),
                Commands = { MatchCommand.Move(Team.TeamA, new GridCoord(7, 6)), MatchCommand.Pass(Team.TeamA, 1), MatchCommand.EndActivation(Team.TeamA) }
            };
            foreach (MatchCommand command in clip.Commands)
            {
                Assert.True(Apply(live, command).Accepted);
            }

            Assert.True(GoalClip.TryDeserializeAll(GoalClip.SerializeAll(new List<GoalClip> { clip }), out List<GoalClip> clips));
            GoalClip read = Assert.Single(clips);
            // The '|' in the scorer name comes back as a space, and an Assistant that was never
            // set reads back as an empty string.
            Assert.Equal(("Nowak 9", "", 12, Team.TeamA), (read.Scorer, read.Assistant, read.Minute, read.ScoringTeam));
            Assert.Equal(clip.Commands, read.Commands);
            Assert.Equal(LiveStateCodec.Serialize(clip.Start), LiveStateCodec.Serialize(read.Start));

            MatchState replay = MatchFactory.CreateDefaultMatch(seed: 13);
            // The restored start state supplies the selection of player 3, which a fresh match of
            // seed 13 lacks.
            replay.RestoreLiveState(read.Start);
            foreach (MatchCommand command in read.Commands)
            {
                Assert.True(Apply(replay, command).Accepted);
            }

            Assert.Equal(NetworkRules.ComputeChecksum(live), NetworkRules.ComputeChecksum(replay));
        }
    }
}
