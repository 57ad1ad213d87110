/*
 * Four shot probabilities. When ShotResolver.Forecast builds them from inputs between 0 and 1,
 * they add up to 1.
 */
namespace TacticsFootball.Core
{
    public readonly struct ShotForecast
    {
        public readonly double Goal;
        public readonly double Save;
        public readonly double Block;
        public readonly double OffTarget;

        public ShotForecast(double goal, double save, double block, double offTarget)
        {
            Goal = goal;
            Save = save;
            Block = block;
            OffTarget = offTarget;
        }
    }
}
