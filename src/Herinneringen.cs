/*
 * Reads spoken Dutch or English reminder requests, turns them into a moment and a subject, and
 * either saves a reminder or asks a follow-up question. Lees normalizes the sentence with Woorden
 * and checks its opening with IsBegin. It then marks each token it recognizes as a repeat word,
 * vague time, day, part of day, date, delay or clock time in an Uitkomst, and keeps the unmarked
 * rest as the subject. Tijdstip turns that result into a DateTime, and Doe decides between saving,
 * trying Gids.MaakHerinneringVoorProgramma, or asking when. When Doe asks, Vraag stores the
 * half-read request in the static wachtend field, so that a later bare answer such as "om 9 uur"
 * passes WachtOpTijd and is merged into it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// "Herinner me om een uur aan X": Maatje herinnert je op een
    /// afgesproken tijdstip, terwijl Maatje aan staat.
    /// </summary>
    internal static class Herinneringen
    {
        private const string Groep = "Handig";

        // Een herinnering waarvoor nog op de tijd wordt gewacht.
        private static Herinneringen.Uitkomst wachtend;

        public static void Registreer()
        {
            // The predicate accepts a question when it reads as a new reminder, or when a reminder
            // is pending and the question supplies its time; Doe handles both cases.
            Functies.Speciaal("H28", Herinneringen.Groep, "Herinnering op een dag en tijd",
                "herinner me morgen om 9 uur aan de tandarts, herinner mij over een uur aan de oven, herinner mij aan het Sinterklaasjournaal, herinner mij vanavond om half 10 aan de vuilnisbak",
                1, (Vraag v) => Herinneringen.IsHerinnering(v) || Herinneringen.WachtOpTijd(v), Herinneringen.Doe);
        }

        /// <summary>
        /// Invariant culture keeps the H:mm, HH:mm and date texts the same whatever the machine's
        /// regional settings.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Maps number words 0 to 59 to their values: "enkel" covers 0 to 19 and "tiental" the tens
        /// 20 to 50 at indices 2 to 5. Each compound is added with both "en" and "ën", so
        /// "tweeendertig" and "tweeëndertig" both map to 32.
        /// </summary>
        private static Dictionary<string, int> MaakGetallen()
        {
            string[] enkel = { "nul", "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien",
                "elf", "twaalf", "dertien", "veertien", "vijftien", "zestien", "zeventien", "achttien", "negentien" };

            string[] tiental = { "", "", "twintig", "dertig", "veertig", "vijftig" };
            var d = new Dictionary<string, int>();
            for (int i = 0; i < enkel.Length; i++) d[enkel[i]] = i;
            // Accented spellings of one also map to 1.
            d["één"] = 1; d["eén"] = 1;
            for (int t = 2; t < tiental.Length; t++)
            {
                d[tiental[t]] = t * 10;
                for (int e = 1; e <= 9; e++) { d[enkel[e] + "en" + tiental[t]] = t * 10 + e; d[enkel[e] + "ën" + tiental[t]] = t * 10 + e; }
            }
            return d;
        }

        /// <summary>
        /// Built once at class initialization; Getal falls back to it when a token is not digits.
        /// </summary>
        private static readonly Dictionary<string, int> Getallen = MaakGetallen();

        /// <summary>
        /// Order matches DayOfWeek, where Sunday is 0, so an index can be compared with
        /// DateTime.DayOfWeek directly.
        /// </summary>
        private static readonly string[] Weekdagen = { "zondag", "maandag", "dinsdag", "woensdag", "donderdag", "vrijdag", "zaterdag" };
        /// <summary>
        /// Index plus one is the month number passed to the DateTime constructor.
        /// </summary>
        private static readonly string[] Maanden = { "januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };

        // "herinner mij", "kun je me herinneren aan", "waarschuw mij": de
        // zinsbouw waarmee een herinnering begint.
        private static readonly Regex Begin = new Regex(
            @"^(?:(?:kun|kan|wil|zou)\s+(?:je|jij|u)\s+)?(?:(?:me|mij)\s+)?(?:herinner|herinneren|waarschuw|waarschuwen)\b|^(?:zet|maak|plan)\s+(?:een\s+|nog\s+een\s+)?herinnering\b|^herinnering\b|^(?:remind|alert)\s+me\b|^(?:set|make|create)\s+(?:a\s+)?reminder\b");

        /// <summary>
        /// Returns parsed digits, else the word's value, else -1. Callers treat anything negative
        /// as not a number, so their &gt;= 0 or &gt;= 1 checks also reject "-3".
        /// </summary>
        private static int Getal(string w)
        {
            int n;
            if (int.TryParse(w, out n)) return n;
            return Getallen.TryGetValue(w, out n) ? n : -1;
        }

        /// <summary>
        /// Besides the fixed openings in Begin, accepts "kun je me ... herinneren" with any words
        /// in between, e.g. "kun je me morgen aan de oven herinneren".
        /// </summary>
        private static bool IsBegin(string t)
        {
            if (Begin.IsMatch(t)) return true;
            return Regex.IsMatch(t, @"^(?:kun|kan|wil|zou)\s+(?:je|jij|u)\s+(?:me|mij)\b.*\bherinneren\b");
        }

        /// <summary>
        /// Example: "Herinner me om 5.30 's middags." becomes the tokens herinner, me, om, 5:30,
        /// smiddags.
        /// </summary>
        private static List<string> Woorden(string zin)
        {
            // Curly quotes become straight ones so the "'s" rule below matches them too; a null
            // sentence gives an empty list.
            string schoon = (zin ?? "").ToLowerInvariant().Replace('’', '\'').Replace('‘', '\'');
            // De 's voor een dagdeel ("'s ochtends", "9 uur 's middags")
            // wordt aan het dagdeel vastgemaakt.
            schoon = Regex.Replace(schoon, @"(?:'s|\bs)\s*(ochtends|morgens|middags|avonds|nachts)\b", "s$1");
            // 5.30 wordt 5:30.
            schoon = Regex.Replace(schoon, @"\b(\d{1,2})[:.](\d{2})\b", "$1:$2");
            // Een punt dat de zin afsluit telt niet mee (Whisper schrijft
            // veel punten).
            schoon = Regex.Replace(schoon, @"[,;!?""]|\.(?=\s|$)", " ");
            // Een dubbele punt achter een woord blijft staan als los teken.
            schoon = Regex.Replace(schoon, @"(\S):(?=\s|$)", "$1 : ");
            schoon = Regex.Replace(schoon, @"\bhet\s+journaal\b", "het journaal");
            // Only spaces and tabs separate tokens; empty entries from repeated spaces are
            // dropped.
            return new List<string>(schoon.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Result of reading one sentence; the same object is kept in wachtend while a time is
        /// awaited.
        /// </summary>
        private class Uitkomst
        {
            /// <summary>
            /// Herhaal marks repeat words such as "elke", which IsHerinnering refuses. Vaag marks
            /// words like "straks" that ask for a reminder without a usable time.
            /// </summary>
            public bool Herhaal, Vaag;
            /// <summary>
            /// Relative delay from an "over"/"in" phrase; when set, Tijdstip ignores every other
            /// time field.
            /// </summary>
            public TimeSpan? Over;
            /// <summary>
            /// Dag holds a normalized day word such as "morgen", "vanavond" or a weekday. Deel
            /// holds a part of day without its s, such as "middag".
            /// </summary>
            public string Dag, Deel;
            /// <summary>
            /// Explicit date, already moved to next year when it has passed and no year was said.
            /// </summary>
            public DateTime? Datum;
            /// <summary>
            /// Uur stays -1 when no clock time was found, which lets Tijdstip and WachtOpTijd tell
            /// "no time" apart from midnight.
            /// </summary>
            public int Uur = -1, Minuut;
            /// <summary>
            /// Text that no rule consumed, i.e. the subject.
            /// </summary>
            public string Wat = "";
        }

        /// <summary>
        /// Returns null for an empty sentence or one that does not open like a request. bij marks
        /// consumed tokens, each rule skips marked ones, and the unmarked tokens become Wat.
        /// Example: "herinner mij morgen om 9 uur aan de tandarts" gives Dag "morgen", Uur 9 and,
        /// after "aan" is stripped, Wat "de tandarts".
        /// </summary>
        private static Herinneringen.Uitkomst Lees(string zin)
        {
            List<string> w = Woorden(zin);
            if (w.Count == 0) return null;
            string aan = string.Join(" ", w.ToArray());
            if (!IsBegin(aan)) return null;

            Herinneringen.Uitkomst u = new Herinneringen.Uitkomst();
            bool[] bij = new bool[w.Count];
            int i = 0;
            // Consumes only the unbroken run of opening words at the start, so an "een" later in
            // the subject stays.
            while (i < w.Count && Regex.IsMatch(w[i],
                @"^(?:kun|kan|wil|zou|je|jij|u|me|mij|herinner|waarschuw|zet|maak|plan|een|nog|herinnering|remind|alert|set|make|create|a|reminder)$"))
            {
                bij[i] = true; i++;
            }
            // The infinitive may stand at the end ("kun je me ... herinneren"), so it is consumed
            // wherever it occurs.
            for (int j = 0; j < w.Count; j++)
                if (w[j] == "herinneren" || w[j] == "waarschuwen") bij[j] = true;

            for (int i2 = 0; i2 < w.Count; i2++)
            {
                if (bij[i2]) continue;
                string s = w[i2];
                string s2 = i2 + 1 < w.Count ? w[i2 + 1] : "";
                string s3 = i2 + 2 < w.Count ? w[i2 + 2] : "";

                // The repeat word is not marked, so it stays in the subject text.
                if (Regex.IsMatch(s, @"^(?:elke|iedere|dagelijks|wekelijks|every|daily)$")) { u.Herhaal = true; continue; }

                if (Regex.IsMatch(s, @"^(?:straks|later|zometeen|strakjes|soon|later)$") || (s == "zo" && s2 == "meteen"))
                {
                    // "straks herinneren" is wel herkenbaar als vraag om een
                    // herinnering, maar we weten niet wanneer.
                    u.Vaag = true; bij[i2] = true; if (s2 == "meteen") bij[i2 + 1] = true;
                    continue;
                }

                // A glued part of day is allowed, so "morgenochtend" gives Dag "morgen" and Deel
                // "ochtend"; the English day words are mapped to their Dutch forms.
                Match dm = Regex.Match(s, @"^(vandaag|morgen|overmorgen|vanavond|vanmiddag|vanochtend|vanmorgen|vannacht|zondag|maandag|dinsdag|woensdag|donderdag|vrijdag|zaterdag|today|tomorrow|tonight)(ochtend|middag|avond|nacht)?$");
                if (dm.Success)
                {
                    string dag = dm.Groups[1].Value;
                    if (dag == "today") dag = "vandaag"; else if (dag == "tomorrow") dag = "morgen"; else if (dag == "tonight") dag = "vanavond";
                    u.Dag = dag;
                    if (dm.Groups[2].Success) u.Deel = dm.Groups[2].Value;
                    bij[i2] = true; continue;
                }

                Match deelm = Regex.Match(s, @"^s(ochtends|morgens|middags|avonds|nachts)$");
                // "smorgens" is first renamed to "ochtends" and then loses its trailing s, giving
                // "ochtend"; "savonds" gives "avond".
                if (deelm.Success) { u.Deel = deelm.Groups[1].Value.Replace("morgens", "ochtends").TrimEnd('s'); bij[i2] = true; continue; }
                if (s == "in" && s2 == "de" && Regex.IsMatch(s3, @"^(?:ochtend|middag|avond|nacht)$")) { u.Deel = s3; bij[i2] = bij[i2 + 1] = bij[i2 + 2] = true; continue; }

                int dag2 = Getal(s);
                // A day number 1 to 31 followed by a month name forms a date; a following token
                // matching 20xx is taken as the year.
                if (dag2 >= 1 && dag2 <= 31 && Array.IndexOf(Maanden, s2) >= 0)
                {
                    int m = Array.IndexOf(Maanden, s2) + 1;
                    int jaar = DateTime.Today.Year;
                    bool metJaar = Regex.IsMatch(s3, @"^20\d\d$");
                    if (metJaar) jaar = int.Parse(s3);
                    try
                    {
                        DateTime d = new DateTime(jaar, m, dag2);
                        // A date earlier than today without a year moves to the same day next
                        // year.
                        if (!metJaar && d < DateTime.Today) d = d.AddYears(1);
                        u.Datum = d;
                        bij[i2] = bij[i2 + 1] = true;
                        if (metJaar) bij[i2 + 2] = true;
                        if (i2 > 0 && w[i2 - 1] == "op") bij[i2 - 1] = true;
                    }
                    catch { }
                    // An impossible date such as "31 februari" throws in the constructor and marks
                    // nothing, and this continue also keeps the number from being tried as a time.
                    continue;
                }

                // "over" of "in" + een getal ("een half" en "anderhalf" mogen
                // ook), daarna een tijdseenheid.
                if (s == "over" || s == "in")
                {
                    // x is the amount and j walks to the unit word. "over een half uur" gives 0.5,
                    // "over anderhalf uur" 1.5, "over 2 en een half uur" 2.5 and "in an hour" 1;
                    // "over een uur" reaches the number branch because Getal("een") is 1.
                    int j = i2 + 1;
                    double x = -1;
                    if (j < w.Count && (w[j] == "een" || w[j] == "één") && j + 1 < w.Count && (w[j + 1] == "half" || w[j + 1] == "halve")) { x = 0.5; j += 2; }
                    else if (j < w.Count && (w[j] == "anderhalf" || w[j] == "anderhalve")) { x = 1.5; j++; }
                    else if (j < w.Count && Getal(w[j]) >= 0) { x = Getal(w[j]); j++; if (j < w.Count && w[j] == "en" && j + 2 < w.Count && w[j + 1] == "een" && w[j + 2] == "half") { x += 0.5; j += 3; } }
                    else if (j < w.Count && Regex.IsMatch(w[j], @"^(?:a|an)$")) { x = 1; j++; }
                    // Without a known unit nothing is consumed, and the token falls through to the
                    // time check below.
                    if (x >= 0 && j < w.Count)
                    {
                        TimeSpan? duur = null;
                        string eh = w[j];
                        if (Regex.IsMatch(eh, @"^(?:minuut|minuten|minuutje|minuutjes|min|minutes?)$")) duur = TimeSpan.FromMinutes(x);
                        else if (Regex.IsMatch(eh, @"^(?:uur|uren|uurtje|uurtjes|hours?)$")) duur = TimeSpan.FromHours(x);
                        else if (Regex.IsMatch(eh, @"^(?:kwartier|kwartiertje)$")) duur = TimeSpan.FromMinutes(15 * x);
                        else if (Regex.IsMatch(eh, @"^(?:seconde|seconden|seconds?)$")) duur = TimeSpan.FromSeconds(x);
                        else if (Regex.IsMatch(eh, @"^(?:dag|dagen|days?)$")) duur = TimeSpan.FromDays(x);
                        if (duur != null) { u.Over = duur; for (int j2 = i2; j2 <= j; j2++) bij[j2] = true; continue; }
                    }
                }

                // Een tijdstip: "om 7", "19:30", "half acht", "kwart voor
                // drie", "tien over half elf", "5 uur".
                if (s == "om" || s == "at" || Regex.IsMatch(s, @"^\d{1,2}:\d{2}$") || (Getal(s) >= 0 && Regex.IsMatch(s2, @"^(?:uur|o'clock)$")))
                {
                    // k is where the time itself starts: the token after "om"/"at", otherwise the
                    // current token.
                    int k = (s == "om" || s == "at") ? i2 + 1 : i2;
                    // tot is the last token of the time and stays -1 when no pattern matched; then
                    // nothing is set or consumed.
                    int uur = -1, min = 0, tot = -1;
                    // Cases in order: "19:30"; "half acht" takes hour 8 minus one with minute 30;
                    // "kwart voor vier" gives hour 4 with minute -15; "tien over half elf" gives
                    // hour 10 with minute 30 + 10 = 40; "tien voor drie" gives hour 3 with minute
                    // -10; a plain number 0 to 24 is the hour.
                    if (k < w.Count)
                    {
                        Match hm = Regex.Match(w[k], @"^(\d{1,2}):(\d{2})$");
                        if (hm.Success) { uur = int.Parse(hm.Groups[1].Value); min = int.Parse(hm.Groups[2].Value); tot = k; }
                        else if (w[k] == "half" && k + 1 < w.Count && Getal(w[k + 1]) >= 1) { uur = Getal(w[k + 1]) - 1; min = 30; tot = k + 1; }
                        else if (w[k] == "kwart" && k + 2 < w.Count && (w[k + 1] == "over" || w[k + 1] == "voor") && Getal(w[k + 2]) >= 0) { uur = Getal(w[k + 2]); min = w[k + 1] == "over" ? 15 : -15; tot = k + 2; }
                        else if (Getal(w[k]) >= 1 && k + 2 < w.Count && (w[k + 1] == "over" || w[k + 1] == "voor") && (Getal(w[k + 2]) >= 0 || w[k + 2] == "half") && Getal(w[k]) < 30) { if (k + 3 < w.Count && w[k + 2] == "half" && Getal(w[k + 3]) >= 1) { uur = Getal(w[k + 3]) - 1; min = w[k + 1] == "over" ? 30 + Getal(w[k]) : 30 - Getal(w[k]); tot = k + 3; } else { uur = Getal(w[k + 2]); min = w[k + 1] == "over" ? Getal(w[k]) : -Getal(w[k]); tot = k + 2; } }
                        else if (Getal(w[k]) >= 0 && Getal(w[k]) <= 24)
                        {
                            uur = Getal(w[k]); tot = k;
                            if (k + 1 < w.Count && (w[k + 1] == "uur" || w[k + 1] == "o'clock"))
                            {
                                tot = k + 1;
                                // "5 uur 5" is vijf uur vijf, maar in "5 uur 10
                                // minuten" hoort het tweede getal niet bij de tijd.
                                if (k + 2 < w.Count && Getal(w[k + 2]) >= 1 && Getal(w[k + 2]) <= 59 && !(k + 3 < w.Count && Regex.IsMatch(w[k + 3], @"^(?:minuten|uur)$"))) { min = Getal(w[k + 2]); tot = k + 2; }
                            }
                            // Zonder "om" of "uur" telt een los getal niet als tijd.
                            else if (s != "om" && s != "at") uur = -1;
                        }
                    }
                    if (uur >= 0 && tot >= 0)
                    {
                        // "kwart voor vier" geeft een negatieve minuut: dat
                        // wordt 3:45.
                        if (min < 0) { min += 60; uur--; }
                        // Only an hh:mm token can reach 60 minutes or more, e.g. "7:75" becomes
                        // 8:15.
                        if (min >= 60) { min -= 60; uur++; }
                        // "kwart voor nul" gives hour 0 with minute -15, then 45 with hour -1, and
                        // here 23:45.
                        if (uur < 0) uur += 24;
                        // An hour of 24 is stored as 0; other values pass unchanged.
                        u.Uur = uur % 24 == 0 && uur == 24 ? 0 : uur; u.Minuut = min;
                        for (int j2 = i2; j2 <= tot; j2++) bij[j2] = true;
                        if (tot + 1 < w.Count && w[tot + 1] == "uur") bij[tot + 1] = true; // "half vijf uur" mag
                    }
                }
            }

            List<string> rest = new List<string>();
            for (int j = 0; j < w.Count; j++) if (!bij[j]) rest.Add(w[j]);
            while (rest.Count > 0 && Regex.IsMatch(rest[0], @"^(?:er|eraan|aan|dat|voor|om|te|:|op|over|me|mij|about|of|to|that)$")) rest.RemoveAt(0);
            while (rest.Count > 0 && Regex.IsMatch(rest[rest.Count - 1], @"^(?:aan|eraan|er|te|herinneren|waarschuwen|:|uur|op)$")) rest.RemoveAt(rest.Count - 1);
            u.Wat = string.Join(" ", rest.ToArray()).Trim();
            return u;
        }

        // Wat Maatje bewaart en voorleest, spreekt de gebruiker aan met je.
        private static string Jij(string wat)
        {
            // Padding with spaces lets the whole-word patterns match at both ends too, e.g. "mijn
            // moeder bellen" becomes "je moeder bellen".
            string x = " " + wat + " ";
            x = Regex.Replace(x, @" mijn ", " je ");
            x = Regex.Replace(x, @" ik ", " je ");
            x = Regex.Replace(x, @" (?:mij|me) ", " je ");
            x = Regex.Replace(x, @" my ", " your ");
            return x.Trim();
        }

        /// <summary>
        /// Returns null without a delay or clock time, so a day alone never gives a moment.
        /// </summary>
        private static DateTime? Tijdstip(Herinneringen.Uitkomst u)
        {
            DateTime nu = DateTime.Now;
            if (u.Over != null) return nu.Add(u.Over.Value);
            if (u.Uur < 0) return null;
            int uur = u.Uur; string deel = u.Deel;
            string dag = u.Dag;
            // Day words that imply a part of day set it only when none was said, so "vanavond om
            // 8" gives 20:00 today.
            if (dag == "vanavond") { dag = "vandaag"; deel = deel ?? "avond"; }
            else if (dag == "vanmiddag") { dag = "vandaag"; deel = deel ?? "middag"; }
            else if (dag == "vanochtend" || dag == "vanmorgen") { dag = "vandaag"; deel = deel ?? "ochtend"; }
            else if (dag == "vannacht") { dag = null; deel = deel ?? "nacht"; }
            // "om 8 uur 's avonds" gives 20, and "12 uur 's nachts" gives 0.
            if (deel == "middag" || deel == "avond") { if (uur < 12) uur += 12; }
            if (deel == "nacht" && uur == 12) uur = 0;
            // Zonder dagdeel betekent een uur van 1 tot en met 5 ("om 5 uur")
            // de middag, niet de nacht.
            if (deel == null && uur >= 1 && uur <= 5) uur += 12;

            DateTime basis = DateTime.Today;
            if (u.Datum != null) basis = u.Datum.Value;
            else if (dag == "morgen") basis = basis.AddDays(1);
            else if (dag == "overmorgen") basis = basis.AddDays(2);
            else if (dag != null && dag != "vandaag")
            {
                int wd = Array.IndexOf(Weekdagen, dag);
                // Days until the named weekday, 0 when it is today: on a Wednesday (3), "vrijdag"
                // (5) gives (5 - 3 + 7) % 7 = 2.
                if (wd >= 0) basis = basis.AddDays(((wd - (int)basis.DayOfWeek) + 7) % 7);
            }

            // basis is midnight of the chosen day.
            DateTime doel = basis.AddHours(uur).AddMinutes(u.Minuut);
            if (doel > nu) return doel;
            // Is het tijdstip zonder dag al voorbij, dan wordt het twaalf uur
            // later of de volgende dag.
            if (dag == null && u.Datum == null)
            {
                // "om 9 uur" said at 10:00 gives 21:00 today, while "om 9 uur 's ochtends" gives
                // 9:00 tomorrow. Hours 1 to 5 were already moved to the afternoon, so this applies
                // to 0 and 6 to 11.
                if (deel == null && uur < 12 && doel.AddHours(12) > nu) return doel.AddHours(12);
                return doel.AddDays(1);
            }
            // A weekday that is today but whose time has passed moves one week ahead.
            if (dag != null && dag != "vandaag" && u.Datum == null && Array.IndexOf(Weekdagen, dag) >= 0) return doel.AddDays(7);
            // For "vandaag" or an explicit date a past moment is returned as is, and Doe then
            // answers that the time has passed.
            return doel;
        }

        public static bool IsHerinnering(Vraag v)
        {
            string zin = Herinneringen.Zin(v);
            Herinneringen.Uitkomst u = Herinneringen.Lees(zin);
            // Repeat requests are refused, as are questions whose T field asks to list or remove
            // reminders.
            if (u == null || u.Herhaal) return false;
            if (Regex.IsMatch(v.T, @"^(?:mijn|welke)\s+herinneringen$|^herinneringen$|\b(?:verwijder|wis|weg|wissen|verwijderen|stop)\b")) return false;
            return true;
        }

        private static string Zin(Vraag v) => !string.IsNullOrEmpty(v.Origineel) && !Engels.Aan ? v.Origineel : v.Ruw;

        private static bool WachtOpTijd(Vraag v)
        {
            if (wachtend == null) return false;
            Herinneringen.Uitkomst u = Herinneringen.Lees("herinner mij " + Herinneringen.Zin(v));
            // The prefix lets a bare answer pass IsBegin. It counts as an answer only when a clock
            // time or delay is found and at most three characters of subject remain, e.g. "morgen
            // om 9" gives Uur 9 and an empty Wat.
            return u != null && (u.Uur >= 0 || u.Over != null) && u.Wat.Length <= 3;
        }

        private static Antwoord Doe(Vraag v)
        {
            Uitkomst u;
            // The IsHerinnering check keeps a complete new request from being merged into the
            // pending one.
            if (wachtend != null && Herinneringen.WachtOpTijd(v) && !Herinneringen.IsHerinnering(v))
            {
                // Het antwoord geeft de tijd bij de eerder gestelde vraag.
                Herinneringen.Uitkomst was = Herinneringen.Lees("herinner mij " + Herinneringen.Zin(v));
                // The reread result cannot be null, since WachtOpTijd just succeeded on the same
                // text. Time fields from the answer overwrite the pending ones; day and part of
                // day only do so when the answer names them.
                u = wachtend; u.Uur = was.Uur; u.Minuut = was.Minuut; u.Over = was.Over;
                if (was.Deel != null) u.Deel = was.Deel;
                if (was.Dag != null) u.Dag = was.Dag;
                Herinneringen.wachtend = null;
            }
            else u = Herinneringen.Lees(Herinneringen.Zin(v));
            if (u == null) return null;

            DateTime? doel = Herinneringen.Tijdstip(u);
            if (doel == null)
            {
                // Only a subject of at least three characters with no day, date or vague word is
                // looked up first.
                if (u.Dag == null && u.Datum == null && u.Vaag == false && u.Wat.Length >= 3)
                {
                    // Geen tijd erbij: eerst kijken of het om een programma
                    // gaat, anders vragen wanneer.
                    string naam = u.Wat;
                    Herinneringen.Uitkomst bewaar = u;
                    // The outer delegate returns the short "let me check" reply. The work runs in
                    // the delegate given to Hulpjes.InAchtergrond, whose text is either the lookup
                    // result or, when that is null, a question after the request was stored as
                    // pending.
                    return Antwoord.Nu(delegate()
                    {
                        Hulpjes.InAchtergrond(delegate()
                        {
                            string a = Gids.MaakHerinneringVoorProgramma(naam);
                            if (a != null) return a;
                            Herinneringen.Vraag(bewaar);
                            return Engels.T("Wanneer moet ik je herinneren aan " + Herinneringen.Jij(naam) + "? Zeg bijvoorbeeld: morgen om 9 uur, of: over een uur.",
                                "When should I remind you about " + Herinneringen.Jij(naam) + "? Say, for example: tomorrow at 9, or: in an hour.");
                        });
                        return Engels.T("Even kijken.", "Let me check.");
                    });
                }
                // With neither subject nor day both are asked for, and nothing is stored as
                // pending.
                if (u.Wat.Length == 0 && u.Dag == null) return Antwoord.Info(Engels.T("Waaraan moet ik je herinneren, en wanneer? Zeg bijvoorbeeld: herinner mij morgen om 9 uur aan de tandarts.",
                    "What should I remind you about, and when? Say, for example: remind me tomorrow at 9 about the dentist."));
                // Vague words, a day or date without hour, and short subjects all end here and
                // wait for a time.
                Vraag(u);
                string aan = Jij(u.Wat);
                return Antwoord.Info(Engels.T("Hoe laat moet ik je herinneren" + (aan.Length > 0 ? " aan " + aan : "") + "? Zeg bijvoorbeeld: om 9 uur, of: half 10.",
                    "What time should I remind you" + (aan.Length > 0 ? " about " + aan : "") + "? Say, for example: at 9."));
            }
            if (doel.Value <= DateTime.Now) return Antwoord.Info(Engels.T("Dat tijdstip is vandaag al voorbij. Zeg bijvoorbeeld: morgen om " + doel.Value.ToString("H:mm", Herinneringen.Inv) + ".",
                "That time has already passed today."));
            string wat = Jij(u.Wat);
            // Without a subject the reminder text is the clock time itself.
            if (wat.Length == 0) wat = Engels.T("het is " + doel.Value.ToString("HH:mm", Herinneringen.Inv), "it's " + doel.Value.ToString("HH:mm", Herinneringen.Inv));
            DateTime moment = doel.Value;
            string wanneer = Gids.WanneerTekstVoor(moment);
            // A delay is phrased with the resulting clock time as well, e.g. "over een uur (om
            // 14:30)".
            if (u.Over != null) wanneer = Engels.T("over " + Herinneringen.Duur(u.Over.Value) + " (om " + moment.ToString("HH:mm", Inv) + ")", "in " + Herinneringen.Duur(u.Over.Value) + " (at " + moment.ToString("HH:mm", Inv) + ")");
            string tekst = wat;
            // The reminder is stored only when this delegate runs, and a false result from
            // Gids.BewaarHerinnering gives the failure text.
            return Antwoord.Nu(delegate()
            {
                if (!Gids.BewaarHerinnering(moment, tekst)) return Engels.T("Het lukte niet om de herinnering te bewaren.", "I couldn't save the reminder.");
                return Engels.T("Klaar! Ik herinner je " + wanneer + " aan: " + tekst + ". Dat werkt als Maatje aan staat.", "Done! I'll remind you " + wanneer + " about: " + tekst + ". This works while Maatje is running.");
            });
        }

        private static void Vraag(Herinneringen.Uitkomst u)
        {
            // The callback given to Functies.Wacht clears the pending request again, so it lasts
            // only as long as that wait.
            Herinneringen.wachtend = u;
            Functies.Wacht("herinnering", delegate() { Herinneringen.wachtend = null; });
        }

        private static string Duur(TimeSpan d)
        {
            // Examples in Dutch: 15 minutes gives "een kwartier", 1 minute "1 minuut", 150 minutes
            // "2 en een half uur", 120 minutes "2 uur", 135 minutes "2 uur en 15 minuten", 2 days
            // "2 dagen".
            if (d.TotalMinutes < 1) return Math.Round(d.TotalSeconds) + Engels.T(" seconden", " seconds");
            if (d.TotalMinutes < 60) return d.TotalMinutes == 15 ? Engels.T("een kwartier", "a quarter of an hour") : Math.Round(d.TotalMinutes) + Engels.T(d.TotalMinutes == 1 ? " minuut" : " minuten", d.TotalMinutes == 1 ? " minute" : " minutes");
            if (d.TotalHours < 24)
            {
                if (d.TotalMinutes % 60 == 30) return (d.TotalHours < 1.5 ? Engels.T("anderhalf", "one and a half") : Math.Floor(d.TotalHours) + Engels.T(" en een half", " and a half")) + Engels.T(" uur", " hours");
                if (d.TotalMinutes % 60 == 0) return d.TotalHours == 1 ? Engels.T("een uur", "an hour") : d.TotalHours + Engels.T(" uur", " hours");
                return Math.Floor(d.TotalHours) + Engels.T(" uur en ", " hours and ") + d.Minutes + Engels.T(" minuten", " minutes");
            }
            return Math.Round(d.TotalDays) + Engels.T(" dagen", " days");
        }

        /// <summary>Laat zien hoe een zin als herinnering wordt gelezen.</summary>
        public static string Uitleg(string zin)
        {
            Herinneringen.Uitkomst u = Herinneringen.Lees(zin);
            if (u == null) return "(geen herinnering)";
            DateTime? t = Herinneringen.Tijdstip(u);
            // Gives, for instance, "[vaag] geen tijd | de oven" when no moment can be computed, or
            // a weekday, date and time followed by the day word and the subject.
            return (u.Herhaal ? "[herhaal] " : "") + (u.Vaag ? "[vaag] " : "") + (t == null ? "geen tijd" : t.Value.ToString("ddd yyyy-MM-dd HH:mm", Inv))
                   + (u.Dag != null ? " dag=" + u.Dag : "") + " | " + Jij(u.Wat);
        }
    }
}
