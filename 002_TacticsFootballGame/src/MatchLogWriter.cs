/*
 * Writes a human-readable trace of a match to a UTF-8 file under persistentDataPath/match-logs.
 * Create first prunes the folder to the 40 newest logs, then opens a new file, records the current
 * round and score, and writes a header with board settings, RNG seed, squads and positions. Each
 * Command call appends one numbered line per input, rejected ones included. It then compares the
 * score and round with the remembered values to print goal and new-round banners. ShotPresentation
 * and Note add indented diagnostic lines. Close writes a footer and disposes the writer, after
 * which every writing method returns without output.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using TacticsFootball.Core;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Zapis rozstrzygnięć meczu do plików `.log` w danych aplikacji (`persistentDataPath/match-logs/`).
    ///
    /// Plik służy do czytania kolejnych akcji: kto działał, co zrobił, z jaką szansą
    /// i jaki był skutek, razem z pozycjami zawodników i stanem losowania.
    /// </summary>
    public sealed class MatchLogWriter : IDisposable
    {
        /// <summary>
        /// AutoFlush is enabled at creation, so every line reaches the file as soon as it is
        /// written.
        /// </summary>
        readonly StreamWriter _writer;
        readonly string _path;
        /// <summary>
        /// Pre-incremented in Seq, so the first logged command is numbered 0001.
        /// </summary>
        int _sequence;
        /// <summary>
        /// The round and score as of the last write. ReportScoreChange and ReportRoundChange
        /// compare against these to detect transitions and then update them.
        /// </summary>
        int _lastRound;
        int _lastScoreA;
        int _lastScoreB;
        /// <summary>
        /// Set by Close. Command, ShotPresentation, Note and Close all check it and return without
        /// writing once it is set.
        /// </summary>
        bool _closed;

        MatchLogWriter(StreamWriter writer, string path)
        {
            _writer = writer;
            _path = path;
        }

        /// <summary>Katalog, w którym lądują logi.</summary>
        public static string Folder => Path.Combine(Application.persistentDataPath, "match-logs");

        /// <summary>
        /// Nagłówek wczytuje skład i losowość — bez nich nie da się odtworzyć
        /// dlaczego któryś rzut wypadł tak, a nie inaczej.
        /// </summary>
        public static MatchLogWriter? Create(MatchState? state, string teamAName, string teamBName, string mode)
        {
            // Returns null rather than throwing for a missing state, an empty data path or any IO
            // error, so callers must accept a null writer.
            if (state == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(Application.persistentDataPath))
            {
                return null;
            }

            try
            {
                Directory.CreateDirectory(Folder);
                PruneOldLogs();
                DateTime now = DateTime.Now;
                // For teams "FC Lions" and "Red Stars" started at 14:05:09, the name ends in
                // _140509-fc-lions-red-stars.log, with the date in front.
                string fileName = $"{now:yyyy-MM-dd_HHmmss}-{Slug(teamAName)}-{Slug(teamBName)}.log";
                string path = Path.Combine(Folder, fileName);
                // false means an existing file at this path is overwritten. UTF8Encoding(false)
                // writes no byte-order mark.
                var stream = new StreamWriter(path, false, new UTF8Encoding(false)) { AutoFlush = true };
                // Starting from the live round and score means the first Command does not report a
                // goal or round change that happened before logging began.
                var log = new MatchLogWriter(stream, path)
                {
                    _lastRound = state.RoundNumber,
                    _lastScoreA = state.ScoreA,
                    _lastScoreB = state.ScoreB
                };
                log.WriteHeader(state, teamAName, teamBName, mode, now);
                Debug.Log($"Log meczu: {path}");
                return log;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Nie udało się otworzyć logu meczu: {ex.Message}");
                return null;
            }
        }

        void WriteHeader(MatchState state, string teamAName, string teamBName, string mode, DateTime now)
        {
            BoardConfig config = state.Config;
            Line("# TacticsFootball — zapis meczu, format 2");
            Line("# Notacja: kolumny a.. (X od lewej), wiersze 1.. (Y od dołu); np. e4 = X 4, Y 3.");
            Line("# Każdy wiersz akcji: nr | runda | drużyna | zawodnik | akcja | skutek || tura→ kto teraz | left = ile aktywacji zostało w rundzie (A/B) | rng.");
            Line($"data:     {now:yyyy-MM-dd HH:mm:ss}");
            Line($"tryb:     {mode}");
            Line($"drużyny:  A = {teamAName}   B = {teamBName}");
            Line($"boisko:   {config.Width}x{config.Height}   " +
                 $"AP/aktywację: {config.ActionPointsPerActivation}   " +
                 $"do wygranej: {state.WinningScore}   seed: {state.Rng.Seed}");
            Line("");
            Line("skład A:  " + Squad(state, Team.TeamA));
            Line("skład B:  " + Squad(state, Team.TeamB));
            Line("");
            Line($">>> RUNDA {state.RoundNumber} — zaczyna {Side(state.ActiveTeam)} <<<");
            Line("    " + Positions(state));
            Line("");
        }

        /// <summary>Każde wejście, także odrzucone, z jego skutkiem.</summary>
        public void Command(MatchState state, MatchCommand command, CommandResult result, CommandContext context)
        {
            // After Close, or without a state, the call is ignored.
            if (_closed || state == null)
            {
                return;
            }

            try
            {
                // A rejected input gets a short line with its type and rejection reason. It uses a
                // sequence number but returns before the goal and round checks.
                if (!result.Accepted)
                {
                    Line($"{Seq()}  r{state.RoundNumber}  {Side(command.IssuerTeam)}  " +
                         $"ODRZUCONO {command.Type} ({result.Rejection})");
                    return;
                }

                // A negative ActorId means no acting player, which Actor prints as "—".
                PlayerState? actor = context.ActorId >= 0 ? state.GetPlayer(context.ActorId) : null;
                // The actor is padded to 22 characters and the action to 46, so the "||" columns
                // line up. Longer text simply pushes them right. The RNG state is printed as 8 hex
                // digits, so two runs can be compared value by value.
                string line = $"{Seq()}  r{state.RoundNumber}  {Side(command.IssuerTeam)}  " +
                              $"{Actor(actor),-22} {Action(state, command, result, context),-46}" +
                              $" || tura→{Side(state.ActiveTeam)}  left {Remaining(state, Team.TeamA)}" +
                              $"/{Remaining(state, Team.TeamB)}  ap{state.ActionPointsRemaining}" +
                              $"  {Ball(state)}  rng={state.Rng.State:x8}";
                Line(line);

                // The score is checked before the round, so when one command causes both changes,
                // the goal banner comes before the new-round banner.
                ReportScoreChange(state);
                ReportRoundChange(state);
            }
            catch (Exception ex)
            {
                // Zapis nie odpowiada za grę — mecz biegnie dalej bez logu.
                Debug.LogWarning("Log meczu: nie zapisano akcji (" + ex.Message + ").");
            }
        }

        /// <summary>
        /// Builds the action column from the command type and the attempt details stored in the
        /// result. Outcome names are printed through the enums' ToString.
        /// </summary>
        static string Action(MatchState state, MatchCommand command, CommandResult result, CommandContext context)
        {
            switch (command.Type)
            {
                case MatchCommandType.SelectPlayer:
                    return "WYBÓR   " + Cell(context.ActorFrom);
                case MatchCommandType.Deselect:
                    return "COFA WYBÓR";
                case MatchCommandType.Move:
                    PlayerState mover = state.GetPlayer(context.ActorId);
                    return "RUCH    " + Cell(context.ActorFrom) + "→" + Cell(command.TargetCoord) +
                           (mover != null && state.PlayerHasBall(mover.Id) ? "  (z piłką)" : "");
                case MatchCommandType.Pass:
                    PassAttempt pass = result.PassAttempt;
                    string receiver = "#" + Shirt(state, command.TargetPlayerId) + " " + Cell(context.ReceiverCoord);
                    // An intercepted pass names the interceptor's shirt. Otherwise a loose-ball
                    // cell is shown if there is one, and nothing is added if there is not.
                    string spill = pass.Outcome == PassOutcome.Intercepted
                        ? " przez #" + Shirt(state, pass.InterceptorId)
                        : pass.LooseBallCoord.HasValue ? " → luźna " + Cell(pass.LooseBallCoord.Value) : string.Empty;
                    return $"PODANIE →{receiver} ({Pct(pass.Chance)}) = {pass.Outcome}{spill}";
                case MatchCommandType.Tackle:
                    TackleAttempt tackle = result.TackleAttempt;
                    string loose = tackle.LooseBallCoord.HasValue ? " → luźna " + Cell(tackle.LooseBallCoord.Value) : string.Empty;
                    return "ODBIÓR  na #" + Shirt(state, tackle.TargetId) +
                           $" ({Pct(tackle.Forecast.CleanWin)}) = {tackle.Outcome}{loose}";
                case MatchCommandType.Shoot:
                case MatchCommandType.Lob:
                    ShotAttempt shot = result.ShotAttempt;
                    string kind = command.Type == MatchCommandType.Lob ? "LOB   " : "STRZAŁ";
                    string shotLoose = shot.LooseBallCoord.HasValue ? " → luźna " + Cell(shot.LooseBallCoord.Value) : string.Empty;
                    // An off-target shot adds its miss kind, plus signed side and ricochet offsets
                    // unless the kind is None. The format "+0;-0;0" prints 2 as "+2", -1 as "-1"
                    // and 0 as "0". A goal adds its goal kind instead.
                    string info = shot.Outcome == ShotOutcome.OffTarget
                        ? $" miss={shot.Miss.Kind}" + (shot.Miss.Kind == ShotMissKind.None
                            ? string.Empty
                            : $" side={shot.Miss.Side:+0;-0;0}" +
                              $" odbicie={shot.Miss.RicochetOffset:+0;-0;0}")
                        : shot.Outcome == ShotOutcome.Goal ? $" goal={shot.GoalKind}" : string.Empty;
                    return $"{kind}  {Cell(context.ActorFrom)}→{Cell(command.TargetCoord)}" +
                           $" ({Pct(shot.Forecast.Goal)}) = {shot.Outcome}{info}{shotLoose}";
                case MatchCommandType.EndActivation:
                    return "KONIEC AKTYWACJI";
                case MatchCommandType.UndoMove:
                    return "COFNIĘCIE RUCHU → " + Cell(context.ActorFrom);
                default:
                    // Command types without a case of their own are printed by their enum name.
                    return command.Type.ToString();
            }
        }

        /// <summary>
        /// Tor uderzenia tak, jak pokazuje go widok: bramkarz, animacja parady i punkty lotu piłki.
        /// Wpis jest diagnostyczny i nie zmienia wyniku.
        /// </summary>
        public void ShotPresentation(
            ShotAttempt shot,
            GridCoord from,
            GridCoord target,
            PlayerState? keeper,
            GridCoord? keeperVisualCell,
            string saveAnimation,
            bool goalkeeperDives,
            Vector3 ballStart,
            Vector3 frameTarget,
            Vector3 finalTarget,
            Vector3? initialGloveContact,
            float curveDirection,
            float curveAmount)
        {
            if (_closed)
            {
                return;
            }

            try
            {
                // Both the keeper's model cell and the cell the view shows are logged; "?" marks a
                // missing view cell.
                string goalkeeper = keeper == null
                    ? "bramkarz=brak"
                    : $"bramkarz=#{keeper.ShirtNumber} model={Cell(keeper.Coord)} widok=" +
                      (keeperVisualCell.HasValue ? Cell(keeperVisualCell.Value) : "?");
                string gloveContact = initialGloveContact.HasValue
                    ? " rękawica0=" + World(initialGloveContact.Value)
                    : string.Empty;
                Line($"      ~ TOR {Cell(from)}→{Cell(target)} wynik={shot.Outcome}" +
                     $" animacja={saveAnimation} parada={(goalkeeperDives ? "tak" : "nie")} " +
                     $"{goalkeeper} start={World(ballStart)} rama={World(frameTarget)} " +
                     $"koniec={World(finalTarget)}{gloveContact} krzywa={Float(curveDirection)}/{Float(curveAmount)}");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Log meczu: nie zapisano toru strzału (" + ex.Message + ").");
            }
        }

        /// <summary>Dowolna dodatkowa uwaga o przebiegu meczu.</summary>
        public void Note(string text)
        {
            if (_closed)
            {
                return;
            }

            // Unlike Command and ShotPresentation, this write has no try/catch around it.
            Line("      ~ " + text);
        }

        /// <summary>
        /// Chooses the scorer by which side's score changed, with A checked first. For example, a
        /// previous score of 1:0 and a new one of 1:1 is credited to B. The positions line after
        /// the banner shows the restart setup.
        /// </summary>
        void ReportScoreChange(MatchState state)
        {
            if (state.ScoreA == _lastScoreA && state.ScoreB == _lastScoreB)
            {
                return;
            }

            Team scorer = state.ScoreA != _lastScoreA ? Team.TeamA : Team.TeamB;
            _lastScoreA = state.ScoreA;
            _lastScoreB = state.ScoreB;
            Line($"      *** GOL dla {Side(scorer)} — {state.ScoreA}:{state.ScoreB}; " +
                 $"wznawia {Side(state.ActiveTeam)} ***");
            Line("      " + Positions(state));
            if (state.IsMatchOver)
            {
                Line($"      *** KONIEC MECZU — wygrywa {Side(state.Winner!.Value)} ***");
            }
        }

        /// <summary>
        /// Prints the same round banner and positions line as the header, so every round in the
        /// file starts the same way.
        /// </summary>
        void ReportRoundChange(MatchState state)
        {
            if (state.RoundNumber == _lastRound)
            {
                return;
            }

            _lastRound = state.RoundNumber;
            Line("");
            Line($">>> RUNDA {state.RoundNumber} — zaczyna {Side(state.ActiveTeam)} <<<");
            Line("    " + Positions(state));
        }

        static string Squad(MatchState state, Team team)
        {
            // Each entry looks like "#7 Name(GK) c1", listed in the order state.Players gives.
            return string.Join("  ", state.Players
                .Where(player => player.Team == team)
                .Select(player => $"#{player.ShirtNumber} {Name(player)}" +
                                  (player.IsGoalkeeper ? "(GK)" : string.Empty) + " " + Cell(player.Coord)));
        }

        /// <summary>
        /// Lists all players of both teams as side, shirt and cell, for example "A#7c1", followed
        /// by the ball state.
        /// </summary>
        static string Positions(MatchState state)
        {
            string players = string.Join("  ", state.Players
                .Select(player => $"{Side(player.Team)}#{player.ShirtNumber}{Cell(player.Coord)}"));
            return "poz: " + players + "  " + Ball(state);
        }

        static string Ball(MatchState state)
        {
            // A carrier takes priority over a loose-ball cell. With neither, the ball is shown as
            // "—".
            PlayerState? carrier = state.BallOwner;
            if (carrier != null)
            {
                return $"piłka:{Side(carrier.Team)}#{carrier.ShirtNumber}";
            }

            return state.LooseBallCoord.HasValue ? "piłka:luźna " + Cell(state.LooseBallCoord.Value) : "piłka:—";
        }

        /// <summary>Zapis kratki: kolumna literą, wiersz liczony od 1.</summary>
        public static string Cell(GridCoord coord)
        {
            // The column letter is clamped to a–z: X 4, Y 3 gives "e4", and X 30 gives "z". The
            // row is not clamped, so Y -1 prints as row 0.
            char column = (char)('a' + Mathf.Clamp(coord.X, 0, 25));
            return $"{column}{coord.Y + 1}";
        }

        static string World(Vector3 point)
        {
            // Invariant culture keeps '.' as the decimal point, so the commas between coordinates
            // stay unambiguous. Values show at most three decimals.
            return System.FormattableString.Invariant($"({point.x:0.###},{point.y:0.###},{point.z:0.###})");
        }

        static string Float(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        static int Remaining(MatchState state, Team team)
        {
            // Counts that team's players who have not yet activated this round.
            return state.Players.Count(player => player.Team == team && !player.HasActivated);
        }

        static string Actor(PlayerState? player)
        {
            if (player != null)
            {
                return $"#{player.ShirtNumber} {Name(player)}";
            }
            return "—";
        }

        static string Name(PlayerState player)
        {
            if (!string.IsNullOrWhiteSpace(player.DisplayName))
            {
                return player.DisplayName;
            }
            // Players without a display name fall back to their Id, for example "gracz3".
            return $"gracz{player.Id}";

        }

        static string Shirt(MatchState state, int playerId)
        {
            // Negative or unknown ids print "?".
            PlayerState? player = playerId >= 0 ? state.GetPlayer(playerId) : null;
            return player != null ? player.ShirtNumber.ToString() : "?";
        }

        static string Side(Team team)
        {
            return team == Team.TeamA ? "A" : "B";
        }

        static string Pct(double value)
        {
            // Rounded to a whole percent: 0.456 becomes "46%".
            return (value * 100.0).ToString("0", CultureInfo.InvariantCulture) + "%";
        }

        string Seq()
        {
            // Padded to four digits; past 9999 the number simply grows longer.
            return (++_sequence).ToString("0000");
        }

        void Line(string text)
        {
            _writer.WriteLine(text);
        }

        /// <summary>Krótka wersja nazwy do nazwy pliku — bez spacji i znaków specjalnych.</summary>
        static string Slug(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "team";
            }

            var builder = new StringBuilder();
            foreach (char ch in value!)
            {
                // Every character that is not a letter or digit becomes '-', and the result is
                // trimmed: "FC Lions!" becomes "fc-lions". A name made only of symbols ends up as
                // an empty slug.
                builder.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '-');
            }

            return builder.ToString().Trim('-');
        }

        /// <summary>Zostawia kilkadziesiąt ostatnich meczów — pełny zapis zajmuje sporo miejsca.</summary>
        static void PruneOldLogs()
        {
            try
            {
                var folder = new DirectoryInfo(Folder);
                // Sorted newest first by last write time, so index 40 and beyond are deleted.
                // Pruning runs before the new file is created, leaving at most 41 logs afterwards.
                // Errors are ignored so pruning never blocks logging.
                var logs = folder.GetFiles("*.log").OrderByDescending(file => file.LastWriteTimeUtc).ToList();
                for (int i = 40; i < logs.Count; i++)
                {
                    logs[i].Delete();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Zamyka plik stemplem końcowym. Można wywoływać wielokrotnie.</summary>
        public void Close(string reason)
        {
            // A repeated call returns here, so only the first reason is written.
            if (_closed)
            {
                return;
            }

            try
            {
                Line("");
                Line("=== KONIEC ZAPISU: " + reason + " ===");
            }
            catch (Exception)
            {
                // Plik mógł zniknąć razem z aplikacją — nie ciągniemy wyjątku do Unity.
            }

            // Set even when the footer write failed, so no later call touches the writer.
            _closed = true;
            try
            {
                _writer?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // Closes with a generic reason. After an explicit Close it does nothing.
            Close("zamknięcie sceny");
        }
    }
}
