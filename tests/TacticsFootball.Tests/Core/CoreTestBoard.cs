using TacticsFootball.Core;

namespace TacticsFootball.Tests.Core
{
    /// <summary>
    /// Small hand-placed boards on the default 18x12 config, driven the way the game drives them.
    /// </summary>
    internal static class CoreTestBoard
    {
        public static PlayerState Player(int id, Team team, int x, int y, bool keeper = false, double shootSkill = 0.5)
        {
            return new PlayerState(id, team, new GridCoord(x, y), keeper, shootSkill: shootSkill);
        }

        public static MatchState Match(int seed, int? ballHolderId, params PlayerState[] players)
        {
            return MatchWithTarget(seed, ballHolderId, 3, players);
        }

        public static MatchState MatchWithTarget(int seed, int? ballHolderId, int winningScore, params PlayerState[] players)
        {
            return new MatchState(new BoardConfig(), players, ballHolderId, seed, winningScore);
        }

        public static CommandResult Apply(MatchState state, MatchCommand command)
        {
            return MatchCommandProcessor.Apply(state, command);
        }

        /// <summary>
        /// Selects the player and ends his activation at once, handing the turn on.
        /// </summary>
        public static void Skip(MatchState state, Team team, int playerId)
        {
            Apply(state, MatchCommand.Select(team, playerId));
            Apply(state, MatchCommand.EndActivation(team));
        }
    }
}
