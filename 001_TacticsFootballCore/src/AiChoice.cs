namespace TacticsFootball.Core
{
    /// <summary>
    /// Pure scoring and choice helpers for the computer opponent. The same inputs always give the
    /// same result, so AI turns can be replayed.
    /// </summary>
    public static class AiChoice
    {
        /// <summary>
        /// Returns a 0..1 skill blend weighted per decision. A null player gives a neutral 0.5.
        /// </summary>
        public static double Quality(PlayerState player, AiDecision decision)
        {
            if (player == null)
            {
                return 0.5;
            }

            switch (decision)
            {
                case AiDecision.Move:
                    return Clamp01(0.6 * player.BallControl + 0.4 * player.DefenseSkill);
                case AiDecision.Pass:
                    return Clamp01(0.7 * player.PassSkill + 0.3 * player.BallControl);
                case AiDecision.Shot:
                    return Clamp01(0.7 * player.ShootSkill + 0.3 * player.BallControl);
                default:
                    return Clamp01(0.5 * player.BallControl + 0.5 * player.DefenseSkill);
            }
        }

        /// <summary>
        /// Averages Quality over one team's players. A null state or a team with no players gives
        /// 0.5.
        /// </summary>
        public static double TeamQuality(MatchState state, Team team, AiDecision decision)
        {
            if (state == null)
            {
                return 0.5;
            }

            double sum = 0.0;
            int count = 0;
            foreach (PlayerState player in state.Players)
            {
                if (player.Team == team)
                {
                    sum += Quality(player, decision);
                    count++;
                }
            }

            return count > 0 ? sum / count : 0.5;
        }

        /// <summary>
        /// Index into a candidate list the AI commits to, most attractive first. The easiest setting always takes
        /// the last candidate; otherwise a higher quality makes the first candidate more likely. Pure function of
        /// its inputs.
        /// </summary>
        public static int Pick(int candidateCount, double quality, int seed, AiDifficulty difficulty = AiDifficulty.Normal)
        {
            // With zero or one candidate there is nothing to choose, so index 0 is returned even
            // for an empty list.
            if (candidateCount <= 1)
            {
                return 0;
            }

            if (difficulty == AiDifficulty.Easy)
            {
                return candidateCount - 1;
            }

            // The chance of the first candidate grows with quality and stays between 0.55 and 0.97.
            double bestChance = Clamp(0.55 + 0.42 * System.Math.Pow(Clamp01(quality), 1.3), 0.55, 0.97);

            // The remaining chance falls off geometrically down the list.
            double roll = Unit(seed);
            if (roll < bestChance)
            {
                return 0;
            }

            // Worked numbers at quality 0: the first candidate gets 0.55, the second 0.45*0.62 =
            // 0.279 (cumulative 0.829), and the third 0.1395 (cumulative 0.9685). Each later share
            // halves again.
            double remaining = 1.0 - bestChance;
            double cumulative = bestChance;
            double share = remaining * 0.62;
            for (int i = 1; i < candidateCount; i++)
            {
                cumulative += share;
                if (roll < cumulative)
                {
                    return i;
                }

                // The shares sum to about 1.24 times the remaining chance, so a long list can
                // reach 1 before its end. Later candidates are then never picked.
                share *= 0.5;
            }

            // Any roll still left over after the loop goes to the last candidate.
            return candidateCount - 1;
        }

        /// <summary>
        /// One die for a single decision, pure in its inputs. The salt separates candidates that share all other
        /// inputs.
        /// </summary>
        public static int Seed(int matchSeed, AiDecision decision, int playerId, int roundNumber, GridCoord at, int salt = 0)
        {
            // Hash-combine in the usual 31-multiplier style. It relies on int arithmetic wrapping
            // on overflow.
            int hash = 23;
            hash = (hash * 31) + matchSeed;
            hash = (hash * 31) + (int)decision;
            hash = (hash * 31) + playerId;
            hash = (hash * 31) + roundNumber;
            hash = (hash * 31) + at.X;
            hash = (hash * 31) + at.Y;
            hash = (hash * 31) + salt;
            // Zero is mapped to 1, so the result is never 0.
            return hash == 0 ? 1 : hash;
        }

        /// <summary>
        /// Mixes the seed and returns the low 24 bits as a value in [0, 1).
        /// </summary>
        private static double Unit(int seed)
        {
            // Spreads nearby seeds apart before bits are taken, so consecutive seeds do not give
            // close rolls.
            uint state = unchecked((uint)((seed * -1640531535) + -1640531535));
            state ^= state >> 15;
            state *= 739982445u;
            state ^= state >> 12;
            state *= 695872825u;
            state ^= state >> 15;
            // 24 bits divided by 2^24 gives a value in [0, 1) that is never exactly 1.
            return (state & 0x00FFFFFFu) / 16777216.0;
        }

        private static double Clamp01(double value)
        {
            return Clamp(value, 0.0, 1.0);
        }

        private static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
