/*
 * Answers Dutch and English questions about calendar weeks that run from Monday to Sunday and take
 * their year from their Thursday, as ISO 8601 weeks do. Maandag, Weeknummer, BeginVanWeek and
 * AantalWeken do the arithmetic. Dag, DagKort and the text helpers turn the results into sentences
 * in the language that Engels.Aan selects. Herken decides whether a Vraag is about weeks; Doe then
 * tries its question shapes in a fixed order and ends with the current or a shifted week.
 * LeesDatum pulls a date out of free text, and Test checks the arithmetic from 1930 to 3000 and
 * writes a report to a file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>Kalenderweken uitrekenen.</summary>
    /// <remarks>
    ///   Een week loopt altijd van maandag tot en met zondag. Het eerste jaar is 1930 en het
    ///   laatste jaar is 3000.
    ///
    ///   De donderdag van de week bepaalt het jaar, en het verschil met de donderdag van
    ///   week 1 van dat jaar is het weeknummer.
    /// </remarks>
    internal static class Weken
    {
        /// <summary>
        /// A fixed nl-NL culture, so Dutch day and month names come out the same whatever the
        /// machine's culture is.
        /// </summary>
        private static readonly CultureInfo NL = new CultureInfo("nl-NL");
        /// <summary>
        /// Lowercase Dutch month names. Maand returns the index plus one, so januari gives 1.
        /// </summary>
        private static readonly string[] Maanden = { "januari", "februari", "maart", "april",
            "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };
        /// <summary>
        /// English month names at the same index as Maanden, so "march" and "maart" both give 3.
        /// </summary>
        private static readonly string[] MaandenEn = { "january", "february", "march", "april",
            "may", "june", "july", "august", "september", "october", "november", "december" };

        /// <summary>De maandag van de week.</summary>
        public static DateTime Maandag(DateTime d)
        {
            // Example: a Wednesday has DayOfWeek 3, so (3 + 6) % 7 = 2 days back to Monday; a
            // Monday gives 0.
            int terug = ((int)d.DayOfWeek + 6) % 7;   // zondag (0) hoort bij de week ervoor
            return d.Date.AddDays(-terug);
        }

        /// <summary>Het weeknummer en het weekjaar van een datum.</summary>
        public static int Weeknummer(DateTime d, out int weekjaar)
        {
            DateTime donderdag = Maandag(d).AddDays(3);       // bepaalt het jaar
            weekjaar = donderdag.Year;
            // 4 January always falls in week 1, so the Thursday of its week is the Thursday of
            // week 1 of weekjaar.
            DateTime week1 = Maandag(new DateTime(weekjaar, 1, 4)).AddDays(3);
            // Both dates are Thursdays, so the gap is a whole number of weeks. Example: 1 January
            // 2021 is a Friday, its Thursday is 31 December 2020, week 1 of 2020 has Thursday 2
            // January 2020, and 364 / 7 + 1 = 53.
            return (int)(donderdag - week1).TotalDays / 7 + 1;
        }

        public static int Weeknummer(DateTime d)
        {
            int weekjaar;
            return Weeknummer(d, out weekjaar);
        }

        /// <summary>De eerste dag (maandag) van een week.</summary>
        public static DateTime BeginVanWeek(int jaar, int week)
        {
            // The week is not checked, so values past AantalWeken run into the next year. Example:
            // 4 January 2026 is a Sunday, so week 1 of 2026 starts on Monday 29 December 2025.
            return Maandag(new DateTime(jaar, 1, 4)).AddDays((week - 1) * 7);
        }

        /// <summary>Het aantal weken van een jaar: 52 of 53.</summary>
        public static int AantalWeken(int jaar)
        {
            int weekjaar;
            // 28 December always lies in the last week of its own year, because that week's
            // Thursday falls between 25 and 31 December. Its week number is therefore the count of
            // weeks.
            return Weeknummer(new DateTime(jaar, 12, 28), out weekjaar);
        }

        /// <summary>
        /// Doe enforces this range through BuitenBereik, and Test walks it day by day.
        /// </summary>
        public static bool GoedJaar(int jaar) { return jaar >= 1930 && jaar <= 3000; }

        private static string Dag(DateTime d)
        {
            // English gives text such as "Monday, May 11, 2026", and Dutch puts the day name
            // before the day number. Both include the year.
            return Engels.Aan ? d.ToString("dddd, MMMM d, yyyy", Engels.EN)
                              : d.ToString("dddd d MMMM yyyy", NL);
        }

        private static string DagKort(DateTime d)
        {
            // Same as Dag without the year. It is used for the first day of a range whose last day
            // already carries the year.
            return Engels.Aan ? d.ToString("dddd, MMMM d", Engels.EN)
                              : d.ToString("dddd d MMMM", NL);
        }

        /// <summary>"week 20 van 2026, van maandag 11 mei tot en met zondag 17 mei 2026"</summary>
        public static string WeekTekst(DateTime d)
        {
            int weekjaar;
            int week = Weeknummer(d, out weekjaar);
            DateTime begin = Maandag(d), eind = begin.AddDays(6);
            // The Monday is shown without a year and the Sunday with one. For a week that spans
            // New Year, the printed year is the Sunday's, which can differ from weekjaar: week 53
            // of 2020 ends on 3 January 2021.
            return Engels.T("week " + week + " van " + weekjaar + ", van " + DagKort(begin)
                    + " tot en met " + Dag(eind),
                "week " + week + " of " + weekjaar + ", from " + DagKort(begin) + " to " + Dag(eind));
        }

        public static string WeekKort(DateTime d)
        {
            int weekjaar;
            int week = Weeknummer(d, out weekjaar);
            // The week year is added only when it differs from the calendar year of d. 31 December
            // 2024 gives "week 1 van 2025", but 15 March 2027 gives just "week 11".
            return Engels.T("week " + week, "week " + week)
                   + (weekjaar != d.Year ? Engels.T(" van " + weekjaar, " of " + weekjaar) : "");
        }

        /// <summary>De eerste en de laatste dag van een week.</summary>
        private static string WeekVan(int jaar, int week)
        {
            DateTime begin = BeginVanWeek(jaar, week), eind = begin.AddDays(6);
            // BeginVanWeek does not check the week, so callers must keep it within 1 to
            // AantalWeken(jaar), as Doe does.
            return Engels.T("Week " + week + " van " + jaar + " begint op " + Dag(begin)
                    + " en eindigt op " + Dag(eind) + ".",
                "Week " + week + " of " + jaar + " starts on " + Dag(begin)
                    + " and ends on " + Dag(eind) + ".");
        }

        // =============================================================== herkennen

        public static bool Herken(Vraag v)
        {
            // The Dutch and English texts are matched as one string, so a keyword in either of
            // them counts.
            string zin = (v.T + " " + v.Engels).Trim();
            // "in welke week is de agenda bijgewerkt" is geen weekvraag
            if (Regex.IsMatch(zin, @"\b(?:weer|weerbericht|regen|mail|map|mappen|agenda|afspraak|"
                    + @"radio|zender|herinner|timer)\b"))
                return false;
            // \b limits this to whole words, so "weekend" or "weekdag" does not count as a week
            // word.
            bool week = Regex.IsMatch(zin, @"\b(?:week|weken|weeknummer|weeknummers|weeknr)\b");
            bool vraag = Regex.IsMatch(zin, @"\b(?:welke|welk|wat|hoeveel|wanneer|begint|eindigt|"
                    + @"begin|einde|eind|lijst|valt|van|is het|geleden|over|"
                    + @"which|what|how many|when|list|ago)\b");
            // A question needs both a week word and a question word; "week" on its own is not
            // enough.
            if (week && vraag) return true;
            // "in welk jaar zit ik"
            return Regex.IsMatch(zin, @"^(?:welk|in welk)\s+jaar\s+(?:is het|zitten we|zijn we|leven we|hebben we)$"
                                   + @"|^(?:what|which)\s+year\s+is\s+it$|^welk jaar$");
        }

        // =============================================================== de vraag

        public static Antwoord Doe(Vraag v)
        {
            // Some steps below match z and ez separately, so Dutch patterns see only the Dutch
            // text and English patterns only the English text. Other steps join the two.
            string z = v.T, ez = v.Engels;
            DateTime vandaag = DateTime.Today;

            // "in welk jaar zit ik"
            if (Regex.IsMatch(z, @"^(?:welk|in welk)\s+jaar\s+(?:is het|zitten we|zijn we|leven we|hebben we)$|^welk jaar$") ||
                Regex.IsMatch(ez, @"^(?:what|which)\s+year\s+is\s+it$"))
                return Antwoord.Info(Engels.T(
                    "Het is " + vandaag.Year + ". Vandaag is het " + Dag(vandaag) + ", " + WeekKort(vandaag) + ".",
                    "It's " + vandaag.Year + ". Today is " + Dag(vandaag) + ", " + WeekKort(vandaag) + "."));

            // Each step below returns at its first match, so the order decides. A year count wins
            // over a list, a list over a single week, a single week over a date, and a date over a
            // relative week.
            Match m;

            // "hoeveel weken heeft 2030" (ook: "heeft 2030 53 weken")
            m = Regex.Match(z + " " + ez, @"\b(?:hoeveel weken|how many weeks)\b.*?\b(\d{4})\b"
                    + @"|\b(?:heeft|has)\s+(\d{4})\s+(?:52|53)\s+weken\b");
            if (m.Success)
            {
                // Group 1 comes from the "how many weeks … year" shape and group 2 from the "has
                // year 52/53 weeks" shape. Exactly one of the two alternatives has matched.
                int jaar = int.Parse(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
                if (!GoedJaar(jaar)) return BuitenBereik();
                int aantal = AantalWeken(jaar);
                // The last week ends on the Sunday of week aantal, which can fall in January of
                // the next year.
                return Antwoord.Info(Engels.T(
                    jaar + " heeft " + aantal + " weken. Week 1 begint op " + Dag(BeginVanWeek(jaar, 1))
                        + ", en de laatste week eindigt op " + Dag(BeginVanWeek(jaar, aantal).AddDays(6)) + ".",
                    jaar + " has " + aantal + " weeks. Week 1 starts on " + Dag(BeginVanWeek(jaar, 1))
                        + ", and the last week ends on " + Dag(BeginVanWeek(jaar, aantal).AddDays(6)) + "."));
            }

            // "hoeveel weken heeft dit jaar"
            if (Regex.IsMatch(z, @"\bhoeveel weken\b") || Regex.IsMatch(ez, @"\bhow many weeks\b"))
            {
                // This step is reached only when no four-digit year followed, so the current year
                // is used.
                int aantal = AantalWeken(vandaag.Year);
                return Antwoord.Info(Engels.T(
                    "Dit jaar, " + vandaag.Year + ", heeft " + aantal + " weken.",
                    "This year, " + vandaag.Year + ", has " + aantal + " weeks."));
            }

            // "lijst de weken van 2030"
            m = Regex.Match(z + " " + ez, @"\b(?:lijst|alle weken|weken van|weeknummers van|weeknummers|"
                    + @"list|all weeks|weeks of)\b.*?\b(\d{4})\b");
            // The second test keeps this step to explicit list wording. A "week N" in the Dutch
            // text passes the question on to the single-week step instead.
            if (m.Success && Regex.IsMatch(z + " " + ez, @"\b(?:lijst|alle|weken van|weeknummers|"
                    + @"list|all weeks|weeks of)\b") && !Regex.IsMatch(z, @"\bweek\s+\d{1,2}\b"))
            {
                int jaar = int.Parse(m.Groups[1].Value);
                if (!GoedJaar(jaar)) return BuitenBereik();
                int aantal = AantalWeken(jaar);
                StringBuilder lijst = new StringBuilder();
                lijst.Append(Engels.T(
                    "De weken van " + jaar + " (" + aantal + " weken, elke week van maandag tot en met zondag):",
                    "The weeks of " + jaar + " (" + aantal + " weeks, Monday to Sunday):")).Append("\r\n");
                // Example: 2026 has 53 weeks, so 53 lines follow the header.
                for (int w = 1; w <= aantal; w++)
                {
                    DateTime begin = BeginVanWeek(jaar, w), eind = begin.AddDays(6);
                    lijst.Append(Engels.T("Week " + w + ": "
                            + begin.ToString("d MMMM", NL) + " tot en met " + eind.ToString("d MMMM", NL),
                        "Week " + w + ": " + begin.ToString("MMMM d", Engels.EN) + " to "
                            + eind.ToString("MMMM d", Engels.EN)));
                    // A week's Thursday always lies in jaar, so at most one end is outside it, and
                    // that end's year is added. Week 1 of 2026 gets "(2025)" because it starts on
                    // 29 December 2025.
                    if (begin.Year != jaar || eind.Year != jaar)
                        lijst.Append(" (").Append(begin.Year != jaar ? begin.Year.ToString() : eind.Year.ToString()).Append(")");
                    lijst.Append("\r\n");
                }
                // TrimEnd drops the last line break.
                return Antwoord.Info(lijst.ToString().TrimEnd());
            }

            // "wanneer is week 20 van 2026" / "when is week 20 in 2026"
            m = Regex.Match(z + " " + ez, @"\bweek\s+(\d{1,2})(?:\s+(?:van|of|in)\s+(\d{4}))?\b");
            if (m.Success)
            {
                int week = int.Parse(m.Groups[1].Value);
                // Without an explicit "van/of/in" year after the week number, the current year is
                // the default.
                int jaar = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : vandaag.Year;
                if (!m.Groups[2].Success)
                {
                    // "week 20 2026" ook goed
                    Match j = Regex.Match(z + " " + ez, @"\b(\d{4})\b");
                    // Any four-digit number in the text is taken as the year before relative words
                    // are checked, so "week 20 2026" gives 2026.
                    if (j.Success) jaar = int.Parse(j.Groups[1].Value);
                    else if (Regex.IsMatch(z + " " + ez, @"\b(?:volgend jaar|next year)\b")) jaar++;
                    else if (Regex.IsMatch(z + " " + ez, @"\b(?:vorig jaar|last year)\b")) jaar--;
                }
                if (!GoedJaar(jaar)) return BuitenBereik();
                int aantal = AantalWeken(jaar);
                // Week 0, or week 53 in a 52-week year, is answered with the year's week count
                // instead of dates.
                if (week < 1 || week > aantal)
                    return Antwoord.Info(Engels.T(
                        jaar + " heeft " + aantal + " weken, dus week " + week + " bestaat niet.",
                        jaar + " has " + aantal + " weeks, so week " + week + " doesn't exist."));
                return Antwoord.Info(WeekVan(jaar, week));
            }

            // "welke week is/was 15 maart" / "in welke week valt 1 januari" / "wanneer"
            DateTime? wanneer = LeesDatum(v.Ruw);
            // LeesDatum reads v.Ruw rather than the prepared texts, so the date is taken from the
            // text as given.
            if (wanneer != null)
            {
                if (!GoedJaar(wanneer.Value.Year)) return BuitenBereik();
                // The tense depends on whether the date lies before today; today itself counts as
                // "is".
                string werkwoord = wanneer.Value < vandaag ? Engels.T(" was", " was") : Engels.T(" is", " is");
                string dag = Dag(wanneer.Value);
                // Capitalizes the first letter so that the Dutch day name, which the culture
                // writes in lowercase, can begin the sentence.
                dag = char.ToUpper(dag[0]) + dag.Substring(1);
                return Antwoord.Info(dag + werkwoord + " in " + WeekTekst(wanneer.Value) + ".");
            }

            // "in welke week zitten we nu" / "welke week is het" / "welke week was het vorige week"
            int verschuif = 0;
            // Next week is checked before last week, and counted shifts are only checked when
            // neither of the two matched.
            if (Regex.IsMatch(z, @"\b(?:volgende|komende)\s+week\b") || Regex.IsMatch(ez, @"\bnext week\b")) verschuif = 1;
            else if (Regex.IsMatch(z, @"\b(?:vorige|afgelopen)\s+week\b") || Regex.IsMatch(ez, @"\blast week\b")) verschuif = -1;
            else
            {
                // Group 1 holds the count for a future shift ("over 3 weken") and group 2 the
                // count for a past one ("3 weken geleden"). The English pattern is tried only if
                // the Dutch one fails.
                Match aantalWeken = Regex.Match(z, @"\bover\s+(\d+|een|twee|drie|vier|vijf|zes|zeven|acht|negen|tien)\s+weken?\b"
                        + @"|\b(\d+|een|twee|drie|vier|vijf|zes|zeven|acht|negen|tien)\s+weken?\s+geleden\b");
                if (!aantalWeken.Success) aantalWeken = Regex.Match(ez, @"\bin\s+(\d+|one|two|three|four|five|six|seven|eight|nine|ten)\s+weeks?\b"
                        + @"|\b(\d+|one|two|three|four|five|six|seven|eight|nine|ten)\s+weeks?\s+ago\b");
                if (aantalWeken.Success)
                {
                    int n = Getal(aantalWeken.Groups[1].Success ? aantalWeken.Groups[1].Value : aantalWeken.Groups[2].Value);
                    // Example: "2 weken geleden" fills group 2, so verschuif = -2.
                    verschuif = aantalWeken.Groups[1].Success ? n : -n;
                }
            }
            // Shifting by whole weeks keeps the weekday, so WeekTekst(doel) gives the week that
            // many weeks away.
            DateTime doel = vandaag.AddDays(7 * verschuif);
            string tekst = (verschuif == 0 ? Engels.T("Het is nu ", "It is now ")
                            : verschuif > 0 ? Engels.T("Dat is ", "That is ")
                            : Engels.T("Dat was ", "That was ")) + WeekTekst(doel) + ".";
            // Today's date is added only for the current week.
            if (verschuif == 0) tekst += Engels.T(" Vandaag is het " + Dag(vandaag) + ".",
                                                  " Today is " + Dag(vandaag) + ".");
            return Antwoord.Info(tekst);
        }

        private static Antwoord BuitenBereik()
        {
            return Antwoord.Info(Engels.T(
                "Ik reken weeknummers uit voor de jaren 1930 tot en met 3000.",
                "I work out week numbers for the years 1930 to 3000."));
        }

        /// <summary>
        /// Digit strings are parsed, and number words from one to ten in either language are looked
        /// up. Anything else, including a digit string too long for an int, gives 1.
        /// </summary>
        private static int Getal(string s)
        {
            int n;
            if (int.TryParse(s, out n)) return n;
            string[] nl = { "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien" };
            string[] en = { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };
            for (int i = 0; i < nl.Length; i++) if (s == nl[i] || s == en[i]) return i + 1;
            return 1;
        }

        // =====================================================
        //  DATUMS LEZEN -- eenvoudige, controleerde notatie
        // =====================================================

        public static DateTime? LeesDatum(string zin)
        {
            // Lowercased so that month names match the lowercase arrays.
            string s = zin.ToLowerInvariant();

            // 15-03-2027 / 15/3/2027
            Match m = Regex.Match(s, @"\b(\d{1,2})[-/.](\d{1,2})[-/.](\d{4})\b");
            // The day comes first here: 15-03-2027 and 15/3/2027 both give 15 March 2027.
            if (m.Success) return Maak(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value));
            // 2027-03-15
            m = Regex.Match(s, @"\b(\d{4})-(\d{1,2})-(\d{1,2})\b");
            if (m.Success) return Maak(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
            // 15 maart 2027 / 15 maart
            m = Regex.Match(s, @"\b(\d{1,2})(?:e|ste|de)?\s+([a-z]+)(?:\s+(\d{4}))?\b");
            // Only the first match of each pattern is tried. If its word is not a month, the next
            // pattern runs rather than a later place in the same text.
            if (m.Success)
            {
                int maand = Maand(m.Groups[2].Value);
                // Without a year, the current year is used.
                if (maand > 0)
                    return Maak(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : DateTime.Today.Year,
                                maand, int.Parse(m.Groups[1].Value));
            }
            // maart 15 2027 / March 15, 2027
            m = Regex.Match(s, @"\b([a-z]+)\s+(\d{1,2})(?:st|nd|rd|th)?,?(?:\s+(\d{4}))?\b");
            if (m.Success)
            {
                int maand = Maand(m.Groups[1].Value);
                if (maand > 0)
                    return Maak(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : DateTime.Today.Year,
                                maand, int.Parse(m.Groups[2].Value));
            }
            return null;
        }

        private static int Maand(string woord)
        {
            for (int i = 0; i < 12; i++) if (woord == Maanden[i] || woord == MaandenEn[i]) return i + 1;
            // "sept" is the only abbreviation accepted.
            if (woord == "sept") return 9;
            return 0;
        }

        private static DateTime? Maak(int jaar, int maand, int dag)
        {
            // The DateTime constructor throws on an impossible date. That becomes null here, so
            // LeesDatum reports no date.
            try { return new DateTime(jaar, maand, dag); }
            catch { return null; }   // 31 februari telt niet
        }

        // =====================================================
        //  ZELFTEST -- de hele reeks, tegen een eigen, vaste uitrekening
        // =====================================================

        /// <summary>Legt de weeknummers naast een steekproef met vaste uitkomsten, controleert
        ///   het aantal weken van een paar jaren, alle dagen van 1930 tot en met 3000, en het
        ///   lezen van een datum. Schrijft de uitkomst naar <paramref name="uitvoer"/> en geeft
        ///   0 als alles goed is, anders 1.</summary>
        public static int Test(string uitvoer)
        {
            StringBuilder info = new StringBuilder();
            int fouten = 0;

            // een paar jaren, met het weeknummer van de hand gecontroleerd
            object[,] steekproef = {
                { new DateTime(1930, 1, 1), 1930, 1 },     // 1 januari 1930 = week 1 van 1930
                { new DateTime(1930, 1, 4), 1930, 1 },
                { new DateTime(1955, 5, 3), 1955, 18 },
                { new DateTime(2021, 1, 1), 2020, 53 },    // valt nog in 2020
                { new DateTime(2024, 12, 31), 2025, 1 },   // valt al in 2025
                { new DateTime(2026, 1, 1), 2026, 1 },
                { new DateTime(2026, 10, 19), 2026, 43 },
                { new DateTime(2027, 3, 15), 2027, 11 },
                { new DateTime(2030, 1, 1), 2030, 1 },
                { new DateTime(3000, 1, 1), 3000, 1 },
                { new DateTime(3000, 12, 31), 3001, 1 }    // valt alweer in 3001
            };
            // Each row holds a date, its expected week year and its expected week; each failing
            // row adds one error.
            for (int i = 0; i < steekproef.GetLength(0); i++)
            {
                DateTime d = (DateTime)steekproef[i, 0];
                int weekjaar;
                int week = Weeknummer(d, out weekjaar);
                bool goed = week == (int)steekproef[i, 2] && weekjaar == (int)steekproef[i, 1];
                if (!goed) fouten++;
                info.Append(goed ? "GOED  " : "FOUT  ").Append(d.ToString("yyyy-MM-dd"))
                    .Append(": week ").Append(week).Append(" van ").Append(weekjaar)
                    .Append(" (moet: week ").Append(steekproef[i, 2]).Append(" van ")
                    .Append(steekproef[i, 1]).Append(")\r\n");
            }

            // aantal weken per jaar: 52 of 53
            int[,] jaren = { { 1930, 52 }, { 2026, 53 }, { 2027, 52 }, { 2032, 53 }, { 3000, 52 } };
            for (int i = 0; i < jaren.GetLength(0); i++)
            {
                int aantal = AantalWeken(jaren[i, 0]);
                bool goed = aantal == jaren[i, 1];
                if (!goed) fouten++;
                info.Append(goed ? "GOED  " : "FOUT  ").Append(jaren[i, 0]).Append(" heeft ")
                    .Append(aantal).Append(" weken (moet: ").Append(jaren[i, 1]).Append(")\r\n");
            }

            // alle dagen van 1930 tot en met 3000: zijn de weken doorlopend en al 7 lang?
            int onregelmatig = 0;
            // Runs through every day. The last days of 3000 belong to week 1 of 3001, so
            // AantalWeken is also called for 3001.
            for (DateTime d = new DateTime(1930, 1, 1); d.Year <= 3000; d = d.AddDays(1))
            {
                int weekjaar;
                int week = Weeknummer(d, out weekjaar);
                // A round-trip check: the week found must start on the day's own Monday and lie
                // within its year's week count.
                if (BeginVanWeek(weekjaar, week) != Maandag(d) || week < 1 || week > AantalWeken(weekjaar))
                    onregelmatig++;
            }
            // All irregular days together count as a single error.
            if (onregelmatig > 0) fouten++;
            info.Append(onregelmatig == 0 ? "GOED  " : "FOUT  ")
                .Append("alle dagen van 1930 tot en met 3000 kloppen (").Append(onregelmatig).Append(" fouten)\r\n");

            // datum lezen
            DateTime? d0 = LeesDatum("welke week is 15 maart 2027");
            bool goed2 = d0.HasValue && d0.Value == new DateTime(2027, 3, 15);
            if (!goed2) fouten++;
            info.Append(goed2 ? "GOED  " : "FOUT  ").Append("datum lezen: 15 maart 2027\r\n");

            info.Append(fouten == 0 ? "Alles goed." : fouten + " fout(en).").Append("\r\n");
            // UTF8Encoding(true) writes a byte order mark, and any existing file at that path is
            // overwritten.
            File.WriteAllText(uitvoer, info.ToString(), new UTF8Encoding(true));
            // Returns 0 only when no check failed.
            return fouten == 0 ? 0 : 1;
        }
    }
}
