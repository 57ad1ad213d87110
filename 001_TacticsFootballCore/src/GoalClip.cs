/*
 * Records short replays of goals and turns them into line-based text and back. GoalClipRecorder is
 * told about each command through BeforeCommand and then AfterCommand. It keeps a rolling window
 * of at most 24 commands, each paired with the live state captured just before it, and it empties
 * the window whenever a different team takes the ball. When the statistics report a new goal, the
 * recorder stores a clip that starts at the oldest checkpoint and holds the buffered commands.
 * SerializeAll and TryDeserializeAll write and read these clips, handing each embedded state block
 * to LiveStateCodec.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TacticsFootball.Core
{
    /// <summary>
    /// Start is the live state captured before the first entry in Commands.
    /// </summary>
    public sealed class GoalClip
    {
        public Team ScoringTeam;
        public string Scorer = "";
        public string Assistant = "";
        public int Minute;
        public MatchState.LiveState Start;
        public List<MatchCommand> Commands = new List<MatchCommand>();

        /// <summary>
        /// The layout is a TFGOALS1 line and a clip-count line. Each clip then has a
        /// CLIP|team|minute|scorer|assistant line, a STATE block, a CMDS|n line and n command lines
        /// of type|team|player|x|y. For example, a pass to player 7 gives a command line of
        /// type|team|7|-1|-1.
        /// </summary>
        public static string SerializeAll(IReadOnlyList<GoalClip> clips)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TFGOALS1").Append('\n');
            sb.Append(clips.Count);
            foreach (GoalClip clip in clips)
            {
                // Only the two name fields are free text. Sanitizing them keeps a name from adding
                // fields or lines.
                sb.Append('\n')
                    .Append("CLIP").Append('|')
                    .Append((int)clip.ScoringTeam).Append('|')
                    .Append(clip.Minute).Append('|')
                    .Append(Sanitize(clip.Scorer)).Append('|')
                    .Append(Sanitize(clip.Assistant));
                // The appended block begins with its own newline, so no separator is written here.
                AppendLiveState(sb, clip.Start);
                sb.Append('\n').Append("CMDS").Append('|').Append(clip.Commands.Count);
                foreach (MatchCommand command in clip.Commands)
                {
                    sb.Append('\n')
                        .Append((int)command.Type).Append('|')
                        .Append((int)command.IssuerTeam).Append('|')
                        .Append(command.TargetPlayerId).Append('|')
                        .Append(command.TargetX).Append('|')
                        .Append(command.TargetY);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only when every declared clip, state block and command line is present and
        /// well formed. A format or overflow error while parsing replaces clips with an empty list
        /// before returning false.
        /// </summary>
        public static bool TryDeserializeAll(string payload, out List<GoalClip> clips)
        {
            clips = new List<GoalClip>();
            if (string.IsNullOrEmpty(payload))
            {
                return false;
            }

            string[] lines = payload.Split('\n');
            if (lines.Length < 2 || lines[0] != "TFGOALS1")
            {
                return false;
            }

            try
            {
                // index always points at the next unread line. It is shared by reference with the
                // state reader, which moves it past the STATE header and player lines.
                int count = ParseInt(lines[1]);
                int index = 2;
                for (int clipIndex = 0; clipIndex < count; clipIndex++)
                {
                    if (index >= lines.Length)
                    {
                        return false;
                    }
                    string[] fields = lines[index++].Split('|');
                    // Fields past the fifth are ignored. Names are taken as written, since
                    // serialization already replaced separators.
                    if (fields.Length < 5 || fields[0] != "CLIP")
                    {
                        return false;
                    }
                    GoalClip clip = new GoalClip
                    {
                        ScoringTeam = (Team)ParseInt(fields[1]),
                        Minute = ParseInt(fields[2]),
                        Scorer = fields[3],
                        Assistant = fields[4]
                    };
                    if (!TryReadLiveState(lines, ref index, out clip.Start))
                    {
                        return false;
                    }
                    if (index >= lines.Length)
                    {
                        return false;
                    }
                    string[] commandHeader = lines[index++].Split('|');
                    if (commandHeader.Length < 2 || commandHeader[0] != "CMDS")
                    {
                        return false;
                    }
                    // The count comes from the CMDS header, and each command line must supply at
                    // least the five values MatchCommand needs.
                    int commandCount = ParseInt(commandHeader[1]);
                    for (int commandIndex = 0; commandIndex < commandCount; commandIndex++)
                    {
                        if (index >= lines.Length)
                        {
                            return false;
                        }
                        string[] commandFields = lines[index++].Split('|');
                        if (commandFields.Length < 5)
                        {
                            return false;
                        }
                        clip.Commands.Add(new MatchCommand(
                            (MatchCommandType)ParseInt(commandFields[0]),
                            (Team)ParseInt(commandFields[1]),
                            ParseInt(commandFields[2]),
                            ParseInt(commandFields[3]),
                            ParseInt(commandFields[4])));
                    }
                    clips.Add(clip);
                }
                return true;
            }
            catch (System.FormatException)
            {
                clips = new List<GoalClip>();
                return false;
            }
            catch (System.OverflowException)
            {
                clips = new List<GoalClip>();
                return false;
            }
        }

        private static void AppendLiveState(StringBuilder sb, MatchState.LiveState live)
        {
            LiveStateCodec.Append(sb, live);
        }

        private static bool TryReadLiveState(string[] lines, ref int index, out MatchState.LiveState live)
        {
            return LiveStateCodec.TryRead(lines, ref index, out live);
        }

        /// <summary>
        /// Turns null into an empty string and each '|', '\n' or '\r' into a space. For example,
        /// "Al|Bo" becomes "Al Bo".
        /// </summary>
        private static string Sanitize(string value)
        {
            return (value ?? "").Replace('|', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>
        /// Parsing uses the invariant culture, so a clip text reads the same under any locale.
        /// </summary>
        private static int ParseInt(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Must be called as BeforeCommand, then the command, then AfterCommand for every command, so
    /// that checkpoints and commands stay paired.
    /// </summary>
    public sealed class GoalClipRecorder
    {
        private readonly List<GoalClip> _clips = new List<GoalClip>();
        private readonly List<MatchCommand> _buffer = new List<MatchCommand>();
        private readonly List<MatchState.LiveState> _checkpoints = new List<MatchState.LiveState>();
        /// <summary>
        /// The team last seen holding the ball. It is null after a clip is stored, so the next
        /// owner starts a fresh window.
        /// </summary>
        private Team? _possessionTeam;
        private int _goalsSeen;

        public IReadOnlyList<GoalClip> Clips => _clips;

        /// <summary>
        /// A loose ball gives no team, so the window carries on through it. Only a real change of
        /// owner clears it.
        /// </summary>
        public void BeforeCommand(MatchState state, MatchCommand command)
        {
            Team? team = state.BallOwner?.Team;
            if (team.HasValue && team != _possessionTeam)
            {
                _possessionTeam = team;
                _buffer.Clear();
                _checkpoints.Clear();
            }
            _checkpoints.Add(state.CaptureLiveState());
            _buffer.Add(command);
            // Commands and checkpoints are added and dropped together, so _checkpoints[0] is
            // always the state before _buffer[0]. On the 25th command, both oldest entries go.
            if (_buffer.Count > 24)
            {
                _buffer.RemoveAt(0);
                _checkpoints.RemoveAt(0);
            }
        }

        /// <summary>
        /// Stores at most one clip per call, taken from LastGoal. For example, with _goalsSeen 1
        /// and GoalCount 2, one clip is stored and _goalsSeen becomes 2. A jump of two goals still
        /// gives one clip.
        /// </summary>
        public void AfterCommand(MatchState state, IMatchStatistics goals)
        {
            int total = goals.GoalCount;
            if (total <= _goalsSeen)
            {
                return;
            }
            _goalsSeen = total;
            // The goal is counted as seen even when no commands are buffered, so it never gives a
            // clip later.
            if (_buffer.Count == 0 || _checkpoints.Count == 0)
            {
                return;
            }
            GoalDetails goal = goals.LastGoal;
            _clips.Add(new GoalClip
            {
                ScoringTeam = goal.Team,
                Scorer = goal.Scorer ?? "",
                Assistant = goal.Assistant ?? "",
                Minute = goal.Minute,
                Start = _checkpoints[0],
                Commands = new List<MatchCommand>(_buffer)
            });
            // Clearing everything means the next clip holds only commands issued after this goal.
            _buffer.Clear();
            _checkpoints.Clear();
            _possessionTeam = null;
        }

        public string Serialize()
        {
            return GoalClip.SerializeAll(_clips);
        }
    }
}
