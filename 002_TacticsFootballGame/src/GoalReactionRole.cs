/*
 * Separates the scoring side from the conceding side in goal reactions.
 */
namespace TacticsFootball.Game
{
    public enum GoalReactionRole
    {
        Scoring,
        Conceding
    }
}
