/*
 * Three retro button densities; Regular comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum RetroButtonDensity
    {
        Regular,
        Compact,
        Flat
    }
}
