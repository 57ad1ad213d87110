/*
 * Four pitch patterns: plain light, longitudinal stripes, transverse stripes and a three-tone
 * checker.
 */
namespace TacticsFootball.Game
{
    internal enum PitchPattern
    {
        PlainLight,
        LongitudinalStripes,
        TransverseStripes,
        ThreeToneChecker
    }
}
