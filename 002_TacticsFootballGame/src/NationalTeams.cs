/*
 * Holds the fixed data for each national team: home and away kits, a strength rating, and per-role
 * player skills, identities and a playing style, each built by a switch on NationalTeam. Every
 * lookup builds new objects on each call and keeps no cache, so the class holds no changing state
 * apart from the public dictionary. All is filled once when the type initialises, by sorting the
 * enum by home-kit name. KitsForMatch picks the two kits for a fixture. ApplyDefinition copies one
 * team's skills and identities onto the matching players of a MatchState.
 */
namespace TacticsFootball.Game
{
    using System;
    using System.Collections.Generic;
    using TacticsFootball.Core;
    using UnityEngine;

    public static class NationalTeams
    {
        /// <summary>
        /// These shared colours are reused across several slots of the Poland and Argentina kits
        /// below. Color is a struct, so each use copies the value, and later edits to a kit cannot
        /// change these fields. Static initialisers run in declaration order, so these fields are
        /// set before All below is built.
        /// </summary>
        private static readonly Color PolandWhite = new Color(0.9529412f, 0.9490196f, 0.92941177f);
        private static readonly Color PolandRed = new Color(0.8f, 0.05882353f, 0.12156863f);
        private static readonly Color PolandAwayRaspberry = new Color(0.76862746f, 0f, 0.26666668f);
        /// <summary>
        /// The Argentina home kit uses white, ice blue and navy. Its away kit uses charcoal and
        /// blue.
        /// </summary>
        private static readonly Color ArgentinaWhite = new Color(0.95686275f, 0.95686275f, 0.9411765f);
        private static readonly Color ArgentinaIceBlue = new Color(0.49411765f, 0.8235294f, 0.92156863f);
        private static readonly Color ArgentinaNavy = new Color(0.0627451f, 0.09411765f, 0.16862746f);
        private static readonly Color ArgentinaAwayCharcoal = new Color(0.10980392f, 0.11372549f, 0.14117648f);
        private static readonly Color ArgentinaAwayBlue = new Color(0.21176471f, 0.35686275f, 0.8666667f);

        /// <summary>
        /// Holds every enum value, sorted by home-kit name, and is built once during type
        /// initialisation. The field is readonly but the array is not. Writing to an element
        /// changes the order every caller sees.
        /// </summary>
        public static readonly NationalTeam[] All = BuildAlphabeticalOrder();
        /// <summary>
        /// Holds one double rating for each team listed, with no lookup helper in this class. The
        /// field is readonly, but the Dictionary is not. Entries can still be added, changed or
        /// removed, and an indexer read for an absent team throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<NationalTeam, double> TeamStrengths = new Dictionary<NationalTeam, double>
        {
            { NationalTeam.Italy, 85.2 },
            { NationalTeam.England, 83.7 },
            { NationalTeam.Norway, 81.5 },
            { NationalTeam.Spain, 84.3 },
            { NationalTeam.Poland, 79.8 },
            { NationalTeam.Argentina, 86.1 },
            { NationalTeam.France, 82.9 },
            { NationalTeam.Morocco, 78.4 },
            { NationalTeam.Belgium, 83.1 },
            { NationalTeam.Switzerland, 76.9 },
            { NationalTeam.Brazil, 87.3 },
            { NationalTeam.Portugal, 85.6 },
            { NationalTeam.Netherlands, 80.2 },
            { NationalTeam.Mexico, 75.3 }
        };

        /// <summary>
        /// Sorts the enum values by the Name of each team's home kit, using Kit. It uses only the
        /// name, so changing a kit's colours never changes the order, but renaming a kit can. For
        /// example, "ANGLIA" comes before "ARGENTYNA" because 'N' sorts before 'R'. Every name in
        /// HomeKit differs, so the order is fixed even though Array.Sort is not stable.
        /// </summary>
        private static NationalTeam[] BuildAlphabeticalOrder()
        {
            // Enum.GetValues returns a new array each call, so sorting it in place leaves no other
            // copy of the enum values changed.
            var teams = (NationalTeam[])Enum.GetValues(typeof(NationalTeam));
            // The invariant-culture comparison gives the same order on every machine, whatever the
            // current culture is. An ordinal comparison could place letters such as 'Ł'
            // differently.
            Array.Sort(teams, (left, right) =>
                string.Compare(Kit(left).Name, Kit(right).Name, StringComparison.InvariantCulture));
            return teams;
        }

        /// <summary>
        /// Kit returns the home kit. The alphabetical order of All therefore depends on home-kit
        /// names only.
        /// </summary>
        public static TeamKit Kit(NationalTeam team)
        {
            return HomeKit(team);
        }

        /// <summary>
        /// Returns a new TeamKit with variant Home. Its ColorGroup is what KitsForMatch compares to
        /// detect a colour clash. Any value without its own case falls to default. That includes an
        /// enum member added later or an integer cast to NationalTeam. The default case returns the
        /// Mexico kit, whose Team field is Mexico whatever team was asked for.
        /// </summary>
        public static TeamKit HomeKit(NationalTeam team)
        {
            switch (team)
            {
                case NationalTeam.Italy:
                    return new TeamKit(NationalTeam.Italy, "WŁOCHY", new Color(0.09411765f, 0.30980393f, 0.6901961f), new Color(0.85490197f, 0.6627451f, 0.19607843f), new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.09411765f, 0.30980393f, 0.6901961f), new Color(0.84f, 0.035f, 0.055f), new Color(0.2f, 0.025f, 0.035f), KitColorGroup.Blue, TeamKitVariant.Home);
                case NationalTeam.England:
                    return new TeamKit(NationalTeam.England, "ANGLIA", new Color(0.95686275f, 0.95686275f, 0.9372549f), new Color(0.77254903f, 0.10980392f, 0.1764706f), new Color(0.07058824f, 0.12156863f, 0.24705882f), new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.12f, 0.48f, 0.2f), new Color(0.05f, 0.09f, 0.14f), KitColorGroup.White, TeamKitVariant.Home);
                case NationalTeam.Norway:
                    return new TeamKit(NationalTeam.Norway, "NORWEGIA", new Color(0.78f, 0.04f, 0.1f), Color.white, Color.white, new Color(0.78f, 0.04f, 0.1f), new Color(0.1f, 0.12f, 0.16f), new Color(0.04f, 0.05f, 0.07f), KitColorGroup.Red, TeamKitVariant.Home);
                case NationalTeam.Spain:
                    return new TeamKit(NationalTeam.Spain, "HISZPANIA", new Color(0.78f, 0.04f, 0.08f), new Color(1f, 0.78f, 0.08f), new Color(0.06f, 0.09f, 0.25f), new Color(0.06f, 0.09f, 0.25f), new Color(0.95f, 0.72f, 0.08f), new Color(0.08f, 0.08f, 0.1f), KitColorGroup.Red, TeamKitVariant.Home);
                // Poland's home kit reuses PolandWhite in three colour slots, with PolandRed as
                // the only other shared colour.
                case NationalTeam.Poland:
                    return new TeamKit(NationalTeam.Poland, "POLSKA", PolandWhite, PolandRed, PolandWhite, PolandWhite, new Color(0.18f, 0.58f, 0.3f), new Color(0.05f, 0.14f, 0.09f), KitColorGroup.White, TeamKitVariant.Home);
                case NationalTeam.Argentina:
                    return new TeamKit(NationalTeam.Argentina, "ARGENTYNA", ArgentinaWhite, ArgentinaIceBlue, ArgentinaNavy, ArgentinaWhite, new Color(0.2f, 0.55f, 0.3f), new Color(0.06f, 0.18f, 0.1f), KitColorGroup.White, TeamKitVariant.Home);
                case NationalTeam.France:
                    return new TeamKit(NationalTeam.France, "FRANCJA", new Color(0.035f, 0.11f, 0.34f), new Color(0.12f, 0.4f, 0.82f), Color.white, new Color(0.8f, 0.035f, 0.08f), new Color(0.92f, 0.56f, 0.08f), new Color(0.08f, 0.11f, 0.16f), KitColorGroup.Blue, TeamKitVariant.Home);
                case NationalTeam.Morocco:
                    return new TeamKit(NationalTeam.Morocco, "MAROKO", new Color(0.8f, 0.035f, 0.07f), new Color(0.02f, 0.34f, 0.16f), new Color(0.02f, 0.28f, 0.13f), new Color(0.8f, 0.035f, 0.07f), new Color(0.1f, 0.52f, 0.28f), new Color(0.05f, 0.16f, 0.09f), KitColorGroup.Red, TeamKitVariant.Home);
                case NationalTeam.Belgium:
                    return new TeamKit(NationalTeam.Belgium, "BELGIA", new Color(0.6901961f, 0.08235294f, 0.14509805f), new Color(0.85490197f, 0.6627451f, 0.19607843f), new Color(0.078431375f, 0.08627451f, 0.105882354f), new Color(0.6901961f, 0.08235294f, 0.14509805f), new Color(0.9f, 0.7f, 0.08f), new Color(0.09f, 0.07f, 0.03f), KitColorGroup.Red, TeamKitVariant.Home);
                case NationalTeam.Switzerland:
                    return new TeamKit(NationalTeam.Switzerland, "SZWAJCARIA", new Color(0.86f, 0.035f, 0.055f), Color.white, Color.white, new Color(0.86f, 0.035f, 0.055f), new Color(0.14f, 0.46f, 0.22f), new Color(0.06f, 0.14f, 0.08f), KitColorGroup.Red, TeamKitVariant.Home);
                case NationalTeam.Brazil:
                    return new TeamKit(NationalTeam.Brazil, "BRAZYLIA", new Color(0.96862745f, 0.8039216f, 0.1764706f), new Color(0.43137255f, 0.8039216f, 0.6431373f), new Color(0.105882354f, 0.32156864f, 0.7058824f), Color.white, new Color(0.08f, 0.48f, 0.2f), new Color(0.04f, 0.16f, 0.08f), KitColorGroup.Yellow, TeamKitVariant.Home);
                case NationalTeam.Portugal:
                    return new TeamKit(NationalTeam.Portugal, "PORTUGALIA", new Color(0.7f, 0.025f, 0.045f), new Color(0.02f, 0.32f, 0.13f), new Color(0.02f, 0.25f, 0.11f), new Color(0.7f, 0.025f, 0.045f), new Color(0.12f, 0.48f, 0.24f), new Color(0.04f, 0.14f, 0.07f), KitColorGroup.Red, TeamKitVariant.Home);
                case NationalTeam.Netherlands:
                    return new TeamKit(NationalTeam.Netherlands, "HOLANDIA", new Color(0.95686275f, 0.35686275f, 0.078431375f), new Color(0.078431375f, 0.08627451f, 0.105882354f), new Color(0.95686275f, 0.35686275f, 0.078431375f), new Color(0.95686275f, 0.35686275f, 0.078431375f), new Color(0.18f, 0.54f, 0.22f), new Color(0.05f, 0.14f, 0.08f), KitColorGroup.Red, TeamKitVariant.Home);
                // The default branch is the only place the Mexico kit is defined. Mexico has no
                // case of its own and reaches this branch too.
                default:
                    return new TeamKit(NationalTeam.Mexico, "MEKSYK", new Color(0.07450981f, 0.4627451f, 0.2784314f), new Color(0.654902f, 0.08627451f, 0.18039216f), Color.white, new Color(0.654902f, 0.08627451f, 0.18039216f), new Color(0.9f, 0.62f, 0.06f), new Color(0.1f, 0.08f, 0.03f), KitColorGroup.Green, TeamKitVariant.Home);
            }
        }

        /// <summary>
        /// Returns a new TeamKit with variant Away, using the same name as the home kit for each
        /// team. Each away kit here has a different ColorGroup from that team's home kit. So
        /// KitsForMatch always gives a team a new group when it swaps the guest's kit. As in
        /// HomeKit, the default case returns Mexico data for any value without its own case.
        /// </summary>
        public static TeamKit AwayKit(NationalTeam team)
        {
            switch (team)
            {
                case NationalTeam.Italy:
                    return new TeamKit(NationalTeam.Italy, "WŁOCHY", new Color(0.8784314f, 0.9372549f, 0.9529412f), new Color(0.07058824f, 0.12156863f, 0.24705882f), new Color(0.07058824f, 0.12156863f, 0.24705882f), new Color(0.6156863f, 0.7882353f, 0.85882354f), new Color(0.84f, 0.035f, 0.055f), new Color(0.2f, 0.025f, 0.035f), KitColorGroup.White, TeamKitVariant.Away);
                case NationalTeam.England:
                    return new TeamKit(NationalTeam.England, "ANGLIA", new Color(0.8235294f, 0.09803922f, 0.16862746f), new Color(0.07058824f, 0.12156863f, 0.24705882f), new Color(0.07058824f, 0.12156863f, 0.24705882f), new Color(0.8235294f, 0.09803922f, 0.16862746f), new Color(0.12f, 0.48f, 0.2f), new Color(0.05f, 0.09f, 0.14f), KitColorGroup.Red, TeamKitVariant.Away);
                case NationalTeam.Norway:
                    return new TeamKit(NationalTeam.Norway, "NORWEGIA", new Color(0.07450981f, 0.078431375f, 0.09411765f), new Color(0.42352942f, 0.4392157f, 0.47058824f), new Color(0.07450981f, 0.078431375f, 0.09411765f), new Color(0.07450981f, 0.078431375f, 0.09411765f), new Color(0.1f, 0.12f, 0.16f), new Color(0.04f, 0.05f, 0.07f), KitColorGroup.Dark, TeamKitVariant.Away);
                case NationalTeam.Spain:
                    return new TeamKit(NationalTeam.Spain, "HISZPANIA", new Color(0.91f, 0.89f, 0.8f), new Color(0.45f, 0.055f, 0.1f), new Color(0.91f, 0.89f, 0.8f), new Color(0.91f, 0.89f, 0.8f), new Color(0.95f, 0.72f, 0.08f), new Color(0.08f, 0.08f, 0.1f), KitColorGroup.White, TeamKitVariant.Away);
                // Poland's away kit turns the home kit around: raspberry for the first slot and
                // PolandWhite elsewhere, giving group Red instead of White.
                case NationalTeam.Poland:
                    return new TeamKit(NationalTeam.Poland, "POLSKA", PolandAwayRaspberry, PolandWhite, PolandWhite, PolandWhite, new Color(0.18f, 0.58f, 0.3f), new Color(0.05f, 0.14f, 0.09f), KitColorGroup.Red, TeamKitVariant.Away);
                case NationalTeam.Argentina:
                    return new TeamKit(NationalTeam.Argentina, "ARGENTYNA", ArgentinaAwayCharcoal, ArgentinaAwayBlue, ArgentinaAwayCharcoal, ArgentinaAwayCharcoal, new Color(0.2f, 0.55f, 0.3f), new Color(0.06f, 0.18f, 0.1f), KitColorGroup.Dark, TeamKitVariant.Away);
                case NationalTeam.France:
                    return new TeamKit(NationalTeam.France, "FRANCJA", new Color(0.94f, 0.94f, 0.91f), new Color(0.035f, 0.11f, 0.34f), new Color(0.035f, 0.11f, 0.34f), Color.white, new Color(0.92f, 0.56f, 0.08f), new Color(0.08f, 0.11f, 0.16f), KitColorGroup.White, TeamKitVariant.Away);
                case NationalTeam.Morocco:
                    return new TeamKit(NationalTeam.Morocco, "MAROKO", new Color(0.94f, 0.93f, 0.87f), new Color(0.02f, 0.34f, 0.16f), new Color(0.94f, 0.93f, 0.87f), new Color(0.02f, 0.34f, 0.16f), new Color(0.1f, 0.52f, 0.28f), new Color(0.05f, 0.16f, 0.09f), KitColorGroup.White, TeamKitVariant.Away);
                case NationalTeam.Belgium:
                    return new TeamKit(NationalTeam.Belgium, "BELGIA", new Color(0.38431373f, 0.70980394f, 0.8627451f), new Color(0.5176471f, 0.08627451f, 0.17254902f), new Color(0.38431373f, 0.70980394f, 0.8627451f), new Color(0.38431373f, 0.70980394f, 0.8627451f), new Color(0.9f, 0.7f, 0.08f), new Color(0.09f, 0.07f, 0.03f), KitColorGroup.Blue, TeamKitVariant.Away);
                case NationalTeam.Switzerland:
                    return new TeamKit(NationalTeam.Switzerland, "SZWAJCARIA", new Color(0.94f, 0.94f, 0.91f), new Color(0.86f, 0.035f, 0.055f), new Color(0.86f, 0.035f, 0.055f), Color.white, new Color(0.14f, 0.46f, 0.22f), new Color(0.06f, 0.14f, 0.08f), KitColorGroup.White, TeamKitVariant.Away);
                case NationalTeam.Brazil:
                    return new TeamKit(NationalTeam.Brazil, "BRAZYLIA", new Color(0.14509805f, 0.3254902f, 0.7490196f), new Color(0.972549f, 0.8117647f, 0.16862746f), new Color(0.078431375f, 0.08627451f, 0.105882354f), new Color(0.14509805f, 0.3254902f, 0.7490196f), new Color(0.08f, 0.48f, 0.2f), new Color(0.04f, 0.16f, 0.08f), KitColorGroup.Blue, TeamKitVariant.Away);
                case NationalTeam.Portugal:
                    return new TeamKit(NationalTeam.Portugal, "PORTUGALIA", new Color(0.92f, 0.92f, 0.86f), new Color(0.7f, 0.025f, 0.045f), new Color(0.92f, 0.92f, 0.86f), new Color(0.02f, 0.32f, 0.13f), new Color(0.12f, 0.48f, 0.24f), new Color(0.04f, 0.14f, 0.07f), KitColorGroup.White, TeamKitVariant.Away);
                case NationalTeam.Netherlands:
                    return new TeamKit(NationalTeam.Netherlands, "HOLANDIA", new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.9372549f, 0.28235295f, 0.18039216f), new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.18f, 0.54f, 0.22f), new Color(0.05f, 0.14f, 0.08f), KitColorGroup.White, TeamKitVariant.Away);
                // Mexico's away kit is grouped White, so a clash between Mexico's green home kit
                // and another home kit cannot arise. No other home kit here is grouped Green.
                default:
                    return new TeamKit(NationalTeam.Mexico, "MEKSYK", new Color(0.9529412f, 0.9529412f, 0.93333334f), new Color(0.08627451f, 0.43529412f, 0.26666668f), new Color(0.5921569f, 0.09411765f, 0.18039216f), Color.white, new Color(0.9f, 0.62f, 0.06f), new Color(0.1f, 0.08f, 0.03f), KitColorGroup.White, TeamKitVariant.Away);
            }
        }

        /// <summary>
        /// Decides the kits for one fixture. The home side always wears its home kit, and only the
        /// guest can change. The clash test compares the two home kits by ColorGroup alone. Nothing
        /// re-checks the chosen away kit against the home kit.
        /// </summary>
        public static MatchKits KitsForMatch(NationalTeam homeTeam, NationalTeam guestTeam)
        {
            var home = HomeKit(homeTeam);
            var guest = HomeKit(guestTeam);
            // The guest changes kit when both sides are the same team or their home kits share a
            // ColorGroup. For example, Poland at home to England: both home kits are White, so
            // England wears its Red away kit. Poland at home to Spain: White against Red, so Spain
            // keeps its home kit.
            var guestReplacement = homeTeam == guestTeam || home.ColorGroup == guest.ColorGroup;
            // When the guest does not change, the kit already built on the line above is reused.
            // Only a clash triggers a second lookup.
            var guestKit = guestReplacement ? AwayKit(guestTeam) : guest;
            return new MatchKits(home, guestKit);
        }

        /// <summary>
        /// Builds a new TeamDefinition on each call, so callers can change the result without
        /// affecting later calls. It takes four PlayerAbilityProfile values, then four
        /// PlayerIdentity values, then a PlayerRole and a TeamStyle. ForRole, IdentityForRole and
        /// StarIdentity choose among these for each team. As in the kit lookups, any value without
        /// its own case gets the Mexico definition.
        /// </summary>
        public static TeamDefinition Definition(NationalTeam team)
        {
            switch (team)
            {
                case NationalTeam.Italy:
                    // Each ability profile takes six values between 0 and 1. ApplyDefinition
                    // copies them onto the player fields as Pass, Receive, Control, Shoot, Defense
                    // and Goalkeeping. Each identity holds a surname, height in centimetres, skin
                    // tone, shirt number and preferred foot, in the order ApplyDefinition reads
                    // them.
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.54, 0.60, 0.56, 0.28, 0.66, 0.84),
                        new PlayerAbilityProfile(0.58, 0.64, 0.66, 0.38, 0.90, 0.50),
                        new PlayerAbilityProfile(0.79, 0.78, 0.80, 0.62, 0.72, 0.50),
                        new PlayerAbilityProfile(0.68, 0.74, 0.78, 0.80, 0.42, 0.50),
                        new PlayerIdentity("Donnarumma", 196, PlayerSkinTone.Brown, 1, PreferredFoot.Right),
                        new PlayerIdentity("Bastoni", 190, PlayerSkinTone.Olive, 23, PreferredFoot.Left),
                        new PlayerIdentity("Barella", 175, PlayerSkinTone.Brown, 18, PreferredFoot.Right),
                        new PlayerIdentity("Retegui", 186, PlayerSkinTone.Olive, 19, PreferredFoot.Right),
                        PlayerRole.Goalkeeper,
                        new TeamStyle(-0.2, -0.6, -0.3, -0.2));
                case NationalTeam.England:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.52, 0.62, 0.54, 0.30, 0.64, 0.79),
                        new PlayerAbilityProfile(0.64, 0.68, 0.66, 0.48, 0.82, 0.50),
                        new PlayerAbilityProfile(0.76, 0.76, 0.74, 0.72, 0.72, 0.50),
                        new PlayerAbilityProfile(0.70, 0.80, 0.82, 0.88, 0.48, 0.50),
                        new PlayerIdentity("Pickford", 185, PlayerSkinTone.Fair, 1, PreferredFoot.Left),
                        new PlayerIdentity("Stones", 188, PlayerSkinTone.Olive, 5, PreferredFoot.Right),
                        new PlayerIdentity("Bellingham", 183, PlayerSkinTone.Deep, 10, PreferredFoot.Right),
                        new PlayerIdentity("Kane", 190, PlayerSkinTone.Fair, 9, PreferredFoot.Right),
                        PlayerRole.Forward,
                        new TeamStyle(0.4, 0.2, 0.3, 0.5));
                case NationalTeam.Norway:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.48, 0.58, 0.50, 0.28, 0.66, 0.77),
                        new PlayerAbilityProfile(0.56, 0.62, 0.62, 0.44, 0.80, 0.50),
                        new PlayerAbilityProfile(0.68, 0.70, 0.68, 0.66, 0.65, 0.50),
                        new PlayerAbilityProfile(0.60, 0.84, 0.86, 0.99, 0.42, 0.50),
                        new PlayerIdentity("Nyland", 192, PlayerSkinTone.Fair, 1, PreferredFoot.Right),
                        new PlayerIdentity("Ajer", 198, PlayerSkinTone.Fair, 3, PreferredFoot.Right),
                        new PlayerIdentity("Ødegaard", 178, PlayerSkinTone.Fair, 10, PreferredFoot.Left),
                        new PlayerIdentity("Haaland", 195, PlayerSkinTone.Fair, 9, PreferredFoot.Left),
                        PlayerRole.Forward,
                        new TeamStyle(0.8, 0.4, 0.1, 0.2));
                case NationalTeam.Spain:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.70, 0.72, 0.68, 0.30, 0.62, 0.80),
                        new PlayerAbilityProfile(0.76, 0.76, 0.76, 0.42, 0.80, 0.50),
                        new PlayerAbilityProfile(0.94, 0.92, 0.94, 0.70, 0.68, 0.50),
                        new PlayerAbilityProfile(0.82, 0.86, 0.88, 0.84, 0.42, 0.50),
                        new PlayerIdentity("Simón", 190, PlayerSkinTone.Olive, 23, PreferredFoot.Right),
                        new PlayerIdentity("Cubarsí", 183, PlayerSkinTone.Olive, 22, PreferredFoot.Right),
                        new PlayerIdentity("Pedri", 174, PlayerSkinTone.Brown, 20, PreferredFoot.Right),
                        new PlayerIdentity("Lamine Yamal", 183, PlayerSkinTone.Deep, 19, PreferredFoot.Left),
                        PlayerRole.Forward,
                        new TeamStyle(-0.8, -0.2, 0.4, -0.4));
                case NationalTeam.Poland:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.57, 0.64, 0.58, 0.30, 0.68, 0.82),
                        new PlayerAbilityProfile(0.62, 0.68, 0.66, 0.44, 0.82, 0.50),
                        new PlayerAbilityProfile(0.78, 0.78, 0.80, 0.68, 0.70, 0.50),
                        new PlayerAbilityProfile(0.78, 0.90, 0.91, 0.94, 0.45, 0.50),
                        new PlayerIdentity("Bułka", 199, PlayerSkinTone.Olive, 12, PreferredFoot.Right),
                        new PlayerIdentity("Kiwior", 189, PlayerSkinTone.Olive, 14, PreferredFoot.Left),
                        new PlayerIdentity("Zieliński", 180, PlayerSkinTone.Olive, 10, PreferredFoot.Right),
                        new PlayerIdentity("Lewandowski", 185, PlayerSkinTone.Olive, 9, PreferredFoot.Right),
                        PlayerRole.Forward,
                        new TeamStyle(0.5, 0.0, -0.1, 0.2));
                case NationalTeam.Argentina:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.68, 0.74, 0.72, 0.32, 0.72, 0.93),
                        new PlayerAbilityProfile(0.72, 0.78, 0.78, 0.50, 0.90, 0.50),
                        new PlayerAbilityProfile(0.88, 0.88, 0.89, 0.72, 0.80, 0.50),
                        new PlayerAbilityProfile(0.95, 0.96, 0.98, 0.96, 0.42, 0.50),
                        new PlayerIdentity("E. Martínez", 195, PlayerSkinTone.Olive, 23, PreferredFoot.Right),
                        new PlayerIdentity("Romero", 185, PlayerSkinTone.Brown, 13, PreferredFoot.Right),
                        new PlayerIdentity("De Paul", 178, PlayerSkinTone.Olive, 7, PreferredFoot.Right),
                        new PlayerIdentity("Messi", 170, PlayerSkinTone.Olive, 10, PreferredFoot.Left),
                        PlayerRole.Forward,
                        new TeamStyle(-0.1, 0.3, 0.5, -0.2));
                case NationalTeam.France:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.66, 0.72, 0.68, 0.30, 0.72, 0.88),
                        new PlayerAbilityProfile(0.74, 0.78, 0.76, 0.45, 0.91, 0.50),
                        new PlayerAbilityProfile(0.88, 0.86, 0.87, 0.72, 0.84, 0.50),
                        new PlayerAbilityProfile(0.84, 0.94, 0.96, 0.97, 0.48, 0.50),
                        new PlayerIdentity("Maignan", 191, PlayerSkinTone.Deep, 16, PreferredFoot.Right),
                        new PlayerIdentity("Saliba", 192, PlayerSkinTone.Deep, 17, PreferredFoot.Right),
                        new PlayerIdentity("Tchouaméni", 188, PlayerSkinTone.Deep, 8, PreferredFoot.Right),
                        new PlayerIdentity("Mbappé", 178, PlayerSkinTone.Deep, 10, PreferredFoot.Right),
                        PlayerRole.Forward,
                        new TeamStyle(0.45, 0.20, 0.0, 0.30));
                case NationalTeam.Morocco:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.62, 0.70, 0.65, 0.28, 0.72, 0.89),
                        new PlayerAbilityProfile(0.86, 0.84, 0.87, 0.70, 0.86, 0.50),
                        new PlayerAbilityProfile(0.84, 0.83, 0.85, 0.67, 0.76, 0.50),
                        new PlayerAbilityProfile(0.85, 0.88, 0.90, 0.86, 0.42, 0.50),
                        new PlayerIdentity("Bounou", 195, PlayerSkinTone.Brown, 1, PreferredFoot.Left),
                        new PlayerIdentity("Hakimi", 181, PlayerSkinTone.Brown, 2, PreferredFoot.Right),
                        new PlayerIdentity("Ounahi", 182, PlayerSkinTone.Brown, 8, PreferredFoot.Right),
                        new PlayerIdentity("Brahim", 170, PlayerSkinTone.Brown, 10, PreferredFoot.Left),
                        PlayerRole.Defender,
                        new TeamStyle(0.2, -0.3, 0.4, 0.6));
                case NationalTeam.Belgium:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.69, 0.76, 0.70, 0.30, 0.74, 0.93),
                        new PlayerAbilityProfile(0.74, 0.78, 0.76, 0.48, 0.84, 0.50),
                        new PlayerAbilityProfile(0.95, 0.91, 0.93, 0.88, 0.70, 0.50),
                        new PlayerAbilityProfile(0.76, 0.88, 0.87, 0.91, 0.46, 0.50),
                        new PlayerIdentity("Courtois", 200, PlayerSkinTone.Olive, 1, PreferredFoot.Left),
                        new PlayerIdentity("Theate", 185, PlayerSkinTone.Olive, 3, PreferredFoot.Left),
                        new PlayerIdentity("De Bruyne", 181, PlayerSkinTone.Fair, 7, PreferredFoot.Right),
                        new PlayerIdentity("Lukaku", 191, PlayerSkinTone.Deep, 10, PreferredFoot.Left),
                        PlayerRole.Midfielder,
                        new TeamStyle(0.3, 0.45, 0.0, 0.10));
                case NationalTeam.Switzerland:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.68, 0.75, 0.70, 0.28, 0.72, 0.91),
                        new PlayerAbilityProfile(0.79, 0.82, 0.80, 0.52, 0.90, 0.50),
                        new PlayerAbilityProfile(0.90, 0.87, 0.89, 0.78, 0.88, 0.50),
                        new PlayerAbilityProfile(0.72, 0.84, 0.82, 0.87, 0.48, 0.50),
                        new PlayerIdentity("Kobel", 195, PlayerSkinTone.Olive, 1, PreferredFoot.Right),
                        new PlayerIdentity("Akanji", 188, PlayerSkinTone.Deep, 5, PreferredFoot.Right),
                        new PlayerIdentity("Xhaka", 186, PlayerSkinTone.Olive, 10, PreferredFoot.Left),
                        new PlayerIdentity("Embolo", 187, PlayerSkinTone.Deep, 7, PreferredFoot.Right),
                        PlayerRole.Midfielder,
                        new TeamStyle(0.0, -0.7, -0.4, -0.1));
                case NationalTeam.Brazil:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.74, 0.80, 0.76, 0.30, 0.74, 0.91),
                        new PlayerAbilityProfile(0.78, 0.82, 0.80, 0.50, 0.90, 0.50),
                        new PlayerAbilityProfile(0.91, 0.90, 0.92, 0.76, 0.82, 0.50),
                        new PlayerAbilityProfile(0.86, 0.94, 0.97, 0.92, 0.44, 0.50),
                        new PlayerIdentity("Alisson", 193, PlayerSkinTone.Olive, 1, PreferredFoot.Right),
                        new PlayerIdentity("Marquinhos", 183, PlayerSkinTone.Deep, 4, PreferredFoot.Right),
                        new PlayerIdentity("Bruno Guimarães", 182, PlayerSkinTone.Olive, 5, PreferredFoot.Right),
                        new PlayerIdentity("Vinicius Jr", 176, PlayerSkinTone.Deep, 7, PreferredFoot.Right),
                        PlayerRole.Forward,
                        new TeamStyle(-0.3, 0.6, 0.2, 0.4));
                case NationalTeam.Portugal:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.72, 0.78, 0.73, 0.30, 0.74, 0.88),
                        new PlayerAbilityProfile(0.80, 0.84, 0.82, 0.55, 0.91, 0.50),
                        new PlayerAbilityProfile(0.94, 0.90, 0.92, 0.86, 0.78, 0.50),
                        new PlayerAbilityProfile(0.78, 0.91, 0.90, 0.95, 0.46, 0.50),
                        new PlayerIdentity("Diogo Costa", 186, PlayerSkinTone.Olive, 1, PreferredFoot.Right),
                        new PlayerIdentity("Rúben Dias", 187, PlayerSkinTone.Olive, 3, PreferredFoot.Right),
                        new PlayerIdentity("Bruno Fernandes", 179, PlayerSkinTone.Olive, 8, PreferredFoot.Right),
                        new PlayerIdentity("Cristiano Ronaldo", 187, PlayerSkinTone.Brown, 7, PreferredFoot.Right),
                        PlayerRole.Forward,
                        new TeamStyle(-0.2, 0.4, 0.1, 0.4));
                case NationalTeam.Netherlands:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.72, 0.78, 0.74, 0.30, 0.72, 0.87),
                        new PlayerAbilityProfile(0.82, 0.86, 0.84, 0.58, 0.94, 0.50),
                        new PlayerAbilityProfile(0.93, 0.91, 0.94, 0.76, 0.78, 0.50),
                        new PlayerAbilityProfile(0.82, 0.88, 0.90, 0.89, 0.48, 0.50),
                        new PlayerIdentity("Verbruggen", 193, PlayerSkinTone.Olive, 1, PreferredFoot.Right),
                        new PlayerIdentity("Van Dijk", 195, PlayerSkinTone.Deep, 4, PreferredFoot.Right),
                        new PlayerIdentity("De Jong", 181, PlayerSkinTone.Olive, 21, PreferredFoot.Right),
                        new PlayerIdentity("Depay", 176, PlayerSkinTone.Deep, 10, PreferredFoot.Right),
                        PlayerRole.Defender,
                        new TeamStyle(-0.4, 0.0, 0.2, 0.5));
                // Mexico has no case of its own, so its definition sits in the default branch.
                // Every value not listed above also gets these players.
                default:
                    return new TeamDefinition(
                        new PlayerAbilityProfile(0.64, 0.70, 0.65, 0.28, 0.70, 0.84),
                        new PlayerAbilityProfile(0.72, 0.76, 0.74, 0.50, 0.87, 0.50),
                        new PlayerAbilityProfile(0.82, 0.81, 0.83, 0.70, 0.84, 0.50),
                        new PlayerAbilityProfile(0.72, 0.85, 0.84, 0.88, 0.46, 0.50),
                        new PlayerIdentity("Ochoa", 185, PlayerSkinTone.Brown, 13, PreferredFoot.Right),
                        new PlayerIdentity("Edson Alvarez", 187, PlayerSkinTone.Brown, 4, PreferredFoot.Right),
                        new PlayerIdentity("Luis Chávez", 178, PlayerSkinTone.Brown, 24, PreferredFoot.Left),
                        new PlayerIdentity("Santiago Giménez", 183, PlayerSkinTone.Olive, 11, PreferredFoot.Left),
                        PlayerRole.Defender,
                        new TeamStyle(0.1, 0.2, 0.5, 0.3));
            }
        }

        /// <summary>
        /// Calls Definition, so all profiles and identities are rebuilt just to read the style. For
        /// a value without its own case, the result is Mexico's style.
        /// </summary>
        public static TeamStyle Style(NationalTeam team)
        {
            return Definition(team).Style;
        }

        /// <summary>
        /// Reports whether the surname matches any of the team's four identities exactly. Null,
        /// empty or whitespace-only input returns false before any definition is built.
        /// </summary>
        public static bool ContainsPlayer(NationalTeam team, string surname)
        {
            // An empty or whitespace surname can never match, so the method returns early without
            // calling Definition.
            if (string.IsNullOrWhiteSpace(surname))
            {
                return false;
            }

            var definition = Definition(team);
            // Ordinal comparison is exact and case-sensitive. "Messi" matches Argentina, but
            // "messi" or " Messi" does not. Accents also count: "Ødegaard" matches Norway, but
            // "Odegaard" does not. A multi-word surname such as "Lamine Yamal" must be given in
            // full. The || operators stop at the first match.
            return string.Equals(definition.GoalkeeperIdentity.Surname, surname, StringComparison.Ordinal)
                || string.Equals(definition.DefenderIdentity.Surname, surname, StringComparison.Ordinal)
                || string.Equals(definition.MidfielderIdentity.Surname, surname, StringComparison.Ordinal)
                || string.Equals(definition.ForwardIdentity.Surname, surname, StringComparison.Ordinal);
        }

        /// <summary>
        /// Same matching rules as ContainsPlayer, but checked only against the definition's
        /// StarIdentity. A null or whitespace surname returns false without calling Definition,
        /// because &amp;&amp; skips the right side.
        /// </summary>
        public static bool IsStar(NationalTeam team, string surname)
        {
            return !string.IsNullOrWhiteSpace(surname)
                && string.Equals(Definition(team).StarIdentity.Surname, surname, StringComparison.Ordinal);
        }

        /// <summary>
        /// Copies one national team's per-role skills and identity onto every player in state whose
        /// Team equals matchTeam. Players of the other side are left as they are. To set up both
        /// sides it must be called once per side, and each call overwrites any skills or identity
        /// set earlier on those players.
        /// </summary>
        public static void ApplyDefinition(MatchState state, Team matchTeam, NationalTeam nationalTeam)
        {
            // One definition is built before the loop and shared by all players of the side, so
            // same-role players get identical values.
            var definition = Definition(nationalTeam);

            foreach (var player in state.Players)
            {
                // Players that do not belong to matchTeam are skipped, so their skills and
                // identities stay as they were.
                if (player.Team != matchTeam)
                {
                    continue;
                }

                // The profile is chosen by the player's current Role. Changing a player's Role
                // afterwards does not reapply skills unless this method runs again.
                var profile = definition.ForRole(player.Role);
                player.PassSkill = profile.Pass;
                player.ReceiveSkill = profile.Receive;
                player.BallControl = profile.Control;
                player.ShootSkill = profile.Shoot;
                player.DefenseSkill = profile.Defense;
                player.GoalkeeperSkill = profile.Goalkeeping;
                // The identity is chosen by the same Role as the profile. ApplyMatchIdentity
                // receives surname, height, skin tone, shirt number and preferred foot in that
                // order.
                var identity = definition.IdentityForRole(player.Role);
                player.ApplyMatchIdentity(
                    identity.Surname,
                    identity.HeightCm,
                    identity.SkinTone,
                    identity.ShirtNumber,
                    identity.PreferredFoot);
            }
        }
    }
}
