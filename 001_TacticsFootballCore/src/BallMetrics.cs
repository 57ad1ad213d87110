/*
 * Converts grid cells to meters and turns a shooter's skill, the shot distance and a seed into a
 * shot speed in km/h. The board always spans 105 by 68 meters whatever its cell count, so Distance
 * scales each axis separately before taking the straight-line length, and ShotSeed builds the seed
 * that ShotSpeedKmh uses to decide a rare fast drive.
 */
using System;

namespace TacticsFootball.Core
{
    public static class BallMetrics
    {
        public static double MetersPerCellX(BoardConfig config)
        {
            return config == null || config.Width <= 0 ? 0.0 : 105.0 / config.Width;
        }

        public static double MetersPerCellY(BoardConfig config)
        {
            return config == null || config.Height <= 0 ? 0.0 : 68.0 / config.Height;
        }

        /// <summary>
        /// With a null or zero-sized config both scales are 0, so the distance is 0; on the default
        /// 18 by 12 board one column is about 5.83 m and one row about 5.67 m.
        /// </summary>
        public static double Distance(BoardConfig config, GridCoord from, GridCoord to)
        {
            double dx = (from.X - to.X) * MetersPerCellX(config);
            double dy = (from.Y - to.Y) * MetersPerCellY(config);
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        public static double ShotSpeedKmh(double shootSkill, double distanceMeters, bool lob, int seed = 0)
        {
            // Example: skill 0.5 at 14 m gives 95 × 0.94 = 89.3 km/h, or 62.51 as a lob; with
            // skill and distance in range the speed already lies between 40.32 and 127.44 before
            // the clamp.
            double baseSpeed = 72.0 + (46.0 * Clamp01(shootSkill));
            double distanceBonus = Lerp(0.8, 1.08, Clamp01(distanceMeters / 28.0));
            double speed = baseSpeed * distanceBonus;
            if (lob)
            {
                speed *= 0.7;
            }

            speed = Clamp(speed, 25.0, 145.0);

            // A rare, very fast drive for long direct shots by skilled shooters, decided by the shot's seed.
            if (seed != 0 && !lob && distanceMeters >= 20.0 && shootSkill >= 0.72 && Fraction(seed) < 0.045)
            {
                // Squaring the fraction pulls speeds toward 150, and the xor gives this value its
                // own fraction, separate from the one that triggered the drive.
                speed = Lerp(150.0, 208.0, Fraction(seed ^ 1542469173) * Fraction(seed ^ 1542469173));
            }

            return speed;
        }

        /// <summary>
        /// FNV-1a over the four bytes of the seed, returning [0, 1).
        /// </summary>
        private static double Fraction(int seed)
        {
            uint hash = 2166136261u;
            uint bits = unchecked((uint)seed);
            for (int i = 0; i < 4; i++)
            {
                hash ^= (bits >> (i * 8)) & 255u;
                hash *= 16777619u;
            }

            return (hash >> 8) / 16777216.0;
        }

        public static int ShotSeed(int shooterId, GridCoord from, GridCoord to, int roundNumber, int goalsSoFar)
        {
            int hash = 17;
            hash = (hash * 31) + shooterId;
            hash = (hash * 31) + from.X;
            hash = (hash * 31) + from.Y;
            hash = (hash * 31) + to.X;
            hash = (hash * 31) + to.Y;
            hash = (hash * 31) + roundNumber;
            hash = (hash * 31) + goalsSoFar;
            // Zero is mapped to 1 because ShotSpeedKmh treats seed 0 as no seed and would then
            // never allow the fast drive.
            return hash == 0 ? 1 : hash;
        }

        private static double Lerp(double from, double to, double t)
        {
            return from + ((to - from) * t);
        }

        private static double Clamp01(double value)
        {
            return Clamp(value, 0.0, 1.0);
        }

        private static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
