/*
 * Opponent maps TeamA to TeamB and every other value to TeamA.
 */
namespace TacticsFootball.Core
{
    public static class TeamExtensions
    {
        public static Team Opponent(this Team team)
        {
            return team == Team.TeamA ? Team.TeamB : Team.TeamA;
        }
    }
}
