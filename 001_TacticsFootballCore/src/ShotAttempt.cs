/*
 * Immutable result of a shot or lob: the outcome, rejection reason, forecast, loose ball position,
 * whether a goal was scored and by whom, and miss and goal details. Miss defaults to its zero
 * value, and the goal kind defaults to Direct.
 */
namespace TacticsFootball.Core
{
    public readonly struct ShotAttempt
    {
        public readonly ShotOutcome Outcome;
        public readonly ShotRejection Rejection;
        public readonly ShotForecast Forecast;
        public readonly GridCoord? LooseBallCoord;
        public readonly bool GoalScored;
        public readonly Team ScoringTeam;
        public readonly ShotMiss Miss;
        public readonly ShotGoalKind GoalKind;

        public ShotAttempt(ShotOutcome outcome, ShotRejection rejection, ShotForecast forecast, GridCoord? looseBallCoord, bool goalScored, Team scoringTeam, ShotMiss miss = default, ShotGoalKind goalKind = ShotGoalKind.Direct)
        {
            Outcome = outcome;
            Rejection = rejection;
            Forecast = forecast;
            LooseBallCoord = looseBallCoord;
            GoalScored = goalScored;
            ScoringTeam = scoringTeam;
            Miss = miss;
            GoalKind = goalKind;
        }

        public static ShotAttempt Reject(ShotRejection rejection)
        {
            // A refused shot carries a zero forecast, no loose ball and GoalScored false with
            // ScoringTeam set to TeamA. Readers must check GoalScored before trusting ScoringTeam.
            return new ShotAttempt(ShotOutcome.Rejected, rejection, default, null, false, Team.TeamA);
        }
    }
}
