/*
 * Holds match setup and post-match helpers. MatchSelection keeps the chosen teams and goal limit
 * in static properties, and EloRating turns a final score into rating changes for both sides.
 * GoalReplaySession carries recorded goal clips together with the route back to history once
 * playback ends. GoalClipPlayer replays those clips by restoring each clip's start snapshot into a
 * MatchState and feeding its commands one at a time through MatchCommandProcessor. LatencyProbes
 * picks the latency source from whichever network session is active.
 */
using System.Collections.Generic;
using TacticsFootball.Core;
using Unity.Netcode;
using UnityEngine;

namespace TacticsFootball.Game
{
    public static class MatchSelection
    {
        public static NationalTeam DefaultPlayerTeam()
        {
            // Falls back to the first entry of NationalTeams.All when no favourite is set.
            return TeamPreferences.FavouriteTeam ?? NationalTeams.All[0];
        }

        public static NationalTeam DefaultComputerTeam(NationalTeam playerTeam)
        {
            // Picks the first team in list order that compares unequal to playerTeam; if none
            // does, playerTeam itself is returned.
            foreach (NationalTeam team in NationalTeams.All)
            {
                if (team != playerTeam) return team;
            }
            return playerTeam;
        }
        /// <summary>
        /// Recomputes both teams from the current favourite, because the static initializers below
        /// ran once at type initialization and do not follow later changes to TeamPreferences.
        /// </summary>
        public static void ApplyDefaults()
        {
            PlayerTeam = DefaultPlayerTeam();
            ComputerTeam = DefaultComputerTeam(PlayerTeam);
        }

        public static NationalTeam PlayerTeam { get; set; } = DefaultPlayerTeam();
        public static NationalTeam ComputerTeam { get; set; } = DefaultComputerTeam(DefaultPlayerTeam());
        public static int GoalLimit { get; set; } = 3;
    }

    public static class EloRating
    {
        private const int DefaultRating = 1000;
        private const double KFactor = 32.0;
        private const double BaseStrength = 80.0;

        /// <summary>
        /// Rates both sides as if each had the default rating of 1000, so only team strengths and
        /// the score affect the result.
        /// </summary>
        public static (int host, int guest) ChangeForMatch(
            NationalTeam hostTeam,
            NationalTeam guestTeam,
            int hostScore,
            int guestScore)
        {
            return ChangeForMatch(DefaultRating, DefaultRating, hostTeam, guestTeam, hostScore, guestScore);
        }

        public static (int host, int guest) ChangeForMatch(
            int hostRating,
            int guestRating,
            NationalTeam hostTeam,
            NationalTeam guestTeam,
            int hostScore,
            int guestScore)
        {
            double hostEffective = EffectiveRating(hostRating, hostTeam);
            double guestEffective = EffectiveRating(guestRating, guestTeam);
            // The two expectations always sum to 1, so the changes are opposite up to rounding.
            // For example, host effective 1100 against guest 1000 gives hostExpected ≈ 0.640, so a
            // draw yields 32 × (0.5 − 0.640) = −4.48 → −4 for the host and +4 for the guest.
            double hostExpected = 1.0 / (1.0 + System.Math.Pow(
                10.0, (guestEffective - hostEffective) / 400.0));
            double guestExpected = 1.0 / (1.0 + System.Math.Pow(
                10.0, (hostEffective - guestEffective) / 400.0));
            // Only the sign of the goal difference matters: a 5-0 win scores the same 1.0 as a 1-0
            // win.
            double hostActual = hostScore > guestScore ? 1.0 : hostScore == guestScore ? 0.5 : 0.0;
            double guestActual = 1.0 - hostActual;
            // AwayFromZero sends ±16.5 to ±17; with equal effective ratings, a win gives +16 to
            // the winner and −16 to the loser.
            return (
                (int)System.Math.Round(KFactor * (hostActual - hostExpected), System.MidpointRounding.AwayFromZero),
                (int)System.Math.Round(KFactor * (guestActual - guestExpected), System.MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Scales the rating by team strength relative to 80, so a rating of 1000 with strength 88
        /// becomes 1100; a team missing from TeamStrengths keeps its raw rating.
        /// </summary>
        private static double EffectiveRating(int rating, NationalTeam team)
        {
            return NationalTeams.TeamStrengths.TryGetValue(team, out double strength)
                ? rating * (strength / BaseStrength)
                : rating;
        }

        public static string Format(int change)
        {
            // A zero change is shown as "+0".
            return change >= 0 ? "+" + change : change.ToString();
        }

        public static Color ColorFor(int change)
        {
            // A zero change gets the same colour as a gain.
            return change >= 0 ? new Color(0.29f, 0.83f, 0.53f) : new Color(0.91f, 0.36f, 0.34f);
        }
    }

    /// <summary>
    /// Static hand-off state for a goal replay: Begin stores the clips, teams and return route,
    /// CompletePlayback marks that playback ended, and TryConsumeHistoryReturn reads that mark
    /// once.
    /// </summary>
    public static class GoalReplaySession
    {
        private static bool _returnToHistory;
        private static bool _returnToLocalHistory;
        private static string _hostName = "";
        private static string _guestName = "";
        private static string _returnMatchId = "";

        private static string HostName { set => _hostName = value; }
        private static string GuestName { set => _guestName = value; }
        public static List<GoalClip> Clips { get; private set; }
        public static NationalTeam HostTeam { get; private set; }
        public static NationalTeam GuestTeam { get; private set; }
        /// <summary>
        /// Clear and CompletePlayback both make this false by dropping the clip list.
        /// </summary>
        public static bool IsActive => Clips != null && Clips.Count > 0;
        public static bool ReturnsToMatchDetails => !string.IsNullOrEmpty(_returnMatchId);

        public static void Begin(List<GoalClip> clips, string hostName, string guestName,
            NationalTeam hostTeam, NationalTeam guestTeam, bool localHistory, string returnMatchId = null)
        {
            Clips = clips;
            HostName = hostName ?? "";
            GuestName = guestName ?? "";
            HostTeam = hostTeam;
            GuestTeam = guestTeam;
            // Begin cancels any pending return left by a previous replay; a non-empty
            // returnMatchId makes ReturnsToMatchDetails true.
            _returnToHistory = false;
            _returnToLocalHistory = localHistory;
            _returnMatchId = returnMatchId ?? "";
        }

        /// <summary>
        /// Unlike CompletePlayback, drops the clips without requesting a return to history, and
        /// leaves every other stored field as it was.
        /// </summary>
        public static void Clear()
        {
            Clips = null;
        }

        public static void CompletePlayback()
        {
            Clips = null;
            _returnToHistory = true;
        }

        /// <summary>
        /// Returns true at most once per CompletePlayback, because the flag and match id are reset
        /// here; a second call returns false with an empty matchId, while localHistory keeps the
        /// value from the last Begin.
        /// </summary>
        public static bool TryConsumeHistoryReturn(out bool localHistory, out string matchId)
        {
            localHistory = _returnToLocalHistory;
            matchId = _returnMatchId;
            bool result = _returnToHistory;
            _returnToHistory = false;
            _returnMatchId = "";
            return result;
        }
    }

    /// <summary>
    /// Plays recorded goal clips back through the normal command processor.
    /// Each clip first resets the board to its start snapshot.
    /// </summary>
    public sealed class GoalClipPlayer
    {
        private readonly MatchState _state;
        private readonly IReadOnlyList<GoalClip> _clips;
        /// <summary>
        /// -1 means no clip has started yet, so the first StartNextClip call starts clip 0.
        /// </summary>
        private int _clipIndex = -1;
        private int _commandIndex;

        public GoalClipPlayer(MatchState state, IReadOnlyList<GoalClip> clips)
        {
            _state = state;
            _clips = clips;
        }

        /// <summary>Total clips queued for this playback session.</summary>
        public int ClipCount => _clips.Count;

        /// <summary>1-based index of the clip now playing.</summary>
        public int CurrentClipNumber => _clipIndex + 1;

        /// <summary>The goal currently on screen, or null when the queue is empty.</summary>
        public GoalClip CurrentClip => _clipIndex >= 0 && _clipIndex < _clips.Count ? _clips[_clipIndex] : null;

        public bool StartClip(int index)
        {
            if (index < 0 || index >= _clips.Count)
            {
                // Parking the index at Count makes CurrentClip null and ClipFinished true, and
                // every later StartNextClip call also fails.
                _clipIndex = _clips.Count;
                return false;
            }
            _clipIndex = index;
            _commandIndex = 0;
            // The clip's commands then run against its own start snapshot, whatever state earlier
            // clips left behind.
            _state.RestoreLiveState(_clips[index].Start);
            return true;
        }

        public bool StartNextClip() => StartClip(_clipIndex + 1);

        /// <summary>
        /// Returns false both when the clip has no commands left and when MatchCommandProcessor
        /// rejects a command. In the rejected case, command, context and result are still filled,
        /// and the index has already moved past that command.
        /// </summary>
        public bool TryDequeue(out MatchCommand command, out CommandResult result, out CommandContext context)
        {
            command = default;
            result = default;
            context = default;
            GoalClip clip = CurrentClip;
            if (clip == null || _commandIndex >= clip.Commands.Count) return false;
            command = clip.Commands[_commandIndex++];
            // Context is captured before Apply so that it reflects the state the command acted on.
            context = CommandContext.Capture(_state, command);
            result = MatchCommandProcessor.Apply(_state, command);
            return result.Accepted;
        }

        public bool ClipFinished => CurrentClip == null || _commandIndex >= CurrentClip.Commands.Count;
    }

    /// <summary>
    /// Latency probe of whichever network session is active, or null without one.
    /// </summary>
    public static class LatencyProbes
    {
        public static ILatencyProbe Active
        {
            get
            {
                ILatencyProbe session = NetworkSession.Active;
                // NetworkSession takes precedence, and the relay session is used only when no
                // NetworkSession is active.
                return session ?? Relay.RelaySession.Active;
            }
        }
    }
}
