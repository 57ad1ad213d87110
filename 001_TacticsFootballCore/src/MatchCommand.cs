/*
 * A value type for one player input: a command type, the issuing team, and either a target player
 * id or a target cell, with -1 marking fields that are not used. The factory methods fill only the
 * fields each type needs. WriteTo and ReadFrom pack the same five values into consecutive ints,
 * which is also the field order GoalClip writes to text.
 */
using System;

namespace TacticsFootball.Core
{
    [Serializable]
    public readonly struct MatchCommand
    {
        public readonly MatchCommandType Type;
        public readonly Team IssuerTeam;
        public readonly int TargetPlayerId;
        public readonly int TargetX;
        public readonly int TargetY;

        public MatchCommand(MatchCommandType type, Team issuerTeam, int targetPlayerId = -1, int targetX = -1, int targetY = -1)
        {
            Type = type;
            IssuerTeam = issuerTeam;
            TargetPlayerId = targetPlayerId;
            TargetX = targetX;
            TargetY = targetY;
        }

        /// <summary>
        /// Built even when X and Y are -1, so Select, Pass and Tackle commands give (-1,-1).
        /// </summary>
        public GridCoord TargetCoord => new GridCoord(TargetX, TargetY);

        /// <summary>
        /// The struct is readonly, so changing the team means building a copy.
        /// </summary>
        public MatchCommand WithIssuer(Team issuerTeam)
        {
            return new MatchCommand(Type, issuerTeam, TargetPlayerId, TargetX, TargetY);
        }

        /// <summary>
        /// CommandContext.Capture treats the player named here as the actor.
        /// </summary>
        public static MatchCommand Select(Team team, int playerId)
        {
            return new MatchCommand(MatchCommandType.SelectPlayer, team, playerId, -1, -1);
        }

        public static MatchCommand Move(Team team, GridCoord target)
        {
            return new MatchCommand(MatchCommandType.Move, team, -1, target.X, target.Y);
        }

        /// <summary>
        /// The receiver's cell is looked up from this id when the command context is captured.
        /// </summary>
        public static MatchCommand Pass(Team team, int receiverId)
        {
            return new MatchCommand(MatchCommandType.Pass, team, receiverId, -1, -1);
        }

        public static MatchCommand Tackle(Team team)
        {
            return new MatchCommand(MatchCommandType.Tackle, team, -1, -1, -1);
        }

        public static MatchCommand Shoot(Team team, GridCoord target)
        {
            return new MatchCommand(MatchCommandType.Shoot, team, -1, target.X, target.Y);
        }

        public static MatchCommand Lob(Team team, GridCoord target)
        {
            return new MatchCommand(MatchCommandType.Lob, team, -1, target.X, target.Y);
        }

        public static MatchCommand EndActivation(Team team)
        {
            return new MatchCommand(MatchCommandType.EndActivation, team, -1, -1, -1);
        }

        public static MatchCommand UndoMove(Team team)
        {
            return new MatchCommand(MatchCommandType.UndoMove, team, -1, -1, -1);
        }

        /// <summary>
        /// Layout is [type, team, player, x, y] from offset. The buffer needs at least offset+5
        /// slots. For example, offset 5 fills indices 5–9.
        /// </summary>
        public void WriteTo(int[] buffer, int offset = 0)
        {
            buffer[offset] = (int)Type;
            buffer[offset + 1] = (int)IssuerTeam;
            buffer[offset + 2] = TargetPlayerId;
            buffer[offset + 3] = TargetX;
            buffer[offset + 4] = TargetY;
        }

        /// <summary>
        /// The enum casts do not check their values, so any int comes back as a command.
        /// </summary>
        public static MatchCommand ReadFrom(int[] buffer, int offset = 0)
        {
            return new MatchCommand(
                (MatchCommandType)buffer[offset],
                (Team)buffer[offset + 1],
                buffer[offset + 2],
                buffer[offset + 3],
                buffer[offset + 4]);
        }

        public override string ToString()
        {
            return $"{Type} by {IssuerTeam} (player {TargetPlayerId}, cell {TargetX},{TargetY})";
        }
    }
}
