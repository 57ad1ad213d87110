/*
 * Read-only value types describing a national side. They cover kit colours and variant, a home and
 * guest kit pair, per-line ability profiles with matching presentation identities, and ratings
 * derived from those profiles. TeamKit replaces the goalkeeper colours for each team listed in its
 * two switches. It also picks interface, notification and text colours from the shirt and trim,
 * using the standard 0.299/0.587/0.114 luminance weights. A shirt darker than 0.13 passes the
 * accent to the trim. An accent brighter than 0.68 gets dark text and a trim notification colour.
 * TeamDefinition maps each role to one profile and one identity, treating unmatched roles as
 * forward.
 */
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>National-team presentation colours, kit variant and corresponding goalkeeper strip.</summary>
    public readonly struct TeamKit
    {
        /// <summary>
        /// Drives the goalkeeper colour override, the number style and the Argentina accent rule.
        /// </summary>
        public readonly NationalTeam NationalTeam;
        public readonly string Name;
        /// <summary>
        /// Shirt and Trim feed the interface accent: a shirt of (0.1, 0.1, 0.1) has luminance 0.1,
        /// falls below 0.13, and the trim is used instead.
        /// </summary>
        public readonly Color Shirt,Trim,Shorts,Socks,GoalkeeperShirt,GoalkeeperTrousers;
        public readonly KitColorGroup ColorGroup;
        public readonly TeamKitVariant Variant;

        public TeamKit(NationalTeam nationalTeam,string name,Color shirt,Color trim,Color shorts,Color socks,Color goalkeeperShirt,Color goalkeeperTrousers,KitColorGroup colorGroup,TeamKitVariant variant)
        {
            // The goalkeeper arguments are kept only for teams without a case in the portrait
            // switches; each listed team always gets its fixed colours.
            NationalTeam=nationalTeam; Name=name; Shirt=shirt; Trim=trim; Shorts=shorts; Socks=socks; GoalkeeperShirt=PortraitGoalkeeperShirt(nationalTeam,goalkeeperShirt); GoalkeeperTrousers=PortraitGoalkeeperTrousers(nationalTeam,goalkeeperTrousers); ColorGroup=colorGroup; Variant=variant;
        }

        /// <summary>
        /// Fixed goalkeeper shirt per listed team; any other team keeps the colour passed to the
        /// constructor.
        /// </summary>
        private static Color PortraitGoalkeeperShirt(NationalTeam team,Color fallback)
        {
            switch(team)
            {
                case NationalTeam.Italy: return new Color(.86f,.035f,.05f);
                case NationalTeam.England: return new Color(.12f,.52f,.27f);
                case NationalTeam.Norway: return new Color(.035f,.055f,.085f);
                case NationalTeam.Spain: return new Color(.84f,.61f,.10f);
                case NationalTeam.Poland: return new Color(.025f,.43f,.20f);
                case NationalTeam.Argentina: return new Color(.08f,.50f,.25f);
                case NationalTeam.France: return new Color(.91f,.31f,.035f);
                case NationalTeam.Morocco: return new Color(.025f,.38f,.20f);
                case NationalTeam.Belgium: return new Color(.88f,.63f,.08f);
                case NationalTeam.Switzerland: return new Color(.03f,.43f,.21f);
                case NationalTeam.Brazil: return new Color(.07f,.50f,.24f);
                case NationalTeam.Portugal: return new Color(.025f,.40f,.22f);
                case NationalTeam.Netherlands: return new Color(.07f,.52f,.25f);
                case NationalTeam.Mexico: return new Color(.84f,.62f,.09f);
                default: return fallback;
            }
        }

        /// <summary>
        /// Darker trouser colour paired with each shirt above, under the same fallback rule.
        /// </summary>
        private static Color PortraitGoalkeeperTrousers(NationalTeam team,Color fallback)
        {
            switch(team)
            {
                case NationalTeam.Italy: return new Color(.20f,.025f,.035f);
                case NationalTeam.England: return new Color(.035f,.10f,.065f);
                case NationalTeam.Norway: return new Color(.018f,.025f,.040f);
                case NationalTeam.Spain: return new Color(.16f,.11f,.025f);
                case NationalTeam.Poland: return new Color(.025f,.12f,.065f);
                case NationalTeam.Argentina: return new Color(.025f,.15f,.075f);
                case NationalTeam.France: return new Color(.14f,.045f,.02f);
                case NationalTeam.Morocco: return new Color(.018f,.12f,.065f);
                case NationalTeam.Belgium: return new Color(.16f,.10f,.018f);
                case NationalTeam.Switzerland: return new Color(.02f,.12f,.06f);
                case NationalTeam.Brazil: return new Color(.025f,.15f,.075f);
                case NationalTeam.Portugal: return new Color(.018f,.12f,.07f);
                case NationalTeam.Netherlands: return new Color(.025f,.14f,.07f);
                case NationalTeam.Mexico: return new Color(.16f,.11f,.025f);
                default: return fallback;
            }
        }

        public bool IsAway => Variant==TeamKitVariant.Away;
        /// <summary>
        /// Only Norway and Argentina get their own number styles; every other team uses Standard.
        /// </summary>
        public KitNumberStyle NumberStyle=>NationalTeam==NationalTeam.Norway?KitNumberStyle.Norway2026:NationalTeam==NationalTeam.Argentina?KitNumberStyle.Argentina2006:KitNumberStyle.Standard;

        /// <summary>Readable interface accent when the primary shirt is very dark.</summary>
        public Color InterfaceColor => NationalTeam==NationalTeam.Argentina ? Trim : Shirt.r*.299f+Shirt.g*.587f+Shirt.b*.114f<.13f?Trim:Shirt;
        /// <summary>Readable notification accent, falling back to the trim when the interface accent is very bright.</summary>
        public Color NotificationColor => InterfaceColor.r*.299f+InterfaceColor.g*.587f+InterfaceColor.b*.114f>.68f ? Trim:InterfaceColor;
        /// <summary>Readable text over a stored interface accent.</summary>
        public Color InterfaceTextColor { get { var c=InterfaceColor; return c.r*.299f+c.g*.587f+c.b*.114f>.68f?new Color(.04f,.05f,.08f):Color.white; } }
    }

    /// <summary>
    /// Pair of the two kits used in one match, home first.
    /// </summary>
    public readonly struct MatchKits
    {
        public readonly TeamKit Home,Guest;
        public MatchKits(TeamKit home,TeamKit guest){Home=home;Guest=guest;}
    }

    /// <summary>Concrete ability stats for a player.</summary>
    public readonly struct PlayerAbilityProfile
    {
        public readonly double Pass,Receive,Control,Shoot,Defense,Goalkeeping;
        /// <summary>
        /// Goalkeeping defaults to 0.5 so outfield profiles can omit it; the ratings read it only
        /// from the goalkeeper profile.
        /// </summary>
        public PlayerAbilityProfile(double pass,double receive,double control,double shoot,double defense,double goalkeeping=.5){Pass=pass;Receive=receive;Control=control;Shoot=shoot;Defense=defense;Goalkeeping=goalkeeping;}
    }

    /// <summary>Absolute per-line profiles plus a star-player placement.</summary>
    public readonly struct TeamDefinition
    {
        public readonly PlayerAbilityProfile Goalkeeper,Defender,Midfielder,Forward;
        public readonly PlayerIdentity GoalkeeperIdentity,DefenderIdentity,MidfielderIdentity,ForwardIdentity;
        /// <summary>
        /// Chooses which line's identity StarIdentity returns.
        /// </summary>
        public readonly PlayerRole StarRole;
        /// <summary>
        /// Holds default(TeamStyle) when the constructor argument is omitted.
        /// </summary>
        public readonly TeamStyle Style;

        public TeamDefinition(PlayerAbilityProfile goalkeeper,PlayerAbilityProfile defender,PlayerAbilityProfile midfielder,PlayerAbilityProfile forward,PlayerIdentity goalkeeperIdentity,PlayerIdentity defenderIdentity,PlayerIdentity midfielderIdentity,PlayerIdentity forwardIdentity,PlayerRole starRole,TeamStyle style=default)
        {
            Goalkeeper=goalkeeper;Defender=defender;Midfielder=midfielder;Forward=forward;
            GoalkeeperIdentity=goalkeeperIdentity;DefenderIdentity=defenderIdentity;MidfielderIdentity=midfielderIdentity;ForwardIdentity=forwardIdentity;
            StarRole=starRole;Style=style;
        }

        public PlayerAbilityProfile ForRole(PlayerRole role)
        {
            switch(role){
                case PlayerRole.Goalkeeper: return Goalkeeper;
                case PlayerRole.Defender: return Defender;
                case PlayerRole.Midfielder: return Midfielder;
                default: return Forward;
            }
        }
        public PlayerIdentity IdentityForRole(PlayerRole role)
        {
            switch(role){
                case PlayerRole.Goalkeeper: return GoalkeeperIdentity;
                case PlayerRole.Defender: return DefenderIdentity;
                case PlayerRole.Midfielder: return MidfielderIdentity;
                default: return ForwardIdentity;
            }
        }
        public PlayerIdentity StarIdentity=>IdentityForRole(StarRole);

        /// <summary>
        /// Midfield passing counts double: defender 0.6, midfielder 0.8 and forward 0.7 give (0.6 +
        /// 1.6 + 0.7) / 4 = 0.725.
        /// </summary>
        public double PassingRating=>(Defender.Pass+Midfielder.Pass*2+Forward.Pass)/4;
        /// <summary>
        /// Forward shooting counts twice and midfield once; defender and goalkeeper shooting are
        /// not used.
        /// </summary>
        public double ShootingRating=>(Midfielder.Shoot+Forward.Shoot*2)/3;
        /// <summary>
        /// Goalkeeper goalkeeping, double defender defence and midfield defence, divided by four;
        /// forward defence is left out.
        /// </summary>
        public double DefenseRating=>(Goalkeeper.Goalkeeping+Defender.Defense*2+Midfielder.Defense)/4;
    }

    /// <summary>Presentation-only roster identity accompanying a concrete simulation stat block.</summary>
    public readonly struct PlayerIdentity
    {
        public readonly string Surname;
        /// <summary>
        /// Stored as given, in centimetres, with no range check.
        /// </summary>
        public readonly int HeightCm;
        public readonly PlayerSkinTone SkinTone;
        public readonly int ShirtNumber;
        public readonly PreferredFoot PreferredFoot;

        /// <summary>
        /// Preferred foot is right unless the caller passes another value.
        /// </summary>
        public PlayerIdentity(string surname,int heightCm,PlayerSkinTone skinTone,int shirtNumber,PreferredFoot preferredFoot=PreferredFoot.Right)
        { Surname=surname; HeightCm=heightCm; SkinTone=skinTone; ShirtNumber=shirtNumber; PreferredFoot=preferredFoot; }
    }
}
