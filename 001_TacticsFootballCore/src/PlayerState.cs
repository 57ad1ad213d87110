using System;

namespace TacticsFootball.Core
{
    /// <summary>
    /// Holds one player's fixed identity, position, activation flags and skills in the 0 to 1
    /// range. Role, height, skin tone and shirt number get defaults in the constructor.
    /// ApplyMatchIdentity can later override them, clamping height and shirt number to fixed
    /// ranges. The derived traits compare skills against fixed thresholds using strict
    /// greater-than.
    /// </summary>
    public sealed class PlayerState
    {
        public int Id { get; }
        public Team Team { get; }
        public bool IsGoalkeeper { get; }
        public PlayerRole Role { get; }
        public int HeightCm { get; private set; }
        public string DisplayName { get; private set; }
        public PlayerSkinTone SkinTone { get; private set; }
        public int ShirtNumber { get; private set; }
        public PreferredFoot PreferredFoot { get; private set; } = PreferredFoot.Right;
        public GridCoord Coord { get; set; }
        public bool HasActivated { get; set; }

        // Skills requeridos (0-1)
        public double PassSkill { get; set; }
        public double ReceiveSkill { get; set; }
        public double BallControl { get; set; }
        public double ShootSkill { get; set; }
        public double DefenseSkill { get; set; }
        public double GoalkeeperSkill { get; set; }

        // Traços derivados das skills.
        public bool IsEliteShooter => !IsGoalkeeper && ShootSkill > 0.90;
        public bool IsTechnicalDribbler => !IsGoalkeeper && BallControl > 0.80;
        /// <summary>
        /// This threshold is lower than the one for IsTechnicalDribbler, so every technical
        /// dribbler also uses sole ball control.
        /// </summary>
        public bool UsesSoleBallControl => !IsGoalkeeper && BallControl > 0.75;
        public bool IsEliteGoalkeeper => IsGoalkeeper && GoalkeeperSkill > 0.80;

        // Reação usada no turno adversário.
        public bool HasUsedReaction { get; set; }

        // Carrinho já feito na ativação atual.
        public bool HasTackledThisActivation { get; set; }

        public bool IsDefenseWeakened { get; set; }

        /// <summary>
        /// A goalkeeper flag always forces the Goalkeeper role, whatever role is passed in. That
        /// role then drives the generated height and the default shirt number.
        /// </summary>
        public PlayerState(int id, Team team, GridCoord coord, bool isGoalkeeper = false, double passSkill = 0.5, double receiveSkill = 0.5, double ballControl = 0.5, double shootSkill = 0.5, double defenseSkill = 0.5, double goalkeeperSkill = 0.5, PlayerRole role = PlayerRole.Midfielder, int? heightCm = null)
        {
            Id = id;
            Team = team;
            Coord = coord;
            IsGoalkeeper = isGoalkeeper;
            Role = isGoalkeeper ? PlayerRole.Goalkeeper : role;
            HeightCm = heightCm ?? GenerateHeight(id, team, Role);
            // For example, id 5 with a team whose integer value is 1 gives (5 + 2) % 4 = 3.
            SkinTone = (PlayerSkinTone)(((id + ((int)team * 2)) % 4));
            ShirtNumber = DefaultShirtNumber(Role);
            PreferredFoot = PreferredFoot.Right;
            HasActivated = false;
            PassSkill = passSkill;
            ReceiveSkill = receiveSkill;
            BallControl = ballControl;
            ShootSkill = shootSkill;
            DefenseSkill = defenseSkill;
            GoalkeeperSkill = goalkeeperSkill;
        }

        /// <summary>
        /// The display name is always replaced, even by null. The other values change only when
        /// given. For example, a height of 230 becomes 220 and a shirt number of 0 becomes 1.
        /// </summary>
        public void ApplyMatchIdentity(string displayName, int? heightCm = null, PlayerSkinTone? skinTone = null, int? shirtNumber = null, PreferredFoot? preferredFoot = null)
        {
            DisplayName = displayName;
            if (heightCm.HasValue) HeightCm = Math.Max(150, Math.Min(220, heightCm.Value));
            if (skinTone.HasValue) SkinTone = skinTone.Value;
            if (shirtNumber.HasValue) ShirtNumber = Math.Max(1, Math.Min(99, shirtNumber.Value));
            if (preferredFoot.HasValue) PreferredFoot = preferredFoot.Value;
        }

        private static int DefaultShirtNumber(PlayerRole role)
        {
            switch (role)
            {
                case PlayerRole.Goalkeeper: return 1;
                case PlayerRole.Defender: return 3;
                case PlayerRole.Midfielder: return 6;
                default: return 9;
            }
        }

        /// <summary>
        /// Gives a repeatable height from id, team and role with no random generator. A goalkeeper
        /// spans 190 to 200, so span is 11, and a masked seed of 23 gives offset 1, which is 191.
        /// </summary>
        private static int GenerateHeight(int id, Team team, PlayerRole role)
        {
            int min = role == PlayerRole.Goalkeeper ? 190 : role == PlayerRole.Defender ? 180 : 170;
            int max = role == PlayerRole.Goalkeeper || role == PlayerRole.Defender ? 200 : 190;
            int span = max - min + 1;
            // The multiplications can overflow and wrap in an unchecked context. Masking with
            // int.MaxValue clears the sign bit, so the modulo below is never negative.
            int seed = id * 1103515245 + (int)team * 12345 + (int)role * 265443576;
            int offset = (seed & int.MaxValue) % span;
            return min + offset;
        }
    }
}
