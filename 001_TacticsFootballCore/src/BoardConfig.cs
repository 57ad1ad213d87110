/*
 * Holds a board's size, step costs, action costs and pass chances, which come in through the
 * constructor, plus a larger set of shot, block, keeper, tackle, intercept and lob values that
 * have only built-in defaults. Every value is read-only after construction. The two methods answer
 * whether a cell lies on the board and where a team's attacking goal centre is.
 */
namespace TacticsFootball.Core
{
    public sealed class BoardConfig
    {
        /// <summary>
        /// These private fields have no constructor parameter or setter, so every BoardConfig
        /// carries exactly these values; changing one here changes every board, including the one
        /// MatchFactory builds by default.
        /// </summary>
        private int goalWidthCells = 6;
        private double passPressurePenalty = 0.12;
        private double shotPressurePenalty = 0.12;
        private int maxPressureCount = 3;
        private double supportBonusPerPlayer = 0.25;
        private int maxSupportCount = 2;
        private double maxHeightTackleBonus = 0.15;
        private double frontTackleBonus = 0.12;
        private double sideTackleBonus = 0.05;
        /// <summary>
        /// Has no initializer, so its value is 0.0.
        /// </summary>
        private double diagonalTackleBonus;
        /// <summary>
        /// The only negative tackle value.
        /// </summary>
        private double backTacklePenalty = -0.10;
        private double interceptCleanChance = 0.30;
        private double interceptDeflectChance = 0.25;
        private double shotBaseAccuracy = 0.92;
        private double shotDistanceWeight = 0.30;
        private double shotAngleWeight = 1.0;
        private double shotFullApertureDegrees = 70.0;
        private double shotSkillAccuracyWeight = 0.30;
        private double minShotAccuracy = 0.05;
        private double maxShotAccuracy = 0.97;
        private double blockChancePerDefender = 0.22;
        private double blockFrontFactor = 1.0;
        private double blockDiagonalFactor = 0.6;
        private double blockSideFactor = 0.35;
        private double blockBehindFactor = 0.12;
        private double blockFullBlockWidth = 0.5;
        private double blockLineReach = 1.5;
        private double blockCrowdingWeight = 0.35;
        private double maxBlockChance = 0.85;
        private double keeperSaveBase = 0.45;
        private double keeperDistanceWeight = 0.15;
        private double keeperDirectShotBonus = 0.32;
        private double keeperNearShotBonus = 0.16;
        private double keeperFarShotPenalty = 0.08;
        private double beatenKeeperSaveChance = 0.03;
        private double keeperCatchShare = 0.6;
        private double shotSkillSaveReduction = 0.35;
        private int shotActionCost = 1;
        private double shotWideMissSeverity = 0.5;
        private int shotRicochetReachCells = 2;
        private double postGoalChance = 0.08;
        private double crossbarGoalChance = 0.06;
        private double lobMinimumShootSkill = 0.8;
        private int lobMinimumKeeperGoalLineDistance = 2;
        private int lobMaximumKeeperDistance = 2;
        private double lobKeeperInfluence = 0.35;
        private int tackleActionCost = 1;

        /// <summary>
        /// Arguments are copied without checks, so zero or negative sizes and chances outside 0 to
        /// 1 are accepted; BallMetrics returns 0 meters per cell for a non-positive size, and
        /// IsInside then rejects every cell. Callers that pass only the first nine arguments, as
        /// MatchFactory does, keep the default pass chances.
        /// </summary>
        public BoardConfig(
            int width = 18, int height = 12, int straightStepCost = 10, int diagonalStepCost = 14, int moveBudget = 40,
            int actionPointsPerActivation = 2, int moveActionCost = 1, int passActionCost = 1,
            double maxPassRange = 12.0, double shortPassChance = 0.95, double longPassChance = 0.40,
            double minPassChance = 0.05, double maxPassChance = 0.98)
        {
            Width = width;
            Height = height;
            StraightStepCost = straightStepCost;
            DiagonalStepCost = diagonalStepCost;
            MoveBudget = moveBudget;
            ActionPointsPerActivation = actionPointsPerActivation;
            MoveActionCost = moveActionCost;
            PassActionCost = passActionCost;
            MaxPassRange = maxPassRange;
            ShortPassChance = shortPassChance;
            LongPassChance = longPassChance;
            MinPassChance = minPassChance;
            MaxPassChance = maxPassChance;
        }

        /// <summary>
        /// Get-only auto-properties are assigned once in the constructor and cannot change
        /// afterwards.
        /// </summary>
        public int Width { get; }
        public int Height { get; }
        public int StraightStepCost { get; }
        public int DiagonalStepCost { get; }
        public int MoveBudget { get; }
        public int ActionPointsPerActivation { get; }
        public int MoveActionCost { get; }
        public int PassActionCost { get; }
        public double MaxPassRange { get; }
        public double ShortPassChance { get; }
        public double LongPassChance { get; }
        public double MinPassChance { get; }
        public double MaxPassChance { get; }

        public int GoalWidthCells
        {
            get { return goalWidthCells; }
        }

        public double PassPressurePenalty
        {
            get { return passPressurePenalty; }
        }

        public double ShotPressurePenalty
        {
            get { return shotPressurePenalty; }
        }

        public int MaxPressureCount
        {
            get { return maxPressureCount; }
        }

        public double SupportBonusPerPlayer
        {
            get { return supportBonusPerPlayer; }
        }

        public int MaxSupportCount
        {
            get { return maxSupportCount; }
        }

        public double MaxHeightTackleBonus
        {
            get { return maxHeightTackleBonus; }
        }

        public double FrontTackleBonus
        {
            get { return frontTackleBonus; }
        }

        public double SideTackleBonus
        {
            get { return sideTackleBonus; }
        }

        public double DiagonalTackleBonus
        {
            get { return diagonalTackleBonus; }
        }

        public double BackTacklePenalty
        {
            get { return backTacklePenalty; }
        }

        public double InterceptCleanChance
        {
            get { return interceptCleanChance; }
        }

        public double InterceptDeflectChance
        {
            get { return interceptDeflectChance; }
        }

        public double ShotBaseAccuracy
        {
            get { return shotBaseAccuracy; }
        }

        public double ShotDistanceWeight
        {
            get { return shotDistanceWeight; }
        }

        public double ShotAngleWeight
        {
            get { return shotAngleWeight; }
        }

        /// <summary>
        /// Returns the value of shotFullApertureDegrees under a shorter name.
        /// </summary>
        public double ShotFullApertureDeg
        {
            get { return shotFullApertureDegrees; }
        }

        public double ShotSkillAccuracyWeight
        {
            get { return shotSkillAccuracyWeight; }
        }

        public double MinShotAccuracy
        {
            get { return minShotAccuracy; }
        }

        public double MaxShotAccuracy
        {
            get { return maxShotAccuracy; }
        }

        public double BlockChancePerDefender
        {
            get { return blockChancePerDefender; }
        }

        public double BlockFrontFactor
        {
            get { return blockFrontFactor; }
        }

        public double BlockDiagonalFactor
        {
            get { return blockDiagonalFactor; }
        }

        public double BlockSideFactor
        {
            get { return blockSideFactor; }
        }

        public double BlockBehindFactor
        {
            get { return blockBehindFactor; }
        }

        public double BlockFullBlockWidth
        {
            get { return blockFullBlockWidth; }
        }

        public double BlockLineReach
        {
            get { return blockLineReach; }
        }

        public double BlockCrowdingWeight
        {
            get { return blockCrowdingWeight; }
        }

        public double MaxBlockChance
        {
            get { return maxBlockChance; }
        }

        public double KeeperSaveBase
        {
            get { return keeperSaveBase; }
        }

        public double KeeperDistanceWeight
        {
            get { return keeperDistanceWeight; }
        }

        public double KeeperDirectShotBonus
        {
            get { return keeperDirectShotBonus; }
        }

        public double KeeperNearShotBonus
        {
            get { return keeperNearShotBonus; }
        }

        public double KeeperFarShotPenalty
        {
            get { return keeperFarShotPenalty; }
        }

        public double BeatenKeeperSaveChance
        {
            get { return beatenKeeperSaveChance; }
        }

        public double KeeperCatchShare
        {
            get { return keeperCatchShare; }
        }

        public double ShotSkillSaveReduction
        {
            get { return shotSkillSaveReduction; }
        }

        public int ShotActionCost
        {
            get { return shotActionCost; }
        }

        public double ShotWideMissSeverity
        {
            get { return shotWideMissSeverity; }
        }

        public int ShotRicochetReachCells
        {
            get { return shotRicochetReachCells; }
        }

        public double PostGoalChance
        {
            get { return postGoalChance; }
        }

        public double CrossbarGoalChance
        {
            get { return crossbarGoalChance; }
        }

        public double LobMinimumShootSkill
        {
            get { return lobMinimumShootSkill; }
        }

        public int LobMinimumKeeperGoalLineDistance
        {
            get { return lobMinimumKeeperGoalLineDistance; }
        }

        public int LobMaximumKeeperDistance
        {
            get { return lobMaximumKeeperDistance; }
        }

        public double LobKeeperInfluence
        {
            get { return lobKeeperInfluence; }
        }

        public int TackleActionCost
        {
            get { return tackleActionCost; }
        }

        /// <summary>
        /// Returns a point in board units, not a cell: Team A aims at x = Width, one past the last
        /// column index, and any other team at x = 0; y is the vertical middle, e.g. 6.0 on a
        /// 12-row board, which falls on the border between rows 5 and 6.
        /// </summary>
        public (double X, double Y) AttackGoalCenter(Team team)
        {
            double centerY = Height / 2.0;
            return team == Team.TeamA ? (Width, centerY) : (0.0, centerY);
        }

        /// <summary>
        /// Columns run from 0 to Width − 1 and rows from 0 to Height − 1, so on an 18 by 12 board
        /// (18, 5) and (−1, 0) are outside; with a non-positive size no cell is inside.
        /// </summary>
        public bool IsInside(GridCoord coord)
        {
            return coord.X >= 0 && coord.X < Width && coord.Y >= 0 && coord.Y < Height;
        }
    }
}
