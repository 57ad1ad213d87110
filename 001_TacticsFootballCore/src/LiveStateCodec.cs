/*
 * Converts a MatchState.LiveState to and from text. The text is one pipe-separated STATE header
 * line followed by one line per player, and any null value is written as -1. Append and TryRead
 * work on a shared StringBuilder or line array with a moving index, which lets GoalClip embed
 * states inside its own format. Serialize and TryDeserialize wrap the same two methods for a
 * single stand-alone state.
 */
using System.Globalization;
using System.Text;

namespace TacticsFootball.Core
{
    public static class LiveStateCodec
    {
        /// <summary>
        /// Append starts with a newline so it can follow earlier text. That newline is trimmed here
        /// so a stand-alone payload begins with STATE.
        /// </summary>
        public static string Serialize(MatchState.LiveState live)
        {
            StringBuilder sb = new StringBuilder();
            Append(sb, live);
            return sb.ToString().TrimStart('\n');
        }

        /// <summary>
        /// Carriage returns are removed first so CRLF text splits cleanly. Parse exceptions become
        /// false with live set to null.
        /// </summary>
        public static bool TryDeserialize(string payload, out MatchState.LiveState live)
        {
            live = null;
            if (string.IsNullOrEmpty(payload))
            {
                return false;
            }
            string[] lines = payload.Replace("\r", "").Split('\n');
            int index = 0;
            try
            {
                return TryRead(lines, ref index, out live);
            }
            catch (System.FormatException)
            {
                live = null;
                return false;
            }
            catch (System.OverflowException)
            {
                live = null;
                return false;
            }
        }

        public static void Append(StringBuilder sb, MatchState.LiveState live)
        {
            // Header fields by index: 1 team, 2 round, 3 selected, 4 action points, 5 moved, 6
            // ball owner, 7–8 loose ball, 9–10 scores, 11 winner, 12 RNG state, 13 player count,
            // 14–21 undo data. TryRead relies on these positions. For example, no loose ball is
            // written as -1|-1.
            sb.Append('\n').Append("STATE").Append('|')
                .Append((int)live.ActiveTeam).Append('|')
                .Append(live.RoundNumber).Append('|')
                .Append(live.SelectedPlayerId ?? -1).Append('|')
                .Append(live.ActionPointsRemaining).Append('|')
                .Append(live.HasMovedThisActivation ? 1 : 0).Append('|')
                .Append(live.BallOwnerId ?? -1).Append('|')
                .Append(live.LooseBallCoord?.X ?? -1).Append('|')
                .Append(live.LooseBallCoord?.Y ?? -1).Append('|')
                .Append(live.ScoreA).Append('|')
                .Append(live.ScoreB).Append('|')
                .Append(live.Winner.HasValue ? (int)live.Winner.Value : -1).Append('|')
                .Append(live.RngState.ToString(CultureInfo.InvariantCulture)).Append('|')
                .Append(live.Players.Count).Append('|')
                .Append(live.UndoMovePlayerId ?? -1).Append('|')
                .Append(live.UndoMoveCoord.X).Append('|')
                .Append(live.UndoMoveCoord.Y).Append('|')
                .Append(live.UndoMoveActionPoints).Append('|')
                .Append(live.UndoMoveHadMoved ? 1 : 0).Append('|')
                .Append(live.UndoMoveBallOwnerId ?? -1).Append('|')
                .Append(live.UndoMoveLooseBallCoord?.X ?? -1).Append('|')
                .Append(live.UndoMoveLooseBallCoord?.Y ?? -1);
            // Each player line is id|x|y|selected|moved|goalkeeper|hasBall, with flags written as
            // 1 or 0.
            foreach ((int id, GridCoord coord, bool selected, bool hasMoved, bool isGoalkeeper, bool hasBall) in live.Players)
            {
                sb.Append('\n')
                    .Append(id).Append('|')
                    .Append(coord.X).Append('|')
                    .Append(coord.Y).Append('|')
                    .Append(selected ? 1 : 0).Append('|')
                    .Append(hasMoved ? 1 : 0).Append('|')
                    .Append(isGoalkeeper ? 1 : 0).Append('|')
                    .Append(hasBall ? 1 : 0);
            }
        }

        /// <summary>
        /// Reads one header and its player lines starting at index, and leaves index just past
        /// them. Format and overflow exceptions are not caught here, so callers handle them.
        /// </summary>
        public static bool TryRead(string[] lines, ref int index, out MatchState.LiveState live)
        {
            live = null;
            if (index >= lines.Length)
            {
                return false;
            }
            string[] header = lines[index++].Split('|');
            // Fourteen fields are enough. Undo data is only read when the header has at least 22
            // fields. Otherwise the undo members keep their LiveState defaults.
            if (header.Length < 14 || header[0] != "STATE")
            {
                return false;
            }
            // Only ballX decides whether a loose ball exists. Any negative X gives null, whatever
            // Y holds.
            int ballX = ParseInt(header[7]);
            int ballY = ParseInt(header[8]);
            int playerCount = ParseInt(header[13]);
            int selected = ParseInt(header[3]);
            int owner = ParseInt(header[6]);
            int winner = ParseInt(header[11]);
            // RngState is parsed as unsigned, so a negative value throws OverflowException.
            live = new MatchState.LiveState
            {
                ActiveTeam = (Team)ParseInt(header[1]),
                RoundNumber = ParseInt(header[2]),
                SelectedPlayerId = selected >= 0 ? selected : (int?)null,
                ActionPointsRemaining = ParseInt(header[4]),
                HasMovedThisActivation = ParseInt(header[5]) != 0,
                BallOwnerId = owner >= 0 ? owner : (int?)null,
                LooseBallCoord = ballX >= 0 ? new GridCoord(ballX, ballY) : (GridCoord?)null,
                ScoreA = ParseInt(header[9]),
                ScoreB = ParseInt(header[10]),
                Winner = winner >= 0 ? (Team)winner : (Team?)null,
                RngState = uint.Parse(header[12], CultureInfo.InvariantCulture)
            };
            if (header.Length >= 22)
            {
                int undoPlayerId = ParseInt(header[14]);
                int undoBallOwner = ParseInt(header[19]);
                int undoBallX = ParseInt(header[20]);
                int undoBallY = ParseInt(header[21]);
                live.UndoMovePlayerId = undoPlayerId >= 0 ? undoPlayerId : (int?)null;
                live.UndoMoveCoord = new GridCoord(ParseInt(header[15]), ParseInt(header[16]));
                live.UndoMoveActionPoints = ParseInt(header[17]);
                live.UndoMoveHadMoved = ParseInt(header[18]) != 0;
                live.UndoMoveBallOwnerId = undoBallOwner >= 0 ? undoBallOwner : (int?)null;
                live.UndoMoveLooseBallCoord = undoBallX >= 0 ? new GridCoord(undoBallX, undoBallY) : (GridCoord?)null;
            }
            // If a player line is missing or has fewer than seven fields, live is reset to null
            // before returning false.
            for (int playerIndex = 0; playerIndex < playerCount; playerIndex++)
            {
                if (index >= lines.Length)
                {
                    live = null;
                    return false;
                }
                string[] fields = lines[index++].Split('|');
                if (fields.Length < 7)
                {
                    live = null;
                    return false;
                }
                live.Players.Add((
                    ParseInt(fields[0]),
                    new GridCoord(ParseInt(fields[1]), ParseInt(fields[2])),
                    ParseInt(fields[3]) != 0,
                    ParseInt(fields[4]) != 0,
                    ParseInt(fields[5]) != 0,
                    ParseInt(fields[6]) != 0));
            }
            return true;
        }

        private static int ParseInt(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
