using System;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Every member is static, so board size, configured nations and repeat memory are shared by
    /// every caller in the process. Configuring a second match overwrites the first match's
    /// settings rather than keeping two sets side by side.
    /// </summary>
    public static class MatchCommentary
    {
        /// <summary>
        /// Board width in cells, read by every zone helper: Progress, the thirds and the penalty
        /// box. Until Configure runs, all geometry is computed for an 18-column board.
        /// </summary>
        private static int _width = 18;
        /// <summary>
        /// Board height in cells. It drives IsWing and the vertical extent of the penalty box, and
        /// defaults to 12 rows before Configure.
        /// </summary>
        private static int _height = 12;

        /// <summary>
        /// Shared zero-length result for line pools that have nothing for a given moment. PickFresh
        /// returns null for it, so Flavour moves on to its next pool instead of emitting text.
        /// </summary>
        private static readonly string[] None = Array.Empty<string>();


        /// <summary>
        /// Updates only the board size. The nations and the repeat memory (_lastFlavour,
        /// _previousFlavour) stay as they were; the three-argument overload calls this method and
        /// then resets them.
        /// </summary>
        public static void Configure(BoardConfig config)
        {
            // Values are copied in without a range check. On a width of 3, InOwnThird covers
            // progress 0 only (3 / 3 = 1) and InFinalThird covers progress 2 only ((3 * 2) / 3 =
            // 2).
            _width = config.Width;
            _height = config.Height;
        }

        /// <summary>
        /// Selects which set of surprise lines LowChanceReaction draws from. Pass and Shot have
        /// their own sets; any other value, which here means Tackle, reaches the tackle set through
        /// the switch's default arm.
        /// </summary>
        private enum ChanceEvent
        {
            Pass,
            Shot,
            Tackle
        }

        /// <summary>
        /// Wing rows are the two outermost rows next to each touchline. With height 12, rows 0, 1,
        /// 10 and 11 count as wide and rows 2 to 9 as central. On a board only three rows high
        /// every row qualifies, because Y &lt;= 1 and Y &gt;= 1 together cover rows 0 to 2.
        /// </summary>
        private static bool IsWing(GridCoord coord)
        {
            return coord.Y <= 1 || coord.Y >= _height - 2;
        }

        /// <summary>
        /// Measures how far a cell lies toward the opponent's goal, in columns, the same way for
        /// both teams. TeamA attacks toward higher X, so its progress is X itself; TeamB is
        /// mirrored. On the 18-wide default, TeamB at X = 17 has progress 0 and at X = 0 has
        /// progress 17. Progress 0 therefore marks a team's own goal-line column, which
        /// GoalkeeperMove and EndTurn test directly.
        /// </summary>
        private static int Progress(Team team, GridCoord coord)
        {
            return team == Team.TeamA ? coord.X : (_width - 1 - coord.X);
        }

        /// <summary>
        /// The own-third limit uses integer division of the width. For width 18 the limit is 6, so
        /// progress 0 to 5 counts. For width 20 the limit is still 6, so the three thirds are
        /// uneven.
        /// </summary>
        private static bool InOwnThird(Team team, GridCoord coord)
        {
            return Progress(team, coord) < _width / 3;
        }

        /// <summary>
        /// The final third starts at (2 * width) / 3 with integer division: progress 12 to 17 on
        /// width 18, and 13 to 19 on width 20. Cells between the own-third and final-third limits
        /// form the middle band, which neither helper reports.
        /// </summary>
        private static bool InFinalThird(Team team, GridCoord coord)
        {
            return Progress(team, coord) >= (_width * 2) / 3;
        }

        /// <summary>
        /// Tests whether a cell lies in the penalty box at the end that the given team attacks. The
        /// box is at most four columns deep (a quarter of the width if that is smaller) and at most
        /// eight rows tall (60 percent of the height if smaller), centred vertically. On the 18 by
        /// 12 default this gives depth 4 and box height 7.2, so rows 2 to 9 qualify, with columns
        /// 14 to 17 for TeamA and columns 0 to 3 for TeamB.
        /// </summary>
        private static bool InOpponentBox(Team team, GridCoord coord)
        {
            double depth = Math.Min(4d, _width / 4d);
            double boxHeight = Math.Min(8d, _height * 0.6);
            // Cells are tested by their centre (index + 0.5), so a box edge that falls inside a
            // cell includes the cell only when its centre is inside. On the default board row 1
            // has centre 1.5, below the 2.4 lower edge, so it lies outside the box, while row 2
            // (centre 2.5) lies inside.
            double row = coord.Y + 0.5;

            // Rows outside the centred vertical band are rejected before the depth test. The band
            // is symmetric around the middle of the board, running from (height - boxHeight) / 2
            // to (height + boxHeight) / 2, which is 2.4 to 9.6 on the default board.
            if (row < (_height - boxHeight) * 0.5 || row > (_height + boxHeight) * 0.5)
                return false;

            // TeamA's target box is at the high-X end and TeamB's at X = 0. For TeamA on the
            // default board, X = 13 has centre 13.5, short of 18 - 4 = 14, so the box starts at
            // column 14. For TeamB, X = 3 has centre 3.5, which is within depth 4, while X = 4
            // (centre 4.5) is not.
            return team == Team.TeamA
                ? (coord.X + 0.5) >= (_width - depth)
                : (coord.X + 0.5) <= depth;
        }

        /// <summary>
        /// Builds the kick-off sentence and up to two tails: a nation line for the kicking side
        /// drawn through TeamFlavour, and a sentence contrasting both configured teams' styles from
        /// StyleClash. Assemble keeps the plain kick-off sentence before the detail marker, so
        /// ForDisplay without details shows only that sentence.
        /// </summary>
        public static string KickOff(string teamName, Team team)
        {
            return Assemble(
                KickOff(teamName),
                TeamFlavour(team, CommentaryMoment.KickOff),
                StyleClash());
        }

        /// <summary>
        /// Plain kick-off sentence with the team name concatenated into each candidate. It has no
        /// tails and therefore no detail marker, which is why the overload above can pass it to
        /// Assemble as the core.
        /// </summary>
        public static string KickOff(string teamName)
        {
            return Pick(
                "Sędzia daje sygnał — zaczynamy! Pierwsze podanie należy do: " + teamName + ".",
                "Piłka na środku, gwizdek w ruch — " + teamName + " rozpoczyna spotkanie!",
                "Zaczynamy! Taktyka taktyką, ale teraz trzeba jeszcze trafić w piłkę. Rozpoczyna " + teamName + ".",
                "Wszystko gotowe: piłka okrągła, bramki dwie, wynik jeszcze uczciwy. Zaczyna " + teamName + "!",
                "Trenerzy skończyli rysować strzałki, teraz strzałki muszą pobiec same. " + teamName + " przy piłce!",
                "Murawa przycięta, plany dopięte, nerwy w normie sportowej — " + teamName + " na rozpoczęciu!",
                "Gwizdek, pierwszy dotyk i już nie ma odwrotu — " + teamName + " rusza do boju!",
                "Zero na tablicy, sto procent nadziei na trybunach. Zaczyna " + teamName + "!",
                "Od tej piłki wszystko się zaczyna. " + teamName + " przejmuje ster.");
        }

        /// <summary>
        /// A team's own box is the box its opponent attacks, so this reuses InOpponentBox for
        /// team.Opponent(). For TeamA on the default board that is columns 0 to 3, rows 2 to 9.
        /// </summary>
        private static bool InOwnBox(Team team, GridCoord coord)
        {
            return InOpponentBox(team.Opponent(), coord);
        }

        /// <summary>
        /// Describes one player's move between two cells. The checks run in a fixed order and the
        /// first match returns: keeper, loose-ball pickup, movement without the ball, taking on the
        /// keeper, dribbling under pressure, entering the box, wing runs, cutting inside, dropping
        /// back, entering the final third, then plain forward, backward or sideways carries. Many
        /// moves satisfy several tests, so reordering them changes which sentence a move gets. Only
        /// branches wrapped in Flavoured can carry a detail tail.
        /// </summary>
        public static string Move(PlayerState player, GridCoord from, GridCoord to, bool hadBall, bool underPressure, bool collectedLooseBall = false, bool challengingGoalkeeper = false, Possession possession = Possession.Own, bool wasMarked = false, GridCoord? ballCoord = null)
        {
            Team team = player.Team;
            // Progress difference, positive toward the opponent's goal for either team. TeamA
            // moving from X 5 to X 8 gives 3. TeamB moving from X 10 to X 7 on width 18 goes from
            // progress 7 to progress 10, which also gives 3.
            int forward = Progress(team, to) - Progress(team, from);
            bool wasWide = IsWing(from);
            bool isWide = IsWing(to);

            // Keepers are routed before the loose-ball check, so a keeper who collects a loose
            // ball gets the box-aware wording in GoalkeeperMove rather than the outfield recovery
            // lines.
            if (player.IsGoalkeeper)
                return GoalkeeperMove(player, from, to, hadBall, collectedLooseBall, possession, ballCoord);

            // Checked before hadBall, so a player who started without the ball but picked up a
            // loose one is reported as a recovery, not as an off-ball run.
            if (collectedLooseBall)
            {
                return Flavoured(player, CommentaryMoment.Recovery, Pick(
                    Name(player) + " dopada do luźnej piłki i przejmuje ją.",
                    Name(player) + " jest pierwszy przy piłce — akcja może toczyć się dalej.",
                    Name(player) + " rusza do piłki i zbiera ją przed rywalami.",
                    Name(player) + " wygrywa wyścig do piłki i obejmuje ją w posiadanie.",
                    Name(player) + " czyta sytuację najlepiej i przejmuje luźną piłkę."));
            }

            // Past this point the player carried the ball through the whole move; off-ball
            // movement is handled by OffBallMove according to possession.
            if (!hadBall)
                return OffBallMove(player, from, to, forward, wasWide, isWide, possession, wasMarked);

            // Taking on the keeper outranks both pressure and the zone tests. A carrier who is
            // pressed and facing the keeper at the same time gets these lines.
            if (challengingGoalkeeper)
            {
                return Flavoured(player, CommentaryMoment.Dribble, Pick(
                    Name(player) + " bierze bramkarza na zwód i próbuje go minąć!",
                    Name(player) + " rusza prosto na bramkarza — teraz liczy się jeden dobry dotyk.",
                    Name(player) + " przekłada piłkę przy bramkarzu i szuka drogi do pustej bramki!",
                    Name(player) + " próbuje położyć bramkarza zwodem i przejść obok niego.",
                    Name(player) + " mija bramkarza z piłką przy nodze — robi się naprawdę groźnie!",
                    Name(player) + " wyczekuje ruch bramkarza i dryblingiem schodzi mu z drogi.",
                    Name(player) + " wchodzi w pojedynek sam na sam i próbuje objechać bramkarza.",
                    Name(player) + " robi zwód przed golkiperem — bramka przez moment stoi otworem!"));
            }

            // The technical-dribbler variant must come before the generic pressure branch below,
            // which would otherwise catch the same moves.
            if (underPressure && player.IsTechnicalDribbler)
            {
                return Flavoured(player, CommentaryMoment.Dribble, Pick(
                    Name(player) + " pokazuje zwód ciałem i mija rywala z piłką przy nodze!",
                    Name(player) + " balansuje barkami, przekłada ciężar i wychodzi obok obrońcy!",
                    Name(player) + " sprzedaje rywalowi prosty zwód i przyspiesza w drugą stronę!",
                    Name(player) + " technicznym balansem ciała robi sobie przejście obok przeciwnika!",
                    Name(player) + " prowadzi piłkę blisko stopy, zwód — i rywal zostaje pół kroku z tyłu!"));
            }

            // Any other pressured carry lands here whatever its direction or zone. The zone-based
            // tests that follow therefore apply only to unpressured carries.
            if (underPressure)
            {
                return Flavoured(player, CommentaryMoment.Dribble, Pick(
                    Name(player) + " drybluje pod presją i utrzymuje piłkę przy nodze.",
                    Name(player) + " wdaje się w drybling — rywal jest tuż obok.",
                    Name(player) + " prowadzi piłkę między rywalami. To już drybling, nie spacer.",
                    Name(player) + " wychodzi z dryblingu mimo ciasnego krycia.",
                    Name(player) + " drybluje w tłoku i nie oddaje piłki ani na centymetr.",
                    Name(player) + " przyspiesza z piłką, rywal doskakuje — zaczyna się pojedynek nerwów.",
                    Name(player) + " bierze przeciwnika na siebie i przebija się z piłką dalej.",
                    Name(player) + " ma rywala na plecach, ale dryblingiem utrzymuje kierunek akcji.",
                    Name(player) + " zatańczył z obrońcą i nadal ma piłkę. Publiczność podnosi głos!"));
            }

            // Fires only when this move crosses into the box. A carry that starts and ends inside
            // the box fails the second test and falls through to the direction checks.
            if (InOpponentBox(team, to) && !InOpponentBox(team, from))
            {
                return Flavoured(player, CommentaryMoment.BoxEntry, Pick(
                    Name(player) + " wchodzi w pole karne — robi się gorąco!",
                    Name(player) + " melduje się w polu karnym. Obrona prosi o dokumenty.",
                    Name(player) + " wdziera się w szesnastkę! Tu każdy kontakt to nagłówek.",
                    Name(player) + " zapuszcza się w pole karne — teraz liczy się każdy metr.",
                    Name(player) + " wchodzi do szesnastki, a z nim całe napięcie tej akcji.",
                    Name(player) + " melduje się w polu karnym — bramkarz przestaje mrugać."));
            }

            // A wing run must end in a wing row and gain at least two columns. wasWide chooses
            // between running along the line and moving out to it: on a 12-row board, Y 1 to Y 0
            // with forward 2 uses the first pool, while Y 4 to Y 1 uses the second.
            if (isWide && forward >= 2)
            {
                return Flavoured(player, CommentaryMoment.WingRun, wasWide ? Pick(
                    Name(player) + " pędzi w rajdzie skrzydłem!",
                    Name(player) + " ciągnie akcję skrzydłem — kreda pryska spod butów!",
                    Name(player) + " rozpędza się przy linii bocznej. Boczny obrońca ma dziś biegowe święto.",
                    Name(player) + " sunie wzdłuż linii jak pociąg pospieszny — bez przystanków.",
                    Name(player) + " rusza skrzydłem, nabiera szybkości i niesie tę akcję coraz wyżej!",
                    Name(player) + " ma przed sobą korytarz przy linii — rusza w rajd bez oglądania się za siebie!")
                : Pick(
                    Name(player) + " schodzi na skrzydło i od razu rusza z tempem.",
                    Name(player) + " ucieka na skrzydło — tam jest trawa, przestrzeń i przyszłość akcji.",
                    Name(player) + " zmienia tor na skrzydłowy i wrzuca wyższy bieg."));
            }

            // Reaching a wing row from a central row with less than two columns gained.
            if (isWide && !wasWide)
            {
                return Pick(
                    Name(player) + " schodzi na skrzydło i rozciąga grę.",
                    Name(player) + " przesuwa się do linii bocznej — ktoś musi robić szerokość.",
                    Name(player) + " zajmuje skrzydło. Środek był dziś wyjątkowo zatłoczony.");
            }

            // Cutting in from the wing needs at least one column of progress. A purely sideways
            // move from the wing into the centre falls through to later branches.
            if (wasWide && !isWide && forward >= 1)
            {
                return Pick(
                    Name(player) + " schodzi ze skrzydła do środka — szuka krótszej drogi do bramki.",
                    Name(player) + " wjeżdża ze skrzydła w środek pola. Obrona przelicza ustawienie.",
                    Name(player) + " opuszcza linię boczną i tnie do środka jak po sznurku.");
            }

            // Backward carries that end in the team's own third. Defenders get lines about
            // returning to their post; every other role gets lines about dropping deep to help.
            if (forward < 0 && InOwnThird(team, to))
            {
                if (player.Role != PlayerRole.Defender)
                {
                    return Pick(
                        Name(player) + " cofa się aż do własnej tercji — gaszenie pożaru czas zacząć.",
                        Name(player) + " wraca głęboko na własną połowę wspomagać obronę.",
                        Name(player) + " zjeżdża pod własną bramkę. Romantyzm ataku odłożony na później.");
                }

                return Pick(
                    Name(player) + " wraca na linię obrony — porządek musi być.",
                    Name(player) + " melduje się z powrotem w defensywie. Dom jest tam, gdzie własne pole karne.",
                    Name(player) + " wraca na swoją pozycję. Wycieczka się skończyła, zaczyna się służba.");
            }

            // Needs both a gain of two or more columns and a crossing into the final third during
            // this move. A one-column step over the line is not reported here.
            if (forward >= 2 && InFinalThird(team, to) && !InFinalThird(team, from))
            {
                return Pick(
                    Name(player) + " wjeżdża środkiem w tercję ataku!",
                    Name(player) + " przekracza linię ostatniej tercji — zaczyna się właściwa część meczu.",
                    Name(player) + " wprowadza grę w strefę podbramkową. Obrona kończy pogaduszki.");
            }

            // Remaining wide carries: moves that started and ended in a wing row with less than
            // two columns gained, other than backward moves into the own third, which returned
            // earlier.
            if (isWide)
            {
                return Pick(
                    Name(player) + " nabiera tempa przy linii bocznej.",
                    Name(player) + " trzyma się linii jak komentator swojej pierwszej diagnozy.",
                    Name(player) + " patroluje skrzydło. Ktoś to skrzydło w końcu musi zamieszkać.");
            }

            // Central carries that gained two or more columns without triggering an earlier zone
            // line.
            if (forward >= 2)
            {
                return Pick(
                    Name(player) + " odważnie rusza do przodu.",
                    Name(player) + " wchodzi z piłką w wolną przestrzeń.",
                    Name(player) + " przyspiesza — obrona ma teraz temat do rozmowy.",
                    Name(player) + " rusza przed siebie, jakby znał wynik z przyszłości.",
                    Name(player) + " gna do przodu. GPS by się zdziwił, trener jest zachwycony.",
                    Name(player) + " rusza z piłką i od razu zjada kilka metrów murawy.",
                    Name(player) + " prowadzi akcję do przodu — tempo rośnie z każdym krokiem.",
                    Name(player) + " rozpoczyna rajd z piłką. Jest przestrzeń, jest tempo, jest szansa!",
                    Name(player) + " rusza z piłką przez środek — teraz obrona musi podjąć decyzję.",
                    Name(player) + " niesie piłkę do przodu, a cały zespół przesuwa się razem z nim.",
                    Name(player) + " zobaczył wolny korytarz i natychmiast ruszył w rajd.");
            }

            // Backward carries that end outside the own third; those ending inside it returned at
            // the own-third branch.
            if (forward < 0)
            {
                return Pick(
                    Name(player) + " cofa się i szuka miejsca do rozegrania.",
                    Name(player) + " wybiera wariant bezpieczny. Bardzo bezpieczny. Wręcz domowy.",
                    Name(player) + " zawraca — czasem krok w tył to początek dwóch kroków do przodu.",
                    Name(player) + " cofa się z piłką. Odwrót taktyczny, nie mylić z ucieczką.");
            }

            // Fallback for central carries that gained zero or one column, including sideways
            // moves and a move to the same cell.
            return Pick(
                Name(player) + " zmienia kierunek prowadzenia piłki.",
                Name(player) + " przesuwa się z piłką między formacjami.",
                Name(player) + " osłania piłkę i szuka kilku centymetrów swobody.",
                Name(player) + " prowadzi piłkę między rywalami jak kurier na starówce.",
                Name(player) + " spokojnie przemieszcza się z piłką i rozgląda za dalszym rozwiązaniem.");
        }

        /// <summary>
        /// Keeper-specific move lines. retreat counts the columns moved back toward the own goal
        /// and is negative when the keeper steps out. The tests run in order: loose-ball pickup,
        /// leaving the box, re-entering it, returning to the goal line, any other retreat, a step
        /// out of two or more columns, a one-column step out, and finally a sideways shuffle.
        /// </summary>
        private static string GoalkeeperMove(PlayerState player, GridCoord from, GridCoord to, bool hadBall, bool collectedLooseBall, Possession possession, GridCoord? ballCoord)
        {
            int retreat = Progress(player.Team, from) - Progress(player.Team, to);
            // Side naming is mirrored by team so that it follows each keeper's attacking
            // direction. A rising Y counts as leftward for TeamA and a falling Y for TeamB: TeamA
            // moving from Y 5 to Y 6 and TeamB moving from Y 6 to Y 5 both count as left.
            bool towardLeft = ((to.Y - from.Y) * (player.Team == Team.TeamA ? 1 : -1)) > 0;
            bool wasInBox = InOwnBox(player.Team, from);
            bool isInBox = InOwnBox(player.Team, to);
            // True only when the keeper ends on progress 0, the own goal-line column, after
            // starting away from it. A keeper already on the line who shuffles sideways does not
            // count.
            bool returnedToLine = Progress(player.Team, to) == 0 && Progress(player.Team, from) > 0;

            // A loose-ball pickup has three cases by box position: ending outside the own box,
            // coming back into it while collecting, and staying inside it throughout.
            if (collectedLooseBall)
            {
                if (!isInBox)
                {
                    return Pick(
                        Name(player) + " wychodzi poza pole karne i uprzedza rywali przy luźnej piłce.",
                        Name(player) + " zapuszcza się za szesnastkę, dopada do piłki i opanowuje ją nogami.",
                        Name(player) + " daleko od bramki przejmuje luźną piłkę, zanim zrobi się groźnie.");
                }

                if (!wasInBox)
                {
                    return Pick(
                        Name(player) + " wraca w pole karne i przejmuje luźną piłkę.",
                        Name(player) + " cofa się do własnej szesnastki i zabezpiecza piłkę.",
                        Name(player) + " melduje się z powrotem w polu karnym — piłka jest już pod kontrolą.");
                }

                return Pick(
                    Name(player) + " wychodzi do luźnej piłki i pewnie ją zbiera.",
                    Name(player) + " skraca dystans w polu karnym i jest pierwszy przy piłce.",
                    Name(player) + " rusza z bramki do piłki — niebezpieczeństwo zażegnane.");
            }

            // The keeper leaves the own box. With the ball, there is a dribbling-out pool. Without
            // it, possession decides: a loose ball; own possession, split by whether ballCoord is
            // known and lies in the final third of the keeper's team; or the opponent in
            // possession. With own possession and a null ballCoord, the second own-possession pool
            // is used.
            if (wasInBox && !isInBox)
            {
                return hadBall
                    ? Pick(
                        Name(player) + " wyprowadza piłkę poza szesnastkę! Bramkarz rusza z nią jak zawodnik z pola.",
                        Name(player) + " opuszcza pole karne z piłką przy nodze — od tej chwili nie pomogą mu rękawice.",
                        Name(player) + " prowadzi piłkę za pole karne. Odważnie, choć jeden zły kontakt otworzy bramkę!")
                    : possession == Possession.Loose
                        ? Pick(
                            Name(player) + " wybiega z pola karnego do wolnej piłki! To wyścig bez miejsca na pomyłkę.",
                            Name(player) + " rzuca bramkę i pędzi za szesnastkę do niczyjej piłki!",
                            Name(player) + " rusza daleko od bramki po wolną piłkę — albo ją zgarnie, albo będzie katastrofa!")
                        : possession == Possession.Own
                            ? ballCoord.HasValue && InFinalThird(player.Team, ballCoord.Value)
                                ? Pick(
                                    Name(player) + " ustawia się bardzo wysoko za polem karnym. Jego drużyna dominuje pod bramką rywala, więc pilnuje przestrzeni za obroną.",
                                    Name(player) + " wychodzi za szesnastkę jak dodatkowy stoper — zespół zamknął rywali, a on zabezpiecza tyły.",
                                    Name(player) + " stoi już poza polem karnym. Cała drużyna napiera, więc bramkarz podchodzi niemal do linii obrony.")
                                : Pick(
                                Name(player) + " ustawia się wysoko za polem karnym i pilnuje przestrzeni za obroną.",
                                Name(player) + " wychodzi za szesnastkę jak dodatkowy stoper, choć akcja nie przeniosła się jeszcze pod bramkę rywala.",
                                Name(player) + " podchodzi poza pole karne, żeby asekurować wysoko ustawioną obronę.")
                            : Pick(
                                Name(player) + " wychodzi z pola karnego, choć piłkę ma rywal! To szalone ryzyko!",
                                Name(player) + " opuszcza szesnastkę przy ataku przeciwnika — bramka zostaje bez ochrony!",
                                Name(player) + " rusza daleko przed bramkę w najgorszym możliwym momencie. Jeden lob i będzie katastrofa!",
                                Name(player) + " za polem karnym, rywal przy piłce — co on robi?! To proszenie się o nieszczęście!");
            }

            // Coming back into the own box from outside, however far the keeper moved.
            if (!wasInBox && isInBox)
            {
                return Pick(
                    Name(player) + " wraca zza szesnastki we własne pole karne.",
                    Name(player) + " cofa się do pola karnego i znów ustawia bliżej bramki.",
                    Name(player) + " kończy wycieczkę poza szesnastkę i wraca pod bramkę.");
            }

            // A return to the line is also a retreat, so it is tested before the general retreat
            // branch to get the more specific wording.
            if (returnedToLine)
            {
                return Pick(
                    Name(player) + " cofa się na linię bramkową i zabezpiecza bramkę.",
                    Name(player) + " wraca między słupki — koniec wyjścia, czas pilnować linii.",
                    Name(player) + " robi krok w tył i ponownie ustawia się na linii.");
            }

            // Any other backward step: either inside the box or between two cells outside it.
            if (retreat > 0)
            {
                return Pick(
                    Name(player) + " cofa się w stronę własnej bramki.",
                    Name(player) + " skraca drogę do linii bramkowej i ustawia się głębiej.",
                    Name(player) + " wraca bliżej bramki, porządkując ustawienie.");
            }

            // The big step out comes before the general step out because the smaller condition
            // retreat < 0 also covers it.
            if (retreat <= -2)
            {
                return Pick(
                    Name(player) + " wyskakuje co najmniej dwa pola do przodu! Skraca kąt, ale wystawia się na loba.",
                    Name(player) + " rusza daleko od linii — odważnie, lecz teraz piłka przerzucona górą może go zgubić!",
                    Name(player) + " agresywnie wychodzi przed bramkę. Napastnik już może myśleć o lobie!",
                    Name(player) + " robi duży krok naprzód i zostawia sporo miejsca nad sobą. To zaproszenie do loba!");
            }

            // Only a step out of exactly one column reaches this branch, since steps of two or
            // more returned above.
            if (retreat < 0)
            {
                return Pick(
                    Name(player) + " wychodzi do przodu i zmniejsza przestrzeń przed bramką.",
                    Name(player) + " odważnie rusza od linii, żeby skrócić kąt.",
                    Name(player) + " przesuwa się wyżej przed bramkę i czyta dalszy rozwój akcji.");
            }

            // No column change (retreat 0). When Y does not change either, towardLeft is false and
            // the right-hand lines are used.
            return !towardLeft
                ? Pick(
                    Name(player) + " przesuwa się w prawą stronę bramki i poprawia ustawienie.",
                    Name(player) + " robi ruch w prawo, pilnując bliższego sektora.",
                    Name(player) + " koryguje pozycję w prawo bez opuszczania swojej strefy.")
                : Pick(
                    Name(player) + " przesuwa się w lewą stronę bramki i poprawia ustawienie.",
                    Name(player) + " robi ruch w lewo, pilnując bliższego sektora.",
                    Name(player) + " koryguje pozycję w lewo bez opuszczania swojej strefy.");
        }

        /// <summary>
        /// Off-ball movement. Opponent or loose possession is passed to the dedicated methods
        /// first. With the own team in possession the order is: box entry, moving out wide, forward
        /// runs of two or more columns, backward moves, shaking off a marker, then a generic
        /// repositioning line.
        /// </summary>
        private static string OffBallMove(PlayerState player, GridCoord from, GridCoord to, int forward, bool fromWing, bool toWing, Possession possession, bool wasMarked)
        {
            Team team = player.Team;

            if (possession == Possession.Opponent)
                return DefensiveOffBallMove(player, from, to, forward, fromWing, toWing);

            if (possession == Possession.Loose)
                return LooseBallOffBallMove(player, to, forward);

            // wasMarked is evaluated while the candidate list is built, so it changes the wording
            // of only one of the five candidates; the other four are offered either way.
            if (InOpponentBox(team, to) && !InOpponentBox(team, from))
            {
                return Flavoured(player, CommentaryMoment.BoxEntry, Pick(
                    Name(player) + " wbiega w pole karne i czeka na podanie.",
                    Name(player) + " rusza w szesnastkę — obrona musi go pilnować.",
                    Name(player) + " atakuje wolne miejsce w polu karnym.",
                    wasMarked ? Name(player) + " urywa się obrońcom i wpada w szesnastkę!" : Name(player) + " wbiega w niepilnowaną przestrzeń w szesnastce!",
                    Name(player) + " przecina linię obrony. Teraz wszystko zależy od podającego."));
            }

            // Only a move from a central row to a wing row counts here. A run along the wing is
            // judged by its forward gain below.
            if (toWing && !fromWing)
            {
                return Pick(
                    Name(player) + " wychodzi szeroko na skrzydło.",
                    Name(player) + " rusza do linii i rozciąga ustawienie.",
                    Name(player) + " zajmuje skrzydło, dając kolegom opcję podania.");
            }

            // As in the box-entry branch, wasMarked alters only one candidate among the seven.
            if (forward >= 2)
            {
                return Pick(
                    Name(player) + " rusza i wychodzi na wolną pozycję.",
                    Name(player) + " podłącza się do akcji ofensywnej.",
                    wasMarked ? Name(player) + " robi wybieg, próbując zgubić krycie." : Name(player) + " robi wybieg w niepilnowaną strefę.",
                    Name(player) + " przyspiesza i otwiera linię podania.",
                    Name(player) + " rusza dokładnie w tempo — partner już powinien go widzieć.",
                    Name(player) + " wykonuje dynamiczny wybieg i rozrywa ustawienie rywali.",
                    Name(player) + " ruchem bez piłki robi miejsce kolegom.");
            }

            // Any backward off-ball move counts here. Unlike the ball-carrier branch in Move,
            // there is no own-third requirement; role alone chooses the pool.
            if (forward < 0)
            {
                if (player.Role != PlayerRole.Defender)
                {
                    return Pick(
                        Name(player) + " wraca, żeby pomóc w ustawieniu.",
                        Name(player) + " cofa się i szuka nowej pozycji.");
                }

                return Pick(
                    Name(player) + " wraca na linię obrony.",
                    Name(player) + " cofa się i odbudowuje defensywę.");
            }

            // Marked players who gained zero or one column and did not reach a wing from the
            // centre.
            if (wasMarked)
            {
                return Pick(
                    Name(player) + " próbuje ruchem zgubić rywala.",
                    Name(player) + " urywa się spod krycia i szuka wolnego miejsca.",
                    Name(player) + " wychodzi z cienia obrońcy i melduje się w lepszej pozycji.",
                    Name(player) + " zmienia pozycję, żeby uciec spod opieki przeciwnika.");
            }

            // Generic repositioning for unmarked players with little or no forward gain.
            return Pick(
                Name(player) + " przesuwa się i pokazuje do podania.",
                Name(player) + " zmienia pozycję.",
                Name(player) + " szuka miejsca między formacjami.",
                Name(player) + " przestawia się w wolnej strefie — nikt go tu nie pilnuje.");
        }

        /// <summary>
        /// Off-ball movement while the opponent has the ball. The order is: entering the own box,
        /// pressing forward by two or more columns, dropping back, moving out wide, then holding
        /// shape. Every branch goes through Flavoured, with Pressing only for the forward press and
        /// DefensiveShape elsewhere, so a flavour tail appears with odds of 0.25 or 0.18 from
        /// FlavourChance.
        /// </summary>
        private static string DefensiveOffBallMove(PlayerState player, GridCoord from, GridCoord to, int forward, bool fromWing, bool toWing)
        {
            Team team = player.Team;

            // Uses InOwnBox, the box the opponent attacks, and reports only the move that crosses
            // into it. Moves that stay inside the box go on to the direction tests.
            if (InOwnBox(team, to) && !InOwnBox(team, from))
            {
                return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                    Name(player) + " cofa się do własnego pola karnego i zamyka drogę do bramki.",
                    Name(player) + " wraca do szesnastki — przy piłce rywala każdy dodatkowy obrońca jest na wagę złota.",
                    Name(player) + " melduje się we własnym polu karnym i szuka rywala do krycia."));
            }

            if (forward >= 2)
            {
                return Flavoured(player, CommentaryMoment.Pressing, Pick(
                    Name(player) + " rusza do pressingu i skraca dystans do rywala.",
                    Name(player) + " doskakuje do przeciwnika — chce odebrać piłkę wysoko.",
                    Name(player) + " atakuje posiadacza piłki i zabiera mu czas na decyzję.",
                    Name(player) + " wychodzi do rywala. Nie ma piłki, więc idzie ją odzyskać.",
                    Name(player) + " zwiększa tempo pressingu — rywal musi się teraz spieszyć."));
            }

            if (forward < 0)
            {
                // Role picks the pool: defenders rebuild the back line, while every other role
                // drops behind the ball. The flavour moment is DefensiveShape in both cases.
                return Flavoured(player, CommentaryMoment.DefensiveShape, player.Role == PlayerRole.Defender
                    ? Pick(
                        Name(player) + " cofa się i odbudowuje linię obrony.",
                        Name(player) + " wraca na pozycję — przy piłce rywala priorytetem jest ustawienie.",
                        Name(player) + " zjeżdża niżej i zamyka przestrzeń za plecami.")
                    : Pick(
                        Name(player) + " wraca za linię piłki i pomaga w defensywie.",
                        Name(player) + " cofa się do bloku — teraz liczy się porządek, nie fantazja.",
                        Name(player) + " schodzi do obrony i zawęża pole gry rywalowi."));
            }

            if (toWing && !fromWing)
            {
                return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                    Name(player) + " przesuwa się na skrzydło i zamyka tam drogę rywalowi.",
                    Name(player) + " wychodzi do linii bocznej, żeby odciąć podanie na skrzydło.",
                    Name(player) + " zabezpiecza boczny sektor — stamtąd szedł największy ruch."));
            }

            return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                Name(player) + " koryguje ustawienie w bloku defensywnym.",
                Name(player) + " przesuwa się razem z linią i skraca odległości.",
                Name(player) + " zajmuje pozycję między rywalem a bramką.",
                Name(player) + " pilnuje strefy i czeka na moment do odbioru.",
                Name(player) + " przestawia się tak, żeby zamknąć linię podania."));
        }

        /// <summary>
        /// Off-ball movement while nobody holds the ball. Only the forward gain matters: two or
        /// more columns is a sprint for the ball with Pressing flavour; anything else, including
        /// backward moves, is positioning with DefensiveShape flavour.
        /// </summary>
        private static string LooseBallOffBallMove(PlayerState player, GridCoord to, int forward)
        {
            if (forward >= 2)
            {
                return Flavoured(player, CommentaryMoment.Pressing, Pick(
                    Name(player) + " rusza po niczyją piłkę — kto pierwszy, ten lepszy.",
                    Name(player) + " przyspiesza w kierunku wolnej futbolówki.",
                    Name(player) + " biegnie do luźnej piłki i chce wygrać ten wyścig."));
            }

            return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                Name(player) + " ustawia się przy niczyjej piłce, gotowy na jej przejęcie.",
                Name(player) + " przesuwa się w stronę wolnej futbolówki i szuka dogodnej pozycji.",
                Name(player) + " czeka na rozstrzygnięcie walki o luźną piłkę i asekuruje kolegów."));
        }

        /// <summary>
        /// Describes a pass and its outcome. The action clause comes from a chain where the first
        /// match wins: punt, other keeper distribution, pass into the opponent box, long ball out
        /// of the own third, switch to a wing, pass in from a wing, other long balls, through
        /// balls, backward passes, lateral passes, and finally short ground passes. A result clause
        /// chosen by outcome is appended, followed by optional flavour and low-chance tails.
        /// </summary>
        public static string Pass(PlayerState passer, PlayerState receiver, GridCoord from, GridCoord to, PassOutcome outcome, double chance, PlayerState interceptor = null, bool goalkeeperPunt = false, bool receiverMiscontrol = false)
        {
            // Straight-line length in cells, computed by Distance. A pass three columns and four
            // rows long measures 5.
            double distance = Distance(from, to);
            Team team = passer.Team;
            int forward = Progress(team, to) - Progress(team, from);
            // Row change regardless of direction, used to spot switches of play and cross-field
            // balls.
            int lateral = Math.Abs(to.Y - from.Y);
            string action;

            // A punt is described only when the passer is a keeper; for outfield players the
            // goalkeeperPunt flag is ignored.
            if (passer.IsGoalkeeper && goalkeeperPunt)
            {
                action = Pick(
                    Name(passer) + " bierze piłkę w ręce, wypuszcza ją i wykopuje z woleja do " + Name(receiver),
                    Name(passer) + " robi klasyczny wykop z rąk w kierunku " + Name(receiver),
                    Name(passer) + " podrzuca piłkę przed siebie i dalekim wykopem szuka " + Name(receiver));
            }
            else if (passer.IsGoalkeeper)
            {
                // Keeper distribution thresholds: more than 5 cells to a forward is a long ball,
                // more than 4 cells to anyone is a long clearance, and anything shorter is a short
                // clearance. A 3-by-4 pass measures exactly 5, so it fails the first test and
                // becomes the long clearance even when the receiver is a forward.
                action = distance > 5 && receiver.Role == PlayerRole.Forward
                    ? Pick("Laga na " + Accusative(receiver), Name(passer) + " bierze rozbieg i laga na " + Accusative(receiver), "Klasyka gatunku — laga na " + Accusative(receiver))
                    : distance > 4
                        ? Name(passer) + " wychodzi do piłki i daleko wybija ją w kierunku " + Name(receiver)
                        : Name(passer) + " sprząta zagrożenie i wybija do " + Name(receiver);
            }
            else if (InOpponentBox(team, to))
            {
                // Any outfield pass that ends in the opponent box, described as a cross when it
                // starts from a wing row. This test comes before the distance tests, so a long
                // pass into the box is still described as a box pass.
                action = IsWing(from)
                    ? Pick(Name(passer) + " dośrodkowuje ze skrzydła w pole karne do " + Name(receiver), Name(passer) + " wrzuca piłkę z boku w szesnastkę, gdzie czeka " + Name(receiver))
                    : Pick(Name(passer) + " dogrywa w pole karne do " + Name(receiver), Name(passer) + " zagrywa w szesnastkę do " + Name(receiver) + " — tu o pomyłkach pisze się raporty");
            }
            else if (distance > 4 && InOwnThird(team, from) && forward >= 3)
            {
                // Long ball out of defence: longer than 4 cells, starting in the own third and
                // gaining at least 3 columns.
                action = Pick(
                    Name(passer) + " długim podaniem wyprowadza piłkę z własnej tercji do " + Name(receiver),
                    Name(passer) + " jednym zagraniem zamienia obronę w atak — piłka leci do " + Name(receiver));
            }
            else if (IsWing(to) && !IsWing(from) && lateral >= 3)
            {
                // Switch to a wing: the pass ends in a wing row, starts in a central row and moves
                // at least 3 rows.
                action = Pick(
                    Name(passer) + " przenosi grę na skrzydło do " + Name(receiver),
                    Name(passer) + " otwiera boisko podaniem na skrzydło, gdzie czeka " + Name(receiver));
            }
            else if (IsWing(from) && !IsWing(to) && forward >= 1)
            {
                // Pass from a wing row into a central row that also gains at least one column.
                action = Name(passer) + " zgrywa piłkę ze skrzydła do środka, do " + Name(receiver);
            }
            else if (distance > 4)
            {
                // Other passes longer than 4 cells. Those that move 4 or more rows are described
                // as a high switch to the far side.
                action = lateral >= 4
                    ? Name(passer) + " posyła wysoki przerzut na drugie skrzydło do " + Name(receiver)
                    : Name(passer) + " zagrywa długą, wysoką piłkę w kierunku " + Name(receiver);
            }
            else if (forward >= 2)
            {
                // Passes of 4 cells or less that gain two or more columns. Ending in the final
                // third gives the between-the-lines wording.
                action = InFinalThird(team, to)
                    ? Name(passer) + " szuka prostopadłym podaniem " + Name(receiver) + " między liniami obrony"
                    : Name(passer) + " próbuje prostopadłego podania do " + Name(receiver);
            }
            else if (forward < 0)
            {
                // Backward passes of 4 cells or less. Ending in the own third gives the back-line
                // wording.
                action = InOwnThird(team, to)
                    ? Name(passer) + " cofa piłkę aż do " + Name(receiver) + " na linii obrony"
                    : Name(passer) + " wycofuje piłkę do " + Name(receiver);
            }
            else if (lateral >= 2)
            {
                // Passes of 4 cells or less that gain zero or one column and move at least 2 rows.
                action = Name(passer) + " przenosi ciężar gry krótkim podaniem do " + Name(receiver);
            }
            else
            {
                // Remaining short passes: at most 4 cells, forward gain 0 or 1, row change 0 or 1.
                action = Pick(
                    Name(passer) + " zagrywa po ziemi do " + Name(receiver),
                    Name(passer) + " wymienia szybkie podanie z " + Name(receiver));
            }

            // Interception and deflection lines name the interceptor when one is passed, and
            // otherwise use a generic word for an opponent.
            string interceptorName = interceptor != null ? Name(interceptor) : "Rywal";
            // Completed, Intercepted and Deflected have their own pools. Any other outcome goes to
            // the default arm, where receiverMiscontrol chooses between the receiver fumbling the
            // ball and a plain inaccurate pass.
            string result = outcome switch
            {
                PassOutcome.Completed => Pick(" — dokładnie w tempo!", " — podanie jak od linijki, można grać dalej!", " — piłka dociera pod właściwy adres, poczta działa bez zarzutu!", " — miękko, celnie i bez zbędnej korespondencji!", " — kolega przyjmuje bez protestu. Tak się umawiali na treningu!", " — celnie! Ktoś tu odrobił lekcje z geometrii.", " — piłka melduje się u odbiorcy punktualnie jak rzadko który pociąg!", " — zagranie jak z instrukcji obsługi, kolega przyjmuje w komforcie!", " — precyzyjnie w nogę! Współpraca kwitnie, akcja żyje dalej!", " — tempo, kierunek, siła: wszystko się zgadza!", " — znakomicie! Jednym podaniem otwiera kolejną fazę akcji!"),
                PassOutcome.Intercepted => Pick(" — " + interceptorName + " czyta zamiar i przechwytuje!", " — " + interceptorName + " przeczytał to podanie jeszcze przed autorem!", " — adresat był znany, ale przesyłkę odebrał " + interceptorName + "!", " — " + interceptorName + " rozpoznaje intencję i bezbłędnie przecina podanie!", " — przechwycone! " + interceptorName + " zapisał się na tę piłkę wcześniej.", " — " + interceptorName + " wchodzi w linię podania jak kontroler do autobusu bez biletu!", " — wyczytane od początku do końca! " + interceptorName + " przejmuje piłkę bez trudu.", " — " + interceptorName + " notuje podręcznikowy przechwyt — piłka zmienia barwy!"),
                PassOutcome.Deflected => Pick(" — " + interceptorName + " trąca piłkę, która pozostaje niczyja!", " — rykoszet po nodze " + interceptorName + " i futbolówka szuka nowego właściciela!", " — " + interceptorName + " odbija piłkę, a plan taktyczny przechodzi w improwizację!", " — " + interceptorName + " dokłada nogę i robi z tego loterię!", " — " + interceptorName + " muska piłkę — jest wolna, chętnych zaraz będzie dziesięciu.", " — " + interceptorName + " dotknął tyle, żeby zepsuć, za mało, żeby mieć!"),
                _ => receiverMiscontrol
                    ? Pick(" — piłka trafia w " + Name(receiver) + ", odbija mu się od głowy i ląduje tuż obok!", " — " + Name(receiver) + " miał problemy z przyjęciem: futbolówka odskakuje od jego łepetyny kilka metrów dalej.", " — adres był dobry, tylko odbiorca nie doczytał instrukcji! Piłka odbija się od " + Name(receiver) + " i ucieka w bok.", " — " + Name(receiver) + " nie zamortyzował tej piłki. Odbiła mu się od głowy i poszła w swoją stronę.", " — przyjęcie jak od bandy! " + Name(receiver) + " odbija piłkę głową w przypadkowe miejsce.", " — " + Name(receiver) + " był na miejscu, ale przyjęcie kompletnie mu nie wyszło i piłka odskakuje w bok.", " — trafione idealnie w " + Accusative(receiver) + ", ale on kompletnie nie opanował tej piłki!")
                    : Pick(" — niedokładnie, piłka nie znajduje adresata.", " — aj, futbolu kochany! Pomysł reprezentacyjny, wykonanie okręgowe.", " — podanie z gatunku: adres znany, przesyłka zaginęła.", " — jak wszyscy widzą, adresata akurat nie było widać.", " — piłka poszła swoją drogą. Zawodnicy inną.", " — nie tak nerwowo! Futbolówka jest już daleko od kolegów.", " — podanie do przestrzeni. Przestrzeń przyjęła bez pretensji.", " — zamysł godny mistrza, adres godny poprawki.", " — piłka wybrała wolność. Trudno jej się dziwić przy tej taktyce.")
            };

            // A pass counts as dangerous when it ends in the opponent box, gains two or more
            // columns, or is longer than 4 cells.
            bool dangerPass = InOpponentBox(team, to) || forward >= 2 || distance > 4;
            // Any outcome other than Completed maps to PassLost, including the miscontrol case. A
            // completed dangerous pass maps to PassKey. A completed routine pass yields null, for
            // which Flavour returns an empty string, so no flavour tail is added.
            CommentaryMoment? passMoment = (outcome != PassOutcome.Completed) ? CommentaryMoment.PassLost : (dangerPass ? CommentaryMoment.PassKey : (CommentaryMoment?)null);
            bool successful = outcome == PassOutcome.Completed;
            // With a miscontrol, the flavour describes the receiver's bad touch instead of the
            // passer. The supplied chance and the completion flag go to LowChanceReaction, which
            // adds text only when chance is 0.32 or lower.
            return Assemble(action + result,
                receiverMiscontrol
                    ? Flavour(receiver, CommentaryMoment.BadTouch)
                    : Flavour(passer, passMoment),
                LowChanceReaction(ChanceEvent.Pass, chance, successful, passer));
        }

        /// <summary>
        /// Describes a shot. The action clause is a designated star's own wording if there is one;
        /// it is replaced by volley wording when eliteVolley is set and the shooter is an elite
        /// shooter; otherwise it is chosen by shot position. The result clause comes from a star
        /// keeper's save lines or the dive and no-dive tables, and may then be overridden for goals
        /// off the woodwork, misses hitting the woodwork, or high misses. Flavour, a
        /// low-probability reaction and a strike measurement follow as tails.
        /// </summary>
        public static string Shot(PlayerState shooter, GridCoord from, GridCoord target, ShotAttempt attempt, PlayerState goalkeeper = null, bool goalkeeperDives = false, bool eliteVolley = true, double distanceMeters = 0, double speedKmh = 0)
        {
            double distance = Distance(from, target);
            // Null unless the shooter is a designated star with custom shot wording; see
            // StarShotAction.
            string action = StarShotAction(shooter);
            // The volley override wins even over a star's custom action. Lob passes false here, so
            // the text it borrows from Shot never uses volley wording.
            if (eliteVolley && shooter.IsEliteShooter)
            {
                action = Pick(
                    Name(shooter) + " podbija piłkę słabszą nogą i składa się do woleja",
                    Name(shooter) + " robi sobie piłkę słabszą stopą — i uderza z woleja!",
                    Name(shooter) + " podrzuca futbolówkę jak do żonglerki i wali z powietrza",
                    Name(shooter) + " szykuje firmowy numer: podbicie i natychmiastowy wolej");
            }
            else if (action == null)
            {
                // Position-based wording is tested in order: inside the opponent box, then a
                // distance of 7 cells or more, then a vertical offset of 3 or more rows (a tight
                // angle), then a generic strike. A shot from 8 cells outside the box reads as long
                // range even if its angle is also tight.
                action = InOpponentBox(shooter.Team, from)
                    ? Pick(Name(shooter) + " uderza z wnętrza pola karnego", Name(shooter) + " strzela z bliska — bramkarz ma ułamek sekundy", Name(shooter) + " przymierza z szesnastki, z samego serca pola karnego")
                    : distance >= 7
                        ? Pick(Name(shooter) + " decyduje się na potężny strzał z dystansu", Name(shooter) + " huknie zza pola karnego — odważna decyzja", Name(shooter) + " próbuje szczęścia z drugiej linii")
                        : Math.Abs(from.Y - target.Y) >= 3
                            ? Pick(Name(shooter) + " uderza z ostrego kąta", Name(shooter) + " strzela niemal zza linii skrzydła — kąt matematycznie wątpliwy")
                            : Pick(Name(shooter) + " składa się do płaskiego strzału", Name(shooter) + " próbuje technicznego uderzenia", Name(shooter) + " strzela mocno po ziemi", Name(shooter) + " celuje przy słupku");
            }

            // Star keeper wording is considered only when the keeper dives. StarSaveResult returns
            // null for keepers without custom lines and for outcomes it does not cover, which
            // leads to the generic tables below.
            string saveResult = goalkeeperDives ? StarSaveResult(goalkeeper, attempt.Outcome) : null;
            if (saveResult == null)
            {
                // Two tables, chosen by whether the keeper dives. In each, outcomes that are not
                // listed fall to the default arm: in the dive table it describes a block before
                // the keeper, and in the no-dive table a block in traffic. BlockedDefender has its
                // own arm only in the no-dive table.
                saveResult = goalkeeperDives
                    ? attempt.Outcome switch
                    {
                        ShotOutcome.Caught => Pick(
                            " — bramkarz rzuca się i chwyta piłkę w locie!",
                            " — pełne wyciągnięcie bramkarza, pewny chwyt i koniec zagrożenia!",
                            " — golkiper leci do piłki i zamyka ją w rękawicach!"),
                        ShotOutcome.Deflected => Pick(
                            " — piłka trafia bramkarza prosto w głowę i odbija się w pole!",
                            " — golkiper broni... twarzą! Futbolówka wraca do gry!",
                            " — strzał zatrzymany głową bramkarza. To też się liczy!"),
                        ShotOutcome.Goal => Pick(
                            " — GOOOL! Bramkarz rzuca się rozpaczliwie, ale piłka jest poza jego zasięgiem!",
                            " — GOOOL! Golkiper leci w stronę strzału, lecz nie ma szans go dosięgnąć!",
                            " — PIŁKA W SIATCE! Parada tylko podkreśla, jak dobrze było to uderzone!"),
                        ShotOutcome.OffTarget => Pick(
                            " — bramkarz rzuca się za piłką, ale ta i tak mija bramkę.",
                            " — golkiper wyciąga się w locie; strzał przechodzi obok słupka.",
                            " — efektowna próba bramkarza, niecelne uderzenie i wynik bez zmian."),
                        _ => Pick(
                            " — bramkarz rusza za piłką, lecz wcześniej zatrzymuje ją blok obrony.",
                            " — golkiper reaguje, ale strzał grzęźnie jeszcze przed bramką.")
                    }
                    : attempt.Outcome switch
                    {
                        ShotOutcome.Goal => Pick(
                            " — GOOOL! Piłka wpada do siatki!",
                            " — GOOOL! Bramkarz patrzy, siatka pracuje, stadion eksploduje!",
                            " — JEST! Futbolówka w bramce, a plan został wykonany co do centymetra!",
                            " — GOOOL! Tego uderzenia nie zatrzymałby nawet dodatkowy bramkarz!",
                            " — GOOOL! Siatka jeszcze drga, a rywale już szukają winnych!",
                            " — GOOOL! Bramkarz ruszył w dobrą stronę. Wczoraj by zdążył!",
                            " — GOOOL! Uderzenie nie do obrony — piłka ląduje w samym okienku!",
                            " — JEST GOL! Trybuny na nogach, tablica wreszcie w ruchu!",
                            " — GOL! Był moment ciszy, a teraz cały stadion jest jednym wielkim krzykiem!",
                            " — PIŁKA W SIATCE! Akcja nabierała tempa i znalazła najlepsze możliwe zakończenie!",
                            " — JEST! Bramkarz bez szans, obrońcy bez odpowiedzi, strzelec ma pełne prawo do radości!",
                            " — GOOOL! Szybko, zdecydowanie i prosto do historii tego meczu!"),
                        ShotOutcome.Caught => Pick(
                            " — bramkarz pewnie chwyta futbolówkę.",
                            " — prosto w ręce bramkarza. Uprzejmie, niemal z dedykacją.",
                            " — bramkarz łapie i nawet nie musi poprawiać fryzury.",
                            " — strzał ambitny, bramkarz spokojny, kibice odrobinę mniej.",
                            " — złapane! Bramkarz przytula piłkę jak wygraną w loterii.",
                            " — bramkarz dziękuje za podanie. Bo strzałem trudno to nazwać."),
                        ShotOutcome.Deflected => Pick(
                            " — prosto w głowę bramkarza! Piłka odbita, godność chwilowo również.",
                            " — golkiper broni twarzą i futbolówka wraca w pole!",
                            " — piłka trafia bramkarza w czubek głowy i odbija się od bramki!",
                            " — głowa bramkarza na posterunku! Strzał zatrzymany w najmniej subtelny sposób.",
                            " — bramkarz nawet nie zdążył podnieść rąk. Na szczęście miał głowę.",
                            " — huk w głowę golkipera i piłka znów jest w grze!"),
                        ShotOutcome.OffTarget => Pick(
                            " — zabrakło precyzji, piłka mija bramkę.",
                            " — aj, futbolu kochany! Bramka była duża, ale nie dość duża.",
                            " — wysoko nad bramką. Gołębie na dachu właśnie zmieniły sektor.",
                            " — celował w okienko, trafił w dział statystyczny.",
                            " — gdyby słupek stał dwa metry dalej, nadal mogłoby zabraknąć.",
                            " — piłka minęła bramkę z godnym podziwu zdecydowaniem.",
                            " — trybuny w niebezpieczeństwie, wynik bez zmian.",
                            " — piłka poleciała tam, gdzie fotoreporterzy. Oni też się nie ucieszyli.",
                            " — strzał w kierunku bramki. Kierunek się zgadzał, reszta niekoniecznie.",
                            " — jeszcze leci... i niech leci. Bramce nic nie grozi.",
                            " — minimalnie obok! O centymetry od radości, o kilometry od gola.",
                            " — piłka muska słupek z zewnątrz. Bramkarz udaje, że panował nad sytuacją."),
                        ShotOutcome.BlockedDefender => Pick(
                            " — rywal ofiarnie blokuje uderzenie.",
                            " — blok w ostatniej chwili! Piłka nie przechodzi.",
                            " — broniący nadstawia wszystko, co regulamin pozwala nadstawić!",
                            " — strzał zatrzymany na pierwszej przeszkodzie. I ostatniej.",
                            " — zablokowane! Ktoś tu właśnie zarobił na kolację i oklaski.",
                            " — rywal staje na drodze strzału. Odważny człowiek, twarda piszczel."),
                        _ => Pick(
                            " — strzał zablokowany, piłka pozostaje w grze.",
                            " — piłka ugrzęzła w gąszczu nóg. Tam nawet komentator traci widoczność.",
                            " — huk był, miejsca na uderzenie nie było.",
                            " — zablokowany! W tym tłoku łatwiej o siniaka niż o gola.")
                    };
            }

            // The checks below may overwrite this result. They run in order, so if more than one
            // applied, the text of the last one would stand.
            string result = saveResult;
            // A goal off the post or bar replaces the normal result. GoalKind Direct keeps the plain
            // goal line.
            if (attempt.GoalScored && attempt.GoalKind != ShotGoalKind.Direct)
            {
                // Any goal kind other than Direct and Crossbar uses the post wording.
                result = attempt.GoalKind == ShotGoalKind.Crossbar
                    ? Pick(
                        " — POPRZECZKA I GOOOL! Piłka odbija się w dół i wpada do siatki!",
                        " — huk w poprzeczkę, kozioł za linią — ALEŻ GOL!",
                        " — OD POPRZECZKI I GOL! Bramkarz patrzy w górę, piłka już jest w bramce!",
                        " — POPRZECZKA POMAGA — GOOOL! Stadion eksploduje po tym niewiarygodnym trafieniu!")
                    : Pick(
                        " — OD SŁUPKA I GOOOL! Idealny bilard w bramce!",
                        " — SŁUPEK, PIŁKA DO ŚRODKA — ALEŻ GOL!",
                        " — trafia w słupek od wewnętrznej strony i GOOOL, piłka ląduje w siatce!",
                        " — GOOOL OD SŁUPKA! Centymetr w bok i nie byłoby czego świętować!");
            }

            // A miss that hits the woodwork replaces the miss text. The crossbar and every other
            // woodwork kind get separate pools.
            if (attempt.Outcome == ShotOutcome.OffTarget && attempt.Miss.HitsWoodwork)
            {
                result = attempt.Miss.Kind == ShotMissKind.Crossbar
                    ? Pick(
                        " — POPRZECZKA! Huk na cały stadion i piłka wraca na murawę!",
                        " — w poprzeczkę! Jeszcze drga, a strzelec łapie się za głowę.",
                        " — trafił w poprzeczkę! O centymetry niżej i byłoby zupełnie inaczej.")
                    : Pick(
                        " — SŁUPEK! Piłka odbija się i wraca do gry!",
                        " — w słupek! Aluminium dziś po stronie bramkarza.",
                        " — trafił w słupek! Bramkarz oddycha, kibice łapią się za głowy.",
                        " — SŁUPEK! Milimetry zdecydowały, że to nie jest gol.");
            }
            else if (attempt.Outcome == ShotOutcome.OffTarget && attempt.Miss.Kind == ShotMissKind.High)
            {
                // A high miss that did not hit the woodwork.
                result = Pick(
                    " — Panu Bogu w okno! Piłka wysoko ponad poprzeczką.",
                    " — ależ wysoko! Bramkarz może spokojnie poprawić rękawice.",
                    " — nad bramką! Futbolówka szuka teraz miejsca na trybunach.",
                    " — moc była, tylko celownik został na dachu stadionu.",
                    " — piłka przelatuje wysoko ponad poprzeczką. Gołębie poderwane do lotu!",
                    " — strzał w niebo! Do bramki zabrakło mniej więcej całej bramki.");
            }
            // Any outcome other than Goal and OffTarget counts as a stopped shot for flavour,
            // including catches, keeper deflections and blocks. Woodwork misses stay ShotMissed
            // because their outcome is OffTarget.
            CommentaryMoment? shotMoment = attempt.Outcome switch
            {
                ShotOutcome.Goal => CommentaryMoment.Goal,
                ShotOutcome.OffTarget => CommentaryMoment.ShotMissed,
                _ => CommentaryMoment.ShotStopped
            };
            // Tails in order: flavour, a reaction when the forecast goal probability is 0.32 or
            // lower, and a strike measurement. Assemble folds every non-empty tail except the last
            // into the body, all of them behind the marker.
            return Assemble(action + result,
                Flavour(shooter, shotMoment),
                LowChanceReaction(ChanceEvent.Shot, attempt.Forecast.Goal, attempt.Outcome == ShotOutcome.Goal, shooter),
                StrikeMeasurement(distanceMeters, speedKmh));
        }

        /// <summary>
        /// Adds a measured-strike remark only when both measurements are positive and the strike is
        /// long (30 m or more) or fast (115 km/h or more); the default arguments of 0 therefore
        /// suppress it. Examples: 32 m at 100 km/h gives a long-range remark, 20 m at 120 km/h a
        /// speed remark, 35 m at 130 km/h a combined remark, and 10 m at 160 km/h a record remark.
        /// </summary>
        private static string StrikeMeasurement(double distanceMeters, double speedKmh)
        {
            if (distanceMeters <= 0 || speedKmh <= 0)
                return null;

            bool longRange = distanceMeters >= 30;
            bool veryFast = speedKmh >= 115;
            if (!longRange && !veryFast)
                return null;

            // The record check runs before the combined test, so a long strike at 150 km/h or more
            // never gets the combined wording.
            if (speedKmh >= 150)
                return RecordStrike(distanceMeters, speedKmh);

            if (longRange && veryFast)
            {
                // The "0" format rounds to whole numbers, so 31.6 metres prints as 32 and 114.5
                // km/h would never reach here because the speed test uses the unrounded value.
                return Pick(
                    $" I to z {distanceMeters:0} metrów, przy {speedKmh:0} km/h — takie uderzenia ogląda się w zwolnionym tempie!",
                    $" {distanceMeters:0} metrów i {speedKmh:0} km/h. Kapelusze z głów, to było uderzenie z najwyższej półki!",
                    $" Z {distanceMeters:0} metrów, {speedKmh:0} km/h — czysta moc i odwaga w jednym zamachu!");
            }

            if (veryFast)
            {
                return Pick(
                    $" Co za uderzenie — {speedKmh:0} km/h! Piłka wręcz świsnęła w powietrzu.",
                    $" {speedKmh:0} km/h! Trudno o mocniejszy strzał w tym meczu.",
                    $" Zmierzyliśmy {speedKmh:0} km/h — bramkarz mógł tylko usłyszeć tę piłkę.");
            }

            return Pick(
                $" A przecież uderzał z {distanceMeters:0} metrów — kto próbuje takich rzeczy, ten je czasem trafia!",
                $" {distanceMeters:0} metrów od bramki. Podziwiam odwagę!",
                $" Strzał z {distanceMeters:0} metrów — z takiej odległości mało kto w ogóle spogląda na bramkę.");
        }

        /// <summary>
        /// Record-tier remark, reached only from StrikeMeasurement at 150 km/h or more. Speeds of
        /// 200 and above get one pool, 185 and above a second, and 150 up to just under 185 the
        /// last pool. Distance appears in only some candidates.
        /// </summary>
        private static string RecordStrike(double distanceMeters, double speedKmh)
        {
            if (speedKmh >= 200)
            {
                return Pick(
                    $" {speedKmh:0} km/h!!! To jest okolica 210 km/h Ronny'ego Hebersona z 2006 roku — najmocniejszego uderzenia, jakie kiedykolwiek zmierzono!",
                    $" Nie wierzę własnym oczom — {speedKmh:0} km/h! Tak strzelał Heberson przeciwko Navalowi i o tamtym golu mówi się do dziś!",
                    $" {speedKmh:0} km/h z {distanceMeters:0} metrów! Zapamiętajcie ten moment, bo takie liczby widzieliśmy dotąd tylko przy nazwisku Hebersona!");
            }

            if (speedKmh >= 185)
            {
                return Pick(
                    $" {speedKmh:0} km/h! To poziom Arjena Robbena z 2009 roku i Stevena Reida — piłka niemal nie tknęła powietrza!",
                    $" Aż {speedKmh:0} km/h! Ronald Koeman w finale z Sampdorią uderzył podobnie i tamten strzał dał Barcelonie puchar!",
                    $" {speedKmh:0} km/h! Tak mocno bili tylko Robben, Reid i Koeman — jesteśmy świadkami czegoś wyjątkowego!");
            }

            return Pick(
                $" {speedKmh:0} km/h! To więcej niż oficjalny rekord świata mierzony u Galana Marina — {distanceMeters:0} metrów przeleciało w mgnieniu oka!",
                $" {speedKmh:0} km/h! Roberto Carlos przy swoim słynnym wolnym rozpędził piłkę do 138 — dziś padł tamten pułap!",
                $" {speedKmh:0} km/h! David Trezeguet i Tony Yeboah mieli po 154 przy swoich najsłynniejszych golach. To ta sama półka!");
        }

        /// <summary>
        /// Builds lob text from Shot: the same outcome, flavour and tails, with the opening clause
        /// replaced by lob wording. Shot runs with eliteVolley false. Its random picks and flavour
        /// bookkeeping still happen, so _lastFlavour can change even though part of its text is
        /// discarded.
        /// </summary>
        public static string Lob(PlayerState shooter, GridCoord from, GridCoord target, ShotAttempt attempt, PlayerState goalkeeper = null, bool goalkeeperDives = false, double distanceMeters = 0, double speedKmh = 0)
        {
            string result = Shot(shooter, from, target, attempt, goalkeeper, goalkeeperDives, false, distanceMeters, speedKmh);
            // Ordinal search for the first spaced dash. Everything from that point on is kept,
            // including the detail marker that Assemble placed after the result clause.
            int dash = result.IndexOf(" — ", StringComparison.Ordinal);
            // When there is no dash, the whole Shot text is kept and appended after the lob
            // clause.
            string detail = dash >= 0 ? result.Substring(dash) : result;
            string action = Pick(
                Name(shooter) + " zauważa bramkarza poza linią i miękko podcina piłkę",
                Name(shooter) + " wybiera lob — piłka idzie wysoko nad bramkarzem",
                Name(shooter) + " przerzuca bramkarza technicznym lobem"
            );

            return action + detail;
        }

        /// <summary>
        /// Describes a tackle. The approach comes from the defender's cell relative to the
        /// carrier's, with direction taken from the carrier's team: directly behind, directly
        /// beside, diagonally adjacent, or any other relation, which is described as facing up. The
        /// result clause follows the outcome, and then come flavour and a low-probability reaction.
        /// </summary>
        public static string Tackle(PlayerState defender, PlayerState carrier, TackleAttempt attempt)
        {
            int relativeX = defender.Coord.X - carrier.Coord.X;
            int relativeY = defender.Coord.Y - carrier.Coord.Y;
            // A TeamA carrier attacks toward +X, so "behind" means one column lower. Example:
            // TeamA carrier at (7,5) and defender at (6,5) give relativeX -1, equal to -sign, and
            // relativeY 0, so this is a tackle from behind. The same defender at (8,5), in front,
            // falls through to the face-up wording.
            int sign = carrier.Team == Team.TeamA ? 1 : -1;
            string action;

            if (relativeX == -sign && relativeY == 0)
            {
                action = Name(defender) + " ryzykuje wślizg od tyłu na " + Name(carrier);
            }
            else if (relativeX == 0 && Math.Abs(relativeY) == 1)
            {
                // Same column, one row away on either side.
                action = Name(defender) + " wchodzi wślizgiem z boku w " + Name(carrier);
            }
            else if (Math.Abs(relativeX) == 1 && Math.Abs(relativeY) == 1)
            {
                // Any of the four diagonal neighbours, including the two in front of the carrier.
                action = Name(defender) + " atakuje piłkę wślizgiem po skosie";
            }
            else
            {
                // Everything else, such as standing directly in front or more than one cell away.
                action = Name(defender) + " staje naprzeciw " + Name(carrier) + " i walczy o piłkę";
            }

            // CleanWin, BallLoose and AttackerKeeps have their own pools. Any other outcome uses
            // the default arm, in which the defender is beaten.
            string result = attempt.Outcome switch
            {
                TackleOutcome.CleanWin => Pick(" — znakomity odbiór, piłka wygrana czysto!", " — zabiera piłkę zgodnie z przepisami i prawami fizyki!", " — chirurgiczna precyzja, rywal bez futbolówki!", " — czysto jak po analizie VAR, można ruszać z kontrą!", " — odbiór podręcznikowy! Strona 12, rysunek 3, wykonanie wzorowe!", " — piłka zmienia właściciela bez paragonu i bez faulu!", " — perfekcyjny timing! Rywal nawet nie zdążył się zdziwić.", " — wyszedł z tego pojedynku z piłką i z brawami trybun!"),
                TackleOutcome.BallLoose => Pick(" — wybija piłkę spod nóg, futbolówka jest niczyja!", " — piłka uwolniona, teraz każdy jest jej najlepszym przyjacielem!", " — kontakt skuteczny, posiadanie chwilowo bezpańskie!", " — futbolówka wyskakuje z pojedynku jak korek z butelki!", " — piłka wybita! Ogłaszamy krótki przetarg na nowego posiadacza!"),
                TackleOutcome.AttackerKeeps => Pick(" — rywal osłania piłkę i utrzymuje posiadanie.", " — " + RoleNoun(carrier) + " stoi twardo, a odbierający zabrał głównie powietrze.", " — wślizg efektowny, piłka zupełnie niewzruszona.", " — rywal nawet się nie zachwiał. To zabolało bardziej niż upadek.", " — próba była, odbioru nie odnotowano.", " — " + RoleNoun(carrier) + " zasłonił piłkę ciałem. Ciało ma do tego świetne warunki."),
                _ => Pick(
                    " — spóźniony! Rywal mija go i gra dalej.",
                    " — wślizg po czasie, piłkarz już w następnej scenie.",
                    " — minął się z piłką, za to murawę trafił idealnie.",
                    " — rywal odjeżdża, a " + RoleNoun(defender) + " czeka jeszcze na resztę siebie.",
                    " — nie tak nerwowo! Najpierw piłka, potem efektowny ślizg.",
                    " — odbiór planowany, minięcie wykonane perfekcyjnie.",
                    " — " + RoleNoun(defender) + " kupił zwód w pakiecie z dostawą i montażem.",
                    " — pojedynek wygrał ten z piłką. Klasyka gatunku.",
                    " — rywal przełożył piłkę i pojechał dalej. " + RoleNounCapital(defender) + " został z pytaniami.",
                    " — spóźniona interwencja, akcja rywala trwa w najlepsze."
                )
            };
            // The success probability adds both outcomes that take the ball off the carrier.
            // Forecasts of 0.10 clean and 0.12 loose give 0.22: that is at most 0.32, so a
            // reaction is added, but above 0.15, so it is not treated as improbable.
            double success = attempt.Forecast.CleanWin + attempt.Forecast.BallLoose;
            CommentaryMoment tackleMoment = attempt.Outcome is TackleOutcome.CleanWin or TackleOutcome.BallLoose
                ? CommentaryMoment.TackleWon
                : CommentaryMoment.TackleBeaten;
            bool successful = attempt.Outcome == TackleOutcome.CleanWin || attempt.Outcome == TackleOutcome.BallLoose;
            return Assemble(action + result,
                Flavour(defender, tackleMoment),
                LowChanceReaction(ChanceEvent.Tackle, success, successful, defender));
        }

        /// <summary>
        /// Keeper staying put, always offered a KeeperCalm flavour tail at FlavourChance's default
        /// 0.2. The player's role is not checked here.
        /// </summary>
        public static string HoldPosition(PlayerState player)
        {
            return Flavoured(player, CommentaryMoment.KeeperCalm, Pick(
                Name(player) + " spokojnie pilnuje bramki i nie daje się wyciągnąć z pola karnego.",
                Name(player) + " zostaje na posterunku. Czasem najlepszy ruch to brak ruchu.",
                Name(player) + " nigdzie się nie wybiera — bramka sama się przecież nie przypilnuje.",
                Name(player) + " stoi między słupkami i liczy, że dziś policzą mu to za aktywność.",
                Name(player) + " czujnie obserwuje grę spod poprzeczki — gotowy na wszystko.",
                Name(player) + " zostaje w bramce i ustawia się do ewentualnej interwencji."));
        }

        /// <summary>
        /// End-of-turn line. Keepers are described by where they stand. For other players the order
        /// is: marking, then players without the ball by possession, then ball carriers by skill
        /// and control style. markingOpponent is checked before hasBall, so a ball carrier flagged
        /// as marking gets the marking lines.
        /// </summary>
        public static string EndTurn(PlayerState player, bool markingOpponent = false, bool hasBall = false, Possession possession = Possession.Own)
        {
            if (player.IsGoalkeeper)
            {
                // Progress 0 is the own goal-line column: X 0 for TeamA and X width - 1 for TeamB.
                if (Progress(player.Team, player.Coord) == 0)
                {
                    return Pick(
                        Name(player) + " zostaje na linii bramkowej i obserwuje grę.",
                        Name(player) + " pozostaje między słupkami, gotowy na kolejną akcję.",
                        Name(player) + " pilnuje linii bramkowej i przekazuje inicjatywę kolegom.");
                }

                // Off the line but still inside the own box; a keeper beyond the box gets the
                // last-defender pool below.
                if (InOwnBox(player.Team, player.Coord))
                {
                    return Pick(
                        Name(player) + " zatrzymuje się przed linią, we własnym polu karnym.",
                        Name(player) + " pozostaje wysunięty w szesnastce i uważnie czyta grę.",
                        Name(player) + " trzyma pozycję w polu karnym, kilka kroków przed bramką.");
                }

                return Pick(
                    Name(player) + " zostaje poza polem karnym jako ostatni obrońca.",
                    Name(player) + " pozostaje daleko od bramki, za własną szesnastką.",
                    Name(player) + " nie wraca jeszcze w pole karne i pilnuje przestrzeni przed obroną.");
            }

            if (markingOpponent)
            {
                return Pick(
                    Name(player) + " zostaje przy rywalu i bierze go w krycie.",
                    Name(player) + " nie odpuszcza przeciwnika — przykleja się do niego na resztę akcji.",
                    Name(player) + " kończy ruch tuż przy rywalu. To nie brak pomysłu, to krycie.",
                    Name(player) + " pilnuje swojego zawodnika i odbiera mu przestrzeń do gry.",
                    Name(player) + " staje przy przeciwniku jak cień — nigdzie go samego nie puści.",
                    Name(player) + " zamyka rywala w kryciu i czeka na jego pierwszy błąd.",
                    Name(player) + " bierze rywala pod opiekę — od teraz nie zagra bez asysty.",
                    Name(player) + " ustawia się przy przeciwniku i odcina go od piłki.");
            }

            // Only opponent and loose possession get flavoured lines. A player without the ball
            // while the own team has it uses the plain pool below.
            if (!hasBall && possession == Possession.Opponent)
            {
                return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                    Name(player) + " kończy ruch w bloku defensywnym i czeka na rozwój akcji rywala.",
                    Name(player) + " ustawia się między rywalem a bramką i pilnuje swojej strefy.",
                    Name(player) + " zamyka linię podania i nie daje przeciwnikowi łatwego rozwiązania.",
                    Name(player) + " trzyma pozycję w defensywie — teraz gra toczy się na warunkach rywala.",
                    Name(player) + " zajmuje miejsce w ustawieniu obronnym i czyta zamiary przeciwnika.",
                    Name(player) + " czeka na błąd rywala, pilnując wyznaczonego sektora."));
            }

            if (!hasBall && possession == Possession.Loose)
            {
                return Flavoured(player, CommentaryMoment.DefensiveShape, Pick(
                    Name(player) + " ustawia się przy niczyjej piłce i czeka, kto ją przejmie.",
                    Name(player) + " pozostaje w gotowości — futbolówka wciąż nie ma właściciela.",
                    Name(player) + " zajmuje pozycję blisko luźnej piłki i asekuruje kolegów."));
            }

            if (!hasBall)
            {
                return Pick(
                    Name(player) + " wychodzi na pozycję i czeka na podanie.",
                    Name(player) + " ustawia się między formacjami i daje kolegom opcję do gry.",
                    Name(player) + " szuka wolnej przestrzeni i pokazuje się partnerom.",
                    Name(player) + " poprawia ustawienie, żeby za chwilę dostać piłkę.",
                    Name(player) + " zajmuje pozycję i otwiera linię podania.",
                    Name(player) + " ustawia się bokiem do gry — jest gotowy na następne podanie.",
                    Name(player) + " robi miejsce dla akcji i czeka na ruch partnerów.",
                    Name(player) + " przesuwa się w wolny sektor i pozostaje pod grą.");
            }

            // Dividing by 2d keeps the average in floating point. Pass 0.9 and shoot 0.75 average
            // 0.825, above 0.8, so the player juggles; an average of exactly 0.8 does not qualify.
            if (!player.IsGoalkeeper && ((player.PassSkill + player.ShootSkill) / 2d) > 0.8)
            {
                return Pick(
                    Name(player) + " kończy akcję, ale dla zabawy podbija piłkę między stopami.",
                    Name(player) + " zatrzymuje grę i zaczyna spokojną żonglerkę.",
                    Name(player) + " czeka na kolejny ruch, utrzymując piłkę w powietrzu.");
            }

            // Reached only when the skill average did not already return a juggling line.
            if (player.UsesSoleBallControl)
            {
                return Pick(
                    Name(player) + " uspokaja grę i zatrzymuje piłkę pod dominującą podeszwą.",
                    Name(player) + " stawia stopę na piłce i rozgląda się za następnym rozwiązaniem.",
                    Name(player) + " kontroluje futbolówkę podeszwą, czekając na ruch partnerów.");
            }

            // Default for ball carriers who neither juggle nor use sole control.
            return Pick(
                Name(player) + " zwalnia tempo i porządkuje ustawienie zespołu.",
                Name(player) + " nie widzi bezpiecznego zagrania — drużyna ustawia się od nowa.",
                Name(player) + " zatrzymuje się. Pomysł miał nadejść, ale utknął w korku.",
                Name(player) + " odpuszcza akcję — wynik nadal otwarty, podobnie jak kilka pytań.",
                Name(player) + " mówi tej akcji „dość”. Piłka nożna zna również takie dramaty.",
                Name(player) + " rozgląda się, wzdycha i oddaje inicjatywę. Bardzo dojrzale.",
                Name(player) + " na razie kończy swój występ. Krytycy podzieleni.",
                Name(player) + " uznaje, że lepiej nie psuć tego, czego się nie zaczęło.");
        }

        /// <summary>
        /// Lower-case role nouns for use inside sentences. Roles not listed, Forward included, fall
        /// to the default arm.
        /// </summary>
        private static string RoleNoun(PlayerState player)
        {
            return player.Role switch
            {
                PlayerRole.Goalkeeper => "bramkarz",
                PlayerRole.Defender => "obrońca",
                PlayerRole.Midfielder => "pomocnik",
                _ => "napastnik"
            };
        }

        /// <summary>
        /// Capitalises the first letter using the invariant culture. RoleNoun always returns a
        /// non-empty word, so the first character always exists.
        /// </summary>
        private static string RoleNounCapital(PlayerState player)
        {
            string noun = RoleNoun(player);
            return char.ToUpperInvariant(noun[0]) + noun.Substring(1);
        }

        /// <summary>
        /// Biernik nazwiska: jawne wyjątki oraz końcówki -ski, -cki i -dzki.
        /// </summary>
        private static string Accusative(PlayerState player)
        {
            // Without a display name, the role-and-number phrase from Name is returned as it is,
            // without declension.
            string displayName = player.DisplayName;
            if (string.IsNullOrWhiteSpace(displayName))
                return Name(player);

            // Exact, case-sensitive matches for the listed names take precedence over the suffix
            // rule.
            switch (displayName)
            {
                case "Haaland": return "Haalanda";
                case "Retegui": return "Reteguiego";
                case "Messi": return "Messiego";
                case "Kane": return "Kane'a";
                case "Lamine Yamal": return "Lamine Yamala";
            }

            // Ordinal, case-sensitive suffix test. Matching names lose their last letter and gain
            // the ending "ego"; every other name is returned as it is.
            return displayName.EndsWith("ski", StringComparison.Ordinal) || displayName.EndsWith("cki", StringComparison.Ordinal) || displayName.EndsWith("dzki", StringComparison.Ordinal)
                ? displayName.Substring(0, displayName.Length - 1) + "ego"
                : displayName;
        }

        /// <summary>
        /// Returns the display name when it is set; otherwise a role phrase with the shirt number,
        /// so a defender wearing 7 gets the defender phrase ending in 7. Whitespace-only names
        /// count as unset.
        /// </summary>
        private static string Name(PlayerState player)
        {
            if (!string.IsNullOrWhiteSpace(player.DisplayName))
                return player.DisplayName;

            int number = player.ShirtNumber;
            return player.Role switch
            {
                PlayerRole.Goalkeeper => $"Bramkarz z numerem {number}",
                PlayerRole.Defender => $"Obrońca z numerem {number}",
                PlayerRole.Midfielder => $"Pomocnik z numerem {number}",
                _ => $"Napastnik z numerem {number}"
            };
        }

        /// <summary>
        /// Euclidean distance in cells. dx 3 and dy 4 give 5; a single diagonal step gives about
        /// 1.41, which is why thresholds such as "more than 4" fall between whole cells.
        /// </summary>
        private static double Distance(GridCoord a, GridCoord b)
        {
            int dx = a.X - b.X;
            int dy = a.Y - b.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Adds a surprise remark only when the action's probability was 0.32 or lower; otherwise
        /// it returns an empty string, which Assemble skips. At 0.15 or lower the result counts as
        /// improbable and gets stronger wording. A successful pass at 0.20 gets the milder success
        /// line, and a failed shot at 0.10 the strongest failure line.
        /// </summary>
        private static string LowChanceReaction(ChanceEvent eventType, double chance, bool succeeded, PlayerState actor)
        {
            if (chance > 0.32)
                return string.Empty;

            bool improbable = chance <= 0.15;
            // Success and failure use separate sets, each split by event type and then by
            // improbability.
            if (succeeded)
            {
                return eventType switch
                {
                    ChanceEvent.Pass => improbable
                        ? Pick(" A jednak dotarło! To podanie właśnie obraziło rachunek prawdopodobieństwa.", " Niewiarygodne — piłka przeżyła tę podróż i znalazła adresata!", " Sensacja! Plan wyglądał jak żart, wykonanie zamieniło go w wizję geniusza.")
                        : Pick(" A jednak! Ryzykowne podanie przechodzi i trybuny przecierają oczy.", " Niespodzianka — z tak trudnego zagrania rodzi się dalszy ciąg akcji!", " Wbrew rozsądkowi i obrońcom piłka dociera dokładnie tam, gdzie miała."),
                    ChanceEvent.Shot => improbable
                        ? Pick(" Niemożliwe! Ten gol miał istnieć głównie w wyobraźni strzelca.", " Sensacja! Z pozycji bez prawa do gola powstaje bramka do powtórek.", " A jednak wpada! Matematyka właśnie poprosiła o zmianę wyniku.")
                        : Pick(" A jednak gol! Mało kto wierzył w ten strzał, najmniej chyba bramkarz.", " Niespodzianka! Trudna próba kończy się najpiękniejszą możliwą odpowiedzią.", " Wbrew prognozom piłka w siatce — futbol znowu wygrywa z kalkulatorem."),
                    _ => improbable
                        ? Pick(" Niewiarygodne! Ten odbiór miał więcej odwagi niż realnych podstaw.", " Sensacja — interwencja z kategorii „nie próbujcie tego na treningu” działa!", " A jednak zabrał piłkę! Timing uratował pomysł skazany na katastrofę.")
                        : Pick(" A jednak skutecznie! Ryzykowny odbiór zaskakuje nawet jego autora.", " Niespodzianka — trudna interwencja kończy się wygraną piłką.", " Wbrew rozsądkowi wchodzi czysto i wychodzi z futbolówką.")
                };
            }

            return eventType switch
            {
                ChanceEvent.Pass => improbable
                    ? Pick(" Przy takim pomyśle bardziej zaskoczyłoby, gdyby piłka dotarła.", " Plan miał śladowe szanse. Wykonanie dopilnowało, by nie wydarzył się cud.", " Odważne zagranie — w tym sensie, w którym odważne bywa ignorowanie rzeczywistości.")
                    : Pick(" Ryzyko było duże, precyzja postanowiła nie przeszkadzać w porażce.", " Trudne podanie nie wyszło. Szok na ławce rezerwowych umiarkowany.", " Pomysł ambitny, szanse marne, finał wyjątkowo punktualny."),
                ChanceEvent.Shot => improbable
                    ? Pick(" To uderzenie potrzebowało cudu. Cud miał dziś wolne.", " Strzał z kategorii „a może fizyka nie patrzy”. Patrzyła.", " Szanse były symboliczne, więc przynajmniej rozczarowanie jest ekonomiczne.")
                    : Pick(" Trudna próba kończy się dokładnie tak, jak obawiał się kalkulator.", " Odwaga była. Dogodnej pozycji, dla równowagi, nie było.", " " + RoleNounCapital(actor) + " uwierzył mocniej, niż sytuacja na to zasługiwała."),
                _ => improbable
                    ? Pick(" Ten odbiór wymagał cudu, a spóźniony " + RoleNoun(actor) + " nie dostał dostawy.", " Szanse były mizerne, za to wślizg imponująco pewny siebie.", " Interwencja bez większych widoków na piłkę. Murawa została trafiona wzorowo.")
                    : Pick(" Ryzykowny odbiór nie wychodzi — optymizm znów wyprzedził timing.", " Trudna interwencja kończy się bez piłki, ale za to z pełnym kontaktem z murawą.", " " + RoleNounCapital(actor) + " zaryzykował. Rywal uprzejmie odebrał wygraną.")
            };
        }

        private static string Assemble(string core, params string[] tails)
        {
            string text = core;
            string flavour = null;
            bool anyFlavour = false;
            foreach (string tail in tails)
            {
                // Null tails from StrikeMeasurement and empty ones from Flavour, TeamFlavour,
                // StyleClash or LowChanceReaction are both dropped here.
                if (string.IsNullOrEmpty(tail))
                    continue;

                anyFlavour = true;
                // The previous tail is committed to the body only when a later non-empty tail
                // arrives, which keeps the last tail separate for the wrap check.
                if (flavour != null)
                    text += flavour;
                flavour = tail;
            }

            // With no usable tails, the core comes back without a marker.
            if (flavour == null)
                return text;

            // Long results wrap: when the body plus the final tail exceed 130 characters, a
            // newline replaces the tail's leading space. A 100-character body with a 40-character
            // tail totals 140 and wraps. Only the last tail can move to the new line.
            string plain = text.Length + flavour.Length > 130 ? text + "\n" + flavour.TrimStart() : text + flavour;
            // core.Length points just past the core because text always starts with it, so the
            // marker comes before the first tail or the newline.
            return anyFlavour ? plain.Insert(core.Length, "\u001F") : plain;
        }

        /// <summary>
        /// Tekst może zawierać marker \u001F oddzielający szczegóły.
        /// Ze szczegółami marker znika, bez nich tekst kończy się przed markerem.
        /// </summary>
        public static string ForDisplay(string commentary, bool includeDetails)
        {
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(commentary))
                return commentary;

            int marker = commentary.IndexOf('\u001F');
            if (marker < 0)
                return commentary;

            // Only the first marker is handled; each Assemble call inserts at most one. TrimEnd
            // removes any whitespace left just before the marker.
            return includeDetails ? commentary.Remove(marker, 1) : commentary.Substring(0, marker).TrimEnd();
        }

        /// <summary>
        /// Unity's integer Random.Range excludes the upper bound, so each index from 0 to Length -
        /// 1 can be chosen. Callers build every candidate string before one is picked.
        /// </summary>
        private static string Pick(params string[] lines)
        {
            return lines[UnityEngine.Random.Range(0, lines.Length)];
        }


        // ---- INDYWIDUALNOŚĆ ----
        // Warstwa barwy: naród, styl drużyny, pozycja i gwiazdy.
        private static NationalTeam? _nationA;

        /// <summary>
        /// Both nation fields stay null until the three-argument Configure runs. Until then
        /// NationOf looks players up by display name, and TeamFlavour and StyleClash add nothing.
        /// </summary>
        private static NationalTeam? _nationB;

        // Nic nie dzwoni raz za razem tym samym tekstem. Ostatnia kwestia
        // jest pomijana zawsze, przedostatnia w pulach większych niż dwie.
        private static string _lastFlavour;
        /// <summary>
        /// Both slots change only when a flavour line is actually emitted, in Flavour or
        /// TeamFlavour. Lines are compared with the string == operator, so equal text counts as a
        /// repeat even if it comes from a different pool.
        /// </summary>
        private static string _previousFlavour;

        /// <summary>
        /// Full match setup: board size, both nations, and cleared repeat memory, so lines used in
        /// a previous match are offered again from the first event.
        /// </summary>
        public static void Configure(BoardConfig config, NationalTeam teamA, NationalTeam teamB)
        {
            Configure(config);
            _nationA = teamA;
            _nationB = teamB;
            _lastFlavour = null;
            _previousFlavour = null;
        }

        /// <summary>
        /// Optional flavour tail for a player and moment. It returns empty for a null player or
        /// moment, or when the random roll exceeds FlavourChance. Otherwise it asks several pools,
        /// in an order that depends on the moment, and returns the first fresh line, prefixed with
        /// a space and with any {num} placeholder filled in.
        /// </summary>
        private static string Flavour(PlayerState player, CommentaryMoment? situation)
        {
            if (player == null || !situation.HasValue)
                return string.Empty;

            CommentaryMoment moment = situation.Value;
            // Random.value lies between 0 and 1 inclusive, so Goal's chance of 1 never fails the
            // roll. For DefensiveShape (0.18), a roll of 0.5 returns empty.
            if (UnityEngine.Random.value > FlavourChance(moment))
                return string.Empty;

            NationalTeam? nation = NationOf(player);
            // Pool priority: goals, shots, dribbles and box entries try the player's star lines
            // first; wing runs, passes and bad touches try the nation first; every other moment
            // tries the position first. Team style always comes last. The arrays are built anew on
            // every call.
            string[][] pools = moment switch
            {
                CommentaryMoment.Goal or CommentaryMoment.ShotMissed
                    or CommentaryMoment.ShotStopped or CommentaryMoment.Dribble
                    or CommentaryMoment.BoxEntry => new[]
                    {
                        StarLines(player, moment),
                        PositionLines(player.Role, moment),
                        NationLines(nation, moment),
                        StyleLinesFor(nation, moment)
                    },
                CommentaryMoment.WingRun or CommentaryMoment.PassKey
                    or CommentaryMoment.PassLost or CommentaryMoment.BadTouch => new[]
                    {
                        NationLines(nation, moment),
                        StarLines(player, moment),
                        PositionLines(player.Role, moment),
                        StyleLinesFor(nation, moment)
                    },
                _ => new[]
                {
                    PositionLines(player.Role, moment),
                    NationLines(nation, moment),
                    StarLines(player, moment),
                    StyleLinesFor(nation, moment)
                }
            };

            // Pierwsza pula z niewykorzystaną kwestią wygrywa.
            foreach (string[] preferredPool in pools)
            {
                // An empty pool, or one whose lines are all excluded by the repeat memory, yields
                // null, and the next pool is tried.
                string line = PickFresh(preferredPool);
                if (line == null)
                    continue;

                // Shifts the repeat memory: the line that was last becomes second-to-last.
                _previousFlavour = _lastFlavour;
                _lastFlavour = line;
                // ShirtNumbered runs after the line is stored, so the repeat memory holds the
                // placeholder form, which matches the pool text on later comparisons.
                return " " + ShirtNumbered(line, player);
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills a {num} placeholder with a tagged shirt number marked with the player's side; a
        /// TeamB player wearing 9 gets &lt;num=B&gt;9&lt;/num&gt;. Replace fills every occurrence,
        /// and lines without the placeholder pass through unchanged.
        /// </summary>
        private static string ShirtNumbered(string line, PlayerState player)
        {
            if (line.IndexOf("{num}", StringComparison.Ordinal) < 0)
                return line;

            string side = player.Team == Team.TeamA ? "A" : "B";
            return line.Replace("{num}", $"<num={side}>{player.ShirtNumber}</num>");
        }

        /// <summary>
        /// Wraps a chosen sentence with at most one flavour tail. When no tail is produced, the
        /// sentence has no detail marker.
        /// </summary>
        private static string Flavoured(PlayerState player, CommentaryMoment moment, string line)
        {
            return Assemble(line, Flavour(player, moment));
        }

        /// <summary>
        /// Kick-off tail drawn only from the nation pool of the given side's configured nation.
        /// With no player there is no name lookup, so with no configured nation NationLines gives
        /// None and the result is empty. The random roll comes first, as in Flavour, and the repeat
        /// memory is updated on success.
        /// </summary>
        private static string TeamFlavour(Team team, CommentaryMoment moment)
        {
            if (UnityEngine.Random.value > FlavourChance(moment))
                return string.Empty;

            // TeamA reads _nationA; any other team value reads _nationB.
            string line = PickFresh(NationLines(team == Team.TeamA ? _nationA : _nationB, moment));
            if (line == null)
                return string.Empty;

            _previousFlavour = _lastFlavour;
            _lastFlavour = line;
            return " " + line;
        }

        /// <summary>
        /// Szansa na dodatkowy fragment: gol zawsze, rutynowe momenty rzadziej.
        /// </summary>
        private static float FlavourChance(CommentaryMoment moment)
        {
            // Moments not listed, such as KeeperCalm, get 0.2. TeamFlavour passes KickOff, which
            // gives 0.85.
            return moment switch
            {
                CommentaryMoment.Goal => 1f,
                CommentaryMoment.KickOff => 0.85f,
                CommentaryMoment.BadTouch or CommentaryMoment.ShotStopped
                    or CommentaryMoment.ShotMissed => 0.45f,
                CommentaryMoment.BoxEntry => 0.4f,
                CommentaryMoment.Dribble or CommentaryMoment.TackleWon => 0.35f,
                CommentaryMoment.TackleBeaten or CommentaryMoment.PassKey
                    or CommentaryMoment.PassLost or CommentaryMoment.WingRun => 0.3f,
                CommentaryMoment.Recovery or CommentaryMoment.Pressing => 0.25f,
                CommentaryMoment.DefensiveShape => 0.18f,
                _ => 0.2f
            };
        }

        /// <summary>
        /// Losowy start w puli; pomija ostatnią kwestię, a w pulach
        /// większych niż dwie także przedostatnią.
        /// </summary>
        private static string PickFresh(string[] pool)
        {
            if (pool == null || pool.Length == 0)
                return null;

            // In a two-line pool only the last line is skipped, so one line stays available. A
            // one-line pool returns null right after its line was used and is free again once
            // another line has been emitted.
            bool avoidSecondToLast = pool.Length > 2;
            // A random starting point, then a wrap-around scan. For pool a, b, c with last = b and
            // previous = c, starting at index 1: b is skipped, c is skipped, and a is returned.
            int start = UnityEngine.Random.Range(0, pool.Length);
            for (int i = 0; i < pool.Length; i++)
            {
                string candidate = pool[(start + i) % pool.Length];
                if (candidate == _lastFlavour)
                    continue;
                if (avoidSecondToLast && candidate == _previousFlavour)
                    continue;
                return candidate;
            }

            // Every line was excluded, so the caller moves on to another pool or returns empty.
            return null;
        }

        /// <summary>
        /// A configured nation for the player's side always wins. Without one, the display name is
        /// searched in each team of NationalTeams.All in that order, and the first team listing it
        /// is used.
        /// </summary>
        private static NationalTeam? NationOf(PlayerState player)
        {
            NationalTeam? configured = player.Team == Team.TeamA ? _nationA : _nationB;
            if (configured.HasValue)
                return configured;

            // Blank names cannot be matched, so the search is skipped.
            if (string.IsNullOrWhiteSpace(player.DisplayName))
                return null;

            // Bez skonfigurowanych drużyn naród rozpoznajemy po nazwisku zawodnika.
            foreach (NationalTeam nation in NationalTeams.All)
            {
                if (NationalTeams.ContainsPlayer(nation, player.DisplayName))
                    return nation;
            }

            return null;
        }

        /// <summary>
        /// Roles other than the three listed, Forward included, use the forward pools.
        /// </summary>
        private static string[] PositionLines(PlayerRole role, CommentaryMoment moment)
        {
            return role switch
            {
                PlayerRole.Goalkeeper => GoalkeeperLines(moment),
                PlayerRole.Defender => DefenderLines(moment),
                PlayerRole.Midfielder => MidfielderLines(moment),
                _ => ForwardLines(moment)
            };
        }

        /// <summary>
        /// Keeper pools. The KeeperCalm lines serve HoldPosition, and the Goal lines appear only
        /// when a keeper scores. Moments without an entry return None, so Flavour moves on.
        /// </summary>
        private static string[] GoalkeeperLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.Goal => new[]
                {
                    "Gol bramkarza! To się w rocznikach zapisuje osobnym akapitem.",
                    "Bramkarz na liście strzelców — jego trener nie wie, czy krzyczeć z radości, czy ze strachu."
                },
                CommentaryMoment.Recovery => new[]
                {
                    "Bramkarz sprząta za obroną — dziś pracuje też jako ostatni obrońca.",
                    "Golkiper wychodzi poza szesnastkę i porządkuje bałagan. Klasyka nowoczesnej bramki.",
                    "Rękawice pierwsze przy piłce. Tak wygląda spokój między słupkami."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Bramkarz otwiera akcję nogą — dziś to część zawodu, nie fanaberia.",
                    "Golkiper rozgrywa jak dodatkowy obrońca. Trener kiwa głową z uznaniem."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Strata przy bramkarzu! Tu każdy błąd kosztuje bramkę, nie tylko posiadanie.",
                    "Golkiper zagrał zbyt odważnie. Odwaga bramkarza bywa najdroższą walutą na boisku."
                },
                CommentaryMoment.KeeperCalm => new[]
                {
                    "Bramkarz ustawia obronę głosem — słychać go pewnie w ostatnim rzędzie.",
                    "Golkiper czyta grę spod poprzeczki i nie daje się wyciągnąć ani na krok.",
                    "Rękawice gotowe, kąt zamknięty, pozycja jak wyrysowana kredą.",
                    "Bramkarz stoi spokojnie, ale te oczy pracują szybciej niż cała pomoc."
                },
                _ => None
            };
        }

        /// <summary>
        /// Defender pools. Each call builds fresh arrays, but PickFresh compares lines by their
        /// text, so the repeat memory still works across calls.
        /// </summary>
        private static string[] DefenderLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.BadTouch => new[]
                {
                    "Obrońca przyjmuje piłkę klatką, głową i chyba jeszcze sumieniem. Wszystkim naraz.",
                    "Defensor od przyjmowania długich piłek nie jest — i właśnie to udowodnił.",
                    "Obrońca próbował zamortyzować, wyszła mu odbitka na dwa metry."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol obrońcy! Wyszedł do przodu na chwilę i od razu trafił do protokołu.",
                    "Defensor strzela bramkę — w szatni będzie o tym opowiadał do końca sezonu."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Podręcznikowa robota obrońcy: najpierw piłka, potem cała reszta.",
                    "Za to płacą środkowym obrońcom. Czysto, na czas i bez teatru.",
                    "Defensor pokazuje, że odbiór też bywa sztuką. Trener notuje z uśmiechem.",
                    "Obrońca wygrywa pojedynek i od razu prostuje linię. Porządek przywrócony."
                },
                CommentaryMoment.TackleBeaten => new[]
                {
                    "Obrońca minięty — teraz cała linia musi się cofać i ratować sytuację.",
                    "Defensor wyszedł do pojedynku i przegrał go z kretesem. Za plecami zrobiła się dziura.",
                    "Krycie puściło. Obrońca szuka wzrokiem partnera, ale partner szuka tego samego."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Obrońca w polu karnym rywala — to już wycieczka, na którą trener patrzy jednym okiem.",
                    "Defensor melduje się w szesnastce. Ktoś w tyle musi teraz zostać za dwóch."
                },
                CommentaryMoment.Recovery => new[]
                {
                    "Obrońca pierwszy przy piłce — dokładnie tam, gdzie ma stać.",
                    "Defensor wygarnia piłkę z zamieszania. Nudna robota, bezcenna dla wyniku."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Strata w defensywie! To najgorszy adres na boisku, żeby oddawać piłkę.",
                    "Obrońca pomylił się przy rozegraniu i natychmiast musi biec naprawiać."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Obrońca ustawia linię centymetr po centymetrze. Tu chaos kosztuje bramkę.",
                    "Defensor pilnuje odległości do partnerów — cała czwórka porusza się jak jeden organizm.",
                    "Bez piłki obrońca robi swoje: żadnych ozdobników, sama pozycja."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Obrońca wychodzi wysoko za rywalem. Odważnie, bo za plecami zostaje przestrzeń.",
                    "Defensor idzie w pressing — chce rozwiązać sprawę, zanim piłka dojdzie w groźne miejsce."
                },
                _ => None
            };
        }

        /// <summary>
        /// Midfielder pools. Recovery has no entry here, so for that moment the nation, star or
        /// style pools supply any line.
        /// </summary>
        private static string[] MidfielderLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.BadTouch => new[]
                {
                    "Pomocnik od pierwszego dotyku żyje — dlatego ten jeden zaboli go najbardziej.",
                    "Środek pola miał opanować i rozegrać. Opanował tylko własne nerwy, i to z trudem."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Pomocnik dyktuje tempo — od jego nogi zaczyna się każda sensowna akcja.",
                    "Tak gra się w środku pola: podniesiona głowa, decyzja przed przyjęciem.",
                    "Rozgrywający widzi boisko szerzej niż kamera. Stąd bierze się ta linia podania.",
                    "Serce zespołu bije w środku pola i właśnie przyspieszyło."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Strata w środku pola — najkrótsza droga do kontry rywala.",
                    "Pomocnik zgubił piłkę tam, gdzie kończy się organizacja, a zaczyna gaszenie pożarów."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Pomocnik wychodzi z krycia w miejscu, w którym większość zawodników oddałaby piłkę.",
                    "Ta zwrotność w środku pola rozstraja rywalom całe ustawienie."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Pomocnik wraca i odbiera — dwie połowy boiska w opisie stanowiska.",
                    "Odbiór w środku pola. Ten zawodnik dziś biega za dwóch i myśli za trzech."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol z drugiej linii! Pomocnik dołożył do rozgrywania jeszcze wykończenie.",
                    "Środek pola melduje się na liście strzelców — komplet obowiązków wykonany."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Pomocnik wchodzi w szesnastkę z drugiej linii. To najtrudniejszy zawodnik do upilnowania.",
                    "Wbiegnięcie ze środka pola — obrona liczyła napastników i się przeliczyła."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Pomocnik pierwszy rusza do pressingu. Cały zespół przesuwa się za nim.",
                    "Środek pola zamyka rywalowi wyjście z rozegrania. Robota bez oklasków, ale konieczna."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Pomocnik zamyka linię podania w środku pola — najważniejsze metry bez piłki.",
                    "Bez piłki pomocnik pracuje nad ustawieniem. Za to nikt nie daje nagród, a wygrywa się mecze."
                },
                _ => None
            };
        }

        /// <summary>
        /// Forward pools. One Goal line with two placeholders and one BoxEntry line contain {num},
        /// which ShirtNumbered fills with the player's number. The DefensiveShape pool has one
        /// line, so after use it is skipped until another flavour line has been emitted.
        /// </summary>
        private static string[] ForwardLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.BadTouch => new[]
                {
                    "Napastnik dostał piłkę na główkę i zgrał ją dokładnie donikąd.",
                    "Od napastnika oczekuje się zgrania dla kolegi. To było zgranie dla nikogo.",
                    "Piłka odbiła się od napastnika jak od bandy. Wykończenie później, najpierw trzeba ją utrzymać."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Od tego są napastnicy. Jedna okazja, jedna bramka.",
                    "Snajper zrobił to, za co mu płacą — i zrobił to bez zbędnych ozdobników.",
                    "Numer {num} nie pyta o wynik ani o statystyki. Numer {num} strzela.",
                    "Napastnik czekał na tę jedną piłkę przez cały mecz i nie zmarnował jej."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Napastnik łapie się za głowę — takie sytuacje wracają potem w nocy.",
                    "Snajper żyje z takich okazji. Tę właśnie wypuścił z rąk.",
                    "Napastnik pyta wzrokiem, jak to możliwe. Nikt mu nie odpowiada."
                },
                CommentaryMoment.ShotStopped => new[]
                {
                    "Napastnik trafił w bramkarza — czasem to nie brak jakości, tylko cudzy refleks.",
                    "Snajper zrobił wszystko dobrze poza ostatnim metrem lotu piłki."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Napastnik w polu karnym to jak zapach dymu w kuchni — ktoś musi zareagować natychmiast.",
                    "Snajper wchodzi na swoje terytorium. Obrońcy skracają dystans, ale to już jego gra.",
                    "Numer {num} melduje się w szesnastce i od razu szuka pierwszego słupka."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Napastnik osłania piłkę plecami do bramki — pełna robota bez piłki w polu widzenia.",
                    "Snajper zatrzymuje przy sobie dwóch obrońców i kupuje zespołowi kilka sekund."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Nawet napastnik wraca do odbioru. Trener właśnie zapisał to sobie na kartce.",
                    "Pressing najwyżej wysuniętego zawodnika przynosi piłkę. Nowoczesny futbol w pigułce."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Napastnik zaczyna pressing od pierwszej linii — obrona rywala nie ma spokojnego wyprowadzenia.",
                    "Snajper goni obrońców zamiast czekać na piłkę. Tak dziś wygląda ta pozycja."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Nawet napastnik ustawia się w bloku. Bez piłki nie ma dziś taryfy ulgowej dla nikogo."
                },
                _ => None
            };
        }

        /// <summary>
        /// Nation pools. A null nation returns None; any value not named in the switch uses the
        /// default arm's pools.
        /// </summary>
        private static string[] NationLines(NationalTeam? nation, CommentaryMoment moment)
        {
            if (!nation.HasValue)
                return None;

            return nation.Value switch
            {
                NationalTeam.Italy => ItalyLines(moment),
                NationalTeam.England => EnglandLines(moment),
                NationalTeam.Norway => NorwayLines(moment),
                NationalTeam.Spain => SpainLines(moment),
                NationalTeam.Poland => PolandLines(moment),
                NationalTeam.Argentina => ArgentinaLines(moment),
                NationalTeam.France => FranceLines(moment),
                NationalTeam.Morocco => MoroccoLines(moment),
                NationalTeam.Belgium => BelgiumLines(moment),
                NationalTeam.Switzerland => SwitzerlandLines(moment),
                NationalTeam.Brazil => BrazilLines(moment),
                NationalTeam.Portugal => PortugalLines(moment),
                NationalTeam.Netherlands => NetherlandsLines(moment),
                _ => MexicoLines(moment)
            };
        }

        /// <summary>
        /// Italy pools, including KeeperCalm lines that HoldPosition can reach and KickOff lines
        /// read by TeamFlavour. Moments not listed return None.
        /// </summary>
        private static string[] ItalyLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Włosi zaczynają spokojnie — u nich mecz trwa dziewięćdziesiąt minut, a nie pierwsze pięć.",
                    "Azzurri wychodzą na murawę z miną, jakby wynik już mieli zapisany w notesie.",
                    "Włochy na start: hymn odśpiewany z serca, teraz czas na chłodną kalkulację."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Mamma mia, co za przyjęcie! We Włoszech za takie coś trener ma gotową całą przemowę.",
                    "Włoch przyjmuje piłkę głową i natychmiast tłumaczy rękami, że wina leży po stronie wykopu."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Włoska szkoła obrony: catenaccio nie umarło, ono tylko zmieniło ustawienie.",
                    "Squadra Azzurra broni się z gracją, z jaką inni świętują gole.",
                    "We Włoszech dobry odbiór ogląda się jak dobrą operę — z zapartym tchem.",
                    "Mamma mia, co za odbiór! We Włoszech za taki wślizg stawia się kolację.",
                    "Obrona po włosku: elegancko, bez pośpiechu i z pełnym przekonaniem, że tak trzeba."
                },
                CommentaryMoment.TackleBeaten => new[]
                {
                    "Włoska defensywa pękła. To się w tym kraju traktuje jak sprawę honorową.",
                    "Azzurri stracili ustawienie — w Italii za to nie ma taryfy ulgowej.",
                    "Mamma mia! Włoch rozkłada ręce i mówi więcej gestami niż inni całym wywiadem.",
                    "Włoska obrona zawiodła i już słychać dyskusję, w której wszyscy mają rację naraz."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Włosi rozgrywają cierpliwie — jak espresso: krótko, mocno i dokładnie na czas.",
                    "Squadra Azzurra kontroluje rytm meczu. Nigdzie im się nie spieszy.",
                    "Podanie podane z włoską elegancją. Do tego wystarczyłby jeszcze tylko kieliszek wina.",
                    "Włosi układają akcję jak dobre spaghetti: składników mało, wykonanie perfekcyjne."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Mamma mia, co za strata! Cała ławka Włochów wstała jak jeden mąż.",
                    "Włoch traci piłkę i natychmiast wyjaśnia sędziemu, koledze oraz wszechświatowi, że to nie jego wina."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Włochy strzelają tyle, ile trzeba, i bronią wyniku jak skarbu narodowego.",
                    "Gol Azzurrich! Teraz zaczyna się ich ulubiona część meczu — pilnowanie prowadzenia.",
                    "Mamma mia, che gol! Włochy prowadzą, a w tle już ktoś nuci operę.",
                    "Gol Włochów! Radość jak przy rodzinnym obiedzie — głośno, serdecznie i z gestami."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Mamma mia! Włoch łapie się za głowę i patrzy w niebo, jakby liczył na wsparcie z góry."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Włoski drybling z fantazją — futbol i moda mają tam wspólny gen."
                },
                CommentaryMoment.KeeperCalm => new[]
                {
                    "Włoski bramkarz ustawia mur obrony jak dyrygent orkiestrę.",
                    "Golkiper Azzurrich krzyczy do obrony po włosku. Nawet nie znając języka, wszystko rozumiemy."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Włosi bez piłki są w swoim żywiole. Bronić się umieją jak nikt inny.",
                    "Azzurri zwijają się w blok tak ciasny, że nie przejdzie tamtędy nawet powietrze.",
                    "Włoska linia przesuwa się równo jak pod sznurek. Tego uczą tam od dziecka.",
                    "Włosi bronią z takim spokojem, jakby mieli w kieszeni bilet na wcześniejszą kolację."
                },
                _ => None
            };
        }

        /// <summary>
        /// England pools. There are no entries for DefensiveShape, Dribble or TackleBeaten, so
        /// those moments fall through to the position, star or style pools.
        /// </summary>
        private static string[] EnglandLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Anglicy zaczynają w swoim stylu: piłka do przodu i biegiem za nią.",
                    "Trzy Lwy wychodzą na murawę, a na trybunach już ktoś zanucił It's coming home.",
                    "Anglia rozpoczyna. Herbata odstawiona, rękawy podwinięte."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Anglik nie opanował piłki i grzecznie przeprasza kolegów. Maniery bez zarzutu, przyjęcie gorzej.",
                    "Piłka odbiła się od angielskiej głowy i poszła w bok. Na Wyspach nazwaliby to walką o drugą piłkę."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Angielskie skrzydło w akcji — tempo Premier League przeniesione żywcem na ten mecz.",
                    "Anglicy rozciągają grę do linii. Tam zawsze mieli swoją najlepszą tradycję.",
                    "Rajd skrzydłem po angielsku: głowa w dół, nogi w ruch, wątpliwości na później."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Anglicy wchodzą w pole karne z impetem, jakby wrzucali piłkę na Wembley.",
                    "Trzy Lwy w szesnastce — teraz każdy dośrodkowany balon jest groźny.",
                    "Anglicy w polu karnym robią to, co umieją najlepiej: wrzucają wysoko i biegną na główkę."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Angielska twardość w pojedynku. Na Wyspach nazwaliby to zwykłym wtorkiem.",
                    "Anglicy wygrywają walkę na ciele — futbol w wersji bez znieczulenia.",
                    "Wślizg w angielskim stylu: w deszczu, w błocie i bez jednego słowa skargi."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Anglików! Prosto, siłowo i skutecznie — dokładnie jak w podręczniku z Wysp.",
                    "Trzy Lwy trafiają. Stadion słyszy już pierwsze takty It's coming home.",
                    "Jest gol Anglii! W pubach od Londynu po Newcastle właśnie rozlało się pół kufla.",
                    "Anglicy trafiają i wreszcie mogą przestać opowiadać o 1966 roku. Przynajmniej do przerwy."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Anglicy nie trafili. Zbiorowe westchnienie, po którym i tak wszyscy grzecznie klaszczą.",
                    "Pudło Anglików. Ktoś na trybunach właśnie odstawił herbatę, żeby złapać się za głowę."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Anglicy grają szybko do przodu — na Wyspach cierpliwość zawsze była towarem deficytowym.",
                    "Podanie w angielskim stylu: bez ceregieli, za to od razu w pole karne."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Anglik traci piłkę i przeprasza kolegę. Uprzejmość przede wszystkim."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Angielski pressing całą drużyną. Tak się dziś gra na Wyspach — bez oddechu dla rywala.",
                    "Anglicy doskakują do piłki grupowo. Intensywność prosto z Premier League.",
                    "Pressing bez litości. Na Wyspach odpoczywa się dopiero przy popołudniowej herbacie."
                },
                _ => None
            };
        }

        /// <summary>
        /// Norway pools. The ShotMissed and DefensiveShape pools have one line each, so each is
        /// skipped right after its own line was emitted.
        /// </summary>
        private static string[] NorwayLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Norwegowie zaczynają bez wielkich słów. Na północy oszczędza się nawet emocje.",
                    "Skandynawowie na rozpoczęciu: dwa metry wzrostu, zero nerwów.",
                    "Norwegia rusza do gry. Plan prosty jak fiord: piłka do przodu, reszta się ułoży."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Norweg nie przyjął piłki i przyjął to bez mrugnięcia okiem. Emocje reglamentowane jak zawsze.",
                    "Futbolówka odbiła się Norwegowi od głowy — przy takim wzroście trudno tego uniknąć."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Norwegowie grają najkrótszą drogą do bramki. Bez ozdobników, jak fiord bez zakrętów.",
                    "Skandynawska prostota: jedno podanie mniej, jedna sytuacja więcej.",
                    "Podanie proste jak norweski płot. I mniej więcej tak samo solidne."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Norwegów! Zimna krew z północy w najczystszej postaci.",
                    "Norwegia trafia — dwa podania i piłka jest w siatce.",
                    "Jest gol Norwegii! Radość spokojna, powściągliwa i słyszalna chyba tylko w Oslo.",
                    "Gol Norwegów! W fiordach właśnie ktoś odłożył wędkę i pozwolił sobie na uśmiech."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Norweg pudłuje i przyjmuje to z kamienną twarzą. Emocje to towar reglamentowany na północy."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Norwegowie wnoszą w szesnastkę same centymetry i kilogramy. Obrona ma problem czysto fizyczny.",
                    "W polu karnym pojawia się Norweg wielkości szafy. Obrońcy patrzą w górę i tracą nadzieję."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Norweska defensywa gra prosto i twardo. Nikt tu nikogo nie zaprasza na kawę.",
                    "Odbiór po skandynawsku: bez dyskusji, bez teatru, bez zbędnych emocji."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Norwegowie ciągną akcję bokiem — długa noga, długi krok, długa piłka.",
                    "Rajd norweskiego skrzydłowego. Ten człowiek biega, jakby gonił go mróz."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Norwegowie bronią bez nerwów. Skandynawski spokój działa nawet pod własnym polem karnym."
                },
                _ => None
            };
        }

        /// <summary>
        /// Spain pools. PassKey is the largest, with five lines; flavour for a completed dangerous
        /// pass tries the nation pool before star and position pools.
        /// </summary>
        private static string[] SpainLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "La Roja rozpoczyna i pewnie odda piłkę dopiero po przerwie.",
                    "Hiszpanie zaczynają spotkanie. Rywale niech szykują buty do biegania bez futbolówki.",
                    "¡Vamos! Hiszpania na start — pierwsze podanie zaraz zamieni się w dwadzieścia kolejnych."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Hiszpan nie przyjął długiej piłki. Ich w akademii uczą podłogi, nie balonów.",
                    "La Roja i wysokie podanie to znajomość czysto formalna. Widać to po tym przyjęciu."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Tiki-taka w najlepszym wydaniu — Hiszpanie usypiają rywala podaniami i budzą go golem.",
                    "La Roja krąży piłką jak w rondzie na treningu. Rywale gonią własne cienie.",
                    "Hiszpanie nie oddają piłki, bo po co. To ich najlepsza forma obrony.",
                    "¡Olé! Kolejne podanie i rywale zaczynają się zastanawiać, czy w ogóle dostaną dziś piłkę.",
                    "Hiszpanie podają, podają i jeszcze raz podają. Rywal marzy już tylko o sieście."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Hiszpanie stracili piłkę — u nich to niemal wykroczenie przeciwko ideologii.",
                    "La Roja oddaje futbolówkę. Nie po to grali w to rondo przez pół meczu.",
                    "Hiszpan stracił piłkę i wygląda, jakby ktoś zabrał mu talerz paelli sprzed nosa."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Hiszpanów! Dwadzieścia podań, jedno uderzenie i cała filozofia w praktyce.",
                    "La Roja trafia po akcji, którą będą pokazywać w szkółkach jako materiał szkoleniowy.",
                    "¡Gooool! Hiszpanie świętują z temperamentem, przy którym flamenco to spokojny wieczór.",
                    "Gol La Roja! Fiesta rozkręca się szybciej, niż rywale zdążyli policzyć te wszystkie podania."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Hiszpanie pudłują. Tyle podań i taki finał — komuś zaraz podskoczy ciśnienie."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Hiszpańska technika w ciasnocie — tam gdzie inni tracą piłkę, oni znajdują wyjście.",
                    "Nogi pracują jak w flamenco. Obrońca zdążył policzyć tylko rytm."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Hiszpanie rozciągają grę na skrzydło, żeby za chwilę wrócić do środka. Klasyczny schemat."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Hiszpanie rzucają się na piłkę natychmiast po stracie. Bez niej po prostu źle się czują.",
                    "La Roja odzyskuje futbolówkę wysoko — u nich pressing to część filozofii, nie plan B.",
                    "Hiszpanie odbierają piłkę od ręki. Siesta owszem, ale nie w trakcie meczu."
                },
                _ => None
            };
        }

        /// <summary>
        /// Poland pools, with four kick-off lines for TeamFlavour and five goal lines, so with its
        /// 1.0 flavour chance a goal here will usually find a fresh nation line.
        /// </summary>
        private static string[] PolandLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Biało-czerwoni rozpoczynają, a cały kraj właśnie usiadł przed telewizorem.",
                    "Polska zaczyna mecz. Nadzieja jak zwykle wielka, nerwy jak zwykle jeszcze większe.",
                    "Zaczynają Polacy! Rosół stygnie, kanapki czekają, wszyscy patrzą w ekran.",
                    "Biało-czerwoni na start — dziś znowu wierzymy, że będzie inaczej niż zawsze."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Polak nie przyjął piłki i już w każdym domu ktoś mówi, że za jego czasów przyjmowało się lepiej.",
                    "Piłka odbiła się biało-czerwonemu od głowy. Nic się nie stało, tylko akcja się skończyła."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Polaków! Cały kraj właśnie wstał od stołu.",
                    "Biało-czerwoni trafiają — i nagle wszyscy przypominają sobie, że w piłkę też potrafimy.",
                    "Jest gol Polski! Nic się nie stało, a właściwie stało się bardzo dużo.",
                    "Bramka dla Polski! Ciocia w kuchni zostawiła rosół i przybiegła do telewizora.",
                    "Gol biało-czerwonych! Za chwilę pół kraju zostanie selekcjonerem, ale na razie wszyscy się cieszą."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Polacy marnują okazję. Kibice znają ten scenariusz aż nadto dobrze.",
                    "Biało-czerwoni nie trafili. Westchnienie od Bałtyku po Tatry.",
                    "Pudło Polaków! I już w każdym domu jest ekspert, który wiedział, jak to zrobić lepiej.",
                    "Nie trafili. Nic się nie stało, chłopaki — tę piosenkę znamy na pamięć."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Polska walka i serce do gry — tego akurat nigdy nam nie brakowało.",
                    "Biało-czerwoni zostawiają na murawie wszystko, co mają. Ambicja klasy światowej.",
                    "Odbiór z polską zadziornością. Poświęcenia u nas zawsze było więcej niż spokoju."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Polacy rozgrywają z sercem — czasem to działa nawet lepiej niż schemat z tablicy.",
                    "Podanie biało-czerwonych! Polak potrafi, zwłaszcza kiedy nikt się tego nie spodziewa."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Strata Polaków. Zaraz usłyszymy, że za naszych czasów podawało się dokładniej."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Biało-czerwoni w polu karnym! Trybuny podnoszą się jeszcze przed dośrodkowaniem.",
                    "Polacy w szesnastce — cały kraj wstrzymał oddech i na wszelki wypadek nikt nie mruga."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Polacy gonią piłkę do upadłego. Ambicji tej drużynie nikt nigdy nie odmówił.",
                    "Biało-czerwoni biegną za rywalem z zapałem, jakby gonili ostatni autobus."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Biało-czerwoni cofają się i bronią całym zespołem. Znamy ten obrazek aż za dobrze.",
                    "Polacy zwierają szyki. Jak trzeba się bronić, to naród się jednoczy — na boisku też."
                },
                _ => None
            };
        }

        /// <summary>
        /// Morocco pools. Every moment listed has at most three lines, so the repeat rule can leave
        /// some of these pools briefly empty.
        /// </summary>
        private static string[] MoroccoLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Lwy Atlasu zaczynają spotkanie — od Rabatu po Casablankę nikt dziś nie pracuje.",
                    "Maroko rusza do gry z energią, która potrafi zaskoczyć każdego faworyta.",
                    "Marokańczycy na rozpoczęciu. Ta drużyna od lat nie zna słowa kompleks."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Marokańczyk nie utrzymał piłki przy sobie. Przy tej technice to naprawdę rzadki widok.",
                    "Piłka odskoczyła Lwom Atlasu po nieudanym przyjęciu — teraz trzeba jej szukać od nowa."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol dla Maroka! Lwy Atlasu ryczą dziś naprawdę głośno.",
                    "Maroko trafia! Od Rabatu po Casablankę zaczyna się wielkie święto.",
                    "Lwy Atlasu dopięły swego — cierpliwość, szybkość i bezbłędne wykończenie."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Marokańska technika w ciasnocie. Piłka przy nodze jak prowadzona na sznurku.",
                    "Lwy Atlasu mijają rywala z odwagą, której nie da się wytrenować."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Maroko odbiera piłkę twardo i czysto. Lwy Atlasu nie oddają terenu bez walki.",
                    "Odbiór Marokańczyków i natychmiastowy zwrot do kontry."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Maroko rozcina linię obrony jednym odważnym podaniem.",
                    "Lwy Atlasu przyspieszają akcję — rywal został po niewłaściwej stronie piłki."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Maroko w szesnastce! Lwy Atlasu wyczuły swoją szansę.",
                    "Marokańczycy wpadają w pole karne z tempem pustynnego wiatru."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Maroko rusza do pressingu całym zespołem. Rywal nie ma chwili oddechu."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Lwy Atlasu zamykają środek i cierpliwie czekają na błąd rywala."
                },
                _ => None
            };
        }

        /// <summary>
        /// Belgium pools. Dribble, TackleWon, Pressing and ShotMissed have a single line each and
        /// follow the one-line repeat rule.
        /// </summary>
        private static string[] BelgiumLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Czerwone Diabły rozpoczynają. Talentu tu tyle, że starczyłoby na dwie kadry.",
                    "Belgia zaczyna mecz — złote pokolenie znowu ma coś do udowodnienia.",
                    "Belgowie na start: plan gotowy, wykonawcy klasy światowej, teraz tylko zagrać."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Belg nie przyjął piłki czysto — przy tej klasie technicznej to niemal sensacja.",
                    "Czerwone Diabły gubią futbolówkę przy przyjęciu. Złote pokolenie też bywa z blachy."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Belgii! Czerwone Diabły rozpaliły ten stadion.",
                    "Belgia trafia — od Brukseli po Antwerpię właśnie uniosły się ręce.",
                    "Czerwone Diabły kończą akcję z precyzją najlepszej belgijskiej szkoły."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Belgowie widzą korytarz, którego obrona nawet nie zdążyła zamknąć.",
                    "Czerwone Diabły rozgrywają szybko, dokładnie i bez zbędnego dotknięcia."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Belgijska technika robi różnicę — rywal zostaje minięty na jednym metrze."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Belgowie odzyskują piłkę i natychmiast szukają pionowego podania."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Czerwone Diabły w polu karnym. Obrona czuje już gorąco.",
                    "Belgia wchodzi w szesnastkę kombinacją na jeden kontakt."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Belgia podkręca pressing — Czerwone Diabły otaczają rywala."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Belgowie byli blisko, ale tym razem piłka ominęła bramkę."
                },
                _ => None
            };
        }

        /// <summary>
        /// Switzerland pools, including a two-line DefensiveShape pool, which applies only to
        /// opponent-possession or loose-ball moves.
        /// </summary>
        private static string[] SwitzerlandLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Szwajcarzy zaczynają punktualnie i w pełnym porządku. Jak to u nich.",
                    "Szwajcaria rusza do gry — bez fajerwerków, za to wszystko poukładane co do minuty.",
                    "Helweci na rozpoczęciu. Ta drużyna działa jak dobry zegarek: cicho i bezawaryjnie."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Szwajcar nie przyjął piłki i przez chwilę zegarek stanął. To się tam prawie nie zdarza.",
                    "Piłka odbiła się Helwetowi od głowy — w tym mechanizmie właśnie wypadł jeden trybik."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Szwajcarii! Precyzja godna najlepszego chronometru.",
                    "Szwajcarzy trafiają — spokojnie, dokładnie i bez jednego zbędnego ruchu.",
                    "Helweci zdobywają bramkę! Ta akcja działała jak dobrze złożony mechanizm."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Szwajcarzy wygrywają pojedynek i natychmiast wracają do ustawienia.",
                    "Helwecka dyscyplina w defensywie — piłka odebrana bez odrobiny chaosu."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Szwajcarskie podanie wymierzone co do centymetra.",
                    "Helweci cierpliwie znaleźli szczelinę i natychmiast ją wykorzystali."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Szwajcaria w polu karnym — uporządkowana akcja zrobiła się nagle bardzo groźna."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Szwajcarzy przesuwają pressing równo jak jeden mechanizm."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Helweci ustawieni kompaktowo. Nie ma tu wolnej przestrzeni nawet na kartkę papieru.",
                    "Szwajcarski blok obronny trzyma kształt z imponującą dyscypliną."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Szwajcarska precyzja tym razem zawiodła o kilka centymetrów."
                },
                _ => None
            };
        }

        /// <summary>
        /// France pools, covering every moment from KickOff to DefensiveShape except KeeperCalm,
        /// TackleBeaten, Recovery and WingRun.
        /// </summary>
        private static string[] FranceLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Trójkolorowi rozpoczynają. Na tej ławce siedzi więcej talentu niż w niejednej lidze.",
                    "Francja zaczyna spotkanie — szybko, elegancko i z pełną świadomością własnej klasy.",
                    "Les Bleus na start. Allez les Bleus niesie się dziś przez cały stadion."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Francuz nie opanował piłki. Elegancja jest, wykończenia przyjęcia zabrakło.",
                    "Les Bleus tracą futbolówkę przy przyjęciu — francuski szyk tym razem został w szatni."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Francuska finezja w pełnym biegu — rywal wie, co nadchodzi, ale nie potrafi tego zatrzymać.",
                    "Les Bleus przyspieszają z piłką i nagle całe boisko robi się dla nich za małe."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol dla Francji! Trójkolorowi łączą szybkość, siłę i chłodną precyzję.",
                    "Les Bleus trafiają! Paryż może dziś świecić do samego rana.",
                    "Francja zdobywa bramkę — elegancja w rozegraniu, bezwzględność przy wykończeniu."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Francuzi byli o centymetry od bramki. TGV przejechało tuż obok peronu."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Francuska defensywa wygrywa pojedynek siłą i timingiem. Ani kroku wstecz.",
                    "Les Bleus odbierają piłkę i już patrzą w stronę błyskawicznej kontry."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Francuzi jednym podaniem rozcinają ustawienie rywala jak na tablicy taktycznej.",
                    "Les Bleus uruchamiają tempo — podanie w punkt i linia obrony zostaje za plecami."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Francja w polu karnym. Przy takiej szybkości obrońcy mogą tylko zgadywać.",
                    "Trójkolorowi wpadają w szesnastkę i od razu robi się bardzo niebezpiecznie."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Les Bleus zaciskają pressing. Rywal nie ma czasu nawet podnieść głowy."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Francuzi ustawiają się kompaktowo — atletyzm i dyscyplina w jednym bloku."
                },
                _ => None
            };
        }

        /// <summary>
        /// Argentina pools. Besides Italy, this is the only nation with a TackleBeaten entry.
        /// </summary>
        private static string[] ArgentinaLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Albicelestes rozpoczynają, a trybuny śpiewają, jakby mecz trwał już godzinę.",
                    "Argentyna zaczyna. Tu futbol nie jest sportem, tylko sprawą narodową.",
                    "¡Vamos Argentina! Pierwsza piłka w grze i od razu pełen temperament."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Argentyńczyk nie przyjął piłki i natychmiast szuka winnego. Znalazł już trzech.",
                    "Albicelestes gubią futbolówkę po odbiciu od głowy — na trybunach zapada dramatyczna cisza."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Argentyński spryt w ciasnocie. Tam nie ma miejsca, a jednak jakoś jest.",
                    "Albiceleste tańczy z piłką. Nad La Bombonerą właśnie ktoś się uśmiechnął.",
                    "Drybling jak tango: krok, zwód, obrót i partner do tańca zostaje sam."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Argentyny! Technika, chytrość i ta ich garra w jednym uderzeniu.",
                    "Albiceleste trafia. Buenos Aires nie kładzie się dziś spać wcześnie.",
                    "¡Gol de Argentina! Komentator w Buenos Aires właśnie stracił głos i ani trochę tego nie żałuje.",
                    "Gol Argentyńczyków! Tango, asado i trzy punkty — wieczór zapowiada się udany."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Argentyńczyk nie trafił i od razu rozgląda się za sędzią. A nuż coś się należy."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Argentyńczycy bronią z tą swoją garrą — pojedynek to dla nich sprawa osobista.",
                    "Odbiór w argentyńskim stylu: sprytnie, twardo i z miną obrażonego anioła."
                },
                CommentaryMoment.TackleBeaten => new[]
                {
                    "Argentyńczyk przegrał pojedynek i natychmiast tłumaczy sędziemu, jak bardzo był pokrzywdzony."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Argentyńczycy grają w futbol cwany do bólu. Każde podanie ma drugie dno.",
                    "Albiceleste podaje tak, jakby znała ustawienie rywala na pamięć.",
                    "Podanie z argentyńskim sprytem. Tam takich rzeczy uczą na podwórku, nie na treningu."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Argentyna w szesnastce — tu potrafią wyczarować sytuację z niczego.",
                    "Argentyńczyk w polu karnym. Obrońcy wiedzą, że każdy kontakt skończy się długą dyskusją."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Argentyńczycy gonią piłkę z takim zaangażowaniem, jakby chodziło o honor całej dzielnicy."
                },
                _ => None
            };
        }

        /// <summary>
        /// Brazil pools. There is no TackleWon entry, so a won tackle by a player of this nation
        /// gets position, star or style lines only.
        /// </summary>
        private static string[] BrazilLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Canarinhos rozpoczynają — samba na trybunach zaczęła się grubo przed gwizdkiem.",
                    "Brazylia zaczyna mecz. Zaraz zobaczymy futbol, który ogląda się dla przyjemności.",
                    "Brazylijczycy na start. Żółte koszulki, luźne biodra i pełna wiara w jogo bonito."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Brazylijczyk nie przyjął piłki! Tam za takie coś odbiera się legitymację sambisty.",
                    "Futbolówka odbiła się Canarinho od głowy — jogo bonito zrobiło sobie krótką przerwę."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Brazylii! Canarinhos zamieniają futbol w sambę i kończą ją w siatce.",
                    "Brazylia trafia — swoboda w rozegraniu, bezlitosna precyzja na końcu."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Brazylijski drybling: piłka przy nodze, rytm w biodrach, obrońca bez odpowiedzi.",
                    "Canarinhos tańczą z piłką i zostawiają rywala pół kroku za akcją."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Brazylia rozcina obronę podaniem z wyobraźnią godną kraju pięciu tytułów."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Canarinhos w szesnastce — tu każdy kontakt z piłką może stać się ozdobą meczu."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "Brazylia odbiera piłkę wysoko i natychmiast wraca do ataku."
                },
                _ => None
            };
        }

        /// <summary>
        /// Portugal pools, including a WingRun line, which Flavour tries first for wing runs.
        /// </summary>
        private static string[] PortugalLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Portugalczycy rozpoczynają. Technika i duma narodowa wychodzą tu na murawę razem.",
                    "Portugalia zaczyna spotkanie — od pierwszej piłki gra się tu z fantazją.",
                    "Seleção das Quinas na start. Tu każdy mecz jest okazją do pokazania klasy."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Portugalczyk nie przyjął piłki i teatralnie rozkłada ręce. Widowisko trwa nawet przy błędzie.",
                    "Piłka odbiła się od portugalskiej głowy — fantazja została, precyzja odpadła."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Portugalii! Selecao das Quinas znów pokazuje zabójczą skuteczność.",
                    "Portugalia trafia — od atlantyckiego spokoju do eksplozji radości w jednej chwili."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Portugalczycy cierpliwie otwierają obronę i posyłają podanie idealnie w tempo."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Portugalia rozpędza skrzydło — technika i tempo idą tu ramię w ramię."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Portugalia w polu karnym. Każdy już szuka wzrokiem najlepszego strzelca."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Portugalczycy zwężają ustawienie i zamykają drogę środkiem."
                },
                _ => None
            };
        }

        /// <summary>
        /// Netherlands pools. Only KickOff, BadTouch and Goal have more than one line.
        /// </summary>
        private static string[] NetherlandsLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "Oranje rozpoczynają. Pomarańczowa ściana na trybunach jest gotowa od godziny.",
                    "Holandia zaczyna mecz — futbol totalny znowu melduje się w komplecie.",
                    "Holendrzy na start: szeroko, odważnie i z gotowym pomysłem na każdą fazę gry."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Holender nie przyjął piłki. W kraju szkółek technicznych to niemal obraza majestatu.",
                    "Oranje gubią futbolówkę po odbiciu od głowy — futbol totalny, przyjęcie częściowe."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Holandii! Oranje zamyka geometryczną akcję najprostszą linią do siatki.",
                    "Holandia trafia — totalny futbol dostał właśnie konkretne wykończenie."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Oranje przesuwa piłkę i zawodników jak figury na pomarańczowej tablicy taktycznej."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Holendrzy wykorzystują całą szerokość boiska. Skrzydło stoi otworem."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Holenderska obrona wychodzi wysoko i kasuje akcję u źródła."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Oranje trzyma linię i kontroluje przestrzeń z podręcznikową dyscypliną."
                },
                _ => None
            };
        }

        /// <summary>
        /// Mexico pools. NationLines also falls back to these for any nation value it does not
        /// name.
        /// </summary>
        private static string[] MexicoLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.KickOff => new[]
                {
                    "El Tri rozpoczyna, a trybuny szykują już pierwszą falę meksykańską.",
                    "Meksyk zaczyna spotkanie — energii tu tyle, że starczyłoby na dwa mecze.",
                    "Meksykanie na start. Gra szybka, głośna i od pierwszej minuty na pełnym gazie."
                },
                CommentaryMoment.BadTouch => new[]
                {
                    "Meksykanin nie opanował piłki — tempo tempem, ale przyjęcie też trzeba wykonać.",
                    "El Tri gubi futbolówkę przy przyjęciu i trybuny na moment milkną."
                },
                CommentaryMoment.Goal => new[]
                {
                    "Gol Meksyku! El Tri rozpala trybuny od pierwszego do ostatniego rzędu.",
                    "Meksyk trafia — odwaga w rozegraniu i pełne przekonanie przy strzale."
                },
                CommentaryMoment.Pressing => new[]
                {
                    "El Tri rusza pressingiem całym zespołem. Rywal nie ma chwili oddechu."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Meksykanie wygrywają twardy pojedynek i stadion odpowiada potężnym rykiem."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Meksyk zagrywa odważnie między liniami i od razu przyspiesza akcję."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "El Tri w szesnastce — teraz robi się gorąco jak w samo południe."
                },
                _ => None
            };
        }

        /// <summary>
        /// A player counts as a designated star only when a display name is set and
        /// NationalTeams.IsStar confirms it for the nation that NationOf resolves. With configured
        /// nations that is the side's nation, so a name listed under a different nation does not
        /// qualify.
        /// </summary>
        private static bool IsDesignatedStar(PlayerState player)
        {
            if (player == null || string.IsNullOrWhiteSpace(player.DisplayName))
                return false;

            NationalTeam? nation = NationOf(player);
            return nation.HasValue && NationalTeams.IsStar(nation.Value, player.DisplayName);
        }

        /// <summary>
        /// Only one display name has custom shot wording. Every other player, star or not, gets
        /// null, and Shot falls back to its position-based wording.
        /// </summary>
        private static string StarShotAction(PlayerState player)
        {
            if (!IsDesignatedStar(player))
                return null;

            if (player.DisplayName == "Haaland")
            {
                return Pick(
                    "Haaland odpala armatę i huknie z całej siły",
                    "Haaland bierze potężny zamach — to będzie bomba",
                    "Haaland nie bawi się w subtelności i grzmi na bramkę");
            }

            return null;
        }

        /// <summary>
        /// Custom save wording for one designated keeper name, covering Caught and Deflected only.
        /// Other outcomes, other keepers and a null keeper give null, and Shot then uses its
        /// generic dive table.
        /// </summary>
        private static string StarSaveResult(PlayerState goalkeeper, ShotOutcome outcome)
        {
            if (goalkeeper == null || !IsDesignatedStar(goalkeeper))
                return null;

            if (goalkeeper.DisplayName == "Donnarumma")
            {
                return outcome switch
                {
                    ShotOutcome.Caught => Pick(
                        " — Donnarumma wyciąga rękę na pełną długość i pewnie chwyta futbolówkę!",
                        " — te dłonie zamykają piłkę jak sejf. Donnarumma bez cienia problemu!"),
                    ShotOutcome.Deflected => Pick(
                        " — dodatkowy metr zasięgu Donnarummy robi różnicę! Piłka wybita!",
                        " — Donnarumma rozkłada te swoje ramiona i sięga tam, gdzie nikt inny by nie doleciał!",
                        " — przy takim zasięgu bramka robi się nagle mniejsza. Donnarumma odbija!"),
                    _ => null
                };
            }

            return null;
        }

        /// <summary>
        /// Per-star flavour pools keyed by exact display name. The star check runs first, so a
        /// listed name that IsDesignatedStar rejects gets None.
        /// </summary>
        private static string[] StarLines(PlayerState player, CommentaryMoment moment)
        {
            string displayName = player.DisplayName;
            if (string.IsNullOrWhiteSpace(displayName))
                return None;

            if (!IsDesignatedStar(player))
                return None;

            // Each case returns pools only for the moments that fit that player; every other
            // moment returns None, leaving the position, nation and style pools.
            switch (displayName)
            {
                case "Vinicius Jr":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Vinicius Jr! Brazylijski błysk kończy się piłką w siatce.",
                            "Vini trafia po akcji szybkiej, odważnej i zupełnie nie do zatrzymania."
                        },
                        CommentaryMoment.Dribble => new[]
                        {
                            "Vinicius rusza do dryblingu — obrońca cofa się, zanim padnie pierwszy zwód."
                        },
                        CommentaryMoment.WingRun => new[]
                        {
                            "Vini rozpędza lewe skrzydło. Za chwilę zabraknie skali na prędkościomierzu."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Vinicius w polu karnym ma przestrzeń. Dla obrony to stan alarmowy."
                        },
                        _ => None
                    };

                case "Cristiano Ronaldo":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Cristiano Ronaldo! Kolejny gol dopisany do legendy Portugalii.",
                            "Ronaldo trafia — wyskok radości już gotowy, stadion czeka na SIUU!"
                        },
                        CommentaryMoment.ShotStopped => new[]
                        {
                            "Ronaldo uderzył z pełną mocą, ale bramkarz wytrzymał próbę nerwów."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Cristiano minimalnie obok. Już myśli o następnej okazji."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Ronaldo w szesnastce — obrońcy sprawdzają jednocześnie piłkę i jego pozycję."
                        },
                        _ => None
                    };

                case "Van Dijk":
                    return moment switch
                    {
                        CommentaryMoment.TackleWon => new[]
                        {
                            "Van Dijk zamyka przejście. Spokojnie, czysto, bez prawa do odwołania."
                        },
                        CommentaryMoment.DefensiveShape => new[]
                        {
                            "Van Dijk dowodzi linią Oranje i ustawia ją co do metra."
                        },
                        CommentaryMoment.Recovery => new[]
                        {
                            "Van Dijk wraca na czas i sprząta akcję, zanim zrobiła się naprawdę groźna."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "Van Dijk! Kapitan Holandii wygrywa pojedynek w powietrzu i trafia."
                        },
                        _ => None
                    };

                case "Edson Alvarez":
                    return moment switch
                    {
                        CommentaryMoment.TackleWon => new[]
                        {
                            "Edson Alvarez odbiera piłkę twardo i uczciwie. Środek pola należy do Meksyku."
                        },
                        CommentaryMoment.Pressing => new[]
                        {
                            "Alvarez prowadzi pressing El Tri i nie pozwala rywalowi się odwrócić."
                        },
                        CommentaryMoment.PassKey => new[]
                        {
                            "Edson Alvarez przełamuje linię mocnym podaniem do przodu."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "Alvarez! Wojownik środka pola dokłada Meksykowi niezwykle cenną bramkę."
                        },
                        _ => None
                    };

                case "Hakimi":
                    return moment switch
                    {
                        CommentaryMoment.WingRun => new[]
                        {
                            "Hakimi rusza prawą stroną jak ekspres. Zatrzymanie go graniczy z cudem.",
                            "Achraf Hakimi ma przed sobą wolny pas i natychmiast wciska gaz do końca."
                        },
                        CommentaryMoment.PassKey => new[]
                        {
                            "Hakimi dogrywa z boku idealnie w tempo. Maroko ma swoją autostradę do ataku."
                        },
                        CommentaryMoment.TackleWon => new[]
                        {
                            "Hakimi wrócił i odebrał piłkę — szybkość działa w obie strony boiska."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "Hakimi! Kapitan Lwów Atlasu sam kończy tę błyskawiczną akcję."
                        },
                        _ => None
                    };

                case "De Bruyne":
                    return moment switch
                    {
                        CommentaryMoment.PassKey => new[]
                        {
                            "De Bruyne zobaczył podanie, zanim pozostali zobaczyli wolną przestrzeń.",
                            "Kevin De Bruyne posyła piłkę z chirurgiczną precyzją."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "De Bruyne! Belgijski playmaker dokłada do wizji potężne wykończenie.",
                            "Kevin De Bruyne trafia — piłka leciała dokładnie tam, gdzie ją zaplanował."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "De Bruyne minimalnie obok. Już układał w głowie powtórkę tego uderzenia."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "De Bruyne pod polem karnym ma czas na jedno spojrzenie. To zwykle o jedno za dużo dla rywala."
                        },
                        _ => None
                    };

                case "Xhaka":
                    return moment switch
                    {
                        CommentaryMoment.PassKey => new[]
                        {
                            "Xhaka zmienia stronę jednym mocnym podaniem. Kapitan porządkuje całe boisko.",
                            "Granit Xhaka zagrywa pionowo i od razu przyspiesza szwajcarską akcję."
                        },
                        CommentaryMoment.TackleWon => new[]
                        {
                            "Xhaka wchodzi twardo, ale czysto. Środek pola należy teraz do niego."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "Xhaka! Kapitan Szwajcarii odpala uderzenie, którego nie dało się zatrzymać."
                        },
                        CommentaryMoment.Pressing => new[]
                        {
                            "Xhaka dowodzi pressingem i przesuwa kolegów jak figury na tablicy."
                        },
                        _ => None
                    };

                case "Mbappé":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Mbappé! Jeden błysk i piłka już jest w siatce.",
                            "Kylian Mbappé trafia z chłodem mistrza. Bramkarz nawet nie zdążył zareagować.",
                            "Gol Mbappé! Francuz zostawił obronę daleko za sobą i dokończył akcję bez litości."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Mbappé nie trafił! Przy jego tempie nawet piłka czasem nie nadąża."
                        },
                        CommentaryMoment.ShotStopped => new[]
                        {
                            "Mbappé uderzył mocno, ale bramkarz wygrał ten pojedynek o ułamek sekundy."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Mbappé wbiega w szesnastkę — dla obrony zaczyna się alarm najwyższego stopnia.",
                            "Kylian ma przed sobą pole karne i metr przestrzeni. To zwykle wystarcza."
                        },
                        CommentaryMoment.Dribble => new[]
                        {
                            "Mbappé wrzuca wyższy bieg. Obrońca zostaje w poprzedniej klatce animacji.",
                            "Kylian mija rywala w pełnym pędzie — czysta eksplozja szybkości."
                        },
                        CommentaryMoment.WingRun => new[]
                        {
                            "Mbappé rusza skrzydłem jak sprinter na ostatniej prostej."
                        },
                        _ => None
                    };

                // This name also has custom shot wording in StarShotAction; the pools here are
                // flavour only.
                case "Haaland":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Haaland! Ten człowiek strzela gole tak regularnie, jak inni oddychają.",
                            "Znowu Haaland. Statystycy przestali się dziwić, obrońcy nadal nie potrafią.",
                            "Haaland trafia z siłą, która wygina siatkę i plany taktyczne rywala."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Haaland nie trafił! To zdarza mu się rzadziej niż zaćmienie Słońca.",
                            "Haaland rozkłada ręce. Sam nie wierzy w to, co przed chwilą zrobił."
                        },
                        CommentaryMoment.ShotStopped => new[]
                        {
                            "Haaland przymierzył całą siłą, ale bramkarz miał dziś rękawice z tytanu."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Haaland w polu karnym to alarm najwyższego stopnia. Cała obrona schodzi się do niego.",
                            "Sto dziewięćdziesiąt pięć centymetrów Haalanda wchodzi w szesnastkę. Powodzenia, obrońcy."
                        },
                        CommentaryMoment.Dribble => new[]
                        {
                            "Haaland rozpędza tę bryłę mięśni — zatrzymać go można chyba tylko przepisami."
                        },
                        _ => None
                    };

                case "Lewandowski":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Lewandowski! Kapitan robi to, co robi od kilkunastu lat — pakuje piłkę do siatki.",
                            "Robert Lewandowski trafia i cała Polska śpiewa jednym głosem!",
                            "Lewy zakończył tę akcję jak zawodowiec z najwyższej półki. Zero przypadku."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Lewandowski nie trafił i sam jest tym zaskoczony bardziej niż ktokolwiek na stadionie.",
                            "Lewy łapie się za głowę. Takich okazji on zwykle nie oddaje."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Lewandowski w szesnastce — ustawia się dokładnie tam, gdzie za chwilę będzie piłka.",
                            "Kapitan biało-czerwonych wchodzi w pole karne. Instynkt strzelecki włączony."
                        },
                        CommentaryMoment.ShotStopped => new[]
                        {
                            "Lewandowski uderzył czysto, ale trafił na bramkarza w życiowym dniu."
                        },
                        _ => None
                    };

                case "Messi":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Messi! Ile razy można oglądać to samo i wciąż nie móc uwierzyć?",
                            "Leo Messi trafia. Futbol znowu przypomniał, po co go wymyślono.",
                            "Messi kończy akcję tak spokojnie, jakby wynik znał od rana."
                        },
                        CommentaryMoment.Dribble => new[]
                        {
                            "Messi z piłką przy nodze — trzech rywali i ani jednego rozwiązania dla nich.",
                            "Leo zwalnia, przyspiesza i już go nie ma. Obrońcy zostają z własnym cieniem.",
                            "Messi drybluje tak, jakby piłka była do niego przywiązana."
                        },
                        CommentaryMoment.BoxEntry => new[]
                        {
                            "Messi wchodzi w szesnastkę i cały stadion wstrzymuje oddech."
                        },
                        CommentaryMoment.PassKey => new[]
                        {
                            "Messi zobaczył podanie, którego nie widział nikt inny na tym stadionie."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Messi nie trafił. Nawet geniusz ma prawo do jednej pomyłki na dekadę."
                        },
                        _ => None
                    };

                case "Kane":
                    return moment switch
                    {
                        CommentaryMoment.Goal => new[]
                        {
                            "Harry Kane! Kapitan Anglii znowu bierze odpowiedzialność na siebie.",
                            "Kane trafia z zimną precyzją, która nudzi wszystkich poza kibicami Anglii."
                        },
                        CommentaryMoment.PassKey => new[]
                        {
                            "Kane cofa się po piłkę i rozgrywa jak pomocnik. Napastnik kompletny."
                        },
                        CommentaryMoment.ShotMissed => new[]
                        {
                            "Kane nie trafił — a to on zwykle ratuje Anglię w takich momentach."
                        },
                        _ => None
                    };

                case "Lamine Yamal":
                    return moment switch
                    {
                        CommentaryMoment.Dribble => new[]
                        {
                            "Lamine Yamal robi rzeczy, których w jego wieku nie powinno się umieć.",
                            "Yamal schodzi z prawej do środka. Ten manewr zna już cały świat i nikt go nie zatrzymał."
                        },
                        CommentaryMoment.Goal => new[]
                        {
                            "Lamine Yamal! Talent, który przyszedł na ten mecz po swoje.",
                            "Yamal trafia i przypomina, że przyszłość hiszpańskiej piłki jest już teraźniejszością."
                        },
                        CommentaryMoment.WingRun => new[]
                        {
                            "Yamal rozpędza się przy linii — obrońca zostaje z decyzją nie do podjęcia."
                        },
                        _ => None
                    };

                // This keeper name also has custom save lines in StarSaveResult. Here it covers
                // Recovery, PassKey and KeeperCalm, the last of which HoldPosition can reach.
                case "Donnarumma":
                    return moment switch
                    {
                        CommentaryMoment.Recovery => new[]
                        {
                            "Donnarumma wychodzi i zgarnia piłkę tymi swoimi łapami rozmiaru bramkowego słupka."
                        },
                        CommentaryMoment.PassKey => new[]
                        {
                            "Donnarumma uruchamia kontrę jednym dalekim podaniem. Włosi już są pod drugą bramką.",
                            "Gigio podnosi głowę i zagrywa precyzyjnie ponad pierwszą linią pressingu."
                        },
                        CommentaryMoment.KeeperCalm => new[]
                        {
                            "Donnarumma wypełnia sobą pół bramki. Strzelcy widzą głównie jego, nie siatkę.",
                            "Donnarumma stoi spokojnie — przy tym wzroście spokój przychodzi naturalnie."
                        },
                        _ => None
                    };

                // Names without a case get no star lines, even when IsDesignatedStar accepted
                // them.
                default:
                    return None;
            }
        }

        /// <summary>
        /// Without a nation the neutral style is used. Its Dominant trait then picks the pools
        /// through StyleLines, like any other style.
        /// </summary>
        private static string[] StyleLinesFor(NationalTeam? nation, CommentaryMoment moment)
        {
            return StyleLines(nation.HasValue ? NationalTeams.Style(nation.Value) : TeamStyle.Neutral, moment);
        }

        /// <summary>
        /// Picks pools by the style's dominant trait; any trait not listed uses the balanced pools.
        /// </summary>
        private static string[] StyleLines(TeamStyle style, CommentaryMoment moment)
        {
            return style.Dominant switch
            {
                TeamStyleTrait.Possession => PossessionStyleLines(moment),
                TeamStyleTrait.Direct => DirectStyleLines(moment),
                TeamStyleTrait.Cautious => CautiousStyleLines(moment),
                TeamStyleTrait.Adventurous => AdventurousStyleLines(moment),
                TeamStyleTrait.Passive => PassiveStyleLines(moment),
                TeamStyleTrait.Pressing => PressingStyleLines(moment),
                TeamStyleTrait.Narrow => NarrowStyleLines(moment),
                TeamStyleTrait.Wide => WideStyleLines(moment),
                _ => BalancedStyleLines(moment)
            };
        }

        /// <summary>
        /// Possession-style pools for PassKey, PassLost, Dribble and DefensiveShape only.
        /// </summary>
        private static string[] PossessionStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Ta drużyna nie spieszy się nigdzie. Piłka ma się zmęczyć pierwsza.",
                    "Kolejne podanie w tej samej strefie. Cierpliwość jako plan na cały mecz.",
                    "Przekładają z nogi na nogę, aż rywal sam się rozsunie.",
                    "Rozgrywanie w wersji dla wytrwałych: dwadzieścia podań i dopiero wtedy decyzja."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Strata przy drużynie, która piłkę traktuje jak własność prywatną. Zaraz będzie chciała ją odzyskać.",
                    "Zgubili futbolówkę po serii podań. Cała ta cierpliwość poszła na marne w sekundę."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Drybling u drużyny, która zwykle woli podać. Ktoś tu wyłamał się z konspektu."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Bez piłki wyglądają na zagubionych. To drużyna zbudowana do jej posiadania.",
                    "Czekają na odzyskanie futbolówki jak na spóźniony autobus — z rosnącą niecierpliwością."
                },
                _ => None
            };
        }

        /// <summary>
        /// Direct-style pools. Their BoxEntry and WingRun lines are reached only after star, nation
        /// or position pools come up empty for those moments.
        /// </summary>
        private static string[] DirectStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Bez rozgrywania — piłka od razu szuka najkrótszej drogi do bramki.",
                    "Jedno podanie zamiast pięciu. Ta drużyna nie lubi okrężnych tras.",
                    "Prosto do przodu. Tu nikt nie dostaje punktów za urodę akcji."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Trzy sekundy od własnej połowy do pola karnego. Tak wygląda ich cały pomysł na futbol.",
                    "Wchodzą w szesnastkę najkrótszą drogą, bo innej nie zamierzali szukać."
                },
                CommentaryMoment.WingRun => new[]
                {
                    "Długa piłka i wyścig. Reszta to szczegóły techniczne."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Szybko doszli, szybko oddali strzał, szybko spudłowali. Konsekwencja przede wszystkim."
                },
                _ => None
            };
        }

        /// <summary>
        /// Cautious-style pools, including a KeeperCalm line that HoldPosition can reach when no
        /// earlier pool has a fresh line.
        /// </summary>
        private static string[] CautiousStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Znów najbezpieczniejsza opcja. Ta drużyna ryzyko widziała raz i jej się nie spodobało.",
                    "Podanie do tyłu, bo do przodu było ciaśniej. Zdrowy rozsądek w czystej postaci.",
                    "Nie zaryzykowali. U nich strata piłki to grzech ciężki."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Odbiór bez cienia szaleństwa. Wszystko dokładnie tam, gdzie miało być."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Ustawienie równe jak pod linijkę. Ta drużyna najbardziej lubi mecz, w którym nic się nie dzieje.",
                    "Zero improwizacji w defensywie. Każdy stoi tam, gdzie mu kazano na odprawie."
                },
                CommentaryMoment.KeeperCalm => new[]
                {
                    "Bramkarz nie ryzykuje wyprowadzenia. W tej drużynie nikt nie ryzykuje niczego."
                },
                _ => None
            };
        }

        /// <summary>
        /// Adventurous-style pools, focused on risky passes, dribbles and missed shots.
        /// </summary>
        private static string[] AdventurousStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Podanie, którego rozsądniejsza drużyna nawet by nie rozważyła. I dlatego weszło.",
                    "Zagranie w tłok, bo po co bezpiecznie. Ta drużyna gra na kontraście.",
                    "Ryzyko wkalkulowane w cenę biletu. Widzowie dostają to, po co przyszli."
                },
                CommentaryMoment.PassLost => new[]
                {
                    "Zaryzykowali i przepadło. Przy takim stylu gry to koszt stały.",
                    "Strata po odważnym podaniu. Za chwilę spróbują dokładnie tego samego."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Drybling zamiast podania. W tej drużynie to nie wyjątek, to reguła."
                },
                CommentaryMoment.ShotMissed => new[]
                {
                    "Strzał z odległości, z której inni jeszcze się rozglądają za podaniem.",
                    "Spróbował, bo ta drużyna zawsze próbuje. Statystyka kiedyś się odwdzięczy."
                },
                _ => None
            };
        }

        /// <summary>
        /// Passive-style pools for TackleWon, Recovery and DefensiveShape only.
        /// </summary>
        private static string[] PassiveStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.TackleWon => new[]
                {
                    "Odebrali dopiero wtedy, kiedy piłka sama do nich przyszła. Tak to zaplanowali."
                },
                CommentaryMoment.Recovery => new[]
                {
                    "Odzyskanie futbolówki bez jednego zbędnego metra biegu. Ekonomia ruchu."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Cofają się bez pośpiechu. Zaproszenie do ataku wysłane, warunki zastrzeżone.",
                    "Blok ustawiony nisko i cierpliwie. Niech rywal się namęczy.",
                    "Nie doskakują. Czekają, aż przeciwnik sam popełni błąd."
                },
                _ => None
            };
        }

        /// <summary>
        /// Pressing-style pools. They cover the Pressing moment, which is used by pressing runs in
        /// DefensiveOffBallMove and LooseBallOffBallMove.
        /// </summary>
        private static string[] PressingStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.Pressing => new[]
                {
                    "Doskakują całą drużyną. Tu nie ma miejsca na spokojne przyjęcie piłki.",
                    "Pressing od pierwszej do ostatniej minuty. Kondycja jako główny atut.",
                    "Nie dają rywalowi nawet podnieść głowy."
                },
                CommentaryMoment.TackleWon => new[]
                {
                    "Odbiór wysoko na połowie rywala. Dokładnie po to tam stali.",
                    "Zaatakowali piłkę we dwóch. Przy tym stylu gry to standardowa procedura."
                },
                CommentaryMoment.TackleBeaten => new[]
                {
                    "Wyszli do pressingu i zostali ograni. Ryzyko zawodowe tej szkoły futbolu."
                },
                CommentaryMoment.Recovery => new[]
                {
                    "Odzyskali piłkę kilka sekund po stracie. Tak działa ta maszyna."
                },
                _ => None
            };
        }

        /// <summary>
        /// Narrow-style pools for PassKey, Dribble and DefensiveShape.
        /// </summary>
        private static string[] NarrowStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Wszystko środkiem, w najciaśniejszej możliwej przestrzeni. Skrzydła dziś bezrobotne.",
                    "Grają w kanale, w którym mieści się dokładnie jedna piłka i sześć nóg."
                },
                CommentaryMoment.Dribble => new[]
                {
                    "Drybling w tłoku. Ta drużyna wybiera trudniejszą drogę z rozmysłem."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Zwarci w środku, boki oddane bez walki. Świadomy wybór, nie przeoczenie."
                },
                _ => None
            };
        }

        /// <summary>
        /// Wide-style pools for WingRun, PassKey and BoxEntry.
        /// </summary>
        private static string[] WideStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.WingRun => new[]
                {
                    "Znów bokiem. Ta drużyna traktuje linię autową jak dodatkowego pomocnika.",
                    "Cała gra przeniesiona pod chorągiewkę. Środek poczeka na dośrodkowanie.",
                    "Rajd skrzydłem, jak w każdej ich akcji. Powtarzalność też bywa bronią."
                },
                CommentaryMoment.PassKey => new[]
                {
                    "Przerzut na drugą stronę. Rozciągają boisko, aż zaczyna trzeszczeć."
                },
                CommentaryMoment.BoxEntry => new[]
                {
                    "Piłka wpada w pole karne z boku — u nich prawie każda tak wpada."
                },
                _ => None
            };
        }

        /// <summary>
        /// Balanced-style pools, used for any trait that StyleLines does not name.
        /// </summary>
        private static string[] BalancedStyleLines(CommentaryMoment moment)
        {
            return moment switch
            {
                CommentaryMoment.PassKey => new[]
                {
                    "Drużyna bez jednego wyraźnego pomysłu, za to bez wyraźnej słabości.",
                    "Grają tak, jak wymaga sytuacja. Czasem to najtrudniejsza szkoła."
                },
                CommentaryMoment.DefensiveShape => new[]
                {
                    "Solidnie i bez fajerwerków. Podręcznikowe ustawienie, podręcznikowa reakcja."
                },
                _ => None
            };
        }

        /// <summary>
        /// Kick-off sentence comparing the dominant style traits of the two configured teams; empty
        /// unless both nations are configured. Equal traits give a shared-approach sentence, and
        /// different traits a contrast with team A's trait named first.
        /// </summary>
        private static string StyleClash()
        {
            if (!_nationA.HasValue || !_nationB.HasValue)
                return string.Empty;

            TeamStyleTrait styleA = NationalTeams.Style(_nationA.Value).Dominant;
            TeamStyleTrait styleB = NationalTeams.Style(_nationB.Value).Dominant;

            if (styleA == styleB)
            {
                return " " + Pick(
                    "Obie ekipy mają ten sam pomysł na ten mecz: " + TraitPhrase(styleA) + ". Wygra ten, kto zrobi to lepiej.",
                    "Lustrzane odbicie taktyczne — z obu stron " + TraitPhrase(styleA) + ".",
                    "Dwie drużyny, jedna szkoła futbolu: " + TraitPhrase(styleA) + ".");
            }

            return " " + Pick(
                Capitalize(TraitPhrase(styleA)) + " kontra " + TraitPhrase(styleB) + " — starcie dwóch szkół.",
                "Na jednej murawie spotykają się " + TraitPhrase(styleA) + " i " + TraitPhrase(styleB) + ".",
                Capitalize(TraitPhrase(styleA)) + " z jednej strony, " + TraitPhrase(styleB) + " z drugiej. Będzie ciekawie.");
        }

        /// <summary>
        /// Lower-case phrases meant to sit mid-sentence; Capitalize lifts the first letter when a
        /// phrase opens a sentence. Traits not listed use the balanced phrase.
        /// </summary>
        private static string TraitPhrase(TeamStyleTrait trait)
        {
            return trait switch
            {
                TeamStyleTrait.Possession => "cierpliwe rozgrywanie",
                TeamStyleTrait.Direct => "piłka najkrótszą drogą do bramki",
                TeamStyleTrait.Cautious => "asekuracja i zero ryzyka",
                TeamStyleTrait.Adventurous => "gra va banque",
                TeamStyleTrait.Passive => "głęboki blok i czekanie na błąd",
                TeamStyleTrait.Pressing => "pressing od pierwszej minuty",
                TeamStyleTrait.Narrow => "ciasna gra środkiem",
                TeamStyleTrait.Wide => "futbol rozciągnięty na skrzydła",
                _ => "spokojna równowaga"
            };
        }

        /// <summary>
        /// Upper-cases the first character using the invariant culture and keeps the rest
        /// unchanged. Null or empty text is returned as it is.
        /// </summary>
        private static string Capitalize(string text)
        {
            return !string.IsNullOrEmpty(text) ? char.ToUpperInvariant(text[0]) + text.Substring(1) : text;
        }

    }
}
