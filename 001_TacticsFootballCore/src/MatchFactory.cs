/*
 * Builds a match with eight players: a keeper and three outfield players per team in mirrored
 * columns, the ball with Team A's forward, and heights drawn from a seeded generator. The resolved
 * seed is passed into the MatchState.
 */
using System;
using System.Collections.Generic;

namespace TacticsFootball.Core
{
    public static class MatchFactory
    {
        public static MatchState CreateDefaultMatch(BoardConfig config = null, int? seed = null, int winningScore = 3)
        {
            config = config ?? new BoardConfig(18, 12, 10, 14, 40, 2, 1, 1, 12.0);
            // The tick count differs between calls, so only an explicit seed reproduces the
            // heights.
            int resolvedSeed = seed ?? Environment.TickCount;
            var rng = new Random(resolvedSeed ^ 0x5F3759DF);
            int teamAKeeperX = 1;
            // Each keeper stands one column in from its edge: columns 1 and 16 on an 18-wide
            // board.
            int teamBKeeperX = config.Width - 2;
            // At width 18, Team A's outfield starts in column 4 and Team B's in column 13.
            int teamAOutfieldX = Math.Max(2, config.Width / 4);
            int teamBOutfieldX = config.Width - 1 - teamAOutfieldX;
            // At height 12, the rows are upperY = 3, middleY = 6 and lowerY = 8.
            int upperY = Math.Max(1, config.Height / 4);
            int middleY = config.Height / 2;
            int lowerY = Math.Min(config.Height - 2, config.Height - 1 - upperY);
            // Heights are drawn from rng in list order, so reordering or inserting players changes
            // every later height for the same seed.
            var players = new List<PlayerState>
            {
                Goalkeeper(0, Team.TeamA, teamAKeeperX, middleY, rng),
                Outfield(1, Team.TeamA, teamAOutfieldX, lowerY, PlayerRole.Defender, rng),
                Outfield(2, Team.TeamA, teamAOutfieldX, upperY, PlayerRole.Midfielder, rng),
                Outfield(3, Team.TeamA, teamAOutfieldX, middleY, PlayerRole.Forward, rng),
                Goalkeeper(4, Team.TeamB, teamBKeeperX, middleY, rng),
                Outfield(5, Team.TeamB, teamBOutfieldX, upperY, PlayerRole.Defender, rng),
                Outfield(6, Team.TeamB, teamBOutfieldX, lowerY, PlayerRole.Midfielder, rng),
                Outfield(7, Team.TeamB, teamBOutfieldX, middleY, PlayerRole.Forward, rng)
            };
            // Id 3 is Team A's forward, so Team A starts every match with the ball.
            return new MatchState(config, players, ballHolderId: 3, seed: resolvedSeed, winningScore: winningScore);
        }

        private static PlayerState Goalkeeper(int id, Team team, int x, int y, Random rng)
        {
            // Random.Next excludes its upper bound, so keepers get 190 to 200 cm.
            return new PlayerState(
                id, team, new GridCoord(x, y), isGoalkeeper: true,
                defenseSkill: 0.50, passSkill: 0.50, ballControl: 0.50,
                shootSkill: 0.70, role: PlayerRole.Midfielder,
                heightCm: rng.Next(190, 201));
        }

        private static PlayerState Outfield(int id, Team team, int x, int y, PlayerRole role, Random rng)
        {
            // Defenders draw from 180 to 200 cm and every other role from 170 to 190, both
            // inclusive because Next receives max + 1.
            int min = role == PlayerRole.Defender ? 180 : 170;
            int max = role == PlayerRole.Defender ? 200 : 190;
            return new PlayerState(id, team, new GridCoord(x, y), isGoalkeeper: false,
                defenseSkill: 0.50, passSkill: 0.50, ballControl: 0.50, shootSkill: 0.50,
                role: role, heightCm: rng.Next(min, max + 1));
        }
    }
}
