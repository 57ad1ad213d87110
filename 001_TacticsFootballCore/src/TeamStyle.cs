namespace TacticsFootball.Core
{
    /// <summary>
    /// A team's soft playing style: four axes, each clamped to [-1, 1].
    /// <see cref="Neutral"/> is the no-style-yet value, which biases nothing.
    /// </summary>
    public readonly struct TeamStyle
    {
        /// <summary>Direct/possession. Positive leans Direct, negative Possession.
        /// Clamped to [-1, 1].</summary>
        public readonly double Directness;

        /// <summary>Adventurous/cautious. Positive leans Adventurous, negative Cautious.
        /// Clamped to [-1, 1].</summary>
        public readonly double Risk;

        /// <summary>Pressing/passive. Positive leans Pressing, negative Passive.
        /// Clamped to [-1, 1].</summary>
        public readonly double Aggression;

        /// <summary>Wide/narrow. Positive leans Wide, negative Narrow.
        /// Clamped to [-1, 1].</summary>
        public readonly double Width;

        /// <summary>Builds a style, clamping each axis to [-1, 1].</summary>
        public TeamStyle(double directness, double risk, double aggression, double width)
        {
            // Each axis is clamped on its own, so one out-of-range input never rescales the
            // others; 2.5 becomes 1, -4 becomes -1.
            Directness = Clamp(directness);
            Risk = Clamp(risk);
            Aggression = Clamp(aggression);
            Width = Clamp(width);
        }

        /// <summary>The all-zero style: every axis 0.</summary>
        public static TeamStyle Neutral
        {
            // Built fresh on every read; all four axes are 0, so Dominant on it always yields
            // Balanced.
            get { return new TeamStyle(0, 0, 0, 0); }
        }

        /// <summary>This style's dominant trait. The axis with the largest |magnitude|
        /// decides which pole is named; ties break on the earlier axis (directness, risk,
        /// aggression, width) to keep the result deterministic. A style whose largest
        /// magnitude is below 0.3 — all axes near centre, or <see cref="Neutral"/> — is
        /// <see cref="TeamStyleTrait.Balanced"/>. Derived from the axis values on demand,
        /// never cached.</summary>
        public TeamStyleTrait Dominant
        {
            // Rank 0 means a single pass of the ranking loop, so the strongest axis alone decides.
            get { return TraitAt(0); }
        }

        /// <summary>The trait the style leans toward at this rank: rank 0 is
        /// <see cref="Dominant"/>, rank 1 the runner-up; an axis below 0.3 names
        /// <see cref="TeamStyleTrait.Balanced"/>. Derived on demand, never cached.</summary>
        private TeamStyleTrait TraitAt(int rank)
        {
            // Bit mask of the axes not yet picked: bits 0 to 3 all set, value 15.
            var remaining = (1 << 4) - 1;
            var axis = -1;
            // Each pass removes the strongest remaining axis, so rank 1 takes two passes and lands
            // on the runner-up.
            for (var picked = 0; picked <= rank; picked++)
            {
                axis = -1;
                for (var candidate = 0; candidate < 4; candidate++)
                {
                    if ((remaining & (1 << candidate)) == 0) continue;
                    // Strictly greater keeps the earlier axis on a tie; with risk -0.6 and width
                    // 0.6, risk wins.
                    if (axis < 0 || Magnitude(candidate) > Magnitude(axis)) axis = candidate;
                }

                // Reached only if every axis is already removed, which happens when rank is 4 or
                // more.
                if (axis < 0) return TeamStyleTrait.Balanced;
                remaining &= ~(1 << axis);
            }

            // The 0.3 threshold applies to the picked axis alone; magnitude 0.29 gives Balanced
            // even if other axes were large.
            return Magnitude(axis) < 0.3 ? TeamStyleTrait.Balanced : TraitOf(axis);
        }

        /// <summary>The magnitude of the axis at that index (0 directness, 1 risk, 2 aggression,
        /// 3 width) — what <see cref="Dominant"/>'s ranking compares.</summary>
        private double Magnitude(int axis)
        {
            switch (axis)
            {
                // Absolute value by hand, so a strong negative lean ranks as high as a strong
                // positive one.
                case 0: return Directness < 0 ? -Directness : Directness;
                case 1: return Risk < 0 ? -Risk : Risk;
                case 2: return Aggression < 0 ? -Aggression : Aggression;
                default: return Width < 0 ? -Width : Width;
            }
        }

        /// <summary>The pole of the axis at that index the style leans toward: positive
        /// directness → Direct, risk → Adventurous, aggression → Pressing, width → Wide;
        /// negative → Possession, Cautious, Passive, Narrow.</summary>
        private TeamStyleTrait TraitOf(int axis)
        {
            switch (axis)
            {
                // Exactly 0 counts as the positive pole, but an axis at 0 never reaches here
                // because it falls below 0.3 first.
                case 0: return Directness >= 0 ? TeamStyleTrait.Direct : TeamStyleTrait.Possession;
                case 1: return Risk >= 0 ? TeamStyleTrait.Adventurous : TeamStyleTrait.Cautious;
                case 2: return Aggression >= 0 ? TeamStyleTrait.Pressing : TeamStyleTrait.Passive;
                default: return Width >= 0 ? TeamStyleTrait.Wide : TeamStyleTrait.Narrow;
            }
        }

        /// <summary>
        /// NaN fails both comparisons and passes through unclamped.
        /// </summary>
        private static double Clamp(double value)
        {
            if (value < -1) return -1;
            if (value > 1) return 1;
            return value;
        }
    }
}
