/*
 * Declares a single stadium panorama preset, which is therefore also the default value.
 */
namespace TacticsFootball.Game
{
    public enum StadiumPanoramaPreset
    {
        LowerSilesianSmallTown
    }
}
