/*
 * Splits a tackle by the defender's share of combined strength. Forecast and Resolve use the same
 * 60/40 splits, so the forecast percentages match the roll bands.
 */
namespace TacticsFootball.Core
{
    public static class TackleResolver
    {
        public static double DefenderShare(double defenderStrength, double attackerStrength)
        {
            double total = defenderStrength + attackerStrength;
            if (total <= 0.0)
            {
                // With no strength on either side, the contest is treated as even.
                return 0.5;
            }

            return defenderStrength / total;
        }

        public static TackleForecast Forecast(double defenderStrength, double attackerStrength)
        {
            double defenderShare = DefenderShare(defenderStrength, attackerStrength);
            double attackerShare = 1.0 - defenderShare;
            double cleanWin = defenderShare * 0.6;
            double ballLoose = defenderShare * 0.4;
            double attackerKeeps = attackerShare * 0.6;
            double defenderBeaten = attackerShare * 0.4;
            return new TackleForecast(cleanWin, ballLoose, attackerKeeps, defenderBeaten);
        }

        public static TackleOutcome Resolve(double defenderStrength, double attackerStrength, double roll)
        {
            double defenderShare = DefenderShare(defenderStrength, attackerStrength);
            double cleanWin = defenderShare * 0.6;
            double attackerKeeps = (1.0 - defenderShare) * 0.6;

            // Strengths of 3 and 1 give a share of 0.75. Rolls below 0.45 give a clean win, below
            // 0.75 a loose ball, below 0.9 the attacker keeps the ball, and anything higher means
            // the defender is beaten.
            if (roll < cleanWin)
            {
                return TackleOutcome.CleanWin;
            }

            if (roll < defenderShare)
            {
                return TackleOutcome.BallLoose;
            }

            if (roll < defenderShare + attackerKeeps)
            {
                return TackleOutcome.AttackerKeeps;
            }

            return TackleOutcome.DefenderBeaten;
        }
    }
}
