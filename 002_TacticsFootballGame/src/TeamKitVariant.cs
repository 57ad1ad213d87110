/*
 * Home or away kit variant; Home comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum TeamKitVariant
    {
        Home,
        Away
    }
}
