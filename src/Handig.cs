using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Media;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BeldeRel
{
    /// <summary>
    /// Kleine handigheden: de klok, de timer en snel even iets rekenen of omrekenen.
    /// </summary>
    internal static class Handig
    {
        /// <summary>
        /// Every registration below passes this same group label to Functies, so all of these
        /// functions end up in one group.
        /// </summary>
        private const string Groep = "Handig";
        /// <summary>
        /// One shared Windows Forms timer serves both the countdown timer and the clock-time alarm.
        /// StartTimer creates it on first use, so starting either one replaces whatever was
        /// running. timerTekst holds the message shown when it fires.
        /// </summary>
        private static Timer timer;
        private static string timerTekst;
        /// <summary>
        /// Fixing the Dutch culture gives Dutch day and month names and the decimal comma in Dutch
        /// answers, whatever the machine's own culture is.
        /// </summary>
        private static readonly CultureInfo NL = new CultureInfo("nl-NL");
        /// <summary>
        /// There is one stopwatch for the whole process: Stopwatch() starts, reports on and stops
        /// this instance, and KlokTekst reads it.
        /// </summary>
        private static readonly Stopwatch klok = new Stopwatch();
        /// <summary>
        /// The dice and the coin share this single Random instance.
        /// </summary>
        private static readonly Random Toeval = new Random();

        /// <summary>
        /// Registers each function of this group with Functies. Every entry gets a code, the group,
        /// a title, example phrases and a handler that builds an Antwoord. Voeg entries take a
        /// keyword list, Speciaal entries take a number and a recognizer predicate, and the Scherm
        /// entry takes a settings URI, a spoken sentence and trigger phrases.
        /// </summary>
        public static void Registreer()
        {
            // Answers with the current time, the date, the short week text from Weken and a
            // holiday note from FeestVandaag(0). The English culture and wording are used when
            // Engels.Aan is set, and the Dutch ones otherwise.
            Functies.Voeg("H01", Groep, "Hoe laat is het", "hoe laat is het, welke dag is het",
                Functies.W("hoe laat", "tijd", "datum", "welke dag", "wat voor dag"),
                v => Antwoord.Info(Engels.Aan
                    ? String.Format("It's {0}. Today is {1}, {2}.",
                        DateTime.Now.ToString("h:mm tt", Engels.EN),
                        DateTime.Now.ToString("dddd, MMMM d, yyyy", Engels.EN),
                        Weken.WeekKort(DateTime.Today)) + FeestVandaag(0)
                    : String.Format("Het is {0}. Vandaag is het {1}, {2}.",
                        DateTime.Now.ToString("HH:mm", NL),
                        DateTime.Now.ToString("dddd d MMMM yyyy", NL),
                        Weken.WeekKort(DateTime.Today)) + FeestVandaag(0)));

            // Opens the Windows date-and-time settings page through its ms-settings URI; the
            // strings after the spoken sentence are the phrases that lead here.
            Functies.Scherm("H02", Groep, "Datum en tijd instellen", "datum en tijd instellen", "ms-settings:dateandtime", "Ik open de instellingen van datum en tijd. Daar zet je de klok goed, of kies je je tijdzone.", "datum en tijd", "tijd instellen", "klok goed", "klok gelijk", "klok verzetten", "tijdzone", "datum instellen", "tijd goed");

            // The Timer handler below serves both countdowns ("timer 10 minuten") and alarms at a
            // clock time ("wekker om 7:30").
            Functies.Voeg("H03", Groep, "Timer", "timer 10 minuten, timer stoppen",
                Functies.W("timer", "wekker", "kookwekker"), Timer);

            // This fires only when the sum pattern matches and the text either contains a question
            // word or starts with a number, so "12 keer 8" and "hoeveel is 12 keer 8" both count.
            Functies.Speciaal("H04", Groep, "Rekenen", "hoeveel is 12 keer 8", 20,
                v => RekenTreffer(v).Success && (v.Bevat("hoeveel", "reken", "wat is", "wat geeft") || Regex.IsMatch(v.Laag, @"^\s*-?\d")),
                v =>
                {
                    // The match is computed again here because the recognizer and the handler are
                    // separate lambdas. Groups 1 to 3 are the left number, the operator and the
                    // right number.
                    Match m = RekenTreffer(v);
                    return Antwoord.Info(Reken(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value));
                });

            // The note is recognized on the raw text by NotitieTreffer, which also rejects
            // commands such as "notitie openen".
            Functies.Speciaal("H05", Groep, "Notitie maken", "noteer brood kopen", 1,
                v => NotitieTreffer(v).Success,
                v =>
                {
                    // Group 2 is the note text after the keyword. The file write is wrapped in a
                    // lambda for Antwoord.Nu rather than done while matching.
                    string waarvan = NotitieTreffer(v).Groups[2].Value.Trim();
                    return Antwoord.Nu(() => SchrijfNotitie(waarvan));
                });

            // Notities reads, opens or deletes the single note file, depending on the words in the
            // question.
            Functies.Voeg("H06", Groep, "Notities voorlezen of openen", "mijn notities, notities openen, notities wissen",
                Functies.W("notities", "notitie", "genoteerd"), Notities);

            Functies.Voeg("H07", Groep, "Klembord voorlezen of leegmaken", "wat staat er op het klembord, klembord leegmaken",
                Functies.W("klembord", "gekopieerd"),
                v =>
                {
                    // The clearing words are tested first. The clear itself runs in a lambda
                    // handed to Antwoord.EerstVragen with an announcement, and an exception from
                    // the clipboard turns into a failure sentence.
                    if (v.Bevat("leeg", "wis", "legen"))
                    {
                        return Antwoord.EerstVragen("Ik maak het klembord leeg.", () =>
                        {
                            try { Clipboard.Clear(); return "Het klembord is leeg."; }
                            catch { return "Het lukte niet om het klembord leeg te maken."; }
                        });
                    }
                    // Without a clearing word, KlembordTekst describes what the clipboard holds.
                    return Antwoord.Nu(KlembordTekst);
                });

            // DagenTot counts the days until one of a fixed list of named days.
            Functies.Voeg("H08", Groep, "Hoeveel dagen tot een feestdag", "hoeveel dagen tot kerst",
                Functies.W("dagen tot", "hoe lang nog tot", "hoelang nog tot", "nachtjes"), DagenTot);

            // Both recognizing and answering are left to Feestdagen here, and to Weken for H09
            // below.
            Functies.Speciaal("H22", Groep, "Feestdagen", "welke feestdagen zijn er in 2027, wanneer is pasen 2030, joodse feestdagen 2027, is het vandaag een feestdag, wat is de volgende feestdag", 5,
                v => Feestdagen.Herken(v),
                v => Feestdagen.Doe(v));

            Functies.Speciaal("H09", Groep, "Welke week is het", "welke week is het, welke week is 15 maart 2027, wanneer begint week 12, hoeveel weken heeft 2026, weken van 2027, welk jaar is het", 6,
                v => Weken.Herken(v),
                v => Weken.Doe(v));

            // This needs a relative-day word plus a word about the day or date, and it rejects
            // weather words, so "wat voor weer is het morgen" is not answered here.
            Functies.Speciaal("H10", Groep, "Welke dag is het morgen of gisteren", "welke dag is het morgen", 25,
                v => (v.Woord("morgen") || v.Woord("gisteren") || v.Woord("overmorgen") || v.Woord("eergisteren")) &&
                     v.Bevat("dag", "datum", "wat voor", "welke") &&
                     !Regex.IsMatch(v.T, @"\b(?:voor weer|het weer|weerbericht|regen|regent|buien|temperatuur|graden)\b"),
                v =>
                {
                    // The tests run in this order: overmorgen gives +2, eergisteren -2, morgen +1,
                    // and anything else (gisteren) falls back to -1.
                    int verschil = v.Woord("overmorgen") ? 2 : v.Woord("eergisteren") ? -2 : v.Woord("morgen") ? 1 : -1;
                    string wanneer = verschil == 2 ? "Overmorgen" : verschil == -2 ? "Eergisteren" : verschil == 1 ? "Morgen" : "Gisteren";
                    // A past offset uses "was het" and a future one uses "is het".
                    string werkwoord = verschil > 0 ? "is het" : "was het";
                    // English answers have their own phrase per offset and the English culture.
                    // The week text and the holiday note are both for the same shifted day.
                    if (Engels.Aan)
                    {
                        string when = verschil == 2 ? "The day after tomorrow is" : verschil == -2 ? "The day before yesterday was" : verschil == 1 ? "Tomorrow is" : "Yesterday was";
                        return Antwoord.Info(when + " " + DateTime.Today.AddDays(verschil).ToString("dddd, MMMM d, yyyy", Engels.EN) + ", " + Weken.WeekKort(DateTime.Today.AddDays(verschil)) + "." + FeestVandaag(verschil));
                    }
                    // Example: on Monday 2 March 2026 with verschil 1 this gives "Morgen is het
                    // dinsdag 3 maart 2026, " followed by the week text for that Tuesday and
                    // FeestVandaag(1).
                    return Antwoord.Info(String.Format("{0} {1} {2}, {3}.", wanneer, werkwoord,
                        DateTime.Today.AddDays(verschil).ToString("dddd d MMMM yyyy", NL),
                        Weken.WeekKort(DateTime.Today.AddDays(verschil))) + FeestVandaag(verschil));
                });

            // The upper bound of Random.Next(1, 7) is exclusive, so the roll runs from 1 to 6.
            Functies.Voeg("H11", Groep, "Dobbelsteen gooien", "gooi een dobbelsteen",
                Functies.W("dobbelsteen", "dobbel"),
                v => Antwoord.Info(String.Format("Ik gooi de dobbelsteen. Het is een {0}!", Toeval.Next(1, 7))));

            // Next(2) returns 0 or 1, so heads and tails are equally likely.
            Functies.Voeg("H12", Groep, "Kop of munt", "kop of munt",
                Functies.W("kop of munt", "munt opgooien", "muntje"),
                v => Antwoord.Info(Toeval.Next(2) == 0 ? "Ik gooi het muntje. Kop!" : "Ik gooi het muntje. Munt!"));

            // Example: "21 procent van 50" gives pct 21 and getal 50, and the answer is 21 * 50 /
            // 100 = 10,5, written with a decimal comma.
            Functies.Speciaal("H13", Groep, "Procent rekenen", "21 procent van 50", 15,
                v => ProcentTreffer(v).Success,
                v =>
                {
                    Match m = ProcentTreffer(v);
                    double pct = Getal(m.Groups[1].Value), getal = Getal(m.Groups[2].Value);
                    return Antwoord.Info(String.Format("{0} procent van {1} is {2}.", pct.ToString("0.##", NL), getal.ToString("0.##", NL), (pct * getal / 100).ToString("0.##", NL)));
                });

            // The text must contain "gulden" and an amount followed by a currency. The fixed rate
            // 2.20371 converts in either direction.
            Functies.Speciaal("H14", Groep, "Euro en gulden omrekenen", "100 euro in gulden", 16,
                v => v.Bevat("gulden") && GuldenTreffer(v).Success,
                v =>
                {
                    // Sinds 1 januari 1999 is een euro 2,20371 gulden.
                    Match m = GuldenTreffer(v);
                    // Group 2 is the unit right after the amount. "100 euro in gulden" has "euro"
                    // there and gives 100 * 2.20371 = 220,37 gulden. "100 gulden" divides instead
                    // and gives 45,38 euro. An amount followed by "€" also takes the euro branch.
                    double bedrag = Getal(m.Groups[1].Value);
                    if (m.Groups[2].Value == "gulden")
                        return Antwoord.Info(String.Format("{0} gulden is {1} euro.", bedrag.ToString("0.00", NL), (bedrag / 2.20371).ToString("0.00", NL)));
                    return Antwoord.Info(String.Format("{0} euro is {1} gulden.", bedrag.ToString("0.00", NL), (bedrag * 2.20371).ToString("0.00", NL)));
                });

            // The password is produced and placed on the clipboard by BedenkWachtwoord when the
            // answer runs.
            Functies.Voeg("H15", Groep, "Sterk wachtwoord bedenken", "bedenk een wachtwoord",
                Functies.W("wachtwoord+bedenk", "wachtwoord+verzin", "wachtwoord+maak", "wachtwoord+genereer", "sterk wachtwoord"),
                v => Antwoord.Nu(BedenkWachtwoord));

            Functies.Voeg("H16", Groep, "Stopwatch", "stopwatch starten, stopwatch stoppen",
                Functies.W("stopwatch"), Stopwatch);

            // This matches only text that starts with "herinner me" or "waarschuw me" followed by
            // "over" and a number; Herinnering then reads the same match.
            Functies.Speciaal("H17", Groep, "Herinnering", "herinner me over 10 minuten aan de pizza", 2,
                v => HerinnerTreffer(v).Success, Herinnering);

            // The help text comes from Functies.HulpTekst, which receives the whole question.
            Functies.Speciaal("H18", Groep, "Hulp", "help, help geluid", 5,
                v => v.Bevat("help", "hulp", "wat kun je", "wat kan je", "wat kan ik"),
                v => Antwoord.Info(Functies.HulpTekst(v)));
        }

        /// <summary>
        /// Getallen hebben bij deze groep ook 2,5 en 12.000 nodig.
        /// We halen de punt weer weg: 12.000 = twaalfduizend, en de komma is de decimaalkomma.
        /// </summary>
        private static double Getal(string s)
        {
            // The dots are removed only when they split the number into groups of exactly three
            // digits, so "12.000" becomes 12000 and "12.000,5" becomes 12000.5. Any other dot
            // stays and acts as the decimal point, so "2.5" is 2.5. The comma then becomes a dot
            // for invariant parsing, so "2,5" gives 2.5. Text that cannot be parsed yields 0,
            // because TryParse sets 0 on failure.
            if (Regex.IsMatch(s, @"^-?\d{1,3}(?:\.\d{3})+(?:,\d+)?$")) s = s.Replace(".", "");
            double getal;
            double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out getal);
            return getal;
        }

        private static Match RekenTreffer(Vraag v)
        {
            // Each operand allows a leading minus, dot-separated thousand groups and a decimal
            // part. The lookahead (?!\d) keeps "1.2345" from being read as a thousand group.
            // Example: "hoeveel is 12 keer 8" gives the groups "12", "keer" and "8".
            return Regex.Match(v.Laag, @"(-?\d+(?:\.\d{3}(?!\d))*(?:[.,]\d+)?)\s*(\+|plus|-|min|\*|x|keer|maal|/|gedeeld door|delen door)\s*(-?\d+(?:\.\d{3}(?!\d))*(?:[.,]\d+)?)");
        }

        private static string Reken(string a, string op, string b)
        {
            double x = Getal(a), y = Getal(b);
            double uitkomst;
            string woord;
            // The switch compares the exact operator text that matched. Whatever is not plus,
            // minus or times falls through to division, which covers "/", "gedeeld door" and
            // "delen door".
            switch (op)
            {
                case "plus": case "+": uitkomst = x + y; woord = "plus"; break;
                case "min": case "-": uitkomst = x - y; woord = "min"; break;
                case "keer": case "maal": case "*": case "x": uitkomst = x * y; woord = "keer"; break;
                default:
                    // A zero divisor is caught before dividing, because double division would give
                    // infinity rather than an error.
                    if (y == 0) return "Delen door nul kan niet. Dat kan zelfs een computer niet!";
                    uitkomst = x / y; woord = "gedeeld door"; break;
            }
            // The operands show at most two decimals and the result at most four, so 10 / 3 reads
            // "10 gedeeld door 3 is 3,3333."
            return String.Format("{0} {1} {2} is {3}.", x.ToString("0.##", NL), woord, y.ToString("0.##", NL), uitkomst.ToString("0.####", NL));
        }

        private static Match ProcentTreffer(Vraag v)
        {
            // This uses the same number shape as the sum pattern but without a minus sign, placed
            // around "procent" or "%" and "van".
            return Regex.Match(v.Laag, @"(\d+(?:\.\d{3}(?!\d))*(?:[.,]\d+)?)\s*(?:procent|%)\s*van\s*(\d+(?:\.\d{3}(?!\d))*(?:[.,]\d+)?)");
        }

        private static Match GuldenTreffer(Vraag v)
        {
            // The first amount that is directly followed by "euro", "gulden" or "€" is taken.
            return Regex.Match(v.Laag, @"(\d+(?:\.\d{3}(?!\d))*(?:[.,]\d+)?)\s*(euro|gulden|€)");
        }

        /// <summary>
        /// Alleen dingen die écht naar een notitie smaken. Opdrachten zoals "notities wissen"
        /// en een webadres achter "onthoud" worden geen notitie.
        /// </summary>
        private static Match NotitieTreffer(Vraag v)
        {
            // The match runs on v.Ruw with IgnoreCase, so the note keeps the user's capitals.
            // Group 1 is the keyword and group 2 is everything after it, and whitespace must
            // follow the keyword or its colon or comma.
            Match m = Regex.Match(v.Ruw, @"^\s*(noteer|onthoud|notitie|schrijf op)\s*[:,]?\s+(.+)$", RegexOptions.IgnoreCase);
            // A failed match is returned as it is, so callers can test Success.
            if (!m.Success) return m;
            // "notitie openen" of "notitie wissen" is een opdracht, geen notitie
            if (Regex.IsMatch(Hulpjes.Normaliseer(m.Groups[2].Value), @"^(?:open|openen|wis|wissen|verwijder|verwijderen|voorlezen|lees voor|lezen|weggooien|leeg|leegmaken)$"))
                return Match.Empty;
            // "onthoud" met een webadres is een websitelink, geen notitie.
            if (m.Groups[1].Value.ToLowerInvariant() == "onthoud" &&
                Regex.IsMatch(m.Groups[2].Value, @"^\s*(?:(?:ftp|https?)://|ftp\.[\w-]+\.[a-z]{2,})", RegexOptions.IgnoreCase))
                return Match.Empty;
            // Only the command words and the web links checked above are turned into Match.Empty.
            // Callers can test Success without checking for null.
            return m;
        }

        private static string NotitieBestand()
        {
            // All notes live in one text file in the user's Personal folder, and every note
            // function uses this same path.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeldeRel notities.txt");
        }

        private static string SchrijfNotitie(string tekst)
        {
            try
            {
                // Each note is appended as one UTF-8 line such as "5-3-2026 14:07 - brood kopen",
                // and the file is created when it does not exist yet. Notities reads these lines
                // back.
                File.AppendAllText(NotitieBestand(), DateTime.Now.ToString("d-M-yyyy HH:mm") + " - " + tekst + Environment.NewLine, Encoding.UTF8);
                return "Genoteerd: " + tekst + ". Typ mijn notities om ze terug te horen.";
            }
            catch { return "Het lukte niet om de notitie op te slaan."; }
        }

        /// <summary>
        /// The check for a missing file comes before the delete, open and read branches, so all
        /// three report "no notes" when nothing has been written yet.
        /// </summary>
        private static Antwoord Notities(Vraag v)
        {
            string pad = NotitieBestand();
            if (!File.Exists(pad))
                return Antwoord.Info("Je hebt nog geen notities. Typ bijvoorbeeld: noteer brood kopen.");

            // Deleting is tested before opening. Removing the whole file goes through
            // Antwoord.Belangrijk together with a warning sentence.
            if (v.Bevat("wis", "verwijder", "leeg", "weggooien"))
            {
                return Antwoord.Belangrijk("Ik gooi al je notities weg. Daarna zijn ze echt weg.", () =>
                {
                    try { File.Delete(pad); return "Je notities zijn weggegooid."; }
                    catch { return "Het lukte niet om je notities weg te gooien."; }
                });
            }
            // The path is quoted, so spaces in the folder path reach Notepad as a single argument.
            if (v.Bevat("open"))
            {
                return Antwoord.Nu(() => Hulpjes.Start("notepad.exe", "\"" + pad + "\"")
                    ? "Ik open je notities in Kladblok." : "Het lukte niet om je notities te openen.");
            }

            return Antwoord.Nu(() =>
            {
                try
                {
                    // Blank lines are dropped and the other lines trimmed before counting.
                    var regels = new List<string>();
                    foreach (string regel in File.ReadAllLines(pad, Encoding.UTF8))
                        if (regel.Trim().Length > 0) regels.Add(regel.Trim());
                    if (regels.Count == 0) return "Je hebt nog geen notities.";
                    int eerste = Math.Max(0, regels.Count - 10);
                    var uit = new StringBuilder();
                    uit.Append(regels.Count == 1 ? "Je hebt 1 notitie." : String.Format("Je hebt {0} notities.", regels.Count));
                    if (eerste > 0) uit.Append(" Dit zijn de laatste 10.");
                    uit.Append("\r\n");
                    for (int i = eerste; i < regels.Count; i++) uit.Append("- ").Append(regels[i]).Append("\r\n");
                    uit.Append("Typ notities openen om ze allemaal in Kladblok te zien.");
                    return uit.ToString();
                }
                catch { return "Het lukte niet om je notities te lezen."; }
            });
        }

        /// <summary>
        /// The clipboard is checked for text, then an image, then a file list, so content in
        /// several formats is described by the first one found. Any clipboard exception turns into
        /// a failure sentence.
        /// </summary>
        private static string KlembordTekst()
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    string t = Clipboard.GetText().Trim();
                    // Text longer than 500 characters is cut to its first 500, and a marker says
                    // that more follows.
                    if (t.Length > 500) t = t.Substring(0, 500) + " ... en nog meer.";
                    return "Op het klembord staat: " + t;
                }
                if (Clipboard.ContainsImage()) return "Er staat een plaatje op het klembord.";
                if (Clipboard.ContainsFileDropList())
                {
                    int n = Clipboard.GetFileDropList().Count;
                    return n == 1 ? "Er staat 1 bestand op het klembord." : String.Format("Er staan {0} bestanden op het klembord.", n);
                }
                return "Het klembord is leeg.";
            }
            catch { return "Het lukte niet om het klembord te lezen."; }
        }

        /// <summary>Seconden in gewone taal: "3 minuten" of "1 uur en 20 minuten".</summary>
        public static string Duur(int seconden)
        {
            // Below one minute the seconds are spelled out; above it, leftover seconds are
            // dropped. Example: 4810 gives "1 uur en 20 minuten" (4810 / 3600 = 1, and 1210 / 60 =
            // 20), 125 gives "2 minuten" and 7200 gives "2 uur".
            if (seconden < 60) return seconden + (seconden == 1 ? " seconde" : " seconden");
            int uren = seconden / 3600, minuten = (seconden % 3600) / 60;
            string min = minuten == 1 ? "1 minuut" : minuten + " minuten";
            if (uren == 0) return min;
            string uur = uren + " uur";
            return minuten == 0 ? uur : uur + " en " + min;
        }

        /// <summary>
        /// v.Uit is checked first, so a stop request never starts anything. Stopping touches only
        /// the shared timer, not the separate timers created by Herinnering.
        /// </summary>
        private static Antwoord Timer(Vraag v)
        {
            if (v.Uit)
                return Antwoord.Nu(() =>
                {
                    // "No timer" is reported both when none was ever created and when it has
                    // already fired, because Tick stops it.
                    if (timer == null || !timer.Enabled) return "Er loopt geen timer.";
                    timer.Stop(); return "De timer is gestopt."; });

            // "Om 7:30" is een wekker op een tijd, geen timer voor een hoeveelheid.
            Match tijd = WekkerTijd(v);
            if (tijd.Success)
            {
                int uur; int minuut = 0;
                // In Dutch, "half 8" means 7:30, so the hour is one less and the minutes are 30.
                // Groups 2 and 3 handle "om 7", "om 7:30" and "om 7.30".
                if (tijd.Groups[1].Success) { uur = int.Parse(tijd.Groups[1].Value) - 1; minuut = 30; }
                else
                {
                    uur = int.Parse(tijd.Groups[2].Value);
                    if (tijd.Groups[3].Success) minuut = int.Parse(tijd.Groups[3].Value);
                }
                // A negative hour can only come from "half 0", and it becomes 23:30.
                if (uur < 0) uur += 24;
                // An hour below 12 moves to the afternoon or evening when "avond" or "middag" is
                // present, so "om 7 's avonds" gives 19:00.
                if (uur < 12 && v.Bevat("avond", "middag")) uur += 12;
                // Values out of range, such as "om 25" or "om 7:75", are refused before any timer
                // starts.
                if (uur > 23 || minuut > 59) return Antwoord.Info("Die tijd ken ik niet. Typ bijvoorbeeld: zet de wekker om 7:30.");
                return Antwoord.Nu(() =>
                {
                    DateTime nu = DateTime.Now;
                    DateTime doel = nu.Date.AddHours(uur).AddMinutes(minuut);
                    if (doel <= nu) doel = doel.AddDays(1); // dat is al geweest, dus morgen
                    // Ceiling rounds the wait up to whole seconds, so a target of 7:30:00 at
                    // 7:29:10.4 gives 50 seconds rather than 49.
                    int wachttijd = (int)Math.Ceiling((doel - nu).TotalSeconds);
                    // The hour is shown without padding and the minutes with two digits, for
                    // example "7:05".
                    string tijdTekst = uur + ":" + minuut.ToString("00");
                    // The alarm reuses the shared timer, so it replaces any countdown that is
                    // running.
                    StartTimer(wachttijd, "De wekker gaat! Het is " + tijdTekst + ".");
                    return "De wekker gaat " + (doel.Date > nu.Date ? "morgen " : "") + "om " + tijdTekst +
                           ". Dat is over " + Duur(wachttijd) + ". Laat Maatje open staan. Typ timer stoppen om de wekker uit te zetten.";
                });
            }

            // Without a positive number nothing starts. After that, "seconde" takes the number as
            // seconds, "uur" as hours, and anything else as minutes, so "timer 10" becomes 600
            // seconds.
            long duur = v.Getal;
            if (duur <= 0)
                return Antwoord.Info("Hoe lang moet de timer lopen? Typ bijvoorbeeld: timer 10 minuten.");
            if (v.Bevat("seconde")) duur = v.Getal;
            else if (v.Bevat("uur")) duur = v.Getal * 3600;
            else duur = v.Getal * 60;
            // The cap also keeps the int cast below, and the milliseconds set in StartTimer
            // (86,400,000 at most), within int range.
            if (duur > 86400) duur = 86400; // hoogstens een dag

            int seconden = (int)duur;
            return Antwoord.Nu(() =>
            {
                StartTimer(seconden, "De timer is klaar! " + Duur(seconden) + " zijn voorbij.");
                return "De timer staat op " + Duur(seconden) + ". Ik waarschuw je als de tijd om is. Typ timer stoppen om hem te stoppen.";
            });
        }

        private static Match WekkerTijd(Vraag v)
        {
            // "om" must come before the time. The lookahead rejects a number that is followed by
            // min, sec or another digit, so "om 10 minuten" stays a duration and "om 100" is not
            // read as a time.
            return Regex.Match(v.Laag, @"\bom\s+(?:half\s+(\d{1,2})\b|(\d{1,2})(?:[:.](\d{2}))?(?!\s*(?:min|sec|\d)))");
        }

        private static void StartTimer(int seconden, string klaarTekst)
        {
            // The timer and its Tick handler are created once. The handler reads timerTekst when
            // it fires, so each restart only changes the text.
            if (timer == null)
            {
                timer = new Timer();
                timer.Tick += delegate
                {
                    // Stopping in Tick makes this a one-shot; a Windows Forms timer would
                    // otherwise fire again after every interval.
                    timer.Stop();
                    // A failure to play the sound is swallowed, so the message still goes out
                    // through Hulpjes.Melder when that is set.
                    try { SystemSounds.Exclamation.Play(); } catch { }
                    if (Hulpjes.Melder != null) Hulpjes.Melder(timerTekst);
                };
            }
            // Stopping before the interval and text change makes the countdown start again from
            // zero for the new duration.
            timer.Stop();
            // The interval is in milliseconds. Callers pass between 1 and 86400 seconds.
            timer.Interval = seconden * 1000;
            timerTekst = klaarTekst;
            timer.Start();
        }

        private static Match HerinnerTreffer(Vraag v)
        {
            // Group 1 is the number, group 2 an optional unit and group 3 the rest after an
            // optional linking word. Within each pair the plural unit is listed first, so
            // "seconden" is not cut to "seconde" with the "n" left for group 3.
            return Regex.Match(v.Ruw, @"^\s*(?:herinner|waarschuw)\s+(?:me|mij)\s+over\s+(\d+)\s*(seconden|seconde|minuten|minuut|min|uren|uur)?\s*(?:aan|om|dat|voor)?\s*(.*)$", RegexOptions.IgnoreCase);
        }

        private static Antwoord Herinnering(Vraag v)
        {
            Match m = HerinnerTreffer(v);
            long aantal;
            // A number too large for a long fails TryParse and, like any count above 86400, is set
            // to 86400.
            if (!long.TryParse(m.Groups[1].Value, out aantal) || aantal > 86400) aantal = 86400; // hoogstens een dag
            string eenheid = m.Groups[2].Value.ToLowerInvariant();
            long seconden;
            // Without a unit the number means minutes, so "herinner me over 10 aan de pizza" waits
            // 600 seconds; "min" and "minuut" land here too.
            if (eenheid.StartsWith("sec")) seconden = aantal;
            else if (eenheid.StartsWith("u")) seconden = aantal * 3600;
            else seconden = aantal * 60;
            // Zero is raised to one second and the result is capped at a day, so both the int cast
            // and the timer interval fit.
            if (seconden < 1) seconden = 1;
            if (seconden > 86400) seconden = 86400; // hoogstens een dag
            int doel = (int)seconden;

            // Trailing dots and exclamation marks are removed, because the message adds its own
            // "!".
            string waaraan = m.Groups[3].Value.Trim().TrimEnd('.', '!');
            string melding = waaraan.Length > 0 ? "Herinnering: " + waaraan + "!" : "Herinnering: de tijd is om!";
            return Antwoord.Nu(() =>
            {
                // Each reminder gets its own Timer, apart from the shared one, so several can run
                // at the same time and "timer stoppen" does not cancel them.
                var t = new Timer();
                t.Interval = doel * 1000;
                t.Tick += delegate
                {
                    // Stop and Dispose make the reminder fire once and release its timer.
                    t.Stop(); t.Dispose();
                    try { SystemSounds.Exclamation.Play(); } catch { }
                    if (Hulpjes.Melder != null) Hulpjes.Melder(melding);
                };
                t.Start();
                return "Goed, ik herinner je over " + Duur(doel) + (waaraan.Length > 0 ? " aan: " + waaraan + "." : ".");
            });
        }

        private static string KlokTekst()
        {
            // The elapsed time is cut to whole seconds, and anything under one second is reported
            // as one second.
            int s = (int)klok.Elapsed.TotalSeconds;
            return Duur(s < 1 ? 1 : s);
        }

        private static Antwoord Stopwatch(Vraag v)
        {
            // Haal het woord stopwatch eerst weg: daar zit "stop" in.
            var dicht = new Vraag(v.T.Replace("stopwatch", " "));
            // Stop requests are tested on the copy without "stopwatch", while the start and status
            // checks below use the original question.
            if (dicht.Uit || dicht.Bevat("stoppen"))
                return Antwoord.Nu(() =>
                {
                    if (!klok.IsRunning) return "De stopwatch loopt niet. Typ stopwatch starten om te beginnen.";
                    klok.Stop();
                    return "De stopwatch is gestopt. Er zijn " + KlokTekst() + " voorbij.";
                });

            // A running stopwatch is restarted only when "start" or "opnieuw" is present;
            // otherwise its running time is reported.
            if (klok.IsRunning && !v.Bevat("start", "opnieuw"))
                return Antwoord.Info("De stopwatch loopt al " + KlokTekst() + ". Typ stopwatch stoppen om te stoppen.");

            return Antwoord.Nu(() =>
            {
                // Reset comes before Start, so a new run begins at zero instead of adding to an
                // earlier stopped run.
                klok.Reset();
                klok.Start();
                return "De stopwatch loopt. Typ stopwatch om te horen hoe lang, of stopwatch stoppen om te stoppen.";
            });
        }

        /// <summary>Hoeveel dagen nog tot Kerst, Nieuwjaar, Koningsdag of een andere bekende dag.</summary>
        private static Antwoord DagenTot(Vraag v)
        {
            // The first keyword that matches, in the order below, decides the target, so "kerst"
            // wins when several names appear.
            DateTime vandaag = DateTime.Today;
            string doel = null;
            int maand = 0, dag = 0;
            if (v.Bevat("kerst")) { doel = "Kerstmis"; maand = 12; dag = 25; }
            else if (v.Bevat("oud en nieuw", "oudjaar", "oudejaar")) { doel = "oudjaarsavond"; maand = 12; dag = 31; }
            else if (v.Bevat("nieuwjaar")) { doel = "Nieuwjaarsdag"; maand = 1; dag = 1; }
            else if (v.Bevat("koningsdag")) { doel = "Koningsdag"; maand = 4; dag = 27; }
            else if (v.Bevat("sinterklaas", "pakjesavond")) { doel = "pakjesavond"; maand = 12; dag = 5; }
            else if (v.Bevat("valentijn")) { doel = "Valentijnsdag"; maand = 2; dag = 14; }
            else if (v.Bevat("zomer")) { doel = "de zomer"; maand = 6; dag = 21; }

            if (doel == null)
                return Antwoord.Info("Tot welke dag? Ik ken: kerst, oud en nieuw, nieuwjaar, Koningsdag, Sinterklaas, Valentijnsdag en de zomer.");

            // The date for this year is built first, and the Koningsdag shift is applied before
            // comparing it with today.
            DateTime aankomst = new DateTime(vandaag.Year, maand, dag);
            // Is Koningsdag op zondag, dan is het feest op zaterdag.
            if (doel == "Koningsdag" && aankomst.DayOfWeek == DayOfWeek.Sunday) aankomst = aankomst.AddDays(-1);
            // Only a date already past moves to next year, so the day itself gives 0. Example: on
            // 26 December 2025, Kerstmis moves to 25 December 2026, 364 days away.
            if (aankomst < vandaag)
            {
                aankomst = new DateTime(vandaag.Year + 1, maand, dag);
                if (doel == "Koningsdag" && aankomst.DayOfWeek == DayOfWeek.Sunday) aankomst = aankomst.AddDays(-1);
            }
            // Both dates are at midnight, so Days is an exact count of days.
            int dagenNog = (aankomst - vandaag).Days;
            if (Engels.Aan)
            {
                // Each Dutch target name maps to an English one; the loop keeps the Dutch name
                // when no row matches.
                var engels = new string[,] { { "Kerstmis", "Christmas" }, { "oudjaarsavond", "New Year's Eve" },
                    { "Nieuwjaarsdag", "New Year's Day" }, { "Koningsdag", "King's Day" },
                    { "pakjesavond", "Sinterklaas" }, { "Valentijnsdag", "Valentine's Day" }, { "de zomer", "summer" } };
                string naam = doel;
                for (int i = 0; i < engels.GetLength(0); i++) if (engels[i, 0] == doel) naam = engels[i, 1];
                if (dagenNog == 0) return Antwoord.Info("Today is " + naam + "!");
                if (dagenNog == 1) return Antwoord.Info("Tomorrow is " + naam + "!");
                return Antwoord.Info(String.Format("{0} more days until {1}. That's on {2}.", dagenNog, naam, aankomst.ToString("dddd, MMMM d", Engels.EN)));
            }
            if (dagenNog == 0) return Antwoord.Info("Het is vandaag " + doel + "!");
            if (dagenNog == 1) return Antwoord.Info("Morgen is het al " + doel + "!");
            // "nachtje" or "slapen" switches to the nights wording; the count is the same day
            // difference.
            if (v.Bevat("nachtje", "slapen"))
                return Antwoord.Info(String.Format("Nog {0} nachtjes slapen tot {1}! Dat is op {2}.", dagenNog, doel, aankomst.ToString("dddd d MMMM", NL)));
            return Antwoord.Info(String.Format("Nog {0} dagen tot {1}. Dat is op {2}.", dagenNog, doel, aankomst.ToString("dddd d MMMM", NL)));
        }

        /// <summary>De ISO-weeknummering.</summary>
        private static int Weeknummer(DateTime d)
        {
            // The week number comes from Weken.Weeknummer.
            return Weken.Weeknummer(d);
        }

        /// <summary>"" als die dag geen feestdag is, anders " Het is vandaag ..." enzovoorts.</summary>
        private static string FeestVandaag(int verschil)
        {
            // Feestdagen.OpDag gives the holiday name for the shifted day; a name of length zero
            // adds nothing.
            string feest = Feestdagen.OpDag(DateTime.Today.AddDays(verschil));
            if (feest.Length == 0) return "";
            // English uses one wording for every offset, while Dutch picks present, future or past
            // from the sign of verschil.
            if (Engels.Aan) return " It is " + feest + ".";
            if (verschil == 0) return " Het is vandaag " + feest + ".";
            return verschil > 0 ? " Het is dan " + feest + "." : " Het was toen " + feest + ".";
        }

        /// <summary>Een sterk wachtwoord, en het staat meteen op het klembord.</summary>
        private static string BedenkWachtwoord()
        {
            // The 16 random bytes from the cryptographic provider give a 16-character password,
            // one character per byte.
            var bytes = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(bytes);
            // Geen i, l, I, O, 0 en 1: die haal je makkelijk door elkaar.
            var letters = "abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789!?#%+=";
            var wachtwoord = new StringBuilder();
            // Each byte selects letters[b % letters.Length], so every character comes from the
            // alphabet above.
            foreach (byte b in bytes) wachtwoord.Append(letters[b % letters.Length]);
            string w = wachtwoord.ToString();
            bool opKlembord = false;
            // When the clipboard cannot be set, the password is still returned, just without the
            // paste hint.
            try { Clipboard.SetText(w); opKlembord = true; } catch { }
            return "Hier is een sterk wachtwoord: " + w + (opKlembord
                ? ". Het staat ook op het klembord, dus je kunt het meteen plakken met Ctrl en V."
                : ".") + " Bewaar het op een veilige plek.";
        }
    }
}
