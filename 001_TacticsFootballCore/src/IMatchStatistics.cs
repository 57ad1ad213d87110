namespace TacticsFootball.Core
{
    /// <summary>The read-only match statistics the displays consume: the goal count
    /// and the most recent goal's details, nothing else.</summary>
    public interface IMatchStatistics
    {
        /// <summary>Number of goals scored so far in this match.</summary>
        int GoalCount { get; }

        /// <summary>The most recent goal, or <c>null</c> before any has been scored.</summary>
        GoalDetails LastGoal { get; }
    }
}
