/*
 * Three crowd affiliations (home, guest or neutral); Home comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    internal enum CrowdAffiliation
    {
        Home,
        Guest,
        Neutral
    }
}
