/*
 * Two serializable per-player data rows: one with win, loss, goal and points totals, and one with
 * a rating, a table position, their averages and changes, and match and goal counts.
 */
namespace TacticsFootball.Game
{
    [System.Serializable]
    public sealed class StatsPlayerRow
    {
        public string name = string.Empty;
        public int played;
        public int won;
        public int lost;
        public int goalsFor;
        public int goalsAgainst;
        public int points;

        /// <summary>
        /// Computed on each read from the two goal fields rather than stored, so it can never drift
        /// from them; for example 7 for and 3 against gives 4, and it is negative when more goals
        /// are conceded.
        /// </summary>
        public int GoalDifference => goalsFor - goalsAgainst;
    }

    [System.Serializable]
    public sealed class StatsEloPlayerRow
    {
        public string name = string.Empty;
        public int rating;
        public int position;
        public float averagePosition;
        public float averageRating;
        public int ratingChange;
        public int positionChange;
        /// <summary>
        /// The @ prefix lets the keyword new serve as this field's name.
        /// </summary>
        public bool @new;
        public int matches;
        public int homeMatches;
        public int awayMatches;
        public int wonMatches;
        public int lostMatches;
        public int goalsFor;
        public int goalsAgainst;
    }
}
