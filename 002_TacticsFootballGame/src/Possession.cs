/*
 * Ball possession state (own team, opponent or loose); Own is the default value.
 */
namespace TacticsFootball.Game
{
    public enum Possession
    {
        Own,
        Opponent,
        Loose
    }
}
