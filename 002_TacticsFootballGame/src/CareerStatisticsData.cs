using System;
using System.Collections.Generic;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Running totals of every finished local match against the computer, seen from the player's
    /// side. Public fields, because JsonUtility stores fields only. Draws are not counted apart:
    /// they are the matches that are neither wins nor losses.
    /// </summary>
    [Serializable]
    public sealed class CareerStatisticsData
    {
        public int MatchesPlayed;
        public int Wins;
        public int Losses;
        public int GoalsFor;
        public int GoalsAgainst;
        public int ShotsOnTarget;
        public int CompletedPasses;
        public int TacklesWon;
        /// <summary>
        /// The widest winning margin so far; 0:0 means no win yet. A later win by the same margin
        /// does not replace it.
        /// </summary>
        public int BiggestWinFor;
        public int BiggestWinAgainst;
        public NationalTeam BiggestWinOpponent;
        /// <summary>One entry per nation the player has played with, in the order first used.</summary>
        public List<TeamRecord> Teams = new List<TeamRecord>();

        /// <summary>The record with the given nation, created on first use.</summary>
        public TeamRecord For(NationalTeam team)
        {
            foreach (TeamRecord record in Teams)
            {
                if (record.Team == team) return record;
            }
            var created = new TeamRecord { Team = team };
            Teams.Add(created);
            return created;
        }

        /// <summary>Matches and wins with one nation.</summary>
        [Serializable]
        public sealed class TeamRecord
        {
            public NationalTeam Team;
            public int Played;
            public int Won;
        }
    }
}
