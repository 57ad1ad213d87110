/*
 * Checks AiChoice on the default match. A seed built from the RNG seed, the decision, the player,
 * the round and his cell makes a pick repeatable. Easy takes the last of four options here, and a
 * higher team quality makes Normal favour the first.
 */
using TacticsFootball.Core;
using Xunit;

namespace TacticsFootball.Tests.Core
{
    public class AiChoiceTests
    {
        [Fact]
        public void AiPicksFromTheLiveSquadEasyTakesTheLastNormalIsSeededAndSkillful()
        {
            MatchState state = MatchFactory.CreateDefaultMatch(seed: 5);
            PlayerState passer = state.GetPlayer(5);
            int seed = AiChoice.Seed(state.Rng.Seed, AiDecision.Pass, passer.Id, state.RoundNumber, passer.Coord);
            double average = AiChoice.TeamQuality(state, Team.TeamB, AiDecision.Pass);

            Assert.Equal(0.5, average, 6);
            Assert.Equal(3, AiChoice.Pick(4, average, seed, AiDifficulty.Easy));
            int normal = AiChoice.Pick(4, average, seed, AiDifficulty.Normal);
            Assert.InRange(normal, 0, 3);
            // The same seed rebuilt from literal values (seed 5, player 5 on (13,3), round 1)
            // gives the same Normal pick.
            Assert.Equal(normal, AiChoice.Pick(4, average, AiChoice.Seed(5, AiDecision.Pass, 5, 1, new GridCoord(13, 3)), AiDifficulty.Normal));

            // The squad list holds the live players, so a skill change reaches the AI.
            foreach (PlayerState player in state.Players)
            {
                if (player.Team == Team.TeamB)
                {
                    player.PassSkill = 1.0;
                    player.BallControl = 1.0;
                }
            }

            double best = AiChoice.TeamQuality(state, Team.TeamB, AiDecision.Pass);
            Assert.Equal(1.0, best, 6);
            int firstPicks = 0;
            for (int round = 1; round <= 200; round++)
            {
                int roundSeed = AiChoice.Seed(state.Rng.Seed, AiDecision.Pass, passer.Id, round, passer.Coord);
                firstPicks += AiChoice.Pick(4, best, roundSeed, AiDifficulty.Normal) == 0 ? 1 : 0;
            }

            // With every Team B pass and ball-control skill at 1.0, at least 180 of 200
            // differently seeded picks (90 percent) land on option 0.
            Assert.InRange(firstPicks, 180, 200);
        }
    }
}
