/*
 * Each formula takes plain numbers and BoardConfig weights. Any random rolls are passed in by the
 * caller, so the same inputs always give the same answer. Accuracy, aggregate block and save
 * chance are computed separately and then combined by Forecast into four probabilities.
 * ResolveKeeper and ResolveGoalKind turn caller-supplied rolls in [0, 1) into outcomes.
 */
using System;
using System.Collections.Generic;

namespace TacticsFootball.Core
{
    // Cálculo puro do chute em três camadas: precisão (vai na direção da baliza?), bloqueio
    // de defensores (agregado independente) e defesa do goleiro. Separado do estado por ser
    // determinístico e testável, sem dependência da RNG.
    public static class ShotResolver
    {
        // Chance de o chute ir na direção certa:
        //   accuracy = base*(1 - angleW*aberturaRuim) - distW*dist - press*pressões + (skill - 0.5)*skillW
        public static double ComputeAccuracy(BoardConfig config, double distance, double goalApertureDeg, double shootSkill, int pressureCount)
        {
            // Distance is scaled by the board diagonal, so a 12 by 16 board has a diagonal of 20
            // and a distance of 10 becomes 0.5.
            double diag = Math.Sqrt(config.Width * config.Width + config.Height * config.Height);
            double normalizedDist = diag <= 0d ? 0d : Clamp01(distance / diag);
            // A non-positive full aperture counts as a fully open goal, so the angle penalty drops
            // to zero.
            double apertureNorm = config.ShotFullApertureDeg <= 0d ? 1d : Clamp01(goalApertureDeg / config.ShotFullApertureDeg);

            // Example with base 0.8 and angle weight 0.5 at half aperture: 0.8 × (1 − 0.25) = 0.6
            // before the distance, pressure and skill terms. Pressure counts above
            // MaxPressureCount add no further penalty.
            return Clamp(
                config.ShotBaseAccuracy * (1d - config.ShotAngleWeight * (1d - apertureNorm))
                    - config.ShotDistanceWeight * normalizedDist
                    - config.ShotPressurePenalty * Math.Min(pressureCount, config.MaxPressureCount)
                    + (shootSkill - 0.5) * config.ShotSkillAccuracyWeight,
                config.MinShotAccuracy,
                config.MaxShotAccuracy);
        }

        // Chance de defesa do goleiro. Pegar ou rebater é resolvido em ResolveKeeper.
        public static double ComputeSaveChance(BoardConfig config, double keeperSkill, double distNorm)
        {
            // A keeper skill of 0.5 leaves KeeperSaveBase unscaled. The result is capped at 0.97,
            // so no keeper is certain to save.
            return Clamp(
                config.KeeperSaveBase * (0.5 + keeperSkill) + config.KeeperDistanceWeight * Clamp01(distNorm),
                0d,
                0.97);
        }

        // Bloqueios são chances independentes: agregado = 1 - Π(1 - chance_i).
        public static double AggregateBlockChance(IEnumerable<double> perDefenderChances)
        {
            // Chances of 0.3 and 0.5 give 1 − 0.7 × 0.5 = 0.65. An empty sequence gives 0.
            double product = 1d;
            foreach (double chance in perDefenderChances)
            {
                product *= 1d - Clamp01(chance);
            }

            return 1d - product;
        }

        public static double BlockApproachFactor(BoardConfig config, BlockApproach approach)
        {
            switch (approach)
            {
                case BlockApproach.Front: return config.BlockFrontFactor;
                case BlockApproach.Diagonal: return config.BlockDiagonalFactor;
                case BlockApproach.Side: return config.BlockSideFactor;
                case BlockApproach.Behind: return config.BlockBehindFactor;
                default: return 0.0;
            }
        }

        // Bloqueio total até BlockFullBlockWidth da linha; decai linearmente até zero em BlockLineReach.
        public static double BlockLateralFactor(BoardConfig config, double distanceFromLine)
        {
            // Reach is never below the full-block width. When the two are equal, any distance
            // beyond that width returns 0 before the division, so it never divides by zero.
            double fullWidth = Math.Max(0d, config.BlockFullBlockWidth);
            double reach = Math.Max(fullWidth, config.BlockLineReach);
            if (distanceFromLine <= fullWidth)
            {
                return 1d;
            }

            if (distanceFromLine >= reach)
            {
                return 0d;
            }

            // For example, a full width of 0.5, a reach of 1.5 and a distance of 1.0 give 0.5.
            return (reach - distanceFromLine) / (reach - fullWidth);
        }

        // Vários defensores na mesma linha aumentam o bloqueio. Com um único
        // bloqueador, o valor permanece inalterado.
        public static double ApplyCrowding(BoardConfig config, double aggregateBlock, int blockerCount, double openness)
        {
            if (blockerCount <= 1)
            {
                return Clamp(aggregateBlock, 0d, config.MaxBlockChance);
            }

            double openFactor = Clamp01(openness);
            // Three blockers, a weight of 0.1 and openness 0.2 give 1 + 0.1 × 2 × 0.8 = 1.16,
            // applied before the MaxBlockChance cap.
            double crowding = 1d + config.BlockCrowdingWeight * (blockerCount - 1) * (1d - openFactor);
            return Clamp(aggregateBlock * crowding, 0d, config.MaxBlockChance);
        }

        public static ShotForecast Forecast(double accuracy, double aggregateBlock, double saveChance)
        {
            // Accuracy 0.6, block 0.25 and save 0.4 give off target 0.4, blocked 0.15, saved 0.18
            // and goal 0.27, which add up to 1.
            double offTarget = 1d - accuracy;
            double blockedChance = accuracy * aggregateBlock;
            double onTarget = accuracy * (1d - aggregateBlock);
            double save = onTarget * saveChance;
            return new ShotForecast(onTarget * (1d - saveChance), save, blockedChance, offTarget);
        }

        public static ShotOutcome ResolveKeeper(double saveChance, double catchShare, double rollSave, double rollCatch)
        {
            if (rollSave < saveChance)
            {
                // Only the save roll decides whether there is a goal. The catch roll then splits
                // saves into caught and deflected.
                return rollCatch < catchShare ? ShotOutcome.Caught : ShotOutcome.Deflected;
            }

            return ShotOutcome.Goal;
        }

        public static ShotGoalKind ResolveGoalKind(bool outerTarget, bool highShot, double postChance, double crossbarChance, double roll)
        {
            // The bands stack: with post 0.1 and crossbar 0.15, a roll of 0.2 gives Crossbar.
            // Without an outer target, the crossbar band starts at 0.
            double cumulative = 0.0;
            if (outerTarget)
            {
                cumulative += Clamp(postChance, 0d, 1d);
                if (roll < cumulative)
                {
                    return ShotGoalKind.Post;
                }
            }

            if (highShot)
            {
                cumulative += Clamp(crossbarChance, 0d, 1d);
                if (roll < Math.Min(1d, cumulative))
                {
                    return ShotGoalKind.Crossbar;
                }
            }

            return ShotGoalKind.Direct;
        }

        private static double Clamp01(double v) => v < 0d ? 0d : (v > 1d ? 1d : v);
        private static double Clamp(double v, double min, double max) => v < min ? min : (v > max ? max : v);
    }
}
