/*
 * Finds every cell a player can move to, with its step cost, using Dijkstra search on a
 * four-neighbour grid and a small binary min-heap. A step is refused when it leaves the board or
 * enters an occupied cell. It is also refused when it would push the total cost over the budget,
 * or, for a goalkeeper, when it crosses out of the team's half. CanReach runs the whole search
 * again on every call.
 */
using System.Collections.Generic;

namespace TacticsFootball.Core
{
    public static class MovementCalculator
    {
        private static readonly (int x, int y)[] Directions =
        {
            (0, 1), (0, -1), (1, 0), (-1, 0)
        };

        public static Dictionary<GridCoord, int> GetReachableCells(MatchState state, PlayerState player)
        {
            BoardConfig config = state.Config;
            // A goalkeeper loses one step's cost from the budget, with a floor of 0. For example,
            // with MoveBudget 6 and StraightStepCost 2, a keeper gets 4 (two steps) and an
            // outfield player gets three steps.
            int budget = player.IsGoalkeeper
                ? System.Math.Max(0, config.MoveBudget - config.StraightStepCost)
                : config.MoveBudget;
            Dictionary<GridCoord, int> costs = new Dictionary<GridCoord, int>
            {
                [player.Coord] = 0
            };
            SimplePriorityQueue queue = new SimplePriorityQueue();
            queue.Enqueue(player.Coord, 0);

            while (queue.TryDequeue(out GridCoord current, out int currentCost))
            {
                // A cell can sit in the heap more than once after its cost improves. The older,
                // dearer entries are skipped here.
                if (currentCost > costs[current])
                {
                    continue;
                }

                foreach ((int dx, int dy) in Directions)
                {
                    GridCoord next = new GridCoord(current.X + dx, current.Y + dy);
                    if (!config.IsInside(next))
                    {
                        continue;
                    }
                    if (player.IsGoalkeeper)
                    {
                        // With a Width of 10, TeamA keeps x 0–4 and any other team keeps x 5–9.
                        // With a Width of 11, the second range becomes 5–10.
                        bool ownSide = player.Team == Team.TeamA
                            ? next.X < config.Width / 2
                            : next.X >= config.Width / 2;
                        if (!ownSide)
                        {
                            continue;
                        }
                    }
                    // An occupied cell is neither a destination nor a path through, so players
                    // block routes around them.
                    if (state.IsOccupied(next))
                    {
                        continue;
                    }

                    int nextCost = currentCost + config.StraightStepCost;
                    if (nextCost > budget)
                    {
                        continue;
                    }
                    // A cell is only queued again when this route is cheaper than the best one
                    // known so far.
                    if (!costs.TryGetValue(next, out int known) || nextCost < known)
                    {
                        costs[next] = nextCost;
                        queue.Enqueue(next, nextCost);
                    }
                }
            }

            // The starting cell is removed, so the result holds only real destinations.
            costs.Remove(player.Coord);
            return costs;
        }

        public static bool CanReach(MatchState state, PlayerState player, GridCoord target)
        {
            return GetReachableCells(state, player).ContainsKey(target);
        }

        /// <summary>
        /// A binary min-heap stored in a list: the parent of i is (i-1)/2 and its children are 2i+1
        /// and 2i+2. Equal priorities come out in no fixed order.
        /// </summary>
        private sealed class SimplePriorityQueue
        {
            private readonly List<(GridCoord coord, int priority)> _heap = new List<(GridCoord, int)>();

            /// <summary>
            /// Appends the entry and swaps it upward while it is smaller than its parent.
            /// </summary>
            public void Enqueue(GridCoord coord, int priority)
            {
                _heap.Add((coord, priority));
                int index = _heap.Count - 1;
                while (index > 0)
                {
                    int parent = (index - 1) / 2;
                    if (_heap[parent].priority <= _heap[index].priority)
                    {
                        break;
                    }
                    (_heap[parent], _heap[index]) = (_heap[index], _heap[parent]);
                    index = parent;
                }
            }

            /// <summary>
            /// Takes the root, moves the last entry into its place and swaps it down toward the
            /// smaller child until neither child is smaller.
            /// </summary>
            public bool TryDequeue(out GridCoord coord, out int priority)
            {
                if (_heap.Count == 0)
                {
                    coord = default;
                    priority = 0;
                    return false;
                }

                (coord, priority) = _heap[0];
                int last = _heap.Count - 1;
                _heap[0] = _heap[last];
                _heap.RemoveAt(last);

                int index = 0;
                int count = _heap.Count;
                while (true)
                {
                    int left = 2 * index + 1;
                    int right = 2 * index + 2;
                    int smallest = index;
                    if (left < count && _heap[left].priority < _heap[smallest].priority)
                    {
                        smallest = left;
                    }
                    if (right < count && _heap[right].priority < _heap[smallest].priority)
                    {
                        smallest = right;
                    }
                    if (smallest == index)
                    {
                        break;
                    }
                    (_heap[smallest], _heap[index]) = (_heap[index], _heap[smallest]);
                    index = smallest;
                }
                return true;
            }
        }
    }
}
