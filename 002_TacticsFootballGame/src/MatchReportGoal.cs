using System;

namespace TacticsFootball.Game
{
    /// <summary>
    /// One goal of a match report. team is 0 for the host and 1 for the guest; the names are
    /// never null, so JsonUtility writes "" for a goal without an assist; minute is at least 1.
    /// </summary>
    [Serializable]
    public sealed class MatchReportGoal
    {
        public int team;
        public string scorer = string.Empty;
        public string assistant = string.Empty;
        public int minute;
    }
}
