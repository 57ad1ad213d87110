/*
 * Four tackle probabilities built by TackleResolver.Forecast. They add up to 1 because both shares
 * are split 60/40.
 */
namespace TacticsFootball.Core
{
    public readonly struct TackleForecast
    {
        public readonly double CleanWin;
        public readonly double BallLoose;
        public readonly double AttackerKeeps;
        public readonly double DefenderBeaten;

        public TackleForecast(double cleanWin, double ballLoose, double attackerKeeps, double defenderBeaten)
        {
            CleanWin = cleanWin;
            BallLoose = ballLoose;
            AttackerKeeps = attackerKeeps;
            DefenderBeaten = defenderBeaten;
        }
    }
}
