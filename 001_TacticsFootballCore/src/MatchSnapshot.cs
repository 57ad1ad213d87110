/*
 * Captures what a MatchState needs to be rebuilt elsewhere and turns it into a line-based text
 * payload. Capture copies board settings, seed, ball owner, score target and each player into flat
 * fields. Serialize writes them as '|'-separated lines. TryDeserialize reads those lines back, and
 * CreateState builds a new MatchState from the result. Field positions in Serialize and
 * TryDeserialize must stay in step, because the reader works by index and keeps no field names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TacticsFootball.Core
{
    // Fotografia mínima da partida para reconstruir um MatchState idêntico em rede: dimensões
    // do tabuleiro, custos de deslocamento, PA da rodada, semente, posse inicial, placar de
    // vitória, uniformes, apelidos e jogadores. As chances de chute/passe/desarme não entram.
    public sealed class MatchSnapshot
    {
        /// <summary>
        /// The first line of every payload must equal this marker exactly. Anything else makes
        /// TryDeserialize return false.
        /// </summary>
        private const string MagicV2 = "TFMATCH2";

        public int BoardWidth;
        public int BoardHeight;
        public int StraightStepCost;
        public int DiagonalStepCost;
        public int MoveBudget;
        public int Seed;
        /// <summary>
        /// Holds -1 when nobody has the ball. CreateState turns any negative value back into no
        /// owner.
        /// </summary>
        public int InitialBallOwnerId;
        public int WinningScore;
        public int TeamAKitId;
        public int TeamBKitId;
        public string HostNickname = "";
        public string GuestNickname = "";
        public List<PlayerRecord> Players = new List<PlayerRecord>();

        /// <summary>
        /// Copies the board fields from the config and stores the generator's seed value only. It
        /// records the ball owner at the moment of capture. Null names become empty strings, so
        /// Serialize always has text to write.
        /// </summary>
        public static MatchSnapshot Capture(MatchState state, int teamAKitId, int teamBKitId, string hostNickname = "", string guestNickname = "")
        {
            var snapshot = new MatchSnapshot
            {
                BoardWidth = state.Config.Width,
                BoardHeight = state.Config.Height,
                StraightStepCost = state.Config.StraightStepCost,
                DiagonalStepCost = state.Config.DiagonalStepCost,
                MoveBudget = state.Config.MoveBudget,
                Seed = state.Rng.Seed,
                InitialBallOwnerId = state.BallOwnerId ?? -1,
                WinningScore = state.WinningScore,
                TeamAKitId = teamAKitId,
                TeamBKitId = teamBKitId,
                HostNickname = hostNickname ?? "",
                GuestNickname = guestNickname ?? ""
            };

            foreach (PlayerState player in state.Players)
            {
                snapshot.Players.Add(new PlayerRecord
                {
                    Id = player.Id,
                    Team = player.Team,
                    X = player.Coord.X,
                    Y = player.Coord.Y,
                    IsGoalkeeper = player.IsGoalkeeper,
                    Role = player.Role,
                    HeightCm = player.HeightCm,
                    DisplayName = player.DisplayName ?? "",
                    SkinTone = player.SkinTone,
                    ShirtNumber = player.ShirtNumber,
                    PreferredFoot = player.PreferredFoot,
                    PassSkill = player.PassSkill,
                    ReceiveSkill = player.ReceiveSkill,
                    BallControl = player.BallControl,
                    ShootSkill = player.ShootSkill,
                    DefenseSkill = player.DefenseSkill,
                    GoalkeeperSkill = player.GoalkeeperSkill
                });
            }

            return snapshot;
        }

        /// <summary>
        /// Only five board values come from the snapshot. The other BoardConfig arguments are fixed
        /// literals in this method, so every side that calls it gets the same values for them.
        /// </summary>
        public MatchState CreateState()
        {
            var config = new BoardConfig(
                BoardWidth,
                BoardHeight,
                StraightStepCost,
                DiagonalStepCost,
                MoveBudget,
                2,
                1,
                1,
                12d,
                0.95,
                0.4,
                0.05,
                0.98);

            var players = new List<PlayerState>(Players.Count);
            foreach (PlayerRecord record in Players)
            {
                var player = new PlayerState(record.Id, record.Team, new GridCoord(record.X, record.Y), record.IsGoalkeeper, record.PassSkill, record.ReceiveSkill, record.BallControl, record.ShootSkill, record.DefenseSkill, record.GoalkeeperSkill, record.Role, record.HeightCm);
                // An empty name becomes null again, undoing the null-to-empty step in Capture.
                // ApplyMatchIdentity clamps height and shirt number, so out-of-range values in the
                // payload are narrowed rather than refused.
                player.ApplyMatchIdentity(string.IsNullOrEmpty(record.DisplayName) ? null : record.DisplayName, record.HeightCm, record.SkinTone, record.ShirtNumber, record.PreferredFoot);
                players.Add(player);
            }

            // Any negative stored owner id means the rebuilt match starts with no ball owner.
            return new MatchState(config, players, InitialBallOwnerId < 0 ? (int?)null : InitialBallOwnerId, Seed, WinningScore);
        }

        /// <summary>
        /// Writes the marker line, then a header line, then one line per player. The header holds
        /// 11 integers followed by the host and guest names. Each player line holds 9 integers, the
        /// name, then 6 skills and the preferred foot.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(MagicV2).Append('\n');
            // The reader depends on this order: player count is at index 9 and winning score at
            // index 10, even though the fields are listed in a different order.
            sb.Append(Join(BoardWidth, BoardHeight, StraightStepCost, DiagonalStepCost, MoveBudget, Seed, InitialBallOwnerId, TeamAKitId, TeamBKitId, Players.Count, WinningScore));
            sb.Append('|').Append(Sanitize(HostNickname));
            sb.Append('|').Append(Sanitize(GuestNickname));
            foreach (PlayerRecord record in Players)
            {
                sb.Append('\n');
                sb.Append(Join(record.Id, (int)record.Team, record.X, record.Y, record.IsGoalkeeper ? 1 : 0, (int)record.Role, record.HeightCm, (int)record.SkinTone, record.ShirtNumber));
                sb.Append('|').Append(Sanitize(record.DisplayName));
                // The preferred-foot enum value goes through the double overload. Format "R"
                // prints a whole number such as 1 as "1", which ParseInt reads back.
                sb.Append('|').Append(Join(record.PassSkill, record.ReceiveSkill, record.BallControl, record.ShootSkill, record.DefenseSkill, record.GoalkeeperSkill, (int)record.PreferredFoot));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Malformed text gives false rather than an exception, because only FormatException and
        /// OverflowException are caught. Extra lines or extra fields beyond those read are ignored.
        /// </summary>
        public static bool TryDeserialize(string payload, out MatchSnapshot snapshot)
        {
            snapshot = null;
            if (string.IsNullOrEmpty(payload))
            {
                return false;
            }

            string[] lines = payload.Split('\n');
            if (lines.Length < 2 || lines[0] != MagicV2)
            {
                return false;
            }

            string[] header = lines[1].Split('|');
            // At least 11 integer fields are required. The two names at indexes 11 and 12 are
            // optional and default to empty.
            if (header.Length < 11)
            {
                return false;
            }

            try
            {
                var result = new MatchSnapshot
                {
                    BoardWidth = ParseInt(header[0]),
                    BoardHeight = ParseInt(header[1]),
                    StraightStepCost = ParseInt(header[2]),
                    DiagonalStepCost = ParseInt(header[3]),
                    MoveBudget = ParseInt(header[4]),
                    Seed = ParseInt(header[5]),
                    InitialBallOwnerId = ParseInt(header[6]),
                    TeamAKitId = ParseInt(header[7]),
                    TeamBKitId = ParseInt(header[8]),
                    WinningScore = ParseInt(header[10]),
                    HostNickname = header.Length > 11 ? header[11] : "",
                    GuestNickname = header.Length > 12 ? header[12] : ""
                };

                int playerCount = ParseInt(header[9]);
                if (lines.Length < 2 + playerCount)
                {
                    return false;
                }

                for (int i = 0; i < playerCount; i++)
                {
                    string[] fields = lines[2 + i].Split('|');
                    // Indexes 0 to 15 are required. Index 16, the preferred foot, is optional and
                    // falls back to enum value 0 when absent.
                    if (fields.Length < 16)
                    {
                        return false;
                    }

                    result.Players.Add(new PlayerRecord
                    {
                        Id = ParseInt(fields[0]),
                        Team = (Team)ParseInt(fields[1]),
                        X = ParseInt(fields[2]),
                        Y = ParseInt(fields[3]),
                        IsGoalkeeper = ParseInt(fields[4]) != 0,
                        Role = (PlayerRole)ParseInt(fields[5]),
                        HeightCm = ParseInt(fields[6]),
                        SkinTone = (PlayerSkinTone)ParseInt(fields[7]),
                        ShirtNumber = ParseInt(fields[8]),
                        DisplayName = fields[9],
                        PassSkill = ParseDouble(fields[10]),
                        ReceiveSkill = ParseDouble(fields[11]),
                        BallControl = ParseDouble(fields[12]),
                        ShootSkill = ParseDouble(fields[13]),
                        DefenseSkill = ParseDouble(fields[14]),
                        GoalkeeperSkill = ParseDouble(fields[15]),
                        PreferredFoot = (PreferredFoot)(fields.Length > 16 ? ParseInt(fields[16]) : 0)
                    });
                }

                snapshot = result;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        // Nomes nunca podem carregar os separadores do payload posicional da rede.
        private static string Sanitize(string value)
        {
            return (value ?? "").Replace('|', ' ').Replace('\n', ' ');
        }

        private static string Join(params int[] values)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append('|');
                }

                // Invariant culture keeps digits and signs the same on every machine, so both
                // sides parse the same text.
                sb.Append(values[i].ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        private static string Join(params double[] values)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append('|');
                }

                // Format "R" round-trips a double, so each skill parses back to the same value it
                // had before serialization.
                sb.Append(values[i].ToString("R", CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        private static int ParseInt(string value)
        {
            // Throws on bad or out-of-range text. TryDeserialize catches these exceptions and
            // returns false.
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double ParseDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A flat, mutable copy of one player used only for transfer. Its field order does not
        /// follow the order used on the wire.
        /// </summary>
        public sealed class PlayerRecord
        {
            public int Id;
            public string DisplayName = "";
            public Team Team;
            public int X;
            public int Y;
            public bool IsGoalkeeper;
            public PlayerRole Role;
            public int HeightCm;
            public PlayerSkinTone SkinTone;
            public int ShirtNumber;
            public PreferredFoot PreferredFoot;
            public double PassSkill;
            public double ReceiveSkill;
            public double BallControl;
            public double ShootSkill;
            public double DefenseSkill;
            public double GoalkeeperSkill;
        }
    }
}
