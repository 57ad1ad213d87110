/*
 * Collects per-team match statistics and a log of goals from events the game loop reports. Tick
 * adds elapsed time and possession, while RecordPass, RecordTackle and RecordShot increment
 * counters and offer values to the BallRecord bests. A completed pass leaves an assist candidate
 * that a later goal can credit. Tick clears that candidate once the ball is loose or with anyone
 * but the receiver, so Tick has to run between events for this to hold. DurationSeconds stamps
 * each goal and feeds the fastest-goal record.
 */
using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Holds one best value and the player who set it; the default (0, null) counts as empty.
    /// </summary>
    public struct BallRecord
    {
        public float Value;
        public string Player;
        public bool HasValue => Value > 0f && !string.IsNullOrEmpty(Player);

        /// <summary>
        /// Keeps the highest positive value, and a tie keeps the earlier holder. A zero value is
        /// ignored, so callers that leave the distance or speed at its default 0 never set a
        /// record.
        /// </summary>
        public void Offer(float value, string player)
        {
            if (value <= 0f || string.IsNullOrEmpty(player) || value <= Value) return;
            Value = value;
            Player = player;
        }

        /// <summary>
        /// Keeps the lowest positive value. Any valid offer replaces an empty record, but a value
        /// of 0 (for example a goal scored before any Tick) is never stored.
        /// </summary>
        public void OfferLowest(float value, string player)
        {
            if (value <= 0f || string.IsNullOrEmpty(player)) return;
            if (HasValue && value >= Value) return;
            Value = value;
            Player = player;
        }
    }

    public sealed class TeamMatchStatistics
    {
        public int ShotsOnTarget, ShotsOffTarget;
        public int ShortPasses, LongPasses, CompletedPasses, FailedPasses;
        public int TacklesAttempted, TacklesWon, Interceptions;
        public float PossessionSeconds;
        public BallRecord LongestShot, StrongestShot, LongestPass, LongestGoal, StrongestGoal, FastestGoal;
    }

    public readonly struct GoalRecord
    {
        public readonly Team Team;
        public readonly string Scorer, Assistant;
        public readonly float TimeSeconds;
        public GoalRecord(Team team, string scorer, string assistant, float timeSeconds)
        { Team = team; Scorer = scorer; Assistant = assistant; TimeSeconds = timeSeconds; }
    }

    public sealed class MatchStatistics : IMatchStatistics
    {
        private readonly TeamMatchStatistics _teamA = new TeamMatchStatistics();
        private readonly TeamMatchStatistics _teamB = new TeamMatchStatistics();
        private readonly List<GoalRecord> _goals = new List<GoalRecord>();
        /// <summary>
        /// A snapshot of the last completed pass; null means no goal can currently be credited as
        /// assisted.
        /// </summary>
        private AssistCandidate? _assistCandidate;

        public TeamMatchStatistics TeamA => _teamA;
        public TeamMatchStatistics TeamB => _teamB;
        public IReadOnlyList<GoalRecord> Goals => _goals;
        public float DurationSeconds { get; private set; }
        public int GoalCount => _goals.Count;
        public GoalDetails LastGoal
        {
            get
            {
                if (_goals.Count == 0) return default;
                GoalRecord goal = _goals[_goals.Count - 1];
                // Converts seconds to a match minute of at least 1: 20 s rounds to 0 and is
                // clamped to 1, and 100 s rounds from 1.67 to 2.
                int minute = Mathf.Max(1, Mathf.RoundToInt(goal.TimeSeconds / 60f));
                return new GoalDetails(goal.Team, goal.Scorer, goal.Assistant, minute);
            }
        }

        public void Tick(float seconds, PlayerState ballOwner, bool matchOver)
        {
            // Once the match is over, neither the clock nor possession advances.
            if (matchOver || seconds <= 0f) return;
            DurationSeconds += seconds;
            if (!(ballOwner is null)) For(ballOwner.Team).PossessionSeconds += seconds;
            // The candidate survives only while the receiver still holds the ball for the same
            // team; a loose ball or any other owner voids the assist.
            if (_assistCandidate.HasValue && (ballOwner is null || ballOwner.Team != _assistCandidate.Value.Team ||
                                              ballOwner.Id != _assistCandidate.Value.ReceiverId))
            {
                _assistCandidate = null;
            }
        }

        public void RecordPass(PlayerState passer, PlayerState receiver, double distance, PassAttempt attempt, double distanceMeters = 0)
        {
            // A rejected pass changes nothing, and the current assist candidate is kept.
            if (attempt.Outcome == PassOutcome.Rejected) return;
            TeamMatchStatistics teamStats = For(passer.Team);
            // The long/short split uses `distance`, while the record uses `distanceMeters`, which
            // defaults to 0 and then records nothing.
            if (distance > 4.0) teamStats.LongPasses++; else teamStats.ShortPasses++;
            if (attempt.Outcome == PassOutcome.Completed)
            {
                teamStats.CompletedPasses++;
                teamStats.LongestPass.Offer((float)distanceMeters, DisplayName(passer));
                _assistCandidate = new AssistCandidate(passer, receiver);
            }
            else
            {
                teamStats.FailedPasses++;
                // An interception counts for the opposing team, derived by flipping the passer's
                // team.
                if (attempt.Outcome == PassOutcome.Intercepted)
                    For(passer.Team == Team.TeamA ? Team.TeamB : Team.TeamA).Interceptions++;
                _assistCandidate = null;
            }
        }

        public void RecordTackle(PlayerState tackler, TackleAttempt attempt)
        {
            // A BallLoose outcome counts as a won tackle, the same as a clean win.
            if (tackler is null || attempt.Outcome == TackleOutcome.Rejected) return;
            TeamMatchStatistics teamStats = For(tackler.Team);
            teamStats.TacklesAttempted++;
            if (attempt.Outcome == TackleOutcome.CleanWin || attempt.Outcome == TackleOutcome.BallLoose) teamStats.TacklesWon++;
        }

        public void RecordShot(PlayerState shooter, ShotAttempt attempt, double distanceMeters = 0, double speedKmh = 0)
        {
            if (attempt.Outcome == ShotOutcome.Rejected) return;
            TeamMatchStatistics teamStats = For(shooter.Team);
            // Every non-rejected outcome other than OffTarget counts as on target and can set the
            // shot records.
            if (attempt.Outcome == ShotOutcome.OffTarget) teamStats.ShotsOffTarget++;
            else
            {
                teamStats.ShotsOnTarget++;
                teamStats.LongestShot.Offer((float)distanceMeters, DisplayName(shooter));
                teamStats.StrongestShot.Offer((float)speedKmh, DisplayName(shooter));
            }
            if (attempt.GoalScored)
            {
                teamStats.LongestGoal.Offer((float)distanceMeters, DisplayName(shooter));
                teamStats.StrongestGoal.Offer((float)speedKmh, DisplayName(shooter));
                teamStats.FastestGoal.OfferLowest(DurationSeconds, DisplayName(shooter));
                string assistant = null;
                // The assist goes only to a same-team passer whose receiver is the scorer, and
                // never to the scorer himself.
                if (_assistCandidate.HasValue && _assistCandidate.Value.Team == shooter.Team &&
                    _assistCandidate.Value.ReceiverId == shooter.Id && _assistCandidate.Value.PasserId != shooter.Id)
                {
                    assistant = _assistCandidate.Value.PasserName;
                }
                _goals.Add(new GoalRecord(shooter.Team, DisplayName(shooter), assistant, DurationSeconds));
            }
            // Any shot that is not rejected ends the passing chain, whether it scores or not.
            _assistCandidate = null;
        }

        public int PossessionPercent(Team team)
        {
            float total = _teamA.PossessionSeconds + _teamB.PossessionSeconds;
            // Before any possession is recorded, both teams show 50. For example, A = 30 s and B =
            // 10 s gives 75 and 25.
            if (total <= 0.001f) return 50;
            return Mathf.RoundToInt(For(team).PossessionSeconds / total * 100f);
        }

        /// <summary>
        /// Any value other than Team.TeamA maps to team B.
        /// </summary>
        public TeamMatchStatistics For(Team team) => team == Team.TeamA ? _teamA : _teamB;

        /// <summary>
        /// Stores ids and a name captured at pass time, not player references, so later changes to
        /// the players don't alter the credit.
        /// </summary>
        private readonly struct AssistCandidate
        {
            public readonly Team Team;
            public readonly int PasserId;
            public readonly string PasserName;
            public readonly int ReceiverId;

            public AssistCandidate(PlayerState passer, PlayerState receiver)
            {
                Team = passer.Team;
                PasserId = passer.Id;
                PasserName = DisplayName(passer);
                ReceiverId = receiver.Id;
            }
        }
        /// <summary>
        /// Players without a display name get a label built from their shirt number.
        /// </summary>
        private static string DisplayName(PlayerState player) =>
            string.IsNullOrWhiteSpace(player.DisplayName) ? $"Zawodnik #{player.ShirtNumber}" : player.DisplayName;
    }
}
