/*
 * Chooses the computer team's actions in a turn-based grid football match: which player to
 * activate, where it moves, whether and to whom it passes, whether it shoots or lobs, and whether
 * it tackles. Most choices score candidates from MatchState queries, sort them with fixed
 * tie-breaks, keep a shortlist of up to four near-best options and let AiChoice.Pick return an
 * index from a seed, a quality value and the difficulty. Move, pass and strike choices all read
 * state.SelectedPlayer, so a player must be selected first, for example with ChoosePlayer.
 * Positions are mostly handled as "advance" from a team's own goal (TeamA's at x 0, the other at
 * Width - 1), so one set of rules serves both sides, while TeamStyle weights shift thresholds and
 * targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    public static class ComputerAi
    {
        /// <summary>
        /// Priority order: the team's own ball carrier if it can still act, then a goalkeeper
        /// recovering a loose ball, then the activatable player nearest the ball. A goalkeeper that
        /// is not chasing a loose ball is returned only when no outfield player can act. Returns
        /// null for a null state, or when nobody on the team can be activated.
        /// </summary>
        public static PlayerState ChoosePlayer(MatchState state, Team team, AiDifficulty difficulty = AiDifficulty.Normal)
        {
            if (state == null)
            {
                return null;
            }

            if (state.BallOwner != null &&
                state.BallOwner.Team == team &&
                state.CanActivate(state.BallOwner))
            {
                return state.BallOwner;
            }

            // Runs before the nearest-player search, so a keeper that can reach a loose ball in or
            // next to its area wins even if an outfielder is closer.
            if (TryChoosePriorityKeeperRecovery(state, team, out var keeper))
            {
                return keeper;
            }

            // Ball reference cell: the carrier, else the loose ball, else the board centre with
            // integer division (Width 15, Height 9 gives (7, 4)).
            GridCoord ballCell = state.BallOwner != null
                ? state.BallOwner.Coord
                : state.LooseBallCoord ?? new GridCoord(state.Config.Width / 2, state.Config.Height / 2);

            List<PlayerState> candidates = new List<PlayerState>();
            PlayerState fallbackKeeper = null;
            foreach (PlayerState player in state.Players)
            {
                if (player.Team != team || !state.CanActivate(player))
                {
                    continue;
                }

                // Keepers that should not leave their area are not candidates; ??= keeps the first
                // such keeper in Players order as the fallback.
                if (player.IsGoalkeeper && !ShouldKeeperChaseLooseBall(state, player))
                {
                    fallbackKeeper ??= player;
                    continue;
                }

                candidates.Add(player);
            }

            if (candidates.Count == 0)
            {
                return fallbackKeeper;
            }

            // Nearest first by Chebyshev distance, ties by ascending Id, so the order does not
            // depend on Players order.
            candidates.Sort((left, right) =>
            {
                int compare = left.Coord.ChebyshevDistanceTo(ballCell)
                    .CompareTo(right.Coord.ChebyshevDistanceTo(ballCell));
                return compare == 0 ? left.Id.CompareTo(right.Id) : compare;
            });

            // The shortlist holds candidates at most one step farther than the nearest, capped at
            // four. Distances 2, 2, 3, 3, 5 give a shortlist of 4; distances 1, 3 give 1.
            int nearest = candidates[0].Coord.ChebyshevDistanceTo(ballCell);
            int shortlist = 0;
            while (shortlist < candidates.Count &&
                shortlist < 4 &&
                candidates[shortlist].Coord.ChebyshevDistanceTo(ballCell) <= nearest + 1)
            {
                // A goalkeeper after the first place ends the shortlist, so a keeper can only be
                // chosen when it is the nearest candidate.
                if (shortlist > 0 && candidates[shortlist].IsGoalkeeper)
                {
                    break;
                }
                shortlist++;
            }

            // The seed inputs include the round, the ball cell and how many players have already
            // activated. The returned index refers to the sorted candidates.
            int chosenIndex = AiChoice.Pick(
                shortlist,
                AiChoice.TeamQuality(state, team, AiDecision.Activation),
                AiChoice.Seed(state.Rng.Seed, AiDecision.Activation, (int)team, state.RoundNumber, ballCell,
                    state.CountActivated()),
                difficulty);
            return candidates[chosenIndex];
        }

        /// <summary>
        /// A keeper chases only a loose ball lying in its own penalty area or within one cell of
        /// it. Null inputs or a carried ball give false.
        /// </summary>
        public static bool ShouldKeeperChaseLooseBall(MatchState state, PlayerState keeper)
        {
            if (state == null || keeper == null || state.LooseBallCoord == null)
            {
                return false;
            }

            GridCoord ball = state.LooseBallCoord.Value;
            return state.IsInOwnPenaltyArea(keeper.Team, ball) ||
                state.IsWithinOneCellOfOwnPenaltyArea(keeper.Team, ball);
        }

        /// <summary>
        /// Returns the selected player's destination among its reachable cells. A reachable,
        /// enterable loose ball is taken at once. Otherwise each enterable cell gets a cost (lower
        /// is better): squared distance to the MoveObjective point, plus a small per-step travel
        /// cost, minus the DefensiveValue bonus.
        /// </summary>
        public static bool TryChooseMove(
            MatchState state,
            TeamStyle style,
            AiDifficulty difficulty,
            out GridCoord target)
        {
            target = default;
            PlayerState player = state?.SelectedPlayer;
            if (player == null)
            {
                return false;
            }

            IReadOnlyDictionary<GridCoord, int> reachable = state.GetReachableCellsForSelected();
            if (reachable.Count == 0)
            {
                return false;
            }

            if (state.LooseBallCoord != null &&
                reachable.ContainsKey(state.LooseBallCoord.Value) &&
                MayEnter(state, player, state.LooseBallCoord.Value))
            {
                target = state.LooseBallCoord.Value;
                return true;
            }

            MoveObjective(state, style, player, out double objectiveX, out double objectiveY);
            // Per-step travel cost: Directness 0 gives 0.08, 1 gives 0.03, -1 gives 0.13, always
            // kept within 0.02..0.16.
            double distancePenalty = Clamp(0.08 - 0.05 * style.Directness, 0.02, 0.16);
            List<KeyValuePair<GridCoord, double>> scored = new List<KeyValuePair<GridCoord, double>>();
            foreach (GridCoord cell in reachable.Keys)
            {
                if (!MayEnter(state, player, cell))
                {
                    continue;
                }

                double deltaX = cell.X - objectiveX;
                double deltaY = cell.Y - objectiveY;
                // The defensive bonus can reach 26, which outweighs a squared distance of about
                // five cells (25), so pressing and lane-blocking cells can beat cells nearer the
                // objective.
                double value = deltaX * deltaX + deltaY * deltaY +
                    distancePenalty * cell.ChebyshevDistanceTo(player.Coord) -
                    DefensiveValue(state, style, player, cell);
                scored.Add(new KeyValuePair<GridCoord, double>(cell, value));
            }

            if (scored.Count == 0)
            {
                return false;
            }

            scored.Sort((left, right) => CompareCells(left, right));
            // The shortlist bound works in distance units: the root of the best cost plus 0.9,
            // squared again. Best cost 4 gives root 2 and limit 2.9² = 8.41. A negative best cost
            // (large bonus) is floored to 0, giving limit 0.81.
            double best = Math.Sqrt(Math.Max(0.0, scored[0].Value));
            double limit = (best + 0.9) * (best + 0.9);
            int shortlist = 0;
            while (shortlist < scored.Count &&
                shortlist < 4 &&
                scored[shortlist].Value <= limit)
            {
                shortlist++;
            }

            // Keepers always take the best-scoring cell; only outfield players get a chance-based
            // pick.
            int chosenIndex = player.IsGoalkeeper
                ? 0
                : AiChoice.Pick(
                    shortlist,
                    AiChoice.Quality(player, AiDecision.Move),
                    AiChoice.Seed(state.Rng.Seed, AiDecision.Move, player.Id, state.RoundNumber, player.Coord, 0),
                    difficulty);
            target = scored[chosenIndex].Key;
            return true;
        }

        /// <summary>
        /// Bonus subtracted from a cell's move cost when the opponents hold the ball. Keepers never
        /// get it, and forwards get it only when their defence is outnumbered. A cell next to the
        /// carrier earns 18 × closing; other cells earn cover for each opposing outfield teammate
        /// of the carrier. The result is always capped at 26.
        /// </summary>
        private static double DefensiveValue(
            MatchState state,
            TeamStyle style,
            PlayerState player,
            GridCoord cell)
        {
            PlayerState carrier = state.BallOwner;
            if (carrier == null || carrier.Team == player.Team || player.IsGoalkeeper)
            {
                return 0.0;
            }

            if (player.Role == PlayerRole.Forward && !IsDefenceOutnumbered(state, player))
            {
                return 0.0;
            }

            // Aggression shifts weight between pressing and lane cover: 0 gives 1.0 for both, 1
            // gives closing 1.4 and lane 0.6, -1 gives the reverse. Both stay within 0.5..1.5.
            double closing = Clamp(1.0 + 0.4 * style.Aggression, 0.5, 1.5);
            double lane = Clamp(1.0 - 0.4 * style.Aggression, 0.5, 1.5);
            // A pressing cell returns at once without any cover added. Aggression 0 gives 18,
            // Aggression 1 gives 25.2.
            if (cell.ChebyshevDistanceTo(carrier.Coord) == 1)
            {
                return Math.Min(26.0, 18.0 * closing);
            }

            double coverage = 0.0;
            foreach (PlayerState mate in state.Players)
            {
                if (mate.Team != carrier.Team || mate.Id == carrier.Id || mate.IsGoalkeeper)
                {
                    continue;
                }

                // If another player of the mover's team, the keeper included, is already next to
                // this opponent, its cover counts only a quarter.
                double marking = HasMarkerOtherThan(state, player, mate) ? 0.25 : 1.0;
                if (cell.ChebyshevDistanceTo(mate.Coord) == 1)
                {
                    // Marking an unmarked opponent gives 6 × lane; blocking its pass lane adds 9 ×
                    // lane. Both can add up on the same cell.
                    coverage += 6.0 * lane * marking;
                }

                if (IsOnPassLane(carrier.Coord, mate.Coord, cell))
                {
                    coverage += 9.0 * lane * marking;
                }
            }

            return Math.Min(26.0, coverage);
        }

        /// <summary>
        /// Counts players at or behind the carrier's advance, measured from the forward's own goal
        /// and leaving out the forward itself. Teammates count when behind or when they are the
        /// keeper; opponents count only as outfield players behind. The carrier is level with
        /// itself, so it always counts as an opponent. True only when opponents strictly outnumber.
        /// </summary>
        private static bool IsDefenceOutnumbered(MatchState state, PlayerState forward)
        {
            PlayerState carrier = state.BallOwner;
            if (carrier == null)
            {
                return false;
            }

            int carrierAdvance = AdvanceFromOwnGoal(state, forward.Team, carrier.Coord);
            int friendlies = 0;
            int opponents = 0;
            foreach (PlayerState player in state.Players)
            {
                if (player.Id == forward.Id)
                {
                    continue;
                }

                bool defending = AdvanceFromOwnGoal(state, forward.Team, player.Coord) <= carrierAdvance;
                if (player.Team == forward.Team)
                {
                    if (player.IsGoalkeeper || defending)
                    {
                        friendlies++;
                    }
                }
                else if (!player.IsGoalkeeper && defending)
                {
                    opponents++;
                }
            }

            return opponents > friendlies;
        }

        /// <summary>
        /// Mean advance of the player's outfield teammates, excluding the player. With no such
        /// teammate it falls back to the player's own advance.
        /// </summary>
        private static double TeamLineAdvance(MatchState state, PlayerState player)
        {
            double sum = 0.0;
            int count = 0;
            foreach (PlayerState mate in state.Players)
            {
                if (mate.Team == player.Team && !mate.IsGoalkeeper && mate.Id != player.Id)
                {
                    sum += AdvanceFromOwnGoal(state, player.Team, mate.Coord);
                    count++;
                }
            }

            return count == 0
                ? AdvanceFromOwnGoal(state, player.Team, player.Coord)
                : sum / count;
        }

        /// <summary>
        /// Resting advance for a loose-ball phase. Keepers sit two columns beyond the area edge,
        /// and midfielders at half the width. Other roles stay four columns ahead of the team line,
        /// clamped between one past the area edge and two thirds of the width minus one: Width 15
        /// gives 4.75..9.0.
        /// </summary>
        private static double LooseHomeAdvance(MatchState state, PlayerState player)
        {
            switch (player.Role)
            {
                case PlayerRole.Goalkeeper: return OwnAreaEdgeAdvance(state.Config) + 2.0;
                case PlayerRole.Midfielder: return state.Config.Width / 2.0;
            }

            double line = TeamLineAdvance(state, player) + 4.0;
            return Clamp(
                line,
                OwnAreaEdgeAdvance(state.Config) + 1.0,
                state.Config.Width * 2.0 / 3.0 - 1.0);
        }

        /// <summary>
        /// Counts outfield players in the player's own half, excluding the player. True when
        /// opponents strictly outnumber teammates there.
        /// </summary>
        private static bool IsOwnHalfOverloaded(MatchState state, PlayerState player)
        {
            int friendlies = 0;
            int opponents = 0;
            foreach (PlayerState other in state.Players)
            {
                if (other.IsGoalkeeper || other.Id == player.Id || !IsInOwnHalf(state, player.Team, other.Coord))
                {
                    continue;
                }

                if (other.Team == player.Team)
                {
                    friendlies++;
                }
                else
                {
                    opponents++;
                }
            }

            return opponents > friendlies;
        }

        /// <summary>
        /// Width / 2 is integer division: with Width 15, TeamA's half is x 0..6 and the other
        /// team's half is x 7..14, so the centre column belongs to the second team.
        /// </summary>
        private static bool IsInOwnHalf(MatchState state, Team team, GridCoord coord)
        {
            return team == Team.TeamA
                ? coord.X < state.Config.Width / 2
                : coord.X >= state.Config.Width / 2;
        }

        /// <summary>
        /// Here "most advanced" means the lowest advance from the player's own goal, so it is the
        /// outfield opponent nearest that goal. The first such opponent in Players order wins ties.
        /// Returns false when there are no outfield opponents.
        /// </summary>
        private static bool TryFindMostAdvancedOpponent(MatchState state, PlayerState player, out GridCoord coord)
        {
            coord = default;
            int best = int.MaxValue;
            foreach (PlayerState opponent in state.Players)
            {
                if (opponent.Team == player.Team || opponent.IsGoalkeeper)
                {
                    continue;
                }

                int advance = AdvanceFromOwnGoal(state, player.Team, opponent.Coord);
                if (advance < best)
                {
                    best = advance;
                    coord = opponent.Coord;
                }
            }

            return best != int.MaxValue;
        }

        /// <summary>
        /// Advance taken as the edge of the own penalty area: Width / 4, but never more than 4.
        /// </summary>
        private static double OwnAreaEdgeAdvance(BoardConfig config)
        {
            return Math.Min(4.0, config.Width / 4.0);
        }

        /// <summary>
        /// Inverse of AdvanceFromOwnGoal for fractional values: advance 3 on a Width 15 board is x
        /// 3 for TeamA and x 11 for the other team.
        /// </summary>
        private static double AdvanceToX(BoardConfig config, Team team, double advance)
        {
            return team == Team.TeamA ? advance : config.Width - 1 - advance;
        }

        private static int AdvanceFromOwnGoal(MatchState state, Team team, GridCoord coord)
        {
            return team == Team.TeamA ? coord.X : state.Config.Width - 1 - coord.X;
        }

        /// <summary>
        /// Keeps an attacking x at least two columns off the opponent goal line: at most Width - 3
        /// for TeamA, at least 2 for the other team.
        /// </summary>
        private static double KeepOffGoalLine(BoardConfig config, Team team, double x)
        {
            double attackLimitX = config.Width - 1 - 2.0;
            return team == Team.TeamA
                ? Math.Min(x, attackLimitX)
                : Math.Max(x, 2.0);
        }

        /// <summary>
        /// A cell blocks a lane when it is within one Chebyshev step of any cell that
        /// GridGeometry.LineCells yields between the two coordinates.
        /// </summary>
        private static bool IsOnPassLane(GridCoord from, GridCoord to, GridCoord cell)
        {
            foreach (GridCoord step in GridGeometry.LineCells(from, to))
            {
                if (cell.ChebyshevDistanceTo(step) <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasMarkerOtherThan(MatchState state, PlayerState player, PlayerState opponent)
        {
            foreach (PlayerState mate in state.Players)
            {
                if (mate.Team == player.Team &&
                    mate.Id != player.Id &&
                    mate.Coord.ChebyshevDistanceTo(opponent.Coord) == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lower cost first, then lower X, then lower Y, so equal costs still sort in one fixed
        /// order.
        /// </summary>
        private static int CompareCells(KeyValuePair<GridCoord, double> left, KeyValuePair<GridCoord, double> right)
        {
            int value = left.Value.CompareTo(right.Value);
            if (value != 0)
            {
                return value;
            }

            int x = left.Key.X.CompareTo(right.Key.X);
            return x == 0 ? left.Key.Y.CompareTo(right.Key.Y) : x;
        }

        /// <summary>
        /// Outfield players may enter any cell. Keepers may enter only their own penalty area, or
        /// the loose-ball cell when it lies within one cell of that area.
        /// </summary>
        private static bool MayEnter(MatchState state, PlayerState player, GridCoord cell)
        {
            if (!player.IsGoalkeeper)
            {
                return true;
            }

            return state.IsInOwnPenaltyArea(player.Team, cell) ||
                state.LooseBallCoord != null &&
                cell == state.LooseBallCoord.Value &&
                state.IsWithinOneCellOfOwnPenaltyArea(player.Team, cell);
        }

        /// <summary>
        /// Computes a fractional target point that TryChooseMove ranks cells against. The carrier
        /// heads for the goal line toward its nearer touchline, and keepers guard goal or chase a
        /// loose ball. For a loose ball, other players move from a home point toward the ball. When
        /// a team holds the ball, roles take supporting or covering spots. The ball-carrier and
        /// keeper branches return before the final clamp.
        /// </summary>
        private static void MoveObjective(MatchState state, TeamStyle style, PlayerState player, out double x, out double y)
        {
            BoardConfig config = state.Config;
            double midY = config.Height / 2.0;
            double attackDirection = player.Team == Team.TeamA ? 1.0 : -1.0;
            double goalX = player.Team == Team.TeamA ? 0 : config.Width - 1;

            if (state.SelectedHasBall)
            {
                x = player.Team == Team.TeamA ? config.Width - 1 : 0;
                // Height 9, midY 4.5, player at row 6: 6.5 ≥ 4.5 so targetY is 8. Style Width 1
                // gives opening 0.55 and y = 4.5 + 3.5 × 0.55 = 6.425.
                double targetY = player.Coord.Y + 0.5 >= midY ? config.Height - 1 : 0;
                double opening = style.Width <= 0.0 ? 0.0 : style.Width * 0.55;
                y = midY + (targetY - midY) * opening;
                return;
            }

            GridCoord carrierCoord = state.BallOwner?.Coord ??
                state.LooseBallCoord ??
                new GridCoord(config.Width / 2, config.Height / 2);
            // +0.5 measures from the cell centre. defenseY sits three rows on the far side of
            // centre from the ball: ball row 6 on Height 9 gives 6.5 ≥ 4.5, so defenseY is 1.5.
            double ballY = carrierCoord.Y + 0.5;
            double defenseY = ballY >= midY ? midY - 3.0 : midY + 3.0;

            if (player.IsGoalkeeper)
            {
                if (ShouldKeeperChaseLooseBall(state, player))
                {
                    x = carrierCoord.X;
                    y = carrierCoord.Y;
                    return;
                }

                // The keeper stands 1.8 cells from the goal centre (goalX, midY) along the line
                // toward the ball. Goal (0, 4.5) and ball (4, 7) give length ≈ 4.72 and a point
                // near (1.53, 5.45).
                double dx = carrierCoord.X - goalX;
                double dy = carrierCoord.Y - midY;
                double length = Math.Sqrt(dx * dx + dy * dy);
                // With the ball exactly at the goal centre there is no direction, so the keeper
                // steps straight out along the attack direction.
                if (length < 0.000001)
                {
                    x = goalX + attackDirection * 1.8;
                    y = midY;
                    return;
                }

                x = goalX + dx / length * 1.8;
                y = midY + dy / length * 1.8;
                return;
            }

            if (state.BallOwner == null)
            {
                // Ball advance as a 0..1 fraction of the pitch from the player's own goal.
                // Midfielders are drawn hardest to a ball at midfield, and other roles more the
                // farther upfield it lies. Width 15, TeamA, ball x 7: advance 0.5, so a forward
                // gets proximity 0.5 and a midfielder 1.0.
                double advance = Clamp01(AdvanceFromOwnGoal(state, player.Team, carrierCoord) / (double)(config.Width - 1));
                double proximity;
                switch (player.Role)
                {
                    case PlayerRole.Goalkeeper:
                        proximity = Clamp(1.0 - advance, 0.15, 1.0);
                        break;
                    case PlayerRole.Midfielder:
                        proximity = Clamp(1.0 - Math.Abs(advance - 0.5), 0.15, 1.0);
                        break;
                    default:
                        proximity = Clamp(advance, 0.0, 1.0);
                        break;
                }
                // A forward whose pull toward the ball is weak, with its own half outnumbered,
                // instead heads for the opponent nearest its own goal.
                if (player.Role == PlayerRole.Forward &&
                    proximity < 0.5 &&
                    IsOwnHalfOverloaded(state, player) &&
                    TryFindMostAdvancedOpponent(state, player, out GridCoord pressureTarget))
                {
                    x = pressureTarget.X;
                    y = pressureTarget.Y;
                    return;
                }
                double home = AdvanceToX(config, player.Team, LooseHomeAdvance(state, player));
                // Linear blend from the home point to the ball: proximity 0 stays home, 1 goes
                // onto the ball cell.
                x = home + (carrierCoord.X - home) * proximity;
                y = midY + (carrierCoord.Y - midY) * proximity;
                return;
            }

            if (state.BallOwner.Team == player.Team)
            {
                switch (player.Role)
                {
                    case PlayerRole.Forward:
                        // The forward runs four columns ahead of the carrier, kept off the goal
                        // line. Its row moves from the carrier's toward defenseY by 35% (style
                        // Width 0) up to 70% (style Width 1).
                        x = carrierCoord.X + attackDirection * 4.0;
                        x = KeepOffGoalLine(config, player.Team, x);
                        y = carrierCoord.Y + (defenseY - carrierCoord.Y) *
                            (0.35 + 0.35 * Math.Max(0.0, style.Width));
                        break;
                    case PlayerRole.Midfielder:
                        x = carrierCoord.X + attackDirection;
                        y = defenseY;
                        break;
                    case PlayerRole.Goalkeeper:
                        x = carrierCoord.X - attackDirection * 4.0;
                        y = midY;
                        break;
                    default:
                        x = goalX + attackDirection * 2.0;
                        y = midY;
                        break;
                }
            }
            else
            {
                switch (player.Role)
                {
                    case PlayerRole.Goalkeeper:
                        double retreat = Clamp(0.35 - style.Aggression * 0.2, 0.1, 0.6);
                        x = carrierCoord.X + (goalX - carrierCoord.X) * retreat;
                        y = carrierCoord.Y + (midY - carrierCoord.Y) * retreat * 0.5;
                        break;
                    case PlayerRole.Midfielder:
                        // Non-negative Aggression sends the midfielder straight at the carrier.
                        // Aggression -1 holds it 35% of the way back toward the own goal centre.
                        double contain = style.Aggression >= 0.0 ? 0.0 : -style.Aggression * 0.35;
                        x = carrierCoord.X + (goalX - carrierCoord.X) * contain;
                        y = carrierCoord.Y + (midY - carrierCoord.Y) * contain;
                        break;
                    case PlayerRole.Forward:
                        bool overloaded = IsDefenceOutnumbered(state, player);
                        // When outnumbered, the forward drops to just 1.5 columns ahead of the
                        // team line and tracks the carrier's row. Otherwise it stays four ahead
                        // and off to the defenseY side.
                        double advance = TeamLineAdvance(state, player) + (overloaded ? 1.5 : 4.0);
                        advance = Clamp(
                            advance,
                            OwnAreaEdgeAdvance(config) + 1.0,
                            state.Config.Width * 2.0 / 3.0 - 1.0);
                        x = AdvanceToX(config, player.Team, advance);
                        y = overloaded
                            ? carrierCoord.Y
                            : midY + (defenseY - midY) * (0.5 + 0.5 * Math.Max(0.0, style.Width));
                        break;
                    default:
                        x = goalX + attackDirection * 2.0;
                        y = midY;
                        break;
                }
            }

            // Keeps the objective on the board for the remaining branches.
            x = Clamp(x, 0.0, config.Width - 1);
            y = Clamp(y, 0.0, config.Height - 1);
        }

        /// <summary>
        /// Picks a pass for the selected player, or returns false to hold the ball. Keepers clear
        /// to the safest target. Others keep only passes whose chance reaches holdBar, rank them by
        /// PassScore, and hold when HoldScore beats the best pass. receiverId stays -1 on every
        /// false return.
        /// </summary>
        public static bool TryChoosePassTarget(
            MatchState state,
            TeamStyle style,
            AiDifficulty difficulty,
            out int receiverId,
            out double chance)
        {
            receiverId = -1;
            chance = 0.0;
            PlayerState passer = state?.SelectedPlayer;
            if (passer == null)
            {
                return false;
            }

            if (passer.IsGoalkeeper)
            {
                return TryChooseClearance(state, out receiverId, out chance);
            }

            // Risk lowers the minimum pass chance: Risk 0 needs 0.42, 1 needs 0.30, -1 needs 0.54,
            // always within 0.20..0.60.
            double holdBar = Clamp(0.42 - 0.12 * style.Risk, 0.20, 0.60);
            List<PassOption> usable = new List<PassOption>();
            foreach (PlayerState receiver in state.GetLegalPassTargets())
            {
                if (!state.TryGetPassChance(receiver.Id, out double passChance) || passChance < holdBar)
                {
                    continue;
                }

                usable.Add(new PassOption(receiver.Id, passChance, PassScore(state, style, passer, receiver, passChance)));
            }

            if (usable.Count == 0)
            {
                return false;
            }

            // Highest score first, equal scores by ascending receiver Id.
            usable.Sort((left, right) =>
            {
                int value = right.Score.CompareTo(left.Score);
                return value == 0 ? left.ReceiverId.CompareTo(right.ReceiverId) : value;
            });
            if (HoldScore(state, style, passer) > usable[0].Score)
            {
                return false;
            }

            // Passes within 0.08 of the best score join the shortlist, at most four.
            int shortlist = 0;
            while (shortlist < usable.Count &&
                shortlist < 4 &&
                usable[shortlist].Score >= usable[0].Score - 0.08)
            {
                shortlist++;
            }

            PassOption chosen = usable[AiChoice.Pick(
                shortlist,
                AiChoice.Quality(passer, AiDecision.Pass),
                AiChoice.Seed(state.Rng.Seed, AiDecision.Pass, passer.Id, state.RoundNumber, passer.Coord, 0),
                difficulty)];
            receiverId = chosen.ReceiverId;
            chance = chosen.Chance;
            return true;
        }

        /// <summary>
        /// Goalkeeper clearance: no minimum chance and no scoring. It takes the receiver with the
        /// highest pass chance; chances within 1e-9 count as equal and go to the more forward
        /// receiver. chance doubles as the running best while the loop runs.
        /// </summary>
        private static bool TryChooseClearance(MatchState state, out int receiverId, out double chance)
        {
            receiverId = -1;
            chance = 0.0;
            PlayerState passer = state.SelectedPlayer;
            PlayerState best = null;
            foreach (PlayerState receiver in state.GetLegalPassTargets())
            {
                if (!state.TryGetPassChance(receiver.Id, out double value))
                {
                    continue;
                }

                bool stronger = best == null || value > chance + 0.000000001;
                bool tiedAndMoreForward = best != null &&
                    Math.Abs(value - chance) <= 0.000000001 &&
                    IsMoreForward(passer.Team, receiver, best);
                if (!stronger && !tiedAndMoreForward)
                {
                    continue;
                }

                best = receiver;
                receiverId = receiver.Id;
                chance = value;
            }

            return receiverId >= 0;
        }

        /// <summary>
        /// Value of keeping the ball, compared with the best PassScore. Each pressing opponent
        /// takes 0.25 off ball control, and any pressure removes the 0.15 freedom bonus.
        /// BallControl 0.8 unpressured gives 0.36 + 0.2 + 0.15 = 0.71; under pressure 2 it gives
        /// 0.135 + 0.2 = 0.335, before the ±0.12 Directness term.
        /// </summary>
        private static double HoldScore(MatchState state, TeamStyle style, PlayerState passer)
        {
            int pressure = state.PressureOn(passer);
            double control = Clamp(passer.BallControl - 0.25 * pressure, 0.0, 1.0);
            double freedom = pressure == 0 ? 1.0 : 0.0;
            return 0.45 * control + 0.2 + 0.15 * freedom + 0.12 * Clamp(-style.Directness, -1.0, 1.0);
        }

        /// <summary>
        /// Weighted pass value: chance 0.45, forward progress 0.4, an unpressured receiver 0.15.
        /// Directness rewards forward balls and Width rewards wide receivers, together shifting the
        /// score by at most ±0.12.
        /// </summary>
        private static double PassScore(
            MatchState state,
            TeamStyle style,
            PlayerState passer,
            PlayerState receiver,
            double chance)
        {
            double forward = ForwardProgress(state, passer.Team, passer.Coord, receiver.Coord);
            double freedom = state.IsUnderPressureAt(receiver.Team, receiver.Coord) ? 0.0 : 1.0;
            double value = 0.45 * chance + 0.4 * forward + 0.15 * freedom;
            double tendency = style.Directness * (forward * 2.0 - 1.0) +
                style.Width * (Wingness(state, receiver.Coord) * 2.0 - 1.0);
            return value + 0.12 * Clamp(tendency, -1.0, 1.0);
        }

        // AI control is one decision, not shoot-or-lob: it looks at both options' forecasts
        // together. Threat is measured at the aimed target cell.
        public static bool TryChooseStrike(
            MatchState state,
            TeamStyle style,
            AiDifficulty difficulty,
            out GridCoord target,
            out bool lob)
        {
            target = default;
            lob = false;
            PlayerState forward = state?.SelectedPlayer;
            if (forward == null || forward.IsGoalkeeper)
            {
                return false;
            }

            // Each forecast comes from its own shortlist pick; the lob flag keeps their seeds
            // apart.
            bool hasShot = TryChooseShot(state, style, difficulty, out GridCoord shotTarget, out ShotForecast shotForecast);
            bool hasLob = TryChooseLob(state, difficulty, out GridCoord lobTarget, out ShotForecast lobForecast);
            if (!hasShot && !hasLob)
            {
                return false;
            }

            if (!hasLob)
            {
                target = shotTarget;
                return true;
            }

            if (!hasShot)
            {
                target = lobTarget;
                lob = true;
                return true;
            }

            // A lob must beat the shot's goal chance by a premium: Directness 0 needs 0.06 more, 1
            // needs 0.02, -1 needs 0.10.
            double lobPremium = 0.06 - 0.04 * style.Directness;
            if (lobForecast.Goal > shotForecast.Goal + lobPremium)
            {
                target = lobTarget;
                lob = true;
            }
            else
            {
                target = shotTarget;
            }

            return true;
        }

        public static bool TryChooseShot(
            MatchState state,
            TeamStyle style,
            AiDifficulty difficulty,
            out GridCoord target,
            out ShotForecast forecast)
        {
            target = default;
            forecast = default;
            PlayerState shooter = state?.SelectedPlayer;
            // Shots are only considered from the opponent half.
            if (shooter == null || !state.IsInOpponentHalf(shooter))
            {
                return false;
            }

            // Shot range in columns from the goal line: Width 15 with Risk 0.5 gives 5 + 1 = 6.
            // Math.Round rounds halves to even, so Risk 0.25 adds 0.
            int range = state.Config.Width / 3 + (int)Math.Round(style.Risk * 2.0);
            if (DistanceToGoalLine(state, shooter.Team, shooter.Coord) > range)
            {
                return false;
            }

            // Lobs get no half or range check, unlike shots.
            return TryChooseBestGoalCell(state, shooter, lob: false, difficulty, out target, out forecast);
        }

        public static bool TryChooseLob(
            MatchState state,
            AiDifficulty difficulty,
            out GridCoord target,
            out ShotForecast forecast)
        {
            target = default;
            forecast = default;
            PlayerState shooter = state?.SelectedPlayer;
            if (shooter == null)
            {
                return false;
            }

            return TryChooseBestGoalCell(state, shooter, lob: true, difficulty, out target, out forecast);
        }

        /// <summary>
        /// Forecasts every goal target cell after aim deviation and picks among those with the best
        /// goal chance. The returned target is the landed cell, so two candidates landing on one
        /// cell appear twice in the list. Returns false when no cell has a forecast.
        /// </summary>
        private static bool TryChooseBestGoalCell(
            MatchState state,
            PlayerState shooter,
            bool lob,
            AiDifficulty difficulty,
            out GridCoord target,
            out ShotForecast forecast)
        {
            target = default;
            forecast = default;
            List<KeyValuePair<GridCoord, ShotForecast>> scored = new List<KeyValuePair<GridCoord, ShotForecast>>();
            foreach (GridCoord candidate in state.GetGoalTargetCells(shooter.Team))
            {
                // Score what will actually be resolved: the aimed target after the accuracy
                // deviation, not the pristine cell.
                GridCoord landed = state.GetAimedShotTarget(shooter, candidate);
                if (lob ? state.TryGetLobForecast(landed, out ShotForecast value)
                        : state.TryGetShotForecast(landed, out value))
                {
                    scored.Add(new KeyValuePair<GridCoord, ShotForecast>(landed, value));
                }
            }

            if (scored.Count == 0)
            {
                return false;
            }

            // Highest goal chance first, ties by lower X then lower Y.
            scored.Sort((left, right) =>
            {
                int value = right.Value.Goal.CompareTo(left.Value.Goal);
                if (value != 0)
                {
                    return value;
                }

                int x = left.Key.X.CompareTo(right.Key.X);
                return x == 0 ? left.Key.Y.CompareTo(right.Key.Y) : x;
            });

            // Cells within 0.06 of the best goal chance are shortlisted, at most four.
            int shortlist = 0;
            while (shortlist < scored.Count &&
                shortlist < 4 &&
                scored[shortlist].Value.Goal >= scored[0].Value.Goal - 0.06)
            {
                shortlist++;
            }

            KeyValuePair<GridCoord, ShotForecast> chosen = scored[AiChoice.Pick(
                shortlist,
                AiChoice.Quality(shooter, AiDecision.Shot),
                AiChoice.Seed(state.Rng.Seed, AiDecision.Shot, shooter.Id, state.RoundNumber, shooter.Coord, lob ? 1 : 0),
                difficulty)];
            target = chosen.Key;
            forecast = chosen.Value;
            return true;
        }

        /// <summary>
        /// Only false when tackling is possible, Aggression is below -0.25, the tackler is outside
        /// its own area, and a forecast exists with CleanWin + BallLoose under 0.35. Every other
        /// case with a legal tackle attempts it.
        /// </summary>
        public static bool ShouldAttemptTackle(MatchState state, TeamStyle style)
        {
            if (state == null || !state.CanTackle())
            {
                return false;
            }

            if (style.Aggression >= -0.25)
            {
                return true;
            }

            PlayerState tackler = state.SelectedPlayer;
            if (tackler == null || state.IsInOwnPenaltyArea(tackler.Team, tackler.Coord))
            {
                return true;
            }

            if (!state.TryGetTackleForecast(out TackleForecast forecast, out _))
            {
                return true;
            }

            return forecast.CleanWin + forecast.BallLoose >= 0.35;
        }

        /// <summary>
        /// TeamA attacks toward higher x, so a larger x is more forward for it and a smaller x for
        /// the other team.
        /// </summary>
        private static bool IsMoreForward(Team team, PlayerState candidate, PlayerState current)
        {
            return team == Team.TeamA
                ? candidate.Coord.X > current.Coord.X
                : candidate.Coord.X < current.Coord.X;
        }

        /// <summary>
        /// Columns left to the opponent goal line: TeamA measures to Width - 1, the other team to
        /// 0.
        /// </summary>
        private static int DistanceToGoalLine(MatchState state, Team team, GridCoord coord)
        {
            return team == Team.TeamA ? state.Config.Width - 1 - coord.X : coord.X;
        }

        /// <summary>
        /// 0.5 for a square pass, shifted by the signed column gain as a fraction of Width and
        /// clamped to 0..1. Width 15, TeamA, x 3 to x 9: 0.5 + 6/15 = 0.9.
        /// </summary>
        private static double ForwardProgress(MatchState state, Team team, GridCoord from, GridCoord to)
        {
            int signed = team == Team.TeamA ? to.X - from.X : from.X - to.X;
            return Clamp01(0.5 + signed / (double)state.Config.Width);
        }

        /// <summary>
        /// 0 at the centre row, rising toward 1 at the touchlines. Height 9: row 4 gives 0 and row
        /// 0 gives |0.5 - 4.5| / 4.5 ≈ 0.89.
        /// </summary>
        private static double Wingness(MatchState state, GridCoord coord)
        {
            double center = state.Config.Height / 2.0;
            if (center <= 0.0)
            {
                return 0.0;
            }

            return Clamp01(Math.Abs(coord.Y + 0.5 - center) / center);
        }

        /// <summary>
        /// Only for a loose ball. Outside the own area, an opponent on or next to the ball cancels
        /// the recovery. The first keeper in Players order that can activate, may chase, and can
        /// reach the ball via MovementCalculator is chosen.
        /// </summary>
        private static bool TryChoosePriorityKeeperRecovery(
            MatchState state,
            Team team,
            out PlayerState chosenKeeper)
        {
            chosenKeeper = null;
            if (state.LooseBallCoord == null)
            {
                return false;
            }

            GridCoord ball = state.LooseBallCoord.Value;
            if (!state.IsInOwnPenaltyArea(team, ball) && HasOpponentNextTo(state, team, ball))
            {
                return false;
            }

            foreach (PlayerState player in state.Players)
            {
                if (player.Team != team || !player.IsGoalkeeper ||
                    !state.CanActivate(player) ||
                    !ShouldKeeperChaseLooseBall(state, player) ||
                    !MovementCalculator.CanReach(state, player, ball))
                {
                    continue;
                }

                chosenKeeper = player;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Distance ≤ 1 includes an opponent standing on the ball cell itself.
        /// </summary>
        private static bool HasOpponentNextTo(MatchState state, Team team, GridCoord ball)
        {
            foreach (PlayerState player in state.Players)
            {
                if (player.Team != team && player.Coord.ChebyshevDistanceTo(ball) <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        private static double Clamp01(double value) => Clamp(value, 0.0, 1.0);

        /// <summary>
        /// min is tested first, so a value below min returns min before max is looked at.
        /// </summary>
        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        /// <summary>
        /// One usable pass: receiver, its pass chance (reported to the caller), and the PassScore
        /// used for ranking.
        /// </summary>
        private readonly struct PassOption
        {
            public readonly int ReceiverId;
            public readonly double Chance;
            public readonly double Score;

            public PassOption(int receiverId, double chance, double score)
            {
                ReceiverId = receiverId;
                Chance = chance;
                Score = score;
            }
        }
    }
}
