using System;
using System.Collections.Generic;

namespace TacticsFootball.Core
{
    /// <summary>
    /// The rules engine of one match: whose turn it is, who is selected, the ball, the score and
    /// every rule that changes them. Outside code reads it and changes it only through the
    /// methods below, normally via MatchCommandProcessor. Rng is its only source of rolls, so the
    /// same seed and commands always give the same match.
    /// </summary>
    public class MatchState
    {
        private readonly List<PlayerState> _players;

        /// <summary>
        /// Where each player stood when the match was built; a goal sends everyone back here.
        /// </summary>
        private readonly Dictionary<int, GridCoord> _kickOffCoords = new Dictionary<int, GridCoord>();

        private bool _hasMovedThisActivation;

        // The last move of this activation, kept until any other action makes it final.
        private int? _undoPlayerId;
        private GridCoord _undoCoord;
        private int _undoActionPoints;
        private bool _undoHadMoved;
        private int? _undoBallOwnerId;
        private GridCoord? _undoLooseBallCoord;

        /// <summary>
        /// Players keep the given order, which the checksum and the snapshot rely on. An unknown
        /// or missing ball holder leaves the ball loose on the centre spot.
        /// </summary>
        public MatchState(BoardConfig config, IEnumerable<PlayerState> players, int? ballHolderId, int seed, int winningScore)
        {
            Config = config;
            _players = new List<PlayerState>(players);
            foreach (PlayerState player in _players)
            {
                _kickOffCoords[player.Id] = player.Coord;
            }

            Rng = new DeterministicRng(seed);
            WinningScore = winningScore;
            ActiveTeam = Team.TeamA;
            RoundNumber = 1;
            ActionPointsRemaining = config.ActionPointsPerActivation;
            if (ballHolderId.HasValue && GetPlayer(ballHolderId.Value) != null)
            {
                BallOwnerId = ballHolderId;
            }
            else
            {
                LooseBallCoord = new GridCoord(config.Width / 2, config.Height / 2);
            }
        }

        public BoardConfig Config { get; }
        public IReadOnlyList<PlayerState> Players => _players;
        public DeterministicRng Rng { get; }
        public int WinningScore { get; }
        public Team ActiveTeam { get; private set; }
        public int RoundNumber { get; private set; }
        public int ScoreA { get; private set; }
        public int ScoreB { get; private set; }
        public Team? Winner { get; private set; }
        public bool IsMatchOver => Winner.HasValue;
        public int? SelectedPlayerId { get; private set; }
        public PlayerState SelectedPlayer => SelectedPlayerId.HasValue ? GetPlayer(SelectedPlayerId.Value) : null;
        public bool SelectedHasBall => SelectedPlayerId.HasValue && BallOwnerId == SelectedPlayerId;

        /// <summary>
        /// Back to a full ActionPointsPerActivation whenever nobody is selected.
        /// </summary>
        public int ActionPointsRemaining { get; private set; }

        /// <summary>
        /// Once the selected player has spent a point, the activation is committed: the selection
        /// can no longer switch or be dropped. An undone move gives the point back.
        /// </summary>
        public bool HasSpentActionPoints => SelectedPlayerId.HasValue && ActionPointsRemaining < Config.ActionPointsPerActivation;

        /// <summary>
        /// One move per activation, and only while it can still be paid for.
        /// </summary>
        public bool CanMoveThisActivation => SelectedPlayer != null && !IsMatchOver && !_hasMovedThisActivation && ActionPointsRemaining >= Config.MoveActionCost;

        public bool CanUndoMove => _undoPlayerId.HasValue && _undoPlayerId == SelectedPlayerId;
        public int? BallOwnerId { get; private set; }
        public PlayerState BallOwner => BallOwnerId.HasValue ? GetPlayer(BallOwnerId.Value) : null;

        /// <summary>
        /// Set only while nobody owns the ball; a loose ball never lies on an occupied cell.
        /// </summary>
        public GridCoord? LooseBallCoord { get; private set; }

        // ---------------------------------------------------------------- players and board

        public PlayerState GetPlayer(int id)
        {
            foreach (PlayerState player in _players)
            {
                if (player.Id == id)
                {
                    return player;
                }
            }

            return null;
        }

        public PlayerState GetPlayerAt(GridCoord coord)
        {
            foreach (PlayerState player in _players)
            {
                if (player.Coord == coord)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Only players occupy a cell, so the loose-ball cell stays enterable.
        /// </summary>
        public bool IsOccupied(GridCoord coord)
        {
            return GetPlayerAt(coord) != null;
        }

        public bool PlayerHasBall(int id)
        {
            return BallOwnerId == id;
        }

        public bool CanActivate(PlayerState player)
        {
            return player != null && !IsMatchOver && player.Team == ActiveTeam && !player.HasActivated;
        }

        public int CountActivated()
        {
            int count = 0;
            foreach (PlayerState player in _players)
            {
                if (player.HasActivated)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Players of the team within the Chebyshev radius of the centre, the centre cell itself
        /// excluded.
        /// </summary>
        public IEnumerable<PlayerState> AdjacentPlayers(GridCoord center, Team team, int radius)
        {
            foreach (PlayerState player in _players)
            {
                int distance = player.Coord.ChebyshevDistanceTo(center);
                if (player.Team == team && distance >= 1 && distance <= radius)
                {
                    yield return player;
                }
            }
        }

        /// <summary>
        /// Opponents on the cells around the player, uncapped; the resolvers cap it at
        /// MaxPressureCount.
        /// </summary>
        public int PressureOn(PlayerState player)
        {
            int count = 0;
            foreach (PlayerState unused in AdjacentPlayers(player.Coord, player.Team.Opponent(), 1))
            {
                count++;
            }

            return count;
        }

        public bool IsUnderPressure(PlayerState player)
        {
            return PressureOn(player) > 0;
        }

        public bool IsUnderPressureAt(Team team, GridCoord coord)
        {
            foreach (PlayerState unused in AdjacentPlayers(coord, team.Opponent(), 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cell centres are tested against a box min(4, W/4) columns deep from the team's own goal
        /// line and min(8, 0.6 H) rows tall, centred vertically. 18x12 gives columns 0 to 3 (or 14
        /// to 17) and rows 2 to 9.
        /// </summary>
        public bool IsInOwnPenaltyArea(Team team, GridCoord coord)
        {
            if (!Config.IsInside(coord))
            {
                return false;
            }

            double depth = Math.Min(4d, Config.Width / 4d);
            double boxHeight = Math.Min(8d, Config.Height * 0.6);
            double row = coord.Y + 0.5;
            if (row < (Config.Height - boxHeight) * 0.5 || row > (Config.Height + boxHeight) * 0.5)
            {
                return false;
            }

            return team == Team.TeamA
                ? coord.X + 0.5 <= depth
                : coord.X + 0.5 >= Config.Width - depth;
        }

        /// <summary>
        /// True inside the area and on the ring of cells around it.
        /// </summary>
        public bool IsWithinOneCellOfOwnPenaltyArea(Team team, GridCoord coord)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (IsInOwnPenaltyArea(team, new GridCoord(coord.X + dx, coord.Y + dy)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Team A attacks towards growing X, so its half starts at column Width / 2.
        /// </summary>
        public bool IsInOpponentHalf(PlayerState player)
        {
            return player.Team == Team.TeamA
                ? player.Coord.X >= Config.Width / 2
                : player.Coord.X < Config.Width / 2;
        }

        public bool IsOnOwnGoalLine(PlayerState player)
        {
            return player.Coord.X == OwnGoalColumn(player.Team);
        }

        public PlayerState Goalkeeper(Team team)
        {
            foreach (PlayerState player in _players)
            {
                if (player.IsGoalkeeper && player.Team == team)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// A keeper holds the ball in his hands only inside his own area.
        /// </summary>
        public bool GoalkeeperHoldsBall(PlayerState owner)
        {
            return owner != null && owner.IsGoalkeeper && BallOwnerId == owner.Id && IsInOwnPenaltyArea(owner.Team, owner.Coord);
        }

        /// <summary>
        /// Euclidean length in cells, the unit of MaxPassRange.
        /// </summary>
        public double PassDistance(GridCoord from, GridCoord to)
        {
            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        public double DistanceMeters(GridCoord from, GridCoord to)
        {
            return BallMetrics.Distance(Config, from, to);
        }

        // ---------------------------------------------------------------- movement

        public Dictionary<GridCoord, int> GetReachableCellsForSelected()
        {
            PlayerState player = SelectedPlayer;
            return player == null ? new Dictionary<GridCoord, int>() : MovementCalculator.GetReachableCells(this, player);
        }

        /// <summary>
        /// The reachable cells next to the opposing carrier, each with the chance (clean win plus
        /// loose ball) of a tackle made from there after the move. Empty when a move followed by a
        /// tackle is not possible.
        /// </summary>
        public IReadOnlyDictionary<GridCoord, double> GetReachableTackleSetupChances()
        {
            var chances = new Dictionary<GridCoord, double>();
            PlayerState tackler = SelectedPlayer;
            PlayerState carrier = BallOwner;
            if (tackler == null || carrier == null || carrier.Team == tackler.Team || !CanMoveThisActivation ||
                tackler.HasTackledThisActivation || tackler.IsDefenseWeakened ||
                ActionPointsRemaining - Config.MoveActionCost < Config.TackleActionCost)
            {
                return chances;
            }

            foreach (GridCoord cell in GetReachableCellsForSelected().Keys)
            {
                if (cell.ChebyshevDistanceTo(carrier.Coord) == 1)
                {
                    TackleForecast forecast = TackleForecastFrom(tackler, cell, carrier);
                    chances[cell] = forecast.CleanWin + forecast.BallLoose;
                }
            }

            return chances;
        }

        // ---------------------------------------------------------------- selection and turns

        /// <summary>
        /// Fails for a player who cannot activate, or when the current activation is committed.
        /// </summary>
        public bool SelectPlayer(int id)
        {
            PlayerState player = GetPlayer(id);
            if (!CanActivate(player) || HasSpentActionPoints)
            {
                return false;
            }

            ClearSelection();
            SelectedPlayerId = id;
            player.HasTackledThisActivation = false;
            return true;
        }

        public bool Deselect()
        {
            if (!SelectedPlayerId.HasValue || HasSpentActionPoints)
            {
                return false;
            }

            ClearSelection();
            return true;
        }

        /// <summary>
        /// Marks the selected player (if any) as activated and hands the turn to the other team;
        /// a team with nobody left to activate is skipped, and when neither team has anybody a
        /// new round starts.
        /// </summary>
        public void EndActivation()
        {
            PlayerState ended = SelectedPlayer;
            if (ended != null)
            {
                ended.HasActivated = true;
                // A weakened defender stays out of tackles for one activation of his own; one
                // beaten in this activation stays weakened through his next.
                if (!ended.HasTackledThisActivation)
                {
                    ended.IsDefenseWeakened = false;
                }

                ended.HasTackledThisActivation = false;
            }

            ClearSelection();
            if (IsMatchOver)
            {
                return;
            }

            Team next = ActiveTeam.Opponent();
            if (HasPlayersToActivate(next))
            {
                ActiveTeam = next;
            }
            else if (!HasPlayersToActivate(ActiveTeam))
            {
                // The side on the ball starts the next round; with the ball loose, the side that
                // did not play the last activation.
                StartRound(BallOwner?.Team ?? next);
            }
        }

        public MoveResult MoveSelectedTo(GridCoord target)
        {
            PlayerState player = SelectedPlayer;
            if (player == null)
            {
                return MoveResult.NoPlayerSelected;
            }

            if (_hasMovedThisActivation)
            {
                return MoveResult.MoveAlreadyUsed;
            }

            if (ActionPointsRemaining < Config.MoveActionCost)
            {
                return MoveResult.NotEnoughActionPoints;
            }

            if (!GetReachableCellsForSelected().ContainsKey(target))
            {
                return MoveResult.TargetUnreachable;
            }

            _undoPlayerId = player.Id;
            _undoCoord = player.Coord;
            _undoActionPoints = ActionPointsRemaining;
            _undoHadMoved = _hasMovedThisActivation;
            _undoBallOwnerId = BallOwnerId;
            _undoLooseBallCoord = LooseBallCoord;

            // A carrier takes the ball along; stepping on the loose ball picks it up.
            player.Coord = target;
            ActionPointsRemaining -= Config.MoveActionCost;
            _hasMovedThisActivation = true;
            if (LooseBallCoord == target)
            {
                GiveBallTo(player);
            }

            return MoveResult.Success;
        }

        public bool UndoMove()
        {
            PlayerState player = CanUndoMove ? SelectedPlayer : null;
            if (player == null)
            {
                return false;
            }

            player.Coord = _undoCoord;
            ActionPointsRemaining = _undoActionPoints;
            _hasMovedThisActivation = _undoHadMoved;
            BallOwnerId = _undoBallOwnerId;
            LooseBallCoord = _undoLooseBallCoord;
            ClearUndo();
            return true;
        }

        /// <summary>
        /// Test shortcut: ends the match for the given side and leaves the score as it is.
        /// </summary>
        public void DebugFinishMatch(Team winner)
        {
            Winner = winner;
        }

        // ---------------------------------------------------------------- passing

        /// <summary>
        /// Teammates within MaxPassRange of a selected carrier; empty otherwise.
        /// </summary>
        public IReadOnlyList<PlayerState> GetLegalPassTargets()
        {
            var targets = new List<PlayerState>();
            foreach (PlayerState player in _players)
            {
                if (CheckPass(player.Id, out _, out _) == PassRejection.None)
                {
                    targets.Add(player);
                }
            }

            return targets;
        }

        /// <summary>
        /// Action points are checked by the caller; the chance is the one TryPass rolls against.
        /// </summary>
        public bool TryGetPassChance(int receiverId, out double chance)
        {
            chance = 0.0;
            if (CheckPass(receiverId, out PlayerState passer, out PlayerState receiver) != PassRejection.None)
            {
                return false;
            }

            chance = PassChance(passer, receiver);
            return true;
        }

        /// <summary>
        /// The ball travels along the line first: each opponent standing on it who still has his
        /// reaction this round tries to cut it out, cleanly (he takes it) or with a deflection
        /// (loose next to him). A pass that gets through arrives with the pass chance, otherwise
        /// it runs loose next to the receiver.
        /// </summary>
        public PassAttempt TryPass(int receiverId)
        {
            PassRejection rejection = CheckPass(receiverId, out PlayerState passer, out PlayerState receiver);
            if (rejection == PassRejection.None && ActionPointsRemaining < Config.PassActionCost)
            {
                rejection = PassRejection.NotEnoughActionPoints;
            }

            if (rejection != PassRejection.None)
            {
                return PassAttempt.Reject(rejection);
            }

            double chance = PassChance(passer, receiver);
            SpendActionPoints(Config.PassActionCost);
            foreach (GridCoord cell in GridGeometry.LineCells(passer.Coord, receiver.Coord))
            {
                PlayerState opponent = GetPlayerAt(cell);
                if (opponent == null || opponent.Team == passer.Team || opponent.HasUsedReaction)
                {
                    continue;
                }

                opponent.HasUsedReaction = true;
                double roll = Rng.NextDouble();
                if (roll < Config.InterceptCleanChance)
                {
                    GiveBallTo(opponent);
                    return new PassAttempt(PassOutcome.Intercepted, PassRejection.None, chance, receiverId, null, opponent.Id);
                }

                if (roll < Config.InterceptCleanChance + Config.InterceptDeflectChance)
                {
                    GridCoord deflected = DropBallNear(opponent.Coord);
                    return new PassAttempt(PassOutcome.Deflected, PassRejection.None, chance, receiverId, deflected, opponent.Id);
                }
            }

            if (Rng.NextDouble() < chance)
            {
                GiveBallTo(receiver);
                return new PassAttempt(PassOutcome.Completed, PassRejection.None, chance, receiverId, null);
            }

            GridCoord missed = DropBallNear(receiver.Coord);
            return new PassAttempt(PassOutcome.Failed, PassRejection.None, chance, receiverId, missed);
        }

        private PassRejection CheckPass(int receiverId, out PlayerState passer, out PlayerState receiver)
        {
            passer = SelectedPlayer;
            receiver = GetPlayer(receiverId);
            if (passer == null)
            {
                return PassRejection.NoSelection;
            }

            if (!SelectedHasBall)
            {
                return PassRejection.SelectedHasNoBall;
            }

            if (receiver == passer)
            {
                return PassRejection.SamePlayer;
            }

            if (receiver == null || receiver.Team != passer.Team)
            {
                return PassRejection.NotATeammate;
            }

            return PassDistance(passer.Coord, receiver.Coord) > Config.MaxPassRange ? PassRejection.OutOfRange : PassRejection.None;
        }

        /// <summary>
        /// Falls from ShortPassChance to LongPassChance over MaxPassRange, is scaled by the passer's
        /// and receiver's skills (two 0.5 players leave it as it is), loses PassPressurePenalty per
        /// opponent on the passer and stays within MinPassChance..MaxPassChance.
        /// </summary>
        private double PassChance(PlayerState passer, PlayerState receiver)
        {
            double reach = Config.MaxPassRange <= 0.0 ? 1.0 : Clamp(PassDistance(passer.Coord, receiver.Coord) / Config.MaxPassRange, 0.0, 1.0);
            double chance = Config.ShortPassChance + ((Config.LongPassChance - Config.ShortPassChance) * reach);
            chance *= 0.5 + (0.5 * (passer.PassSkill + receiver.ReceiveSkill));
            chance -= Config.PassPressurePenalty * Math.Min(PressureOn(passer), Config.MaxPressureCount);
            return Clamp(chance, Config.MinPassChance, Config.MaxPassChance);
        }

        // ---------------------------------------------------------------- tackling

        public bool CanTackle()
        {
            return CheckTackle(out _, out _) == TackleRejection.None;
        }

        public bool TryGetTackleForecast(out TackleForecast forecast, out int victimId)
        {
            forecast = default;
            victimId = -1;
            if (CheckTackle(out PlayerState tackler, out PlayerState carrier) != TackleRejection.None)
            {
                return false;
            }

            forecast = TackleForecastFrom(tackler, tackler.Coord, carrier);
            victimId = carrier.Id;
            return true;
        }

        /// <summary>
        /// One tackle per activation. A clean win hands the ball to the tackler, a loose ball drops
        /// next to the carrier, and a beaten defender is weakened (see EndActivation).
        /// </summary>
        public TackleAttempt TryTackle()
        {
            TackleRejection rejection = CheckTackle(out PlayerState tackler, out PlayerState carrier);
            if (rejection != TackleRejection.None)
            {
                return TackleAttempt.Reject(rejection);
            }

            TackleForecast forecast = TackleForecastFrom(tackler, tackler.Coord, carrier);
            TackleApproach approach = ApproachOf(tackler.Coord, carrier);
            SpendActionPoints(Config.TackleActionCost);
            tackler.HasTackledThisActivation = true;
            TackleOutcome outcome = TackleResolver.Resolve(
                DefenderStrength(tackler, tackler.Coord, carrier), carrier.BallControl, Rng.NextDouble());
            GridCoord? loose = null;
            switch (outcome)
            {
                case TackleOutcome.CleanWin:
                    GiveBallTo(tackler);
                    break;
                case TackleOutcome.BallLoose:
                    loose = DropBallNear(carrier.Coord);
                    break;
                case TackleOutcome.DefenderBeaten:
                    tackler.IsDefenseWeakened = true;
                    break;
            }

            return new TackleAttempt(outcome, TackleRejection.None, forecast, carrier.Id, loose, approach);
        }

        private TackleRejection CheckTackle(out PlayerState tackler, out PlayerState carrier)
        {
            tackler = SelectedPlayer;
            carrier = BallOwner;
            if (tackler == null)
            {
                return TackleRejection.NoSelection;
            }

            if (ActionPointsRemaining < Config.TackleActionCost)
            {
                return TackleRejection.NotEnoughActionPoints;
            }

            if (tackler.HasTackledThisActivation)
            {
                return TackleRejection.AlreadyTackled;
            }

            if (tackler.IsDefenseWeakened)
            {
                return TackleRejection.Weakened;
            }

            return carrier == null || carrier.Team == tackler.Team || carrier.Coord.ChebyshevDistanceTo(tackler.Coord) != 1
                ? TackleRejection.NoAdjacentBallCarrier
                : TackleRejection.None;
        }

        private TackleForecast TackleForecastFrom(PlayerState tackler, GridCoord from, PlayerState carrier)
        {
            return TackleResolver.Forecast(DefenderStrength(tackler, from, carrier), carrier.BallControl);
        }

        /// <summary>
        /// Defence skill, plus up to MaxHeightTackleBonus either way for a 30 cm height difference,
        /// plus the approach bonus, plus SupportBonusPerPlayer for each other teammate next to the
        /// carrier (at most MaxSupportCount). The carrier answers with his ball control.
        /// </summary>
        private double DefenderStrength(PlayerState tackler, GridCoord from, PlayerState carrier)
        {
            double height = Clamp((tackler.HeightCm - carrier.HeightCm) / 30.0, -1.0, 1.0) * Config.MaxHeightTackleBonus;
            double approach;
            switch (ApproachOf(from, carrier))
            {
                case TackleApproach.Front: approach = Config.FrontTackleBonus; break;
                case TackleApproach.Side: approach = Config.SideTackleBonus; break;
                case TackleApproach.Diagonal: approach = Config.DiagonalTackleBonus; break;
                default: approach = Config.BackTacklePenalty; break;
            }

            int support = 0;
            foreach (PlayerState mate in AdjacentPlayers(carrier.Coord, tackler.Team, 1))
            {
                if (mate.Id != tackler.Id)
                {
                    support++;
                }
            }

            return tackler.DefenseSkill + height + approach + (Config.SupportBonusPerPlayer * Math.Min(support, Config.MaxSupportCount));
        }

        /// <summary>
        /// Relative to the carrier facing the goal he attacks: straight ahead of him is Front,
        /// straight behind is Behind, the same column is Side and any corner cell is Diagonal.
        /// </summary>
        private static TackleApproach ApproachOf(GridCoord from, PlayerState carrier)
        {
            int relativeX = from.X - carrier.Coord.X;
            int relativeY = from.Y - carrier.Coord.Y;
            int sign = carrier.Team == Team.TeamA ? 1 : -1;
            if (relativeY == 0)
            {
                return relativeX * sign > 0 ? TackleApproach.Front : TackleApproach.Behind;
            }

            return relativeX == 0 ? TackleApproach.Side : TackleApproach.Diagonal;
        }

        // ---------------------------------------------------------------- shooting

        /// <summary>
        /// One cell per goal lane on the goal column the team attacks, the lanes centred on the
        /// middle row. 18x12 with six lanes gives rows 3 to 8.
        /// </summary>
        public IReadOnlyList<GridCoord> GetGoalTargetCells(Team attackingTeam)
        {
            int lanes = Math.Max(1, Math.Min(Config.GoalWidthCells, Config.Height));
            int first = (Config.Height - lanes) / 2;
            int x = OwnGoalColumn(attackingTeam.Opponent());
            var cells = new List<GridCoord>(lanes);
            for (int lane = 0; lane < lanes; lane++)
            {
                cells.Add(new GridCoord(x, first + lane));
            }

            return cells;
        }

        /// <summary>
        /// Snaps a cell onto the goal mouth the shooter attacks. A weaker shooter cannot place the
        /// ball in the corners: each side loses a lane for every 1 / (lanes / 2) of skill below 1
        /// (a third with six lanes), down to the middle one or two.
        /// </summary>
        public GridCoord GetAimedShotTarget(PlayerState shooter, GridCoord raw)
        {
            if (shooter == null)
            {
                return raw;
            }

            AimableRows(shooter, out int goalX, out int low, out int high);
            return new GridCoord(goalX, Math.Max(low, Math.Min(high, raw.Y)));
        }

        /// <summary>
        /// A forward aiming at an outer lane goes for the top corner; such a shot counts as high
        /// (the crossbar can come into play).
        /// </summary>
        public bool IsUpperCornerForwardShot(PlayerState shooter, GridCoord target)
        {
            if (shooter == null || shooter.Role != PlayerRole.Forward)
            {
                return false;
            }

            IReadOnlyList<GridCoord> cells = GetGoalTargetCells(shooter.Team);
            return target == cells[0] || target == cells[cells.Count - 1];
        }

        public bool TryGetShotForecast(GridCoord target, out ShotForecast forecast)
        {
            return TryGetStrikeForecast(target, false, out forecast);
        }

        /// <summary>
        /// Whether the selected player can shoot at all; the forecast is the best lane's.
        /// </summary>
        public bool TryGetShotForecast(out ShotForecast forecast)
        {
            return TryGetBestStrikeForecast(false, out forecast);
        }

        public bool TryGetLobForecast(GridCoord target, out ShotForecast forecast)
        {
            return TryGetStrikeForecast(target, true, out forecast);
        }

        public bool TryGetLobForecast(out ShotForecast forecast)
        {
            return TryGetBestStrikeForecast(true, out forecast);
        }

        public ShotAttempt TryShoot(GridCoord target)
        {
            return Strike(target, false);
        }

        public ShotAttempt TryLob(GridCoord target)
        {
            return Strike(target, true);
        }

        private bool TryGetStrikeForecast(GridCoord target, bool lob, out ShotForecast forecast)
        {
            forecast = default;
            if (CheckStrike(target, lob, out PlayerState shooter, out PlayerState keeper) != ShotRejection.None)
            {
                return false;
            }

            forecast = StrikeForecast(shooter, keeper, target, lob, out _, out _, out _, out _);
            return true;
        }

        private bool TryGetBestStrikeForecast(bool lob, out ShotForecast forecast)
        {
            forecast = default;
            bool found = false;
            PlayerState shooter = SelectedPlayer;
            if (shooter == null)
            {
                return false;
            }

            foreach (GridCoord cell in GetGoalTargetCells(shooter.Team))
            {
                if (TryGetStrikeForecast(cell, lob, out ShotForecast value) && (!found || value.Goal > forecast.Goal))
                {
                    forecast = value;
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// A shot needs the opponents' half. A lob is judged against the keeper instead: the
        /// shooter needs more than LobMinimumShootSkill, and the keeper must have come at least
        /// LobMinimumKeeperGoalLineDistance off his line, stand at most LobMaximumKeeperDistance
        /// from the shooter and be nearer his goal than the shooter is.
        /// </summary>
        private ShotRejection CheckStrike(GridCoord target, bool lob, out PlayerState shooter, out PlayerState keeper)
        {
            shooter = SelectedPlayer;
            keeper = shooter == null ? null : Goalkeeper(shooter.Team.Opponent());
            if (shooter == null)
            {
                return ShotRejection.NoSelection;
            }

            if (!SelectedHasBall)
            {
                return ShotRejection.SelectedHasNoBall;
            }

            if (ActionPointsRemaining < Config.ShotActionCost)
            {
                return ShotRejection.NotEnoughActionPoints;
            }

            if (!lob && !IsInOpponentHalf(shooter))
            {
                return ShotRejection.OutsideOpponentHalf;
            }

            AimableRows(shooter, out int goalX, out int low, out int high);
            if (target.X != goalX || target.Y < low || target.Y > high)
            {
                return ShotRejection.InvalidGoalTarget;
            }

            if (!lob)
            {
                return ShotRejection.None;
            }

            if (shooter.ShootSkill <= Config.LobMinimumShootSkill)
            {
                return ShotRejection.LobSkillTooLow;
            }

            int keeperOffLine = keeper == null ? 0 : Math.Abs(keeper.Coord.X - goalX);
            if (keeper == null || keeperOffLine < Config.LobMinimumKeeperGoalLineDistance)
            {
                return ShotRejection.KeeperTooCloseToGoalLine;
            }

            if (shooter.Coord.ChebyshevDistanceTo(keeper.Coord) > Config.LobMaximumKeeperDistance)
            {
                return ShotRejection.ShooterTooFarFromKeeper;
            }

            return keeperOffLine < Math.Abs(shooter.Coord.X - goalX) ? ShotRejection.None : ShotRejection.KeeperNotAheadOfShooter;
        }

        private void AimableRows(PlayerState shooter, out int goalX, out int low, out int high)
        {
            IReadOnlyList<GridCoord> cells = GetGoalTargetCells(shooter.Team);
            int lanes = cells.Count;
            int drift = Math.Min((lanes - 1) / 2, (int)((1.0 - Clamp(shooter.ShootSkill, 0.0, 1.0)) * (lanes / 2)));
            goalX = cells[0].X;
            low = cells[0].Y + drift;
            high = cells[lanes - 1].Y - drift;
        }

        /// <summary>
        /// Three layers, as ShotResolver lays them out: accuracy from distance, the goal's aperture,
        /// pressure and skill; blocks by outfield opponents near the line (a lob flies over them);
        /// the keeper's save. A keeper out of his area or not between shooter and goal is beaten;
        /// otherwise his place against the line and the target lane shifts the save. A lob leaves
        /// him only LobKeeperInfluence of his save.
        /// </summary>
        private ShotForecast StrikeForecast(PlayerState shooter, PlayerState keeper, GridCoord target, bool lob,
            out double accuracy, out double block, out double save, out PlayerState mainBlocker)
        {
            double fromX = shooter.Coord.X + 0.5;
            double fromY = shooter.Coord.Y + 0.5;
            double goalLineX = target.X == 0 ? 0.0 : Config.Width;
            double toX = goalLineX;
            double toY = target.Y + 0.5;
            double distance = Math.Sqrt(((toX - fromX) * (toX - fromX)) + ((toY - fromY) * (toY - fromY)));
            double diagonal = Math.Sqrt((Config.Width * Config.Width) + (Config.Height * Config.Height));
            double distanceNorm = diagonal <= 0.0 ? 0.0 : Clamp(distance / diagonal, 0.0, 1.0);

            double halfGoal = Config.GoalWidthCells / 2.0;
            double postA = Math.Atan2((Config.Height / 2.0) - halfGoal - fromY, goalLineX - fromX);
            double postB = Math.Atan2((Config.Height / 2.0) + halfGoal - fromY, goalLineX - fromX);
            double aperture = Math.Abs(postB - postA) * 180.0 / Math.PI;
            if (aperture > 180.0)
            {
                aperture = 360.0 - aperture;
            }

            accuracy = ShotResolver.ComputeAccuracy(Config, distance, aperture, shooter.ShootSkill, PressureOn(shooter));

            block = 0.0;
            mainBlocker = null;
            if (!lob)
            {
                var chances = new List<double>();
                double best = 0.0;
                foreach (PlayerState defender in _players)
                {
                    if (defender.Team == shooter.Team || defender.IsGoalkeeper)
                    {
                        continue;
                    }

                    double px = defender.Coord.X + 0.5;
                    double py = defender.Coord.Y + 0.5;
                    double lateral = ShotResolver.BlockLateralFactor(Config, DistanceToSegment(px, py, fromX, fromY, toX, toY));
                    if (lateral <= 0.0)
                    {
                        continue;
                    }

                    double chance = Config.BlockChancePerDefender * lateral *
                        ShotResolver.BlockApproachFactor(Config, BlockApproachOf(fromX, fromY, toX, toY, px, py));
                    chances.Add(chance);
                    if (chance > best)
                    {
                        best = chance;
                        mainBlocker = defender;
                    }
                }

                double openness = Config.ShotFullApertureDeg <= 0.0 ? 1.0 : aperture / Config.ShotFullApertureDeg;
                block = ShotResolver.ApplyCrowding(Config, ShotResolver.AggregateBlockChance(chances), chances.Count, openness);
            }

            save = 0.0;
            if (keeper != null)
            {
                int keeperOffLine = Math.Abs(keeper.Coord.X - target.X);
                bool beaten = !IsInOwnPenaltyArea(keeper.Team, keeper.Coord) || keeperOffLine >= Math.Abs(shooter.Coord.X - target.X);
                if (lob)
                {
                    save = ShotResolver.ComputeSaveChance(Config, keeper.GoalkeeperSkill, distanceNorm) * Config.LobKeeperInfluence;
                }
                else if (beaten)
                {
                    save = Config.BeatenKeeperSaveChance;
                }
                else
                {
                    save = ShotResolver.ComputeSaveChance(Config, keeper.GoalkeeperSkill, distanceNorm);
                    if (DistanceToSegment(keeper.Coord.X + 0.5, keeper.Coord.Y + 0.5, fromX, fromY, toX, toY) <= 0.5)
                    {
                        save += Config.KeeperDirectShotBonus;
                    }
                    else if (Math.Abs(keeper.Coord.Y - target.Y) <= 1)
                    {
                        save += Config.KeeperNearShotBonus;
                    }
                    else
                    {
                        save -= Config.KeeperFarShotPenalty;
                    }
                }

                if (lob || !beaten)
                {
                    save *= 1.0 - (Config.ShotSkillSaveReduction * Clamp(shooter.ShootSkill, 0.0, 1.0));
                }

                save = Clamp(save, 0.0, 0.97);
            }

            return ShotResolver.Forecast(accuracy, block, save);
        }

        /// <summary>
        /// Rolls the layers in order. A miss by less than ShotWideMissSeverity of the missing share
        /// is a near miss: off the post or crossbar with the woodwork chances (the ball comes back
        /// up to ShotRicochetReachCells into play) or just over; a worse one goes wide. Over or
        /// wide, the defending keeper restarts with the ball. A block is kept by the blocker when
        /// his ball control allows, else it runs loose; a save is caught (KeeperCatchShare) or
        /// parried loose. A goal scores and restarts.
        /// </summary>
        private ShotAttempt Strike(GridCoord target, bool lob)
        {
            ShotRejection rejection = CheckStrike(target, lob, out PlayerState shooter, out PlayerState keeper);
            if (rejection != ShotRejection.None)
            {
                return ShotAttempt.Reject(rejection);
            }

            ShotForecast forecast = StrikeForecast(shooter, keeper, target, lob,
                out double accuracy, out double block, out double save, out PlayerState blocker);
            SpendActionPoints(Config.ShotActionCost);
            Team team = shooter.Team;
            IReadOnlyList<GridCoord> lanes = GetGoalTargetCells(team);
            bool outerTarget = target == lanes[0] || target == lanes[lanes.Count - 1];
            bool highShot = lob || IsUpperCornerForwardShot(shooter, target);

            double accuracyRoll = Rng.NextDouble();
            if (accuracyRoll >= accuracy)
            {
                double severity = (accuracyRoll - accuracy) / (1.0 - accuracy);
                int side = target.Y < Config.Height / 2 ? -1 : 1;
                int offset = 1 + Rng.NextInt(Math.Max(1, Config.ShotRicochetReachCells));
                ShotMissKind kind = ShotMissKind.Wide;
                if (severity < Config.ShotWideMissSeverity)
                {
                    ShotGoalKind woodwork = ShotResolver.ResolveGoalKind(outerTarget, highShot,
                        Config.PostGoalChance, Config.CrossbarGoalChance, Rng.NextDouble());
                    kind = woodwork == ShotGoalKind.Post ? ShotMissKind.Post
                        : woodwork == ShotGoalKind.Crossbar ? ShotMissKind.Crossbar
                        : ShotMissKind.High;
                }

                GridCoord? rebound = null;
                if (kind == ShotMissKind.Post || kind == ShotMissKind.Crossbar)
                {
                    int intoField = target.X == 0 ? 1 : -1;
                    rebound = DropBallAt(new GridCoord(target.X + (intoField * offset), target.Y));
                }
                else
                {
                    GiveBallTo(keeper ?? NearestTo(team.Opponent(), target));
                }

                return new ShotAttempt(ShotOutcome.OffTarget, ShotRejection.None, forecast, rebound, false, team,
                    new ShotMiss(kind, side, offset));
            }

            if (Rng.NextDouble() < block && blocker != null)
            {
                if (Rng.NextDouble() < blocker.BallControl)
                {
                    GiveBallTo(blocker);
                    return new ShotAttempt(ShotOutcome.BlockedDefender, ShotRejection.None, forecast, null, false, team);
                }

                GridCoord blocked = DropBallNear(blocker.Coord);
                return new ShotAttempt(ShotOutcome.BlockedLoose, ShotRejection.None, forecast, blocked, false, team);
            }

            ShotOutcome outcome = ShotResolver.ResolveKeeper(save, Config.KeeperCatchShare, Rng.NextDouble(), Rng.NextDouble());
            if (outcome == ShotOutcome.Caught)
            {
                GiveBallTo(keeper);
                return new ShotAttempt(ShotOutcome.Caught, ShotRejection.None, forecast, null, false, team);
            }

            if (outcome == ShotOutcome.Deflected)
            {
                GridCoord parried = DropBallNear(keeper.Coord);
                return new ShotAttempt(ShotOutcome.Deflected, ShotRejection.None, forecast, parried, false, team);
            }

            ShotGoalKind goalKind = ShotResolver.ResolveGoalKind(outerTarget, highShot,
                Config.PostGoalChance, Config.CrossbarGoalChance, Rng.NextDouble());
            ScoreGoal(team);
            return new ShotAttempt(ShotOutcome.Goal, ShotRejection.None, forecast, null, true, team, default, goalKind);
        }

        /// <summary>
        /// Scores for the team. Reaching WinningScore ends the match with everyone where they
        /// stand and the ball in the net; otherwise players go back to their kick-off cells, the
        /// conceding side's kick-off taker gets the ball and a new round starts with that side.
        /// </summary>
        private void ScoreGoal(Team team)
        {
            int score = team == Team.TeamA ? ++ScoreA : ++ScoreB;
            ClearSelection();
            if (score >= WinningScore)
            {
                Winner = team;
                BallOwnerId = null;
                LooseBallCoord = null;
                return;
            }

            foreach (PlayerState player in _players)
            {
                if (_kickOffCoords.TryGetValue(player.Id, out GridCoord coord))
                {
                    player.Coord = coord;
                }

                player.IsDefenseWeakened = false;
            }

            Team restart = team.Opponent();
            GiveBallTo(NearestTo(restart, new GridCoord(Config.Width / 2, Config.Height / 2)));
            StartRound(restart);
        }

        private static BlockApproach BlockApproachOf(double fromX, double fromY, double toX, double toY, double px, double py)
        {
            double shotX = toX - fromX;
            double shotY = toY - fromY;
            double defX = px - fromX;
            double defY = py - fromY;
            double lengths = Math.Sqrt(((shotX * shotX) + (shotY * shotY)) * ((defX * defX) + (defY * defY)));
            double angle = lengths <= 0.0 ? 0.0 : Math.Acos(Clamp(((shotX * defX) + (shotY * defY)) / lengths, -1.0, 1.0)) * 180.0 / Math.PI;
            if (angle < 22.5)
            {
                return BlockApproach.Front;
            }

            if (angle < 67.5)
            {
                return BlockApproach.Diagonal;
            }

            return angle < 112.5 ? BlockApproach.Side : BlockApproach.Behind;
        }

        private static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
        {
            double dx = bx - ax;
            double dy = by - ay;
            double lengthSquared = (dx * dx) + (dy * dy);
            double t = lengthSquared <= 0.0 ? 0.0 : Clamp((((px - ax) * dx) + ((py - ay) * dy)) / lengthSquared, 0.0, 1.0);
            double cx = ax + (t * dx) - px;
            double cy = ay + (t * dy) - py;
            return Math.Sqrt((cx * cx) + (cy * cy));
        }

        // ---------------------------------------------------------------- live state

        /// <summary>
        /// A fresh, independent copy of everything that changes during play.
        /// </summary>
        public LiveState CaptureLiveState()
        {
            var live = new LiveState
            {
                ActiveTeam = ActiveTeam,
                RoundNumber = RoundNumber,
                SelectedPlayerId = SelectedPlayerId,
                ActionPointsRemaining = ActionPointsRemaining,
                HasMovedThisActivation = _hasMovedThisActivation,
                BallOwnerId = BallOwnerId,
                LooseBallCoord = LooseBallCoord,
                ScoreA = ScoreA,
                ScoreB = ScoreB,
                Winner = Winner,
                RngState = Rng.State,
                UndoMovePlayerId = _undoPlayerId,
                UndoMoveCoord = _undoCoord,
                UndoMoveActionPoints = _undoActionPoints,
                UndoMoveHadMoved = _undoHadMoved,
                UndoMoveBallOwnerId = _undoBallOwnerId,
                UndoMoveLooseBallCoord = _undoLooseBallCoord
            };
            foreach (PlayerState player in _players)
            {
                live.Players.Add((player.Id, player.Coord, player.Id == SelectedPlayerId, player.HasActivated,
                    player.IsGoalkeeper, player.Id == BallOwnerId));
            }

            return live;
        }

        /// <summary>
        /// Copies the live state in; players are matched by id and unknown ids are skipped. The
        /// reaction, tackle and weakened flags are not part of a live state and keep their values.
        /// </summary>
        public void RestoreLiveState(LiveState live)
        {
            ActiveTeam = live.ActiveTeam;
            RoundNumber = live.RoundNumber;
            SelectedPlayerId = live.SelectedPlayerId;
            ActionPointsRemaining = live.ActionPointsRemaining;
            _hasMovedThisActivation = live.HasMovedThisActivation;
            BallOwnerId = live.BallOwnerId;
            LooseBallCoord = live.LooseBallCoord;
            ScoreA = live.ScoreA;
            ScoreB = live.ScoreB;
            Winner = live.Winner;
            Rng.State = live.RngState;
            _undoPlayerId = live.UndoMovePlayerId;
            _undoCoord = live.UndoMoveCoord;
            _undoActionPoints = live.UndoMoveActionPoints;
            _undoHadMoved = live.UndoMoveHadMoved;
            _undoBallOwnerId = live.UndoMoveBallOwnerId;
            _undoLooseBallCoord = live.UndoMoveLooseBallCoord;
            foreach (var entry in live.Players)
            {
                PlayerState player = GetPlayer(entry.Id);
                if (player != null)
                {
                    player.Coord = entry.Coord;
                    player.HasActivated = entry.HasMoved;
                }
            }
        }

        // ---------------------------------------------------------------- helpers

        private int OwnGoalColumn(Team team)
        {
            return team == Team.TeamA ? 0 : Config.Width - 1;
        }

        private bool HasPlayersToActivate(Team team)
        {
            foreach (PlayerState player in _players)
            {
                if (player.Team == team && !player.HasActivated)
                {
                    return true;
                }
            }

            return false;
        }

        private void StartRound(Team starter)
        {
            RoundNumber++;
            foreach (PlayerState player in _players)
            {
                player.HasActivated = false;
                player.HasUsedReaction = false;
                player.HasTackledThisActivation = false;
            }

            ActiveTeam = starter;
        }

        private void ClearSelection()
        {
            SelectedPlayerId = null;
            ActionPointsRemaining = Config.ActionPointsPerActivation;
            _hasMovedThisActivation = false;
            ClearUndo();
        }

        private void ClearUndo()
        {
            _undoPlayerId = null;
            _undoCoord = default;
            _undoActionPoints = 0;
            _undoHadMoved = false;
            _undoBallOwnerId = null;
            _undoLooseBallCoord = null;
        }

        /// <summary>
        /// Any action other than a move makes the move final.
        /// </summary>
        private void SpendActionPoints(int cost)
        {
            ActionPointsRemaining -= cost;
            ClearUndo();
        }

        private void GiveBallTo(PlayerState player)
        {
            BallOwnerId = player?.Id;
            LooseBallCoord = player == null ? new GridCoord(Config.Width / 2, Config.Height / 2) : (GridCoord?)null;
        }

        /// <summary>
        /// The outfield player of the team nearest the cell (the keeper if there is none); ties go
        /// to the earlier player in the list.
        /// </summary>
        private PlayerState NearestTo(Team team, GridCoord cell)
        {
            PlayerState best = null;
            foreach (PlayerState player in _players)
            {
                if (player.Team == team && (best == null || (best.IsGoalkeeper && !player.IsGoalkeeper) ||
                    (best.IsGoalkeeper == player.IsGoalkeeper && PassDistance(player.Coord, cell) < PassDistance(best.Coord, cell))))
                {
                    best = player;
                }
            }

            return best;
        }

        /// <summary>
        /// Leaves the ball loose on the cell, or next to it when the cell is taken or off the board.
        /// </summary>
        private GridCoord DropBallAt(GridCoord cell)
        {
            return Config.IsInside(cell) && !IsOccupied(cell) ? SetLoose(cell) : DropBallNear(cell);
        }

        /// <summary>
        /// Leaves the ball loose on a free cell in the nearest ring around the centre that has one,
        /// picked with a roll.
        /// </summary>
        private GridCoord DropBallNear(GridCoord center)
        {
            int maxRadius = Math.Max(Config.Width, Config.Height);
            for (int radius = 1; radius <= maxRadius; radius++)
            {
                var free = new List<GridCoord>();
                for (int y = center.Y - radius; y <= center.Y + radius; y++)
                {
                    for (int x = center.X - radius; x <= center.X + radius; x++)
                    {
                        var cell = new GridCoord(x, y);
                        if (cell.ChebyshevDistanceTo(center) == radius && Config.IsInside(cell) && !IsOccupied(cell))
                        {
                            free.Add(cell);
                        }
                    }
                }

                if (free.Count > 0)
                {
                    return SetLoose(free[Rng.NextInt(free.Count)]);
                }
            }

            return SetLoose(center);
        }

        private GridCoord SetLoose(GridCoord cell)
        {
            BallOwnerId = null;
            LooseBallCoord = cell;
            return cell;
        }

        private static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Everything that changes during play, as LiveStateCodec writes it. The per-player
        /// HasMoved is the player's HasActivated; Selected and HasBall repeat the header.
        /// </summary>
        public sealed class LiveState
        {
            public Team ActiveTeam { get; set; }
            public int RoundNumber { get; set; }
            public int? SelectedPlayerId { get; set; }
            public int ActionPointsRemaining { get; set; }
            public bool HasMovedThisActivation { get; set; }
            public int? BallOwnerId { get; set; }
            public GridCoord? LooseBallCoord { get; set; }
            public int ScoreA { get; set; }
            public int ScoreB { get; set; }
            public Team? Winner { get; set; }
            public uint RngState { get; set; }
            public int? UndoMovePlayerId { get; set; }
            public GridCoord UndoMoveCoord { get; set; }
            public int UndoMoveActionPoints { get; set; }
            public bool UndoMoveHadMoved { get; set; }
            public int? UndoMoveBallOwnerId { get; set; }
            public GridCoord? UndoMoveLooseBallCoord { get; set; }

            public List<(int Id, GridCoord Coord, bool Selected, bool HasMoved, bool IsGoalkeeper, bool HasBall)> Players { get; set; } =
                new List<(int Id, GridCoord Coord, bool Selected, bool HasMoved, bool IsGoalkeeper, bool HasBall)>();
        }
    }
}
