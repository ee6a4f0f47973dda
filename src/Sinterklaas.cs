/*
 * Handles questions about the Sinterklaasjournaal. Registreer passes Herken, which decides whether
 * a question is about the show, and Doe, which routes it by its wording to reminder settings, the
 * podcast, watching, a news summary or a date answer. Season dates come in three layers: the
 * planning read from the show's site and cached in officieel, then the Bekend table, then a
 * computed Saturday. The TV guide, NPO Start, Google News and the podcast feed are fetched when
 * needed. Controleer gives the daily reminder and starts background threads, one at a time through
 * bezig, with its once-a-day state kept in settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace BeldeRel
{
    /// <summary>
    /// Het Sinterklaasjournaal: wanneer begint het, wat gebeurde er, kijken, en de podcast.
    /// </summary>
    internal static class Sinterklaas
    {
        /// <summary>
        /// Inv is used for the fixed yyyy-MM-dd keys and for parsing pubDate; NL gives the Dutch
        /// weekday and month names in Datum and Test.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly CultureInfo NL = new CultureInfo("nl-NL");

        // Bekende begin- en intochtdatums (begin, intocht).
        static readonly int[,] Bekend = { { 2025, 10, 15 }, { 2026, 9, 14 } };

        // Wanneer de site voor het laatst is opgevraagd. Zo wordt de site niet elke minuut
        // opnieuw opgevraagd.
        static DateTime officieelGehaald = DateTime.MinValue;

        /// <summary>
        /// Lowercase Dutch month names in calendar order; LeesOfficieel turns a matched month into
        /// its number with IndexOf + 1, so "november" gives 11.
        /// </summary>
        static readonly string[] Maanden = { "januari", "februari", "maart", "april", "mei", "juni", "juli", "augustus", "september", "oktober", "november", "december" };
        const string Groep = "Geluid en media";
        const string Titel = "Het Sinterklaasjournaal";
        /// <summary>
        /// Base of the NPO Start API; LaatsteAflevering appends the search, seasons and
        /// programs-by-season endpoints to it.
        /// </summary>
        const string NpoApi = "https://npo.nl/start/api/domain/";
        const string PodcastFeed = "https://podcast.npo.nl/feed/het-sinterklaasjournaal-de-podcast.xml";
        /// <summary>
        /// JSON text API read by HaalOfficieel; the entry whose path is "info" carries the planning
        /// text.
        /// </summary>
        const string SiteApi = "https://api.sinterklaasjournaal.nl/api/v1/text";
        /// <summary>
        /// Opened when the user asks for the episodes with audio description.
        /// </summary>
        public const string Site = "https://sinterklaasjournaal.ntr.nl/";

        public static void Registreer()
        {
            // Passes the example phrases together with Herken and Doe to Functies.Speciaal, under
            // the group and title constants.
            Functies.Speciaal("G23", Groep, Titel,
                "wanneer begint het Sinterklaasjournaal, wanneer is het Sinterklaasjournaal in 2030, wanneer is de intocht, wat gebeurde er in het Sinterklaasjournaal, kijk het Sinterklaasjournaal, speel de Sinterklaasjournaal podcast, Sinterklaasjournaal herinnering uit",
                1, Herken, Doe);
        }

        /// <summary>
        /// The patterns are lowercase and the Regex has no IgnoreCase, so only lowercase text
        /// matches. Spaced spellings such as "sinter klaas journaal", the plural
        /// "sinterklaasjournaals" and the bare word "intocht" all count.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex Woorden = new System.Text.RegularExpressions.Regex(
            @"\bsinterklaas\s?journaal\b|\bsint\s?journaal\b|\bsinterklaasjournaals?\b|\bsinter\s?klaas\s?journaal\b|\bintocht\b|\bsinterklaas\s?podcast\b");
        /// <summary>
        /// English counterpart, matched against the question's English text: "sinterklaas
        /// news/journal/podcast", "arrival/parade of saint nicholas" and "sinterklaas's arrival".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex WoordenEn = new System.Text.RegularExpressions.Regex(
            @"\bsinterklaas\s?(?:journaal|news|journal|podcast)\b|\b(?:arrival|parade)\s+of\s+(?:sinterklaas|saint nicholas|st nicholas)\b|\bsinterklaas(?:'s)?\s+arrival\b");

        /// <summary>De officiële planning van deze week, óf nu. null als de site niet te lezen was.</summary>
        static Officieel HaalOfficieel()
        {
            // Bij elk verzoek opnieuw opvragen kost elke keer tijd. De planning verandert niet elk uur.
            if ((DateTime.Now - officieelGehaald).TotalHours < 6) return officieel;
            // The stamp is set before the request, so a failing site is not asked again until six
            // hours later.
            officieelGehaald = DateTime.Now;

            try
            {
                // Stays empty when no entry has path "info"; LeesOfficieel then finds no start
                // date and returns null, and the earlier planning is kept. If several entries
                // match, the last one wins.
                string html = "";
                // Walks the "data" array of the JSON reply and looks at each entry's "attributes"
                // object.
                foreach (object item in Gids.Rij(Gids.Json(Gids.Haal(SiteApi)), "data"))
                {
                    object attr = Gids.Veld(item, "attributes");
                    if (Gids.Tekst(attr, "path") == "info") html = Gids.Tekst(attr, "body");
                }
                // Tags become spaces, runs of whitespace collapse to one space and entities are
                // decoded, so the patterns in LeesOfficieel see plain running text such as "Vanaf
                // maandag 9 november ...".
                html = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<[^>]+>", " "), @"\s+", " "));

                // The current year is only a hint; LeesOfficieel may settle on the year before or
                // after it.
                Officieel o = LeesOfficieel(html, DateTime.Today.Year);
                // Only a successful parse replaces the cached planning. A null result or an
                // exception leaves the previous one in place.
                if (o != null) officieel = o;
            }
            catch (Exception ex) { Gids.laatsteFout = "Sinterklaasjournaal.nl: " + ex.Message; }
            // Returns the cached planning, which may be from an earlier fetch or still null.
            return officieel;
        }

        /// <summary>Leest de datums uit de tekst van sinterklaasjournaal.nl.</summary>
        static Officieel LeesOfficieel(string tekst, int ditJaar)
        {
            // Start pattern: "Vanaf", an optional weekday ending in "dag", then day and month.
            // Within 80 characters an optional "om 18:00" or "om 18.00" fills groups 3 and 4.
            Match begin = Regex.Match(tekst,
                @"[Vv]anaf\s+(?:\w+dag\s+)?(\d{1,2})\s+(oktober|november)\b(?:.{0,80}?\bom\s+(\d{1,2})[:.](\d{2}))?",
                RegexOptions.Singleline);
            // Arrival pattern: "zaterdag D month", then "intocht" within 80 characters. An
            // optional "in" followed by a capitalised run of up to 60 characters before a period
            // gives the place in group 3.
            Match intocht = Regex.Match(tekst,
                @"zaterdag\s+(\d{1,2})\s+(oktober|november)\b.{0,80}?\bintocht\b(?:.{0,40}?\bin\s+([A-Z][^.]{1,60}))?",
                RegexOptions.Singleline);

            // Soms staat het woord intocht vóór de datum.
            if (!intocht.Success)
                intocht = Regex.Match(tekst, @"intocht.{0,60}?zaterdag\s+(\d{1,2})\s+(oktober|november)\b(?:.{0,40}?\bin\s+([A-Z][^.]{1,60}))?", RegexOptions.Singleline);

            // Without a start date nothing is returned, even when an arrival date was found.
            if (!begin.Success) return null;

            // De zin vertelt alleen de dag en de maand, niet het jaar. Kijk daarom welk jaar erbij
            // past: het lopende, het volgende en het vorige. Het Sinterklaasjournaal start maandag.
            foreach (int j in new int[] { ditJaar, ditJaar + 1, ditJaar - 1 })
            {
                // The start month is always oktober or november, so the month number is 10 or 11.
                // A day that does not exist in that month makes the constructor throw, which
                // HaalOfficieel catches.
                DateTime b = new DateTime(j, Array.IndexOf(Maanden, begin.Groups[2].Value) + 1, int.Parse(begin.Groups[1].Value));
                // A year is accepted only if the start falls on a Monday. The one exception is
                // when no arrival was matched and the year is the current one. Trace with the Test
                // sentence and ditJaar 2026: 9 November 2026 is a Monday, so 2026 is tried first.
                if (b.DayOfWeek != DayOfWeek.Monday && (intocht.Success || j != ditJaar)) continue;

                Officieel o = new Officieel();
                o.Jaar = j;
                o.Begin = b;
                // MinValue marks a planning without an arrival date; Intocht then falls back to
                // the table or the computed Saturday.
                o.Intocht = intocht.Success ? new DateTime(j, Array.IndexOf(Maanden, intocht.Groups[2].Value) + 1, int.Parse(intocht.Groups[1].Value)) : DateTime.MinValue;
                // The arrival must be a Saturday in the same year, otherwise the next candidate
                // year is tried. In the trace, 14 November 2026 is a Saturday.
                if (o.Intocht != DateTime.MinValue && o.Intocht.DayOfWeek != DayOfWeek.Saturday) continue;
                // The hour is padded and the separator normalised, so "om 9.30" becomes "09:30".
                // In the trace the result is "18:00".
                if (begin.Groups[3].Success) o.Tijd = int.Parse(begin.Groups[3].Value).ToString("00") + ":" + begin.Groups[4].Value;
                // In the trace the place is "Grave, gemeente Land van Cuijk"; the capture stops at
                // the period, and any trailing commas or spaces are trimmed.
                if (intocht.Success && intocht.Groups[3].Success) o.Plaats = intocht.Groups[3].Value.Trim().TrimEnd(',', ' ');
                // The first candidate year that passes wins, in the order current, next, previous.
                return o;
            }
            // No candidate year fits the weekday rules.
            return null;
        }

        /// <summary>De officiële intochtdatum, áls die voor dit jaar gelezen is.</summary>
        static Officieel OfficieelVoor(int jaar)
        {
            // Reads the shared field only once, so a replacement by a background HaalOfficieel
            // cannot slip in between the null check and the year check.
            Officieel o = officieel;
            // A planning read for another year counts as absent here.
            return o != null && o.Jaar == jaar ? o : null;
        }

        /// <summary>
        /// Arrival date, in this order: official planning, then Bekend, then the computed Saturday.
        /// </summary>
        public static DateTime Intocht(int jaar)
        {
            // Fetches nothing itself; it uses whatever HaalOfficieel last stored.
            Officieel o = OfficieelVoor(jaar);
            if (o != null && o.Intocht != DateTime.MinValue) return o.Intocht;

            for (int i = 0; i < Bekend.GetLength(0); i++)
                if (Bekend[i, 0] == jaar) return new DateTime(jaar, 11, Bekend[i, 2]);
            // The first Saturday on or after 12 November, so always 12 to 18 November. For 2027,
            // 12 November is a Friday, so the arrival becomes Saturday 13 November 2027.
            DateTime d = new DateTime(jaar, 11, 12);
            while (d.DayOfWeek != DayOfWeek.Saturday) d = d.AddDays(1);
            return d;
        }

        /// <summary>
        /// Start date, with the same order of sources as Intocht.
        /// </summary>
        public static DateTime Begin(int jaar)
        {
            // De officiële planning voorrang geven: die verandert mee als er doorheen geschoven wordt.
            Officieel o = OfficieelVoor(jaar);
            // The official start is used even when that planning had no arrival date.
            if (o != null) return o.Begin;

            for (int i = 0; i < Bekend.GetLength(0); i++)
                if (Bekend[i, 0] == jaar) return new DateTime(jaar, 11, Bekend[i, 1]);
            // Five days before a Saturday is a Monday. For 2027 this gives 13 − 5 = Monday 8
            // November.
            return Intocht(jaar).AddDays(-5); // het journaal begint meestal vijf dagen vóór de intocht
        }

        /// <summary>
        /// True when the year's dates come from the site or the table rather than the computed
        /// rule. Callers use it to choose between firm and "probably" wording.
        /// </summary>
        static bool IsBekend(int jaar)
        {
            if (OfficieelVoor(jaar) != null) return true;
            for (int i = 0; i < Bekend.GetLength(0); i++)
                if (Bekend[i, 0] == jaar) return true;
            return false;
        }

        /// <summary>De laatste aflevering van elk jaar is op de avond van pakjesavond.</summary>
        public static DateTime Pakjesavond(int jaar) { return new DateTime(jaar, 12, 5); }

        /// <summary>
        /// Inclusive range from the start date up to 5 December, compared by date only. For 2026
        /// that is 9 November to 5 December. It depends on Begin, so a newer official planning can
        /// move it.
        /// </summary>
        public static bool InSeizoen(DateTime d)
        {
            return d.Date >= Begin(d.Year) && d.Date <= Pakjesavond(d.Year);
        }

        /// <summary>
        /// Dutch gives, for example, "zaterdag 14 november 2026". The English form uses Engels.EN,
        /// for example "Saturday, November 14, 2026". The flag adds or leaves out the year.
        /// </summary>
        static string Datum(DateTime d, bool jaar)
        {
            return !Engels.Aan
                ? d.ToString(jaar ? "dddd d MMMM yyyy" : "dddd d MMMM", NL)
                : d.ToString(jaar ? "dddd, MMMM d, yyyy" : "dddd, MMMM d", Engels.EN);
        }

        public static bool Herken(Vraag v)
        {
            // v.T is matched with the Dutch patterns and v.Engels with the English ones throughout
            // the handler.
            string t = v.T, en = v.Engels;
            // Any one of three signals is enough: a Dutch match, an English match, or both
            // "sinterklaas" and "podcast" anywhere in the Dutch text.
            if (!Woorden.IsMatch(t) && !WoordenEn.IsMatch(en)
                && !(t.Contains("sinterklaas") && t.Contains("podcast"))) return false;

            // De herinneringen en het bijhouden worden elders behandeld, net als "schrijf een sprookje".
            if (Herinneringen.IsHerinnering(v)) return false;
            // Requests of the form "zeg me als/wanneer ..." and "meld het als ..." are left to
            // other handlers.
            if (Regex.IsMatch(t, @"^(?:zeg|meld)\s+(?:het\s+)?(?:me\s+|mij\s+)?(?:als|wanneer)\b")) return false;
            // Creative-writing commands such as "schrijf", "verzin" or "dicht" are declined,
            // unless they ask for a "samenvatting", which this handler does answer.
            if (Regex.IsMatch(t, @"^(?:kun\s+je\s+|wil\s+je\s+)?(?:schrijf|verzin|bedenk|maak|dicht)\b") && !Regex.IsMatch(t, @"\bsamenvatting\b")) return false;
            // The English text is checked separately for "write", "compose" or "make up" at the
            // start.
            if (Regex.IsMatch(en, @"^(?:can you\s+)?(?:write|compose|make up)\b")) return false;
            return true;
        }

        static Antwoord Doe(Vraag v)
        {
            string t = v.T, en = v.Engels;
            // Computed once and used by both the watch branch and the date branch. In English, any
            // word starting with "arriv" counts, so "arrival" and "arrives" both do.
            bool intocht = Regex.IsMatch(t, @"\bintocht\b") || Regex.IsMatch(en, @"\barriv|\bparade\b");

            // Na het journaal een melding geven.
            if (Regex.IsMatch(t, @"\b(?:herinnering|herinneren|melding|meldingen|samenvatting|samenvattingen)\b") && (v.Aan || v.Uit) && !Regex.IsMatch(t, @"\b(?:wat|wanneer)\b"))
            {
                // When the question sets both the on and off flags, off wins.
                bool aan = v.Aan && !v.Uit;
                // "melding" counts as both a reminder and a summary request, so "meldingen uit"
                // switches both settings.
                bool wilHerinnering = Regex.IsMatch(t, @"\bherinner|\bmelding");
                bool wilSamenvatting = Regex.IsMatch(t, @"\bsamenvatting|\bmelding");
                // The settings written here are the ones Controleer reads, with "aan" as their
                // default.
                if (wilHerinnering) Hulpjes.ZetInstelling("sinterklaasherinnering", aan ? "aan" : "uit");
                if (wilSamenvatting) Hulpjes.ZetInstelling("sinterklaassamenvatting", aan ? "aan" : "uit");
                // Picks the phrase for whichever settings were changed; with neither a reminder
                // word nor "melding", only the summary phrase can apply.
                string wat = wilHerinnering && wilSamenvatting ? Engels.T("de herinnering en de samenvatting", "the reminder and the summary")
                    : wilHerinnering ? Engels.T("de herinnering om vijf voor zes", "the reminder at five to six")
                    : Engels.T("de samenvatting na het journaal", "the summary after the show");
                return Antwoord.Info(Engels.T("Klaar. In de Sinterklaastijd krijg je " + wat + (aan ? " elke dag." : " niet meer."),
                    "Done. During the Sinterklaas season you'll " + (aan ? "get " + wat + " every day." : "no longer get " + wat + ".")));
            }

            // De podcast
            if (Regex.IsMatch(t, @"\bpodcast\b") || Regex.IsMatch(en, @"\bpodcast\b"))
            {
                // The number from the question, read outside the lambda. SpeelPodcast treats a
                // value above 0 as an episode number such as "#3".
                int nr = v.Getal;
                return Antwoord.Nu(() =>
                {
                    // The feed is fetched inside SpeelPodcast; the immediate reply only says the
                    // search has started.
                    Hulpjes.InAchtergrond(() => SpeelPodcast(nr));
                    return Engels.T("Ik zoek de Sinterklaasjournaal-podcast op.", "I'm looking up the Sinterklaasjournaal podcast.");
                });
            }

            // Het journaal zelf bekijken of beluisteren
            if (Regex.IsMatch(t, @"\b(?:kijk|kijken|bekijk|bekijken|terugkijken|speel|afspelen|luister|luisteren|open|openen|zet|start)\b")
                && !Regex.IsMatch(t, @"\b(?:wanneer|hoe laat|wat gebeurde|samenvatting)\b")
                || Regex.IsMatch(en, @"^(?:watch|play|listen|open|put on)\b"))
            {
                // Met audiodescriptie: de afleveringen staan ook met audiodescriptie op de site.
                if (Regex.IsMatch(t, @"\baudio\s?descriptie\b|\bmet\s+ad\b|\bbeschrijving\b|\buitleg\b") || Regex.IsMatch(en, @"\baudio description\b"))
                {
                    // Audio-description requests are checked first, so "kijk de intocht met
                    // audiodescriptie" opens the website rather than the live channel.
                    return Antwoord.Nu(() => BrowserFuncties.OpenInFirefox(Site, Engels.T("de website van het Sinterklaasjournaal", "the Sinterklaasjournaal website"))
                        + Engels.T(" Daar staan de afleveringen ook met audiodescriptie.", " The episodes are there with audio description too."));
                }
                // De intocht: dat is een extra uitzending, meestal op NPO 3, bij Zapp.
                if (intocht) return Antwoord.Nu(() => BrowserFuncties.OpenInFirefox("https://npo.nl/start/live?channel=NPO3", Engels.T("NPO 3 live", "NPO 3 live")) + " " + IntochtTijdZin());
                // Kijk decides between live, latest episode and the series page; this line only
                // returns the opening message.
                return Antwoord.Nu(() => { Hulpjes.InAchtergrond(Kijk); return Engels.T("Ik zoek het Sinterklaasjournaal op.", "I'm looking up the Sinterklaasjournaal."); });
            }

            // Wat er gebeurde
            if (Regex.IsMatch(t, @"\b(?:wat\s+gebeurde|wat\s+is\s+er\s+gebeurd|wat\s+er\s+gebeurde|wat\s+gebeurt|samenvatting|samenvatten|vat\b.*\bsamen|waar\s+ging|wat\s+was\s+er|nieuws|wat\s+zagen|vertel\s+(?:me\s+)?(?:over|wat)|hoe\s+gaat\s+het\s+met|wat\s+is\s+er\s+aan\s+de\s+hand)\b")
                || Regex.IsMatch(en, @"\b(?:what happened|summary|summari[sz]e|what was|news about|tell me about|latest)\b"))
            {
                // Today unless told otherwise: "eergisteren" is two days back, and "gisteren" or
                // "yesterday" is one day back.
                DateTime dag = DateTime.Today;
                if (Regex.IsMatch(t, @"\beergisteren\b")) dag = dag.AddDays(-2);
                else if (Regex.IsMatch(t, @"\bgisteren\b") || en.Contains("yesterday")) dag = dag.AddDays(-1);
                else if (DateTime.Now.Hour < 18) dag = dag.AddDays(-1); // vóór 18:00 is er van vandaag nog niets
                // Copied to a local that is never reassigned, so the lambda gets a fixed day.
                DateTime gekozen = dag;
                // Passes automatisch false, so Samenvatting returns a spoken message even when no
                // headlines are found.
                return Antwoord.Nu(() => { Hulpjes.InAchtergrond(() => Samenvatting(gekozen, false)); return Engels.T("Ik zoek op wat er gebeurde in het Sinterklaasjournaal. Dat duurt even.", "I'm looking up what happened in the Sinterklaasjournaal. This takes a moment."); });
            }

            // Wanneer of wat het is
            int jaar = WelkJaar(v);
            // Any other year than the current one, including one WelkJaar moved forward after 5
            // December.
            bool gekozenJaar = jaar != DateTime.Today.Year;
            // For the current year the answer needs the website and the TV guide, so that work
            // goes through InAchtergrond. Other years are answered from the table or the rule
            // without network calls.
            return Antwoord.Nu(() =>
            {
                // Dit jaar: dan wordt de site en de tv-gids opgevraagd, en dat duurt even.
                if (!gekozenJaar) { Hulpjes.InAchtergrond(() => intocht ? IntochtTekst(jaar) : DatumTekst(jaar)); return Engels.T("Ik kijk in de tv-gids.", "I'm checking the TV guide."); }
                // Arrival questions get IntochtTekst, all others get DatumTekst.
                if (!intocht) return DatumTekst(jaar);
                return IntochtTekst(jaar);
            });
        }

        /// <summary>Welk jaar bedoelt de vraag? Dit jaar, volgend jaar, of een jaar genoemd.</summary>
        public static int WelkJaar(Vraag v)
        {
            // Padded with spaces so the space-delimited patterns below also match at the very
            // start or end of the text.
            string t = " " + v.T + " ", en = " " + v.Engels + " ";
            int huidig = DateTime.Today.Year;

            // A written year wins over every other wording. Dutch and English are searched
            // together, so "2030" in either text is enough.
            Match jaar = Regex.Match(t + en, @"\b(19\d\d|2\d\d\d)\b");
            if (jaar.Success) return int.Parse(jaar.Groups[1].Value);
            // Accepts "volgend jaar" and "volgende jaar", and the English "next year".
            if (Regex.IsMatch(t, @" volgend(?:e)? jaar ") || en.Contains(" next year ")) return huidig + 1;
            if (Regex.IsMatch(t, @" vorig(?:e)? jaar ") || en.Contains(" last year ")) return huidig - 1;

            // "wanneer begint het Sinterklaasjournaal over twee jaar"
            jaar = Regex.Match(t, @" over (\d+|\w+) jaar ");
            // The English form is tried only when the Dutch "over N jaar" is absent.
            if (!jaar.Success) jaar = Regex.Match(en, @" in (\d+|\w+) years? ");
            if (jaar.Success)
            {
                int aantal;
                string woord = jaar.Groups[1].Value;
                // Digits are added directly: "over 3 jaar" gives the current year + 3.
                if (int.TryParse(woord, out aantal)) return huidig + aantal;
                // A number word is resolved by its index in Telwoorden or Numbers, so "twee" or
                // "two" gives 2.
                int w = Array.IndexOf(Telwoorden, woord); if (w < 0) w = Array.IndexOf(Numbers, woord);
                // "één" and the English "a", as in "in a year", also count as 1.
                if (w < 0) { if (woord == "één" || woord == "a") w = 1; }
                // A count of zero or an unknown word falls through to the final rule: after 5
                // December the next year is meant, unless the text says "dit jaar" or "this year".
                if (w > 0) return huidig + w;
            }

            // Is het Sinterklaasjournaal van dit jaar al voorbij? Dan bedoelen ze in de vraag het volgende.
            return DateTime.Today > Pakjesavond(huidig) && !Regex.IsMatch(t, @" dit jaar ") && !en.Contains(" this year ") ? huidig + 1 : huidig;
        }

        /// <summary>
        /// Each word's index is its value, so "een" at index 1 lets "over een jaar" mean one year.
        /// </summary>
        static readonly string[] Telwoorden = { "nul", "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien", "elf", "twaalf" };
        static readonly string[] Numbers = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve" };
        /// <summary>
        /// Shared generator for picking a random podcast episode.
        /// </summary>
        static readonly Random toeval = new Random();

        public static string DatumTekst(int jaar)
        {
            // These are computed from the cached planning; they are recomputed further down once
            // HaalOfficieel has run.
            DateTime nu = DateTime.Today, begin = Begin(jaar), intocht = Intocht(jaar), pakjes = Pakjesavond(jaar);
            // Closing sentence reused by every branch except the past-year one.
            string einde = Engels.T(" De laatste aflevering is op pakjesavond, " + Datum(pakjes, false) + ".",
                " The last episode is on Sinterklaas evening, " + Datum(pakjes, false) + ".");

            // A past year, or this year after 5 December. Known years get firm wording, others
            // "probably". For the current year the text continues with the next year's answer;
            // that call falls into the future-year branch, so it does not recurse further.
            if (jaar < nu.Year || (jaar == nu.Year && nu > pakjes))
                return (jaar == nu.Year ? Engels.T("Het Sinterklaasjournaal is voor dit jaar voorbij. ", "The Sinterklaasjournaal is over for this year. ") : "")
                    + (IsBekend(jaar) ? Engels.T("In " + jaar + " begon het op " + Datum(begin, false) + ", en de intocht was op " + Datum(intocht, false) + ".",
                       "In " + jaar + " it started on " + Datum(begin, false) + ", and the arrival of Sinterklaas was on " + Datum(intocht, false) + ".")
                    : Engels.T("In " + jaar + " begon het waarschijnlijk rond " + Datum(begin, false) + ". Precies weet ik het niet.",
                       "In " + jaar + " it probably started around " + Datum(begin, false) + ". I don't know exactly."))
                    + (jaar == nu.Year ? " " + DatumTekst(jaar + 1) : "");

            // Future years are answered from the table or the rule only, with no site or guide
            // lookup.
            if (jaar > nu.Year)
                return (IsBekend(jaar)
                    ? Engels.T("Het Sinterklaasjournaal begint in " + jaar + " op " + Datum(begin, false) + ". De intocht is op " + Datum(intocht, false) + ".",
                       "In " + jaar + " the Sinterklaasjournaal starts on " + Datum(begin, false) + ". Sinterklaas arrives on " + Datum(intocht, false) + ".")
                    : Engels.T("Dat is nog niet bekend. Waarschijnlijk begint het Sinterklaasjournaal in " + jaar + " op " + Datum(begin, false) + ". Het begint meestal vijf dagen voor de intocht, en die is dan waarschijnlijk op " + Datum(intocht, false) + ". Het is elke dag om ongeveer 18:00 uur te zien op NPO 3.",
                       "That isn't known yet. In " + jaar + " the Sinterklaasjournaal will probably start on " + Datum(begin, false) + ". It usually starts five days before Sinterklaas arrives, which will probably be on " + Datum(intocht, false) + ". It's on NPO 3 every day at about 6 PM."))
                    + einde;

            // Is er al een officiële planning voor dit jaar, die de plannen overschrijft?
            Officieel o = HaalOfficieel();
            // A planning read for another year is ignored for the wording here.
            if (o != null && o.Jaar != jaar) o = null;
            // Recomputed because HaalOfficieel may just have loaded a newer planning.
            begin = Begin(jaar); intocht = Intocht(jaar);

            List<Uitzending> rooster;
            // If the guide lookup fails, the answer falls back to the planning and rule wording
            // without broadcast times.
            try { rooster = Journaals(); } catch { rooster = null; }
            // The first entry, in the order the guide returned them, that has not yet ended.
            Uitzending volgende = rooster == null ? null : rooster.Find(u => u.Eind > DateTime.Now);
            // A broadcast that is on right now. Its start is compared with DateTime.Now, not with
            // the date-only value nu.
            Uitzending lopende = rooster == null ? null : rooster.Find(u => u.Begin <= DateTime.Now && u.Eind > DateTime.Now);
            StringBuilder sb = new StringBuilder();

            // Before the start, the source chosen for the sentence is, in order: the official
            // planning with its time, a guide entry no later than the day after the expected
            // start, the table, and finally an estimate.
            if (nu < begin)
            {
                // Tijd is empty when the site gave no time, and then the time part is left out.
                if (o != null)
                    sb.Append(Engels.T("Het Sinterklaasjournaal begint op " + Datum(begin, true) + (o.Tijd.Length > 0 ? " om " + o.Tijd + " uur" : "") + " op NPO 3 (NPO Zapp). Dat staat op de website van het Sinterklaasjournaal.",
                        "The Sinterklaasjournaal starts on " + Datum(begin, true) + (o.Tijd.Length > 0 ? " at " + o.Tijd : "") + " on NPO 3 (NPO Zapp). That's on the Sinterklaasjournaal website."));
                else if (volgende != null && volgende.Begin.Date <= begin.AddDays(1))
                    sb.Append(Engels.T("Het Sinterklaasjournaal begint op " + Datum(volgende.Begin, true) + " om " + Gids.TijdTekst(volgende.Begin) + " uur op " + volgende.Zender + ". Dat staat in de tv-gids.",
                        "The Sinterklaasjournaal starts on " + Datum(volgende.Begin, true) + " at " + Gids.TijdTekst(volgende.Begin) + " on " + volgende.Zender + ". That's what the TV guide says."));
                else if (IsBekend(jaar))
                    sb.Append(Engels.T("Het Sinterklaasjournaal begint op " + Datum(begin, true) + " om 18:00 uur op NPO 3.",
                        "The Sinterklaasjournaal starts on " + Datum(begin, true) + " at 6 PM on NPO 3."));
                else
                    sb.Append(Engels.T("Het staat nog niet in de tv-gids. Waarschijnlijk begint het Sinterklaasjournaal op " + Datum(begin, true) + ", om ongeveer 18:00 uur op NPO 3.",
                        "It isn't in the TV guide yet. The Sinterklaasjournaal will probably start on " + Datum(begin, true) + ", at about 6 PM on NPO 3."));

                // Both values are midnight dates, so this is a whole number of days, at least 1
                // here. A start tomorrow gives 1 and the "tomorrow" wording.
                int dagen = (begin - nu).Days;
                sb.Append(Engels.T(dagen == 1 ? " Dat is morgen al!" : " Dat is over " + dagen + " dagen.", dagen == 1 ? " That's tomorrow!" : " That's in " + dagen + " days."));
                // Plaats adds " in <place>" only when the official planning gave one.
                sb.Append(Engels.T(" Daarna is het elke dag te zien. De intocht is op " + Datum(intocht, false) + Plaats(jaar) + ".",
                    " After that it's on every day. Sinterklaas arrives on " + Datum(intocht, false) + Plaats(jaar) + "."));
                sb.Append(einde);
            }
            else
            {
                // From the start date through 5 December.
                sb.Append(Engels.T("Het Sinterklaasjournaal is begonnen op " + Datum(begin, false) + ". Het is elke dag te zien op NPO 3.",
                    "The Sinterklaasjournaal started on " + Datum(begin, false) + ". It's on NPO 3 every day."));
                // A running broadcast takes priority over the next one; without either, only the
                // usual 18:00 is mentioned.
                if (lopende != null) sb.Append(Engels.T(" Het is nu op " + lopende.Zender + ", tot " + Gids.TijdTekst(lopende.Eind) + ". Zeg: kijk het Sinterklaasjournaal.",
                    " It's on " + lopende.Zender + " right now, until " + Gids.TijdTekst(lopende.Eind) + ". Say: watch the Sinterklaasjournaal."));
                else if (volgende != null) sb.Append(Engels.T(" De volgende keer is " + Gids.WanneerTekstVoor(volgende.Begin) + " op " + volgende.Zender + ".",
                    " Next time: " + Gids.WanneerTekstVoor(volgende.Begin) + " on " + volgende.Zender + "."));
                else sb.Append(Engels.T(" Meestal om 18:00 uur.", " Usually at 6 PM."));
                // The arrival is mentioned only until its day has passed.
                if (nu < intocht)
                    sb.Append(Engels.T(" De intocht is op " + Datum(intocht, false) + Plaats(jaar) + ".", " Sinterklaas arrives on " + Datum(intocht, false) + Plaats(jaar) + "."));
                sb.Append(einde);
            }
            // The audio-description tip closes every current-year answer.
            sb.Append(AdTip());
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string unless this year's official planning has a place, so it can be
        /// appended directly to a date.
        /// </summary>
        static string Plaats(int jaar) { Officieel o = OfficieelVoor(jaar); return o != null && o.Plaats.Length > 0 ? Engels.T(" in ", " in ") + o.Plaats : ""; }

        /// <summary>
        /// Appended to current-year date answers and to every result of Kijk.
        /// </summary>
        static string AdTip()
        {
            return Engels.T(" Met audiodescriptie (uitleg van wat je ziet): de afleveringen staan met audiodescriptie op de website van het Sinterklaasjournaal. Zeg: kijk het Sinterklaasjournaal met audiodescriptie. Tijdens de uitzending zelf kan het met de app Earcatch.",
                " With audio description: the episodes are on the Sinterklaasjournaal website with audio description. Say: watch the Sinterklaasjournaal with audio description. During the live show, use the Earcatch app.");
        }

        /// <summary>De uitzendingen van het Sinterklaasjournaal in de tv-gids.</summary>
        static List<Uitzending> Journaals()
        {
            // Every guide entry with exactly the show's title.
            List<Uitzending> alles = Gids.ZoekPrecies(Titel, 15);
            // Prefers NPO 3 channels from 17:00 onwards. If none match, all entries are returned
            // rather than none.
            List<Uitzending> zapp = alles.FindAll(u => u.Zender.StartsWith("NPO 3") && u.Begin.Hour >= 17);
            return zapp.Count > 0 ? zapp : alles;
        }

        public static string IntochtTekst(int jaar)
        {
            // Only the current year needs the website, so other years cause no fetch.
            if (jaar == DateTime.Today.Year) HaalOfficieel();
            DateTime intocht = Intocht(jaar);
            DateTime nu = DateTime.Today;
            // This year, up to and including the arrival day.
            if (jaar == nu.Year && nu <= intocht)
            {
                // Looks the broadcast up in the TV guide; it is empty when nothing is found or the
                // lookup fails.
                string tweede = IntochtTijdZin();
                // Firm wording only when the date comes from the site or the table.
                if (IsBekend(jaar))
                    return Engels.T("De intocht van Sinterklaas is op " + Datum(intocht, true) + Plaats(jaar) + ".", "Sinterklaas arrives on " + Datum(intocht, true) + Plaats(jaar) + ".")
                        + (tweede.Length > 0 ? " " + tweede : "")
                        + Engels.T(" Het Sinterklaasjournaal begint vijf dagen eerder, op " + Datum(Begin(jaar), false) + ".",
                            " The Sinterklaasjournaal starts five days earlier, on " + Datum(Begin(jaar), false) + ".");
                // Computed date: "probably", plus any broadcast found in the guide.
                return Engels.T("De intocht van Sinterklaas is waarschijnlijk op " + Datum(intocht, true) + ".", "Sinterklaas will probably arrive on " + Datum(intocht, true) + ".")
                    + (tweede.Length > 0 ? " " + tweede : "");
            }
            // A past arrival. For the current year the next year's answer follows; that call lands
            // in one of the branches below and does not recurse again.
            if (jaar < nu.Year || (jaar == nu.Year && nu > intocht))
                return Engels.T((IsBekend(jaar) ? "De intocht van Sinterklaas was in " + jaar + " op " : "De intocht was in " + jaar + " waarschijnlijk op ") + Datum(intocht, false) + ".",
                           (IsBekend(jaar) ? "In " + jaar + " Sinterklaas arrived on " : "In " + jaar + " Sinterklaas probably arrived on ") + Datum(intocht, false) + ".")
                    + (jaar == nu.Year ? " " + IntochtTekst(jaar + 1) : "");

            // Future years, without network calls.
            if (IsBekend(jaar))
                return Engels.T("De intocht van Sinterklaas is in " + jaar + " op " + Datum(intocht, false) + ".",
                    "In " + jaar + " Sinterklaas arrives on " + Datum(intocht, false) + ".");
            // The computed fallback, with the start date derived from it.
            return Engels.T("Dat is nog niet bekend. Waarschijnlijk is de intocht van Sinterklaas in " + jaar + " op " + Datum(intocht, false) + ". Dat is meestal de zaterdag halverwege november. Het Sinterklaasjournaal begint dan op " + Datum(Begin(jaar), false) + ".",
                "That isn't known yet. In " + jaar + " Sinterklaas will probably arrive on " + Datum(intocht, false) + ", usually the Saturday in mid-November. The Sinterklaasjournaal would then start on " + Datum(Begin(jaar), false) + ".");
        }

        /// <summary>Wanneer de intocht op tv is: NPO 3 en een uitzending met audiodescriptie.</summary>
        static string IntochtTijdZin()
        {
            try
            {
                bool meer; // wordt hier niet gebruikt
                // Searches the TV guide for "intocht sinterklaas". The count argument and the
                // discarded out value are passed through unchanged.
                List<Uitzending> intochten = Gids.Zoek("intocht sinterklaas", 15, false, out meer);
                // The regular broadcast is preferred on exactly NPO 3 and without audiodescriptie
                // in the title.
                Uitzending nederlands = intochten.Find(x => x.Zender == "NPO 3" && !x.Titel.ToLowerInvariant().Contains("audiodescriptie"));
                // Falls back to any channel whose name starts with NPO.
                if (nederlands == null) nederlands = intochten.Find(x => x.Zender.StartsWith("NPO") && !x.Titel.ToLowerInvariant().Contains("audiodescriptie"));
                // The audio-description broadcast is searched separately, on any channel.
                Uitzending met = intochten.Find(x => x.Titel.ToLowerInvariant().Contains("audiodescriptie"));
                // With neither broadcast found, callers receive an empty string and add nothing.
                if (nederlands == null && met == null) return "";
                // When only the audio-description broadcast exists, t starts with a space; the
                // Trim at the end removes it.
                string t = nederlands == null ? "" : Engels.T("Op tv: " + Gids.WanneerTekstVoor(nederlands.Begin) + " op " + nederlands.Zender + ".",
                    "On TV: " + Gids.WanneerTekstVoor(nederlands.Begin) + " on " + nederlands.Zender + ".");
                if (met != null) t += Engels.T(" Met audiodescriptie, dus met uitleg van wat je ziet: " + Gids.WanneerTekstVoor(met.Begin) + " op " + met.Zender + ".",
                    " With audio description: " + Gids.WanneerTekstVoor(met.Begin) + " on " + met.Zender + ".");
                return t.Trim();
            }
            catch { return ""; }
        }

        // ---------------------------------------------------------------- Wat gebeurde er

        /// <summary>Nieuwsberichten van vandaag over het Sinterklaasjournaal, van Google Nieuws.</summary>
        public static string Samenvatting(DateTime dag, bool automatisch)
        {
            // With automatisch true, failures and empty results return null, so Controleer's
            // thread announces nothing.
            List<Kop> koppen;
            try { koppen = Koppen(dag); }
            catch { return automatisch ? null : Engels.T("Het lukte niet om het nieuws over het Sinterklaasjournaal op te halen. Is er internet?",
                "I couldn't get the news about the Sinterklaasjournaal. Is there internet?"); }

            // Words for the day: "van vandaag", "van gisteren", or the weekday and date for older
            // days.
            string wanneer = dag == DateTime.Today ? Engels.T("van vandaag", "from today")
                : dag == DateTime.Today.AddDays(-1) ? Engels.T("van gisteren", "from yesterday")
                : Engels.T("van " + Datum(dag, false), "from " + Datum(dag, false));

            // A day outside the season gets the season dates for the year that day belongs to,
            // even when automatisch is true.
            if (!InSeizoen(dag)) return Engels.T("Op " + Datum(dag, false) + " was er geen Sinterklaasjournaal. ", "There was no Sinterklaasjournaal on " + Datum(dag, false) + ". ") + DatumTekst(WelkJaarVoor(dag));
            // No matching headlines: null for automatic use, a hint to watch it otherwise.
            if (koppen.Count == 0)
                return automatisch ? null : Engels.T("Ik vond nog geen nieuws over het Sinterklaasjournaal " + wanneer + ". Wil je het zelf zien? Zeg: kijk het Sinterklaasjournaal.",
                    "I haven't found any news yet about the Sinterklaasjournaal " + wanneer + ". Want to watch it? Say: watch the Sinterklaasjournaal.");

            // Niet meer dan acht koppen.
            if (koppen.Count > 8) koppen = koppen.GetRange(0, 8);

            // Numbered lines of the form "1. Title (Source)", with CRLF line ends. The source part
            // is left out when it is empty.
            StringBuilder lijst = new StringBuilder();
            for (int i = 0; i < koppen.Count; i++)
                lijst.Append(i + 1).Append(". ").Append(koppen[i].Titel).Append(koppen[i].Bron.Length > 0 ? " (" + koppen[i].Bron + ")" : "").Append("\r\n");

            string verslag = null;
            // Asks Assistent only when Assistent.Klaar is true. The prompt and the numbered
            // headlines go in a single request, and the answer is trimmed.
            if (Assistent.Klaar)
                verslag = Assistent.VraagEenmalig(Engels.T("Hieronder staan nieuwskoppen over het Sinterklaasjournaal " + wanneer + ". Vertel in drie tot vijf korte zinnen wat er gebeurde, in eenvoudige taal, alsof je het aan een kind vertelt. Gebruik alleen wat in de koppen staat en verzin niets. Noem geen namen van nieuwssites. Begin meteen met de samenvatting.\r\n\r\n",
                    "Below are Dutch news headlines about the Sinterklaasjournaal (a Dutch children's news show about Sinterklaas) " + wanneer + ". Tell in three to five short sentences, in English, what happened, in simple words. Only use what's in the headlines and don't make anything up. Don't mention news sites. Start with the summary right away.\r\n\r\n") + lijst);

            StringBuilder sb = new StringBuilder();
            // With a generated summary, the headlines follow after it; without one, only the
            // headlines are given.
            if (verslag != null)
            {
                sb.Append(Engels.T("Het Sinterklaasjournaal " + wanneer + ". De assistent maakte deze samenvatting uit het nieuws:",
                    "The Sinterklaasjournaal " + wanneer + ". The assistant made this summary from the news:")).Append("\r\n");
                sb.Append(verslag.Trim()).Append("\r\n\r\n");
                sb.Append(Engels.T("De nieuwsberichten:", "The news items (in Dutch):")).Append("\r\n").Append(lijst);
            }
            else
            {
                sb.Append(Engels.T("Dit stond in het nieuws over het Sinterklaasjournaal " + wanneer + ":",
                    "This was in the news about the Sinterklaasjournaal " + wanneer + " (in Dutch):")).Append("\r\n").Append(lijst);
            }
            sb.Append(Engels.T("Zelf kijken? Zeg: kijk het Sinterklaasjournaal.", "Watch it yourself? Say: watch the Sinterklaasjournaal."));
            return sb.ToString();
        }

        /// <summary>"Wat gebeurde er van gisteren" over de overgang van het jaar: het jaar van die dag.</summary>
        static int WelkJaarVoor(DateTime dag)
        {
            // Days after 5 December belong to the next season, so 6 December 2025 gives 2026.
            int j = dag.Year;
            return dag > Pakjesavond(j) ? j + 1 : j;
        }

        /// <summary>
        /// Tijd stays DateTime.MinValue when pubDate is missing or cannot be parsed. Such headlines
        /// sort last and fall outside both date filters in Koppen.
        /// </summary>
        class Kop { public DateTime Tijd; public string Titel = ""; public string Bron = ""; }

        static List<Kop> Koppen(DateTime dag)
        {
            // Returns the deduplicated headlines for one broadcast day, newest first.
            List<Kop> lijst = new List<Kop>();
            // XmlResolver is null, so no external resources are loaded while parsing the feed.
            XmlDocument xml = new XmlDocument(); xml.XmlResolver = null;
            // The search window in days reaches back past the requested day: today gives 2,
            // yesterday 3, and five days ago 7.
            int dagen = Math.Max(2, (DateTime.Today - dag).Days + 2);
            // Both language texts are identical, so the Dutch edition of the feed is always
            // requested.
            xml.LoadXml(Gids.Haal("https://news.google.com/rss/search?q=sinterklaasjournaal+when:" + dagen + "d"
                + Engels.T("&hl=nl&gl=NL&ceid=NL:nl", "&hl=nl&gl=NL&ceid=NL:nl")));
            Dictionary<string, bool> gezien = new Dictionary<string, bool>();

            foreach (XmlNode n in xml.SelectNodes("//item"))
            {
                Kop k = new Kop();
                XmlNode t = n.SelectSingleNode("title");
                if (t == null) continue;
                // De bron staat achter het streepje aan het eind van de kop. Dat niet afzonderlijk
                // voorlezen, want dan hoort de luisteraar het dubbel.
                k.Titel = Regex.Replace(t.InnerText, @"\s+-\s+[^-]+$", "").Trim();
                // Keeps only the part of the source name before any " - ".
                t = n.SelectSingleNode("source"); if (t != null) k.Bron = Regex.Replace(t.InnerText.Trim(), @"\s+-\s+.*$", "");
                // A second removal for titles that still end in " - " plus the source name; the 3
                // is the length of " - ".
                if (k.Bron.Length > 0 && k.Titel.EndsWith(" - " + k.Bron)) k.Titel = k.Titel.Substring(0, k.Titel.Length - k.Bron.Length - 3).Trim();
                t = n.SelectSingleNode("pubDate");
                DateTime tijd;
                // A trailing zone abbreviation such as GMT or UTC is replaced by "+0000", so the
                // time is read as UTC and converted to local time by the parse.
                if (t != null && DateTime.TryParse(Regex.Replace(t.InnerText, @"\s+(?:GMT|UT|UTC|[A-Z]{3,4})$", " +0000"), Inv,
                        DateTimeStyles.None, out tijd)) k.Tijd = tijd;
                // Headlines that differ only in whatever Hulpjes.Normaliseer evens out count as
                // one; the first one seen is kept.
                string sleutel = Hulpjes.Normaliseer(k.Titel);
                if (k.Titel.Length == 0 || gezien.ContainsKey(sleutel)) continue;
                gezien[sleutel] = true;
                lijst.Add(k);
            }
            // Newest first.
            lijst.Sort((x, y) => y.Tijd.CompareTo(x.Tijd));
            // De koppen over de uitzending zelf, dus van ná de aanvang op die dag. Zo komen
            // berichten van eerdere dagen niet in de samenvatting van de aflevering.
            List<Kop> uitzending = lijst.FindAll(k => k.Tijd >= dag.AddHours(17) && k.Tijd < dag.AddHours(36));
            // From 17:00 on the day until noon the next day, since 36 hours after midnight is
            // 12:00. If nothing falls in that window, any headline dated that day is used instead.
            if (uitzending.Count == 0) uitzending = lijst.FindAll(k => k.Tijd.Date == dag);
            return uitzending;
        }

        // ---------------------------------------------------------------- herinneringen

        static volatile bool bezig;
        /// <summary>
        /// vandaagTijd holds today's broadcast start from the guide. vandaagGezocht makes that
        /// lookup run at most once per day. volgendePoging delays the next summary attempt after a
        /// failure.
        /// </summary>
        static DateTime vandaagTijd = DateTime.MinValue, vandaagGezocht = DateTime.MinValue, volgendePoging = DateTime.MinValue;

        /// <summary>
        /// Returns reminder text for the caller to show, or null. The summary is not returned; it
        /// is delivered from its own thread.
        /// </summary>
        public static string Controleer()
        {
            DateTime nu = DateTime.Now;

            // De officiële planning bijhouden in oktober en november.
            if (nu.Month >= 10 && nu.Month <= 11 && (DateTime.Now - officieelGehaald).TotalHours >= 6 && !bezig)
            {
                // Set before the thread starts; each thread clears it in finally, so at most one
                // of the three background jobs runs at a time.
                bezig = true;
                // In October and November the planning is refreshed in the background once the six
                // hours have passed.
                new Thread(() => { try { HaalOfficieel(); } catch { } finally { bezig = false; } }) { IsBackground = true }.Start();
            }

            // Buiten het seizoen: vóór de eerste aflevering en na pakjesavond niets, ook niet op een ander uur.
            if (!InSeizoen(nu) && !InSeizoen(nu.AddDays(-1))) return null;
            // Today's key, in the same yyyy-MM-dd form as the stored settings.
            string vandaag = nu.ToString("yyyy-MM-dd", Inv);

            // Eén keer per dag kijken: staat het journaal vandaag in de tv-gids?
            if (InSeizoen(nu) && vandaagGezocht.Date != nu.Date && nu.Hour >= 10 && !bezig)
            {
                // Stamped before the thread runs, so a failed lookup is not retried that day. The
                // reminder then falls back to 18:00.
                vandaagGezocht = nu; bezig = true;
                new Thread(() =>
                {
                    // The first guide broadcast dated today, if any, sets the reminder time.
                    try { Uitzending u = Journaals().Find(x => x.Begin.Date == DateTime.Today); if (u != null) vandaagTijd = u.Begin; }
                    catch { } finally { bezig = false; }
                }) { IsBackground = true }.Start();
            }

            // Without today's guide time, the reminder uses 18:00.
            DateTime tijd = vandaagTijd.Date == nu.Date ? vandaagTijd : nu.Date.AddHours(18);
            // The window is five minutes either side of the start, 17:55 to 18:05 for 18:00, and
            // it fires once per date through the stored key. The reminder is on unless it was
            // turned off.
            if (InSeizoen(nu) && Hulpjes.Instelling("sinterklaasherinnering", "aan") == "aan"
                && nu >= tijd.AddMinutes(-5) && nu < tijd.AddMinutes(5) && Hulpjes.Instelling("sinterklaasherinnerd", "") != vandaag)
            {
                // Stored before returning, so later calls in the same window stay silent.
                Hulpjes.ZetInstelling("sinterklaasherinnerd", vandaag);
                return Engels.T("Het Sinterklaasjournaal begint om " + Gids.TijdTekst(tijd) + " uur op NPO 3. Zeg: kijk het Sinterklaasjournaal, dan zet ik het aan in Firefox.",
                    "The Sinterklaasjournaal starts at " + Gids.TijdTekst(tijd) + " on NPO 3. Say: watch the Sinterklaasjournaal, and I'll open it in Firefox.");
            }

            // De samenvatting: vanaf een uur na de aanvang, of de volgende ochtend.
            if (Hulpjes.Instelling("sinterklaassamenvatting", "aan") != "aan") return null;
            // MinValue means no day is due.
            DateTime dag = DateTime.MinValue;
            // Today once an hour has passed since the start, so 19:00 for 18:00. Otherwise, before
            // noon, yesterday's episode is summarised if yesterday was in season.
            if (InSeizoen(nu) && nu >= tijd.AddMinutes(60)) dag = nu.Date;
            else if (nu.Hour < 12 && InSeizoen(nu.AddDays(-1))) dag = nu.Date.AddDays(-1);
            // No day is due, so there is no summary.
            if (dag == DateTime.MinValue) return null;
            string sleutel = dag.ToString("yyyy-MM-dd", Inv);
            // Skips a day already summarised, any background job still running, and the 30-minute
            // wait after a failure.
            if (Hulpjes.Instelling("sinterklaassamengevat", "") == sleutel || bezig || nu < volgendePoging) return null;
            // Marked as done before the thread runs; the finally block below clears the mark again
            // if nothing was announced.
            Hulpjes.ZetInstelling("sinterklaassamengevat", sleutel);
            bezig = true;
            new Thread(() =>
            {
                // Stays false when Samenvatting returns null or throws.
                bool gelukt = false;
                try
                {
                    string verslag = Samenvatting(dag, true);
                    // The summary is announced from this background thread.
                    if (verslag != null) { Hulpjes.MeldLetterlijkVanuitAchtergrond(verslag); gelukt = true; }
                }
                catch { }
                finally
                {
                    // Nog niets gemeld, dan de volgende keer opnieuw, want het nieuws is er pas na het journaal.
                    if (!gelukt) { Hulpjes.ZetInstelling("sinterklaassamengevat", ""); volgendePoging = DateTime.Now.AddMinutes(30); }
                    // Always cleared, even after an exception, so later calls can start new jobs.
                    bezig = false;
                }
            }) { IsBackground = true }.Start();
            // The summary arrives later through the announcement, never as this return value.
            return null;
        }

        public static string Test()
        {
            StringBuilder sb = new StringBuilder();
            // Diagnostic report. It runs the live site fetch and shows the last stored error when
            // nothing was read.
            Officieel off = HaalOfficieel();
            sb.Append("Website: ").Append(off == null ? "niets gevonden (" + Gids.laatsteFout + ")" : off.Jaar + ", begin " + off.Begin.ToString("yyyy-MM-dd") + " " + off.Tijd + ", intocht " + off.Intocht.ToString("yyyy-MM-dd") + " in " + off.Plaats).Append("\r\n");
            // Fixed sample for the parser. Traced through LeesOfficieel, it should print 2026,
            // 2026-11-09, 18:00, 2026-11-14 and "Grave, gemeente Land van Cuijk".
            Officieel t = LeesOfficieel("Vanaf 9 november is Het Sinterklaasjournaal elke dag om 18:00 te zien op NPO Zapp. Op zaterdag 14 november zal de intocht plaatsvinden in Grave, gemeente Land van Cuijk.", 2026);
            sb.Append("Lezen: ").Append(t == null ? "MISLUKT" : t.Jaar + " " + t.Begin.ToString("yyyy-MM-dd") + " " + t.Tijd + " " + t.Intocht.ToString("yyyy-MM-dd") + " " + t.Plaats).Append("\r\n");
            sb.Append(DatumTekst(DateTime.Today.Year)).Append("\r\n");
            sb.Append(DatumTekst(DateTime.Today.Year + 1)).Append("\r\n");
            sb.Append(DatumTekst(2035)).Append("\r\n");
            sb.Append(IntochtTekst(DateTime.Today.Year)).Append("\r\n");
            sb.Append(Samenvatting(DateTime.Today.AddDays(-1), false)).Append("\r\n");
            // The NPO Start lookup has its own try, so its error message is written into the
            // report.
            try { string s; DateTime u, g; sb.Append("Laatste aflevering: ").Append(LaatsteAflevering(out s, out u, out g) ? s + " " + u.ToString("yyyy-MM-dd HH:mm") + " gratis vanaf " + g.ToString("yyyy-MM-dd HH:mm") : "niet gevonden").Append("\r\n"); }
            catch (Exception ex) { sb.Append("Laatste aflevering: FOUT ").Append(ex.Message).Append("\r\n"); }
            // Lists start and arrival dates for 2023 to 2030. Years without a table row or
            // planning use the rule: for 2023, 12 November is a Sunday, which gives arrival on 18
            // November and start on the 13th.
            for (int j = 2023; j <= 2030; j++) sb.Append(j).Append(": begin ").Append(Begin(j).ToString("ddd d MMM", NL)).Append(", intocht ").Append(Intocht(j).ToString("ddd d MMM", NL)).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// The planning read from the website. Jaar is the year chosen by LeesOfficieel. Intocht is
        /// MinValue when there was no arrival. Tijd and Plaats are empty strings rather than null
        /// when not found.
        /// </summary>
        class Officieel { public int Jaar; public DateTime Begin, Intocht; public string Tijd = "", Plaats = ""; }
        /// <summary>
        /// Null until the first successful read. After that it is replaced only by a newer
        /// successful read, from the caller's thread or a background thread.
        /// </summary>
        static Officieel officieel;

        /// <summary>Het Sinterklaasjournaal kijken: live als het nu op is, anders de recentste aflevering.</summary>
        static string Kijk()
        {
            // One moment for every check, so the live test and the episode test agree.
            DateTime nu = DateTime.Now;
            string tip = AdTip();
            // Het journaal loopt op NPO 3, en dan bij Zapp.
            try { if (Journaals().Find(u => u.Begin <= nu.AddMinutes(2) && u.Eind > nu) != null)
                return BrowserFuncties.OpenInFirefox("https://npo.nl/start/live?channel=NPO3", Engels.T("het Sinterklaasjournaal live op NPO 3", "the Sinterklaasjournaal live on NPO 3")) + tip; }
            catch { }

            try
            {
                string slug; DateTime kijkdag, gratis;
                // Without a published episode, or when the lookup throws, the series page is
                // opened instead.
                if (LaatsteAflevering(out slug, out kijkdag, out gratis))
                {
                    // Buiten het seizoen staat er hoogstens de laatste aflevering van vorig jaar.
                    string uitleg = nu < Begin(nu.Year) && kijkdag.Year < nu.Year
                        ? Engels.T("Het Sinterklaasjournaal van dit jaar begint op " + Datum(Begin(nu.Year), false) + ". Tot die tijd kun je de laatste aflevering van vorig jaar kijken. ",
                            "This year's Sinterklaasjournaal starts on " + Datum(Begin(nu.Year), false) + ". Until then you can watch last year's final episode. ")
                        : "";
                    string s = uitleg + BrowserFuncties.OpenInFirefox("https://npo.nl/start/afspelen/" + slug, Engels.T("de aflevering van " + Datum(kijkdag, false), "the episode from " + Datum(kijkdag, false)));
                    // When the free availability date is still ahead, the user is told when it
                    // becomes free without NPO Plus.
                    if (gratis > nu) s += Engels.T(" Let op: zonder NPO Plus kun je hem pas vanaf " + Gids.WanneerTekstVoor(gratis) + " gratis kijken.",
                        " Note: without NPO Plus you can watch it for free from " + Gids.WanneerTekstVoor(gratis) + ".");
                    // Otherwise an old episode is flagged: one from an earlier year, or one from
                    // before this season once the season has started. During the season the text
                    // adds that the new episodes are not online yet.
                    if (uitleg.Length == 0 && (kijkdag.Year < nu.Year || (kijkdag < Begin(nu.Year) && nu >= Begin(nu.Year))))
                        s += Engels.T(" Dit is een aflevering van " + kijkdag.Year + "." + (InSeizoen(nu) ? " De nieuwe staan er nog niet op." : ""),
                            " This is an episode from " + kijkdag.Year + "." + (InSeizoen(nu) ? " The new ones aren't online yet." : ""));
                    return s + tip;
                }
            }
            catch (Exception ex) { Gids.laatsteFout = "NPO Start: " + ex.Message; }

            // Last resort: the series page on NPO Start.
            return BrowserFuncties.OpenInFirefox("https://npo.nl/start/serie/het-sinterklaasjournaal_1", Engels.T("het Sinterklaasjournaal op NPO Start", "the Sinterklaasjournaal on NPO Start")) + tip;
        }

        /// <summary>De laatste aflevering die de site al kent, en tot wanneer die gratis is.</summary>
        static bool LaatsteAflevering(out string slug, out DateTime uitgezonden, out DateTime gratis)
        {
            // All outputs get defaults first, because every return path must assign them.
            slug = null; uitgezonden = DateTime.MinValue; gratis = DateTime.MinValue;
            string naam = null;
            // First call: finds the series whose title is exactly the show's title and takes its
            // slug.
            foreach (object o in Gids.Rij(Gids.Json(Gids.Haal(NpoApi + "search-collection-items?searchType=series&searchQuery=sinterklaasjournaal&subscriptionType=anonymous")), "items"))
                if (Gids.Tekst(o, "title") == Titel) { naam = Gids.Tekst(o, "slug"); break; }
            if (naam == null) return false;

            string seizoen = null; int seizoenNr = -1;
            // Second call: picks the season with the highest numeric seasonKey. Keys that are not
            // numbers are skipped.
            foreach (object s in Gids.Rij(Gids.Json(Gids.Haal(NpoApi + "series-seasons?slug=" + Uri.EscapeDataString(naam))), null))
            {
                int n; if (int.TryParse(Gids.Tekst(s, "seasonKey"), out n) && n > seizoenNr) { seizoenNr = n; seizoen = Gids.Tekst(s, "guid"); }
            }
            if (seizoen == null) return false;

            DateTime nu = DateTime.Now;
            // Third call: the season's programs, sorted by first broadcast with the newest first.
            foreach (object a in Gids.Rij(Gids.Json(Gids.Haal(NpoApi + "programs-by-season?guid=" + seizoen + "&sort=-firstBroadcastDate")), null))
            {
                DateTime tijd = Unix(Gids.Veld(a, "firstBroadcastDate"));
                // Skips programs announced for the future and those without a readable date, so
                // the first one left is the latest already broadcast.
                if (tijd > nu || tijd == DateTime.MinValue) continue;
                slug = Gids.Tekst(a, "slug"); uitgezonden = tijd;
                // gratis stays MinValue when no restriction is of the free type; Kijk then adds no
                // warning. If several are free, the last one wins.
                foreach (object r in Gids.Rij(a, "restrictions")) if (Gids.Tekst(r, "subscriptionType") == "free") gratis = Unix(Gids.Veld(Gids.Veld(r, "available"), "from"));
                // Only the newest eligible program is considered; an empty slug gives false
                // instead of trying older ones.
                return slug.Length > 0;
            }
            return false;
        }

        static DateTime Unix(object o)
        {
            // Seconds since 1970 UTC, converted to local time. A value that cannot be converted
            // gives MinValue, which callers treat as unknown.
            try { long s = Convert.ToInt64(o, Inv); DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); return d.AddSeconds(s).ToLocalTime(); }
            catch { return DateTime.MinValue; }
        }

        static string SpeelPodcast(int nummer)
        {
            // XmlResolver is null, so no external resources are loaded.
            XmlDocument xml = new XmlDocument(); xml.XmlResolver = null;
            try { xml.LoadXml(Gids.Haal(PodcastFeed)); }
            catch
            {
                try
                {
                    // Fallback when the feed itself fails: asks Apple's iTunes lookup service for
                    // a feed URL and loads that one instead.
                    string feed = Gids.Tekst(Gids.Rij(Gids.Json(Gids.Haal("https://itunes.apple.com/lookup?id=1538160620")), "results")[0], "feedUrl");
                    xml.LoadXml(Gids.Haal(feed));
                }
                catch { return Engels.T("Het lukte niet om de podcast op te halen. Is er internet?", "I couldn't get the podcast. Is there internet?"); }
            }

            // Items als "Ook leuk?" en "Luister ook" zijn geen verhaal.
            List<XmlNode> afleveringen = new List<XmlNode>();
            // Only items with a title and an enclosure URL count as episodes. Titles starting with
            // "ook leuk" or "luister ook", in any case, are left out.
            foreach (XmlNode n in xml.SelectNodes("//item"))
            {
                XmlNode t = n.SelectSingleNode("title"), e = n.SelectSingleNode("enclosure");
                if (t != null && e != null && e.Attributes["url"] != null && !Regex.IsMatch(t.InnerText, @"^\s*(?:ook leuk|luister ook)", RegexOptions.IgnoreCase)) afleveringen.Add(n);
            }
            // Stops if no episode is left after filtering.
            if (afleveringen.Count == 0) return Engels.T("Ik vond geen afleveringen van de podcast.", "I found no podcast episodes.");

            XmlNode item = null;
            // A requested number must follow "#" at the start of the title and end at a word
            // boundary: 3 matches "#3 ..." but not "#31".
            if (nummer > 0) item = afleveringen.Find(x => Regex.IsMatch(x.SelectSingleNode("title").InnerText, @"^\s*#" + nummer + @"\b"));
            // No number, or an unknown one, gives a random episode.
            if (item == null) item = afleveringen[toeval.Next(afleveringen.Count)];

            // Removes a trailing season marker such as "(S2)" from the title.
            string titel = Regex.Replace(item.SelectSingleNode("title").InnerText.Trim(), @"\s*\(S\d+\)\s*$", "");

            // Afspelen via de radio, als tijdelijke zender.
            Zender podcast = new Zender();
            podcast.Naam = Engels.T("de Sinterklaasjournaal-podcast", "the Sinterklaasjournaal podcast");
            podcast.Url = item.SelectSingleNode("enclosure").Attributes["url"].Value;
            podcast.Woorden = new string[0];
            // The episode is played through the radio as a temporary station with no trigger
            // words.
            podcast.Tijdelijk = true;
            // When Hulpjes.UiContext is set, Radio.Speel is passed to its Send method; otherwise
            // it is called directly on this thread.
            if (Hulpjes.UiContext != null) Hulpjes.UiContext.Send(delegate { Radio.Speel(podcast); }, null);
            else Radio.Speel(podcast);
            // The English reply leaves out the tip about asking for another story.
            return Engels.T("Ik speel een hoorspel uit Het Sinterklaasjournaal: De Podcast: " + titel + ". Zeg radio uit om te stoppen. Een ander verhaal? Zeg nog eens: speel de Sinterklaasjournaal podcast.",
                "I'm playing a story from the Sinterklaasjournaal podcast (in Dutch): " + titel + ". Say radio off to stop.");
        }
    }
}
