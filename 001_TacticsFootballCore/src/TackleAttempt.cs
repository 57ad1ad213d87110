/*
 * Immutable result of a tackle: the outcome, rejection reason, forecast, target player, loose ball
 * position and approach direction. Reject uses -1 for no target and a zero forecast.
 */
namespace TacticsFootball.Core
{
    public readonly struct TackleAttempt
    {
        public readonly TackleOutcome Outcome;
        public readonly TackleRejection Rejection;
        public readonly TackleForecast Forecast;
        public readonly int TargetId;
        public readonly GridCoord? LooseBallCoord;
        public readonly TackleApproach Approach;

        public TackleAttempt(TackleOutcome outcome, TackleRejection rejection, TackleForecast forecast, int targetId, GridCoord? looseBallCoord, TackleApproach approach = TackleApproach.Front)
        {
            Outcome = outcome;
            Rejection = rejection;
            Forecast = forecast;
            TargetId = targetId;
            LooseBallCoord = looseBallCoord;
            Approach = approach;
        }

        public static TackleAttempt Reject(TackleRejection rejection)
        {
            // The approach is set to Front on refusal, so it says nothing about a real approach.
            return new TackleAttempt(TackleOutcome.Rejected, rejection, default(TackleForecast), -1, null, TackleApproach.Front);
        }
    }
}
