/*
 * An immutable record of one goal: the scoring team, scorer and assistant names, and the minute.
 * GoalClipRecorder copies it into a clip and treats null names as empty.
 */
namespace TacticsFootball.Core
{
    public readonly struct GoalDetails
    {
        public readonly Team Team;
        public readonly string Scorer;
        public readonly string Assistant;
        public readonly int Minute;

        public GoalDetails(Team team, string scorer, string assistant, int minute)
        {
            Team = team;
            Scorer = scorer;
            Assistant = assistant;
            Minute = minute;
        }
    }
}
