/*
 * Turns a spoken or typed request into a file search. It walks a set of folders, or asks the
 * Windows Search index, and answers with up to ten numbered hits. Registreer hooks up two
 * commands: IsZoekZin with Zoek runs a search, and OpenNummer with OpenResultaat opens a hit. Zoek
 * has Lees parse the sentence into an Opdracht (name words, content text, extensions, date range,
 * size limits, sort order, root folders), then runs Uitvoeren through Hulpjes.InAchtergrond.
 * Uitvoeren fills a list of Treffer through Doorzoek or ZoekInIndex, and Vertel sorts it and keeps
 * the first ten in the static laatste with a time stamp. The open command accepts a number only
 * while that list exists and is less than 15 minutes old.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Zoekt bestanden en mappen op naam, soort, datum en grootte, langs de mappen waarop je vanzelf zou gaan
    /// zoeken: Bureaublad, Documenten, Downloads, Afbeeldingen, Muziek, Video's, OneDrive en losse USB-sticks.
    /// Zoeken op de tekst in een bestand gaat via de zoekindex van Windows; die helpt ook als er op naam niets
    /// gevonden is. Zoeken duurt soms even, dus dat gaat in de achtergrond.
    /// </summary>
    internal static class Zoeken
    {
        /// <summary>Wat er gezocht moet worden.</summary>
        private class Opdracht
        {
            /// <summary>
            /// Words the file or folder name must contain. Lees fills it with what is left after
            /// the verbs, kind words, places, dates and sizes are cut out. An empty string means no
            /// name filter.
            /// </summary>
            public string Naam = "";
            /// <summary>
            /// Text that must occur inside the file. When it is not null, Uitvoeren skips the
            /// folder walk and asks only the Windows index.
            /// </summary>
            public string Inhoud;
            public string SoortNaam = "";
            /// <summary>
            /// Lower-case extensions with a leading dot, compared with the lower-cased
            /// FileInfo.Extension. Null means any extension.
            /// </summary>
            public List<string> Extensies;
            public bool AlleenMappen;
            /// <summary>
            /// Half-open range: a time matches when Van &lt;= t &lt; Tot (see PastFilters).
            /// MinValue and MaxValue mean no bound, and ZoekInIndex adds a date condition only when
            /// a bound has moved.
            /// </summary>
            public DateTime Van = DateTime.MinValue, Tot = DateTime.MaxValue;
            public string DatumTekst = "";
            /// <summary>
            /// Size bounds in bytes. Both are inclusive, and -1 means the bound is not set.
            /// </summary>
            public long Minimaal = -1, Maximaal = -1;
            /// <summary>
            /// One of "nieuw", "oud" or "groot", or empty. An empty value lets Vertel order by name
            /// Score first.
            /// </summary>
            public string Sorteer = "";
            /// <summary>
            /// Folders to search. If parsing leaves this empty, Lees fills in the default user
            /// folders and USB sticks.
            /// </summary>
            public List<string> Wortels = new List<string>();
            /// <summary>
            /// Place phrase for the answer. Empty means the default folders are used, which also
            /// allows the index fallback in Uitvoeren and leaves the index query unscoped.
            /// </summary>
            public string PlekTekst = "";
            /// <summary>
            /// Error text from a place lookup that failed on a USB stick, disk or drive letter.
            /// Zoek returns it as the answer.
            /// </summary>
            public string Fout;
        }

        /// <summary>
        /// One hit, from the folder walk or from the index.
        /// </summary>
        private class Treffer
        {
            public string Pad;
            public bool Map;
            public DateTime Tijd;
            public long Grootte;
            /// <summary>
            /// 3 if the name equals the search text, 2 if it starts with it, 1 otherwise, 0 when no
            /// name was asked for. It only decides the order when no sort order was requested.
            /// </summary>
            public int Score;
        }

        /// <summary>Welke soorten er zijn: naam, de manieren om het te zeggen, en de extensies die erbij horen.</summary>
        private static readonly string[,] Soorten =
        {
            { "foto", "foto|fotos|foto s|afbeelding|afbeeldingen|plaatje|plaatjes|plaatjes|photos?|pictures?|images?",
                ".jpg .jpeg .png .gif .bmp .heic .heif .webp .tif .tiff" },
            { "muziek", "muziek|liedje|liedjes|muziekbestand|muziekbestanden|nummers|mp3|mp3 s|music|songs?",
                ".mp3 .wav .flac .m4a .wma .ogg .aac .opus .aiff" },
            { "video", "video|videos|video s|film|films|filmpje|filmpjes|movies?|videos?",
                ".mp4 .avi .mkv .mov .wmv .m4v .mpg .mpeg .webm" },
            { "pdf", "pdf|pdfs|pdf s|pdf bestand|pdf bestanden|pdf je|pdfje|pdfjes", ".pdf" },
            { "word", "word|word document|word documenten|worddocument|worddocumenten|word bestand|word bestanden|brief|brieven|word files?",
                ".doc .docx .odt .rtf" },
            { "excel", "excel|excel bestand|excel bestanden|excelbestand|spreadsheet|spreadsheets|rekenblad|werkmap|werkmappen",
                ".xls .xlsx .xlsm .csv .ods" },
            { "powerpoint", "powerpoint|presentatie|presentaties|dia s|diavoorstelling|slides?", ".ppt .pptx .odp" },
            { "tekst", "tekstbestand|tekstbestanden|kladblokbestand|notitiebestand|text files?", ".txt .md" },
            { "zip", "zip|zips|zipbestand|zipbestanden|zip bestand|archief|archieven",
                ".zip .7z .rar" },
            { "programma", "installatiebestand|installatiebestanden|installatieprogramma|setup|exe|programmabestand",
                ".exe .msi" },
            { "document", "document|documenten|documentje|documents?",
                ".doc .docx .odt .rtf .pdf .txt .xls .xlsx .ods .ppt .pptx .odp" }
        };

        /// <summary>
        /// Group name passed with both commands to Functies.Speciaal.
        /// </summary>
        private const string Groep = "Computer";
        /// <summary>
        /// The first ten hits of the last answer, kept for "open nummer N". Null until a search has
        /// found something, and set only by Vertel.
        /// </summary>
        private static List<Treffer> laatste;
        /// <summary>
        /// Time of the last answer with hits. The open command is only accepted within 15 minutes
        /// of it.
        /// </summary>
        private static DateTime laatsteTijd = DateTime.MinValue;

        /// <summary>
        /// Registers the search and the open command, each with a predicate that decides whether a
        /// sentence belongs to it and a handler that answers it.
        /// </summary>
        public static void Registreer()
        {
            // The open command's predicate requires a remembered list younger than 15 minutes and
            // a sentence that OpenNummer reads as a positive number. Otherwise the sentence is
            // left to other commands.
            Functies.Speciaal("C20", Groep, "Bestand of map zoeken",
                "zoek bestand vakantie, zoek de map Belasting, zoek foto's van vorige week, zoek pdf's in documenten, zoek documenten waarin belasting staat",
                4, IsZoekZin, Zoek);
            // staat achter het zoeken, anders haalt dat "open nummer 2" onderuit
            Functies.Speciaal("C27", Groep, "Zoekresultaat openen", "open nummer 2, open de map van nummer 1",
                4, v => laatste != null && (DateTime.Now - laatsteTijd).TotalMinutes < 15 && OpenNummer(v) > 0, OpenResultaat);
        }

        /// <summary>
        /// Joins every phrasing of every kind into one regex alternation, longest first. Longer
        /// phrases are then tried before their prefixes, so a removal like the one in Lees takes
        /// out "word documenten" whole instead of only "word".
        /// </summary>
        private static string SoortWoorden()
        {
            var l = new List<string>();
            for (int i = 0; i < Soorten.GetLength(0); i++) l.AddRange(Soorten[i, 1].Split('|'));
            l.Sort((x, y) => y.Length.CompareTo(x.Length));
            return string.Join("|", l.ToArray());
        }

        /// <summary>
        /// Decides whether a sentence is a file search. The patterns are matched case-sensitively
        /// against v.T, except the extension check, which uses the raw text v.Ruw.
        /// </summary>
        private static bool IsZoekZin(Vraag v)
        {
            string t = v.T;
            // Sentences about the internet, printers, radio and similar topics belong to other
            // commands, even when they start with "zoek".
            if (Regex.IsMatch(t, @"\b(?:internet|google|wikipedia|updates?|nas|printer|wifi|netwerk|muis|cursor|bluetooth|zender|radio)\b")) return false;
            // The sentence must open with a search verb or a polite opener such as "kun je".
            if (!Regex.IsMatch(t, @"^(?:zoek|zoeken|vind|ik zoek|ik ben op zoek naar|kun je|kan je|wil je|help me|waar is|waar zijn|waar staat|waar staan|waar heb ik|waar vind ik|search|find|look for|where is|where are)\b")) return false;
            // "kan je" op zich neemt geen opdracht aan, maar bij zoeken is dat prettig
            if (Regex.IsMatch(t, @"\b(?:kun je|kan je|wil je|help me)\b") && !Regex.IsMatch(t, @"\b(?:zoeken|vinden|zoek|vind|find|search)\b")) return false;
            // Without a file, folder or kind word, a sentence passes only if the raw text has
            // something like ".pdf" and no web address or web domain. "zoek report.pdf" passes,
            // and "zoek nu.nl" is rejected unless it asks for the newest download.
            if (!Regex.IsMatch(t, @"\b(?:bestand|bestanden|bestandje|map|mappen|mapje|folder|folders|files?|" + SoortWoorden() + @")\b"))
            {
                // "zoek report.pdf" of "zoek downloads.io" zonder het woord bestand
                if (!Regex.IsMatch(v.Ruw, @"\.\w{2,5}\b") || Regex.IsMatch(v.Ruw, @"\bwww\.|\.(?:nl|com|org|be|net|eu)\b", RegexOptions.IgnoreCase))
                    return Regex.IsMatch(t, @"\b(?:nieuwste|laatste) download\b");
            }
            // Reached when a file word or kind word was found, or when an extension-like token
            // without a web address was found.
            return true;
        }

        /// <summary>Het nummer uit "open nummer 2", of -1.</summary>
        private static int OpenNummer(Vraag v)
        {
            // Three anchored alternatives, each with its own number group: "open/toon/speel (de
            // map van) nummer/bestand 2", the short "open 2" or "toon de map van 2", and the
            // English "open (the) (folder of) number 1". The sentence must consist of nothing
            // else.
            Match m = Regex.Match(v.T, @"^(?:open|toon|start|speel|laat zien)\s+(?:de map van\s+|map van\s+)?(?:nummer|resultaat|bestand|map)\s+(\d+)$|^(?:open|toon)\s+(?:de map van\s+)?(?:nummer\s+)?(\d+)$|^open (?:the )?(?:folder of )?(?:number|result) (\d+)$");
            if (!m.Success) return -1;
            // Takes whichever of the three groups matched.
            string s = m.Groups[1].Success ? m.Groups[1].Value : (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
            int n;
            // TryParse fails on a number too large for an int, so that case also gives -1.
            return int.TryParse(s, out n) ? n : -1;
        }

        private static Antwoord OpenResultaat(Vraag v)
        {
            int n = OpenNummer(v);
            // The number is checked against the stored list, which holds at most ten hits.
            if (n < 1 || n > laatste.Count)
                return Antwoord.Info(Engels.T("Kies een nummer van 1 tot en met " + laatste.Count + ".", "Choose a number from 1 to " + laatste.Count + "."));
            Treffer t = laatste[n - 1];
            // "map van" or "folder of" opens the containing folder instead of the item itself.
            bool mapVan = Regex.IsMatch(v.T, @"\bmap van\b|\bfolder of\b");
            return Antwoord.Nu(() =>
            {
                if (mapVan)
                {
                    // The explorer /select switch opens the parent folder with the item
                    // highlighted.
                    Hulpjes.Start("explorer.exe", "/select,\"" + t.Pad + "\"");
                    return Engels.T("Ik open de map waar " + Path.GetFileName(t.Pad) + " in staat.", "Opening the folder that contains " + Path.GetFileName(t.Pad) + ".");
                }
                Hulpjes.Open(t.Pad);
                // The trailing backslash is trimmed so that a path ending in one still yields its
                // last name part.
                return Engels.T("Ik open " + Path.GetFileName(t.Pad.TrimEnd('\\')) + ".", "Opening " + Path.GetFileName(t.Pad.TrimEnd('\\')) + ".");
            });
        }

        /// <summary>
        /// Parses the sentence in a fixed order. Content and name phrases are cut out first, so
        /// their words are not read as a place or a date. Then come the place, the date, the sort
        /// order, the size and the kind, and whatever is left becomes the name. Each recognised
        /// phrase is replaced by a space, so later patterns and the leftover name never see it.
        /// </summary>
        private static Opdracht Lees(Vraag v)
        {
            Opdracht o = new Opdracht();
            RegexOptions ho = RegexOptions.IgnoreCase;
            // Padding with a space at both ends lets patterns that start with \s and end with
            // (?=\s) also match the first and last word of the sentence.
            string zin = " " + v.Ruw.Trim().TrimEnd('?', '.', '!').Trim() + " ";
            // Curly apostrophes become straight ones, so that "foto’s" and "foto's" are handled
            // the same way.
            zin = zin.Replace("’", "'");

            // waarin het woord ... staat / met de tekst ...
            Match m = Regex.Match(zin, @"\s(?:waarin|waar\s+in)\s+(?:het\s+woord\s+|de\s+tekst\s+|de\s+woorden\s+)?[""“]?(.+?)[""”]?\s+(?:staat|staan|voorkomt|voorkomen)(?=\s)", ho);
            // The content patterns are tried in turn and the first match wins. Example: "zoek
            // documenten waarin belasting staat" gives Inhoud "belasting".
            if (!m.Success)
                m = Regex.Match(zin, @"\smet\s+(?:de\s+tekst|het\s+woord|de\s+woorden)\s+[""“]?(.+?)[""”]?(?:\s+erin)?(?=\s+(?:in|op|van)\s|\s*$)", ho);
            if (!m.Success)
                m = Regex.Match(zin, @"\s(?:die|dat)\s+over\s+(.+?)\s+(?:gaat|gaan)(?=\s)", ho);
            if (!m.Success)
                m = Regex.Match(zin, @"\s(?:containing|that contains?|with the (?:text|word))\s+[""“]?(.+?)[""”]?(?=\s+(?:in|on)\s|\s*$)", ho);
            if (m.Success)
            {
                o.Inhoud = m.Groups[1].Value.Trim();
                // The phrase is replaced by a space rather than removed, so the words on either
                // side stay apart.
                zin = zin.Remove(m.Index, m.Length).Insert(m.Index, " ");
            }

            // met de naam ... / met ... in de naam / die ... heet
            string naamIn = null;
            // Name phrases. Example: "zoek bestanden met factuur in de naam" gives "factuur". The
            // lazy (.+?) stops at the first following keyword.
            m = Regex.Match(zin, @"\smet\s+[""“]?(.+?)[""”]?\s+in\s+de\s+(?:naam|titel|bestandsnaam)(?=\s)", ho);
            if (!m.Success)
                m = Regex.Match(zin, @"\s(?:die|dat)\s+[""“]?(.+?)[""”]?\s+(?:heet|heten)(?=\s)", ho);
            if (!m.Success)
                m = Regex.Match(zin, @"\s(?:genaamd|met\s+de\s+naam|named|called)\s+[""“]?(.+?)[""”]?(?=\s+(?:in|op|van|uit|groter|kleiner)\s|\s*$)", ho);
            if (m.Success)
            {
                naamIn = m.Groups[1].Value.Trim();
                zin = zin.Remove(m.Index, m.Length).Insert(m.Index, " ");
            }

            // waar te zoeken
            if (Regex.IsMatch(zin, @"\s(?:op|in)\s+(?:de\s+)?(?:hele|gehele)\s+(?:computer|pc|laptop)|\soveral\s|\sop\s+alle\s+schijven|\severywhere\s|\son\s+the\s+whole\s+computer", ho))
            {
                // Every ready fixed or removable drive becomes a root. A drive whose status can't
                // be read is skipped.
                foreach (DriveInfo d in DriveInfo.GetDrives())
                    try { if ((d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady) o.Wortels.Add(d.RootDirectory.FullName); } catch { }
                o.PlekTekst = Engels.T("op de hele computer", "on the whole computer");
                // The "whole computer" phrase is cut out, so it doesn't end up in the name.
                zin = Regex.Replace(zin, @"\s(?:op|in)\s+(?:de\s+)?(?:hele|gehele)\s+(?:computer|pc|laptop)|\soveral(?=\s)|\sop\s+alle\s+schijven|\severywhere(?=\s)|\son\s+the\s+whole\s+computer", " ", ho);
            }
            else
            {
                // Each "in/op/uit/on/from X" is tried from the last one back to the first.
                // Example: "zoek pdf's in documenten van vorige week" gives rest "documenten",
                // because the text is cut at " van ...". The first rest that ZoekPlek resolves to
                // an existing folder wins.
                MatchCollection mc = Regex.Matches(zin, @"\s(?:in|op|uit|on|from)\s+(?=\S)", ho);
                for (int i = mc.Count - 1; i >= 0; i--)
                {
                    int begin = mc[i].Index;
                    string rest = zin.Substring(begin + mc[i].Length).Trim();
                    rest = Regex.Replace(rest, @"\s+(?:van|uit|met|groter|kleiner|die|dat)\s.*$", "", ho).Trim();
                    if (rest.Length == 0) continue;
                    ProgrammasEnMappen.Plek p = ProgrammasEnMappen.ZoekPlek(rest, true);
                    if (p != null && p.Pad != null && Directory.Exists(p.Pad))
                    {
                        o.Wortels.Add(p.Pad);
                        o.PlekTekst = Engels.T("in ", "in ") + ProgrammasEnMappen.MooiPad(p.Pad);
                        // rest was taken from the text after begin, so IndexOf finds it there.
                        // Only the preposition and the place name are cut out, and what follows,
                        // such as a date, stays for later patterns.
                        int eind = zin.IndexOf(rest, begin, StringComparison.OrdinalIgnoreCase) + rest.Length;
                        zin = zin.Substring(0, begin) + " " + zin.Substring(Math.Min(zin.Length, eind));
                        break;
                    }
                    // A failed lookup that looks like a USB stick, disk or drive letter ends
                    // parsing with that error. Other failures just move on to the next earlier
                    // preposition.
                    if (p != null && p.Fout != null && Regex.IsMatch(rest, "usb|stick|schijf|^[a-z]:", ho))
                    {
                        o.Fout = p.Fout;
                        return o;
                    }
                }
            }

            // de tijd waarvan het bestand moet zijn
            DateTime nu = DateTime.Today;
            // Dates, sort words, sizes and kinds are read from the normalised z. The extension
            // further on is read from zin.
            string z = Hulpjes.Normaliseer(zin);
            CultureInfo nl = new CultureInfo("nl-NL");
            // An else-if chain, so only the first matching date phrase counts. nu is today at
            // midnight, so "vandaag" means from 00:00 today with no upper bound.
            if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+|from\s+)?(?:vandaag|today)\b")).Success) { o.Van = nu; o.DatumTekst = Engels.T("van vandaag", "from today"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|from\s+)?(?:gisteren|yesterday)\b")).Success) { o.Van = nu.AddDays(-1); o.Tot = nu; o.DatumTekst = Engels.T("van gisteren", "from yesterday"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:deze week|this week)\b")).Success) { o.Van = nu.AddDays(-(((int)nu.DayOfWeek + 6) % 7)); o.DatumTekst = Engels.T("van deze week", "from this week"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:vorige week|afgelopen week|last week)\b")).Success) { DateTime deze = nu.AddDays(-(((int)nu.DayOfWeek + 6) % 7)); o.Van = deze.AddDays(-7); o.Tot = deze; o.DatumTekst = Engels.T("van vorige week", "from last week"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:deze maand|this month)\b")).Success) { o.Van = new DateTime(nu.Year, nu.Month, 1); o.DatumTekst = Engels.T("van deze maand", "from this month"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:vorige maand|afgelopen maand|last month)\b")).Success) { o.Van = new DateTime(nu.Year, nu.Month, 1).AddMonths(-1); o.Tot = new DateTime(nu.Year, nu.Month, 1); o.DatumTekst = Engels.T("van vorige maand", "from last month"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:dit jaar|this year)\b")).Success) { o.Van = new DateTime(nu.Year, 1, 1); o.DatumTekst = Engels.T("van dit jaar", "from this year"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+|uit\s+)?(?:vorig jaar|afgelopen jaar|last year)\b")).Success) { o.Van = new DateTime(nu.Year - 1, 1, 1); o.Tot = new DateTime(nu.Year, 1, 1); o.DatumTekst = Engels.T("van vorig jaar", "from last year"); }
            else if ((m = Regex.Match(z, @"\b(?:van\s+(?:de\s+)?|uit\s+(?:de\s+)?|in\s+(?:de\s+)?)?(?:afgelopen|laatste|past|last)\s+(\d+)\s+(dag|dagen|week|weken|maand|maanden|days?|weeks?|months?)\b")).Success)
            {
                int aantal = int.Parse(m.Groups[1].Value);
                string eenheid = m.Groups[2].Value;
                // The unit is chosen by its first letter: d means days, w means weeks of 7 days,
                // and anything else (maand, month) means calendar months.
                o.Van = eenheid.StartsWith("d") ? nu.AddDays(-aantal) : (eenheid.StartsWith("w") ? nu.AddDays(-7 * aantal) : nu.AddMonths(-aantal));
                o.DatumTekst = Engels.T("van de afgelopen " + aantal + " " + eenheid, "from the past " + aantal + " " + eenheid);
            }
            else if ((m = Regex.Match(z, @"\b(?:van|uit|in|from)\s+(januari|februari|maart|april|mei|juni|juli|augustus|september|oktober|november|december|january|february|march|may|june|july|august|october)(?:\s+((?:19|20)\d\d))?\b")).Success)
            {
                // A month name is accepted in Dutch or in English. The English names that are
                // spelled the same as the Dutch ones are covered by the Dutch alternatives.
                int maand = 0;
                for (int i = 1; i <= 12; i++)
                    if (nl.DateTimeFormat.GetMonthName(i) == m.Groups[1].Value || CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(i).ToLowerInvariant() == m.Groups[1].Value)
                        maand = i;
                // Without a year, a month later than the current one means last year. Example: in
                // March, "van november" gives November of the previous year.
                int jaar = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : (maand > nu.Month ? nu.Year - 1 : nu.Year);
                o.Van = new DateTime(jaar, maand, 1);
                // Tot is the first day of the next month, which fits the half-open range.
                o.Tot = o.Van.AddMonths(1);
                o.DatumTekst = Engels.T("van " + m.Groups[1].Value + " " + jaar, "from " + m.Groups[1].Value + " " + jaar);
            }
            else if ((m = Regex.Match(z, @"\b(?:van|uit|in|from)\s+((?:19|20)\d\d)\b")).Success)
            {
                // A bare year such as "uit 2021" gives 1 January 2021 up to 1 January 2022.
                int jaar = int.Parse(m.Groups[1].Value);
                o.Van = new DateTime(jaar, 1, 1);
                o.Tot = o.Van.AddYears(1);
                o.DatumTekst = Engels.T("van " + jaar, "from " + jaar);
            }
            else
                m = null;
            // m is null when no date phrase matched, so z is changed only when a date was found.
            if (m != null) z = z.Remove(m.Index, m.Length).Insert(m.Index, " ");

            // nieuwste of oudste eerst
            if (Regex.IsMatch(z, @"\b(?:nieuwste|laatste|recente|recent|nieuwe|newest|latest|recent)\b")) o.Sorteer = "nieuw";
            if (Regex.IsMatch(z, @"\b(?:oudste|oude|oldest)\b")) o.Sorteer = "oud";

            // meer of minder dan ... MB / GB / kB
            m = Regex.Match(z, @"\b(groter|kleiner|bigger|larger|smaller)\s+(?:dan|than)\s+(\d+)\s*(kb|mb|gb|kilobyte|megabyte|gigabyte)\b");
            if (m.Success)
            {
                long eenheid = m.Groups[3].Value.StartsWith("g") ? 1073741824L : (m.Groups[3].Value.StartsWith("m") ? 1048576L : 1024L);
                long grootte = long.Parse(m.Groups[2].Value) * eenheid;
                // "kleiner" starts with k, and together with "smaller" it sets the upper bound.
                // The other comparison words set the lower bound.
                if (m.Groups[1].Value.StartsWith("k") || m.Groups[1].Value == "smaller") o.Maximaal = grootte; else o.Minimaal = grootte;
                z = z.Remove(m.Index, m.Length).Insert(m.Index, " ");
            }
            if (Regex.IsMatch(z, @"\b(?:grootste|biggest|largest)\b")) o.Sorteer = "groot";
            else if (Regex.IsMatch(z, @"\b(?:grote|big|large)\b") && o.Minimaal < 0) { o.Minimaal = 1048576L * 100; o.Sorteer = "groot"; }

            // een extensie of een soort
            Match ext = Regex.Match(zin, @"(?:\s|^)(?:met\s+de\s+extensie\s+|extensie\s+|with\s+(?:the\s+)?extension\s+)\.?(\w{2,5})\b", ho);
            if (!ext.Success) ext = Regex.Match(zin, @"(?:\s|^)\*?\.(\w{2,5})(?=\s)", ho);
            if (ext.Success)
            {
                o.Extensies = new List<string> { "." + ext.Groups[1].Value.ToLowerInvariant() };
                o.SoortNaam = "." + ext.Groups[1].Value.ToLowerInvariant() + Engels.T("-bestanden", " files");
            }
            // A folder word with no file word makes this a folder search. It replaces any
            // SoortNaam set by an extension, and Doorzoek and ZoekInIndex then ignore Extensies.
            if (Regex.IsMatch(z, @"\b(?:map|mappen|mapje|folder|folders)\b") && !Regex.IsMatch(z, @"\b(?:bestand|bestanden|files?)\b"))
            {
                o.AlleenMappen = true;
                o.SoortNaam = Engels.T("mappen", "folders");
            }
            else if (o.Extensies == null)
            {
                // The first kind in table order wins. "document" comes last, so "pdf documenten"
                // gives the pdf kind rather than all documents.
                for (int i = 0; i < Soorten.GetLength(0); i++)
                    if (Regex.IsMatch(z, @"\b(?:" + Soorten[i, 1] + @")(?:\b|$)"))
                    {
                        o.Extensies = new List<string>(Soorten[i, 2].Split(' '));
                        o.SoortNaam = SoortTekst(Soorten[i, 0]);
                        break;
                    }
            }
            // de nieuwste download: dat is in Downloads, het nieuwste bestand
            if (Regex.IsMatch(z, @"\b(?:nieuwste|laatste)\s+download\b") && o.Wortels.Count == 0)
            {
                o.Wortels.Add(ProgrammasEnMappen.DownloadsMap());
                o.PlekTekst = Engels.T("in Downloads", "in Downloads");
                o.Sorteer = "nieuw";
            }

            string naam;
            if (naamIn != null) naam = naamIn;
            else
            {
                // The name is what remains after cutting out the search verbs, filler words, file
                // and kind words, and sort and size adjectives.
                string x = Hulpjes.Normaliseer(z);
                x = Regex.Replace(x, @"^(?:ik ben op zoek naar|ik zoek|kun je|kan je|wil je|help me|waar heb ik|waar vind ik|waar is|waar zijn|waar staat|waar staan|zoek|zoeken|vind|vinden|search for|search|find|look for|where is|where are)\b", "").Trim();
                x = Regex.Replace(x, @"\b(?:voor mij|voor me|eens|even|alsjeblieft|graag|naar|zoeken|vinden|gelaten|gezet|opgeslagen|gebleven|neergezet|for me|please)\b", " ");
                x = Regex.Replace(x, @"\b(?:map|mappen|mapje|folder|folders|bestand|bestanden|bestandje|files?|download|downloads?|" + SoortWoorden() + @")\b", " ");
                x = Regex.Replace(x, @"\b(?:nieuwste|laatste|recente|recent|nieuwe|oudste|oude|grootste|grote|newest|latest|oldest|biggest|largest|big|large)\b", " ");
                x = Regex.Replace(x, @"\s+", " ").Trim();
                string vorige;
                // Articles, possessives and prepositions are stripped from both ends until nothing
                // changes. Example: "zoek de map belasting" becomes "de belasting" and then
                // "belasting".
                do
                {
                    vorige = x;
                    x = Regex.Replace(x, @"^(?:het|de|een|mijn|m n|alle|die|dat|van|met|over|op|in|uit|the|my|all|a|an|of|with|about|on)\s+|\s+(?:het|de|een|mijn|alle|die|dat|van|met|op|in|uit|staat|staan|is|zijn|the|my|of|on|in)$|^(?:het|de|een|mijn|alle|van|met|the|my|all)$", "").Trim();
                } while (x != vorige);
                naam = x;
            }
            // Quotes are removed only at the ends, so "“vakantie”" and "vakantie" search the same.
            o.Naam = naam.Trim().Trim('"', '“', '”');

            // Default roots are used when no place was named. An empty PlekTekst marks this case
            // for Uitvoeren, ZoekInIndex and Vertel.
            if (o.Wortels.Count == 0)
            {
                o.Wortels.AddRange(new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    ProgrammasEnMappen.DownloadsMap(),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)
                });
                string od = Environment.GetEnvironmentVariable("OneDrive");
                if (!string.IsNullOrEmpty(od)) o.Wortels.Add(od);
                foreach (DriveInfo d in DriveInfo.GetDrives())
                    try { if (d.DriveType == DriveType.Removable && d.IsReady) o.Wortels.Add(d.RootDirectory.FullName); } catch { }
                o.PlekTekst = "";
            }
            return o;
        }

        /// <summary>De extensies en de naam van de soort bij woorden als "foto's" of "pdf", of null als het geen soort is.</summary>
        public static List<string> ExtensiesVoor(string woorden, out string soortNaam)
        {
            soortNaam = null;
            string z = Hulpjes.Normaliseer(woorden);
            for (int i = 0; i < Soorten.GetLength(0); i++)
                if (Regex.IsMatch(z, @"^(?:" + Soorten[i, 1] + @")$"))
                {
                    soortNaam = SoortTekst(Soorten[i, 0]);
                    return new List<string>(Soorten[i, 2].Split(' '));
                }
            return null;
        }

        /// <summary>
        /// Turns a kind key from the table into the label used in answers. "document" and any
        /// unknown key fall to the default.
        /// </summary>
        private static string SoortTekst(string soort)
        {
            switch (soort)
            {
                case "foto": return Engels.T("foto's", "photos");
                case "muziek": return Engels.T("muziekbestanden", "music files");
                case "video": return Engels.T("video's", "videos");
                case "pdf": return Engels.T("pdf's", "PDFs");
                case "word": return Engels.T("Word-documenten", "Word documents");
                case "excel": return Engels.T("Excel-bestanden", "Excel files");
                case "powerpoint": return Engels.T("presentaties", "presentations");
                case "tekst": return Engels.T("tekstbestanden", "text files");
                case "zip": return Engels.T("zipbestanden", "zip files");
                case "programma": return Engels.T("installatiebestanden", "installers");
                default: return Engels.T("documenten", "documents");
            }
        }

        // het zoeken
        private static Antwoord Zoek(Vraag v)
        {
            // Returns the place error as the answer before anything else is checked.
            Opdracht o = Lees(v);
            if (o.Fout != null) return Antwoord.Info(o.Fout);
            // With no filter of any kind, the request is answered with examples. Tot is not
            // checked because it is only ever set together with Van.
            if (o.Naam.Length == 0 && o.Inhoud == null && o.Extensies == null && !o.AlleenMappen && o.Van == DateTime.MinValue && o.Minimaal < 0 && o.Sorteer.Length == 0)
                return Antwoord.Info(Engels.T("Wat zoek je? Zeg bijvoorbeeld: zoek bestand vakantie, zoek de map Belasting, of zoek foto's van vorige week.", "What are you looking for? For example: find file holiday, find the folder Taxes, or find photos from last week."));
            return Antwoord.Nu(() =>
            {
                // The handler answers at once, and the actual work runs through
                // Hulpjes.InAchtergrond.
                Hulpjes.InAchtergrond(() => Uitvoeren(o));
                return Engels.T("Ik ga zoeken. Dat kan even duren.", "I'm searching. This may take a moment.");
            });
        }

        /// <summary>
        /// Chooses between the index and the folder walk and returns the text of the answer.
        /// </summary>
        private static string Uitvoeren(Opdracht o)
        {
            List<Treffer> gevonden = new List<Treffer>();
            bool index = false;
            // A content search goes only to the index. If the index fails, its error text becomes
            // the answer.
            if (o.Inhoud != null)
            {
                string fout;
                gevonden = ZoekInIndex(o, out fout);
                if (fout != null) return fout;
                index = true;
            }
            else
            {
                Stopwatch klok = Stopwatch.StartNew();
                int bekeken = 0;
                // gezien is shared by all roots, so a root that was already reached inside an
                // earlier root is not walked again.
                HashSet<string> gezien = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string[] woorden = Woorden(o.Naam);
                foreach (string wortel in o.Wortels)
                {
                    if (string.IsNullOrEmpty(wortel) || !Directory.Exists(wortel)) continue;
                    Doorzoek(wortel, o, woorden, gevonden, gezien, ref bekeken, klok);
                    // Limits of 20 seconds and 2000 hits stop the walk across roots. Doorzoek
                    // checks the same limits, plus 150000 folders, at every folder.
                    if (klok.ElapsedMilliseconds > 20000) break;
                    if (gevonden.Count > 2000) break;
                }
                // With no hits in the default folders and a name given, the index is tried as a
                // fallback. Its error text is ignored, and its results are used only if there are
                // any.
                if (gevonden.Count == 0 && o.PlekTekst.Length == 0 && woorden.Length > 0)
                {
                    string dummy;
                    List<Treffer> uit = ZoekInIndex(o, out dummy);
                    if (uit.Count > 0) { gevonden = uit; index = true; }
                }
            }
            return Vertel(o, gevonden, index);
        }

        private static string[] Woorden(string naam)
        {
            // Underscores and hyphens become spaces before splitting. An empty name gives no
            // words, which PastNaam treats as a match for everything.
            string n = Hulpjes.Normaliseer(naam.Replace('_', ' ').Replace('-', ' '));
            return n.Length == 0 ? new string[0] : n.Split(' ');
        }

        /// <summary>
        /// Every word must occur as a substring of the normalised name. Example:
        /// "vakantie_2023-foto.jpg" becomes "vakantie 2023 foto jpg", which contains both
        /// "vakantie" and "2023".
        /// </summary>
        private static bool PastNaam(string bestandsnaam, string[] woorden)
        {
            if (woorden.Length == 0) return true;
            string z = Hulpjes.Normaliseer(bestandsnaam.Replace('_', ' ').Replace('-', ' ').Replace('.', ' '));
            foreach (string w in woorden)
                if (!z.Contains(w)) return false;
            return true;
        }

        /// <summary>
        /// Applies the half-open date range and the inclusive size bounds. Unset sizes (-1) are
        /// ignored.
        /// </summary>
        private static bool PastFilters(Opdracht o, DateTime tijd, long grootte)
        {
            if (tijd < o.Van || tijd >= o.Tot) return false;
            if (o.Minimaal >= 0 && grootte < o.Minimaal) return false;
            if (o.Maximaal >= 0 && grootte > o.Maximaal) return false;
            return true;
        }

        private static void Doorzoek(string map, Opdracht o, string[] woorden, List<Treffer> uit, HashSet<string> gezien, ref int bekeken, Stopwatch klok)
        {
            // A folder already seen, or any limit reached, ends this branch at once. bekeken
            // counts visited folders across the whole search.
            if (!gezien.Add(map) || bekeken > 150000 || klok.ElapsedMilliseconds > 20000 || uit.Count > 2000) return;
            bekeken++;
            string mapnaam = Path.GetFileName(map.TrimEnd('\\'));
            try
            {
                DirectoryInfo info = new DirectoryInfo(map);
                if (!o.AlleenMappen)
                    foreach (FileInfo f in info.EnumerateFiles())
                    {
                        // Hidden and system files are never reported.
                        if ((f.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0) continue;
                        if (o.Extensies != null && !o.Extensies.Contains(f.Extension.ToLowerInvariant())) continue;
                        // A file passes on its own name or, when a kind or extension is set, on
                        // the name of its folder. So "foto's vakantie" also finds every photo in a
                        // folder named Vakantie.
                        if (!PastNaam(f.Name, woorden) && !(o.Extensies != null && PastNaam(mapnaam, woorden))) continue;
                        // The file's last-write time is the date used for the date filters and for
                        // sorting.
                        if (!PastFilters(o, f.LastWriteTime, f.Length)) continue;
                        uit.Add(new Treffer { Pad = f.FullName, Tijd = f.LastWriteTime, Grootte = f.Length, Score = Score(Path.GetFileNameWithoutExtension(f.Name), o.Naam) });
                    }
                foreach (DirectoryInfo m in info.EnumerateDirectories())
                {
                    // Hidden folders, system folders and reparse points (junctions and links) are
                    // not entered, nor are folders named Windows, $Recycle.Bin, AppData or
                    // node_modules, at any depth.
                    if ((m.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) != 0) continue;
                    if (m.Name.Equals("Windows", StringComparison.OrdinalIgnoreCase) || m.Name.Equals("$Recycle.Bin", StringComparison.OrdinalIgnoreCase)
                        || m.Name.Equals("AppData", StringComparison.OrdinalIgnoreCase) || m.Name.Equals("node_modules", StringComparison.OrdinalIgnoreCase)) continue;
                    // Folders are reported only in a folder search with a name. A folder's size
                    // counts as 0, so any minimum size rejects every folder.
                    bool past = o.AlleenMappen && woorden.Length > 0 && PastNaam(m.Name, woorden) && PastFilters(o, m.LastWriteTime, 0);
                    if (past) uit.Add(new Treffer { Pad = m.FullName, Map = true, Tijd = m.LastWriteTime, Score = Score(m.Name, o.Naam) });
                    // Recursion happens whether or not the folder itself matched.
                    Doorzoek(m.FullName, o, woorden, uit, gezien, ref bekeken, klok);
                }
            }
            catch { }
        }

        /// <summary>
        /// Example with search text "belasting": "belasting" gives 3, "belasting 2023" gives 2, and
        /// "aangifte belasting" gives 1.
        /// </summary>
        private static int Score(string naam, string gezocht)
        {
            string z = Hulpjes.Normaliseer(naam);
            string w = Hulpjes.Normaliseer(gezocht);
            if (w.Length == 0) return 0;
            if (z == w) return 3;
            if (z.StartsWith(w)) return 2;
            return 1;
        }

        /// <summary>Zoeken in de zoekindex van Windows; dat vindt ook de tekst in een bestand.</summary>
        private static List<Treffer> ZoekInIndex(Opdracht o, out string fout)
        {
            fout = null;
            List<Treffer> uit = new List<Treffer>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                fout = Engels.T("Zoeken in de tekst van bestanden kan alleen in Windows.", "Searching inside files only works on Windows.");
                return uit;
            }
            StringBuilder sql = new StringBuilder();
            if (o.Inhoud != null)
                sql.Append(" AND FREETEXT('" + o.Inhoud.Replace("'", "''") + "')");
            foreach (string w in Woorden(o.Naam))
                sql.Append(" AND System.FileName LIKE '%" + w.Replace("'", "''").Replace("%", "") + "%'");
            if (o.AlleenMappen)
                sql.Append(" AND System.Kind = 'folder'");
            else if (o.Extensies != null)
            {
                List<string> ex = new List<string>();
                foreach (string e in o.Extensies) ex.Add("'" + e + "'");
                sql.Append(" AND System.FileExtension IN (" + string.Join(",", ex.ToArray()) + ")");
            }
            // Dates are sent in UTC as invariant text, and the dates that come back are turned
            // into local time again when the rows are read.
            if (o.Van > DateTime.MinValue)
                sql.Append(" AND System.DateModified >= '" + o.Van.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            if (o.Tot < DateTime.MaxValue)
                sql.Append(" AND System.DateModified < '" + o.Tot.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            if (o.Minimaal >= 0) sql.Append(" AND System.Size >= " + o.Minimaal);
            if (o.Maximaal >= 0) sql.Append(" AND System.Size <= " + o.Maximaal);

            // The query is scoped to the roots only when a place was named. The default folders
            // give SCOPE='file:', which covers the whole index.
            List<string> bereik = new List<string>();
            if (o.PlekTekst.Length > 0)
                foreach (string w in o.Wortels) bereik.Add("SCOPE='file:" + w.Replace("'", "''").Replace('\\', '/') + "'");
            // At most 500 rows come back. Vertel therefore says "of meer" when there are 500 hits
            // or more.
            string sql2 = "SELECT TOP 500 System.ItemPathDisplay, System.DateModified, System.Size, System.Kind FROM SystemIndex WHERE " +
                (bereik.Count > 0 ? "(" + string.Join(" OR ", bereik.ToArray()) + ")" : "SCOPE='file:'") + sql;
            try
            {
                using (OleDbConnection cn = new OleDbConnection("Provider=Search.CollatorDSO;Extended Properties='Application=Windows';"))
                {
                    cn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(sql2, cn))
                    using (OleDbDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            Treffer t = new Treffer();
                            t.Pad = r[0] as string;
                            if (string.IsNullOrEmpty(t.Pad)) continue;
                            // A value that can't be converted keeps its default: DateTime.MinValue
                            // for the date and 0 for the size.
                            try { t.Tijd = Convert.ToDateTime(r[1]).ToLocalTime(); } catch { }
                            try { t.Grootte = Convert.ToInt64(r[2]); } catch { }
                            // Whether a hit is a folder is decided by looking on disk, not by
                            // System.Kind.
                            t.Map = Directory.Exists(t.Pad);
                            t.Score = Score(Path.GetFileNameWithoutExtension(t.Pad), o.Naam);
                            uit.Add(t);
                        }
                }
            }
            catch (Exception e)
            {
                SpraakLog.Schrijf("Zoeken", e.Message);
                fout = Engels.T("Zoeken in de tekst van bestanden lukt niet: de zoekindex van Windows werkt niet op deze computer. Zoek op de naam, bijvoorbeeld: zoek bestand belasting.", "Searching inside files doesn't work: the Windows search index isn't working on this computer. Search by name, for example: find file taxes.");
            }
            return uit;
        }

        /// <summary>
        /// Binary units with one decimal, in English or Dutch format. Example: 1572864 gives "1.5
        /// MB" or "1,5 MB", and anything under 1 kB shows as "1 kB".
        /// </summary>
        private static string Grootte(long b)
        {
            if (b >= 1073741824L) return (b / 1073741824.0).ToString("0.0", Engels.Aan ? Engels.EN : new CultureInfo("nl-NL")) + " GB";
            if (b >= 1048576L) return (b / 1048576.0).ToString("0.0", Engels.Aan ? Engels.EN : new CultureInfo("nl-NL")) + " MB";
            return Math.Max(1L, b / 1024L) + " kB";
        }

        /// <summary>
        /// Today and yesterday are shown with the clock time, and other dates as day, month and
        /// year in the chosen language.
        /// </summary>
        private static string Datum(DateTime d)
        {
            if (d.Date == DateTime.Today) return Engels.T("vandaag om " + d.ToString("HH:mm"), "today at " + d.ToString("h:mm tt", Engels.EN));
            if (d.Date == DateTime.Today.AddDays(-1)) return Engels.T("gisteren om " + d.ToString("HH:mm"), "yesterday at " + d.ToString("h:mm tt", Engels.EN));
            return d.ToString(Engels.Aan ? "MMMM d, yyyy" : "d MMMM yyyy", Engels.Aan ? Engels.EN : new CultureInfo("nl-NL"));
        }

        /// <summary>
        /// Builds the answer text. It describes what was looked for, sorts the hits, stores the
        /// first ten for the open command and lists them.
        /// </summary>
        private static string Vertel(Opdracht o, List<Treffer> gevonden, bool index)
        {
            string wat = o.SoortNaam.Length > 0 ? o.SoortNaam : Engels.T("bestanden", "files");
            string beschrijving = wat
                + (o.Naam.Length > 0 ? Engels.T(" met " + o.Naam + " in de naam", " with " + o.Naam + " in the name") : "")
                + (o.Inhoud != null ? Engels.T(" waarin " + o.Inhoud + " staat", " containing " + o.Inhoud) : "")
                + (o.DatumTekst.Length > 0 ? " " + o.DatumTekst : "")
                + (o.PlekTekst.Length > 0 ? " " + o.PlekTekst : "");
            // When nothing was found in the default folders, the answer names those folders and
            // suggests searching the whole computer.
            if (gevonden.Count == 0)
                return Engels.T("Ik heb geen " + beschrijving + " gevonden.", "I found no " + beschrijving + ".")
                    + (o.PlekTekst.Length == 0 ? Engels.T(" Ik heb gezocht in Bureaublad, Documenten, Downloads, Afbeeldingen, Muziek, Video's en op USB-sticks. Zeg op de hele computer om overal te zoeken.", " I searched Desktop, Documents, Downloads, Pictures, Music, Videos and USB sticks. Say on the whole computer to search everywhere.") : "");

            // "groot" sorts by size, biggest first. "oud" sorts oldest first. "nieuw", or equal
            // scores, sorts newest first. Otherwise the higher Score comes first, so an exact name
            // match leads.
            gevonden.Sort((x, y) => o.Sorteer == "groot" ? y.Grootte.CompareTo(x.Grootte) : (o.Sorteer == "oud" ? x.Tijd.CompareTo(y.Tijd) : (o.Sorteer == "nieuw" || x.Score == y.Score ? y.Tijd.CompareTo(x.Tijd) : y.Score.CompareTo(x.Score))));
            // Only the first ten are kept, so "open nummer" can reach at most 10.
            laatste = gevonden.GetRange(0, Math.Min(10, gevonden.Count));
            laatsteTijd = DateTime.Now;

            StringBuilder antw = new StringBuilder();
            // Separate wording for 1 hit, up to 10 hits, and more than 10 hits. The last case adds
            // "of meer" at 500, the index row limit.
            antw.Append(gevonden.Count == 1 ? Engels.T("Ik heb 1 ding gevonden:", "I found 1 item:") : (gevonden.Count > 10 ? Engels.T("Ik heb " + gevonden.Count + (gevonden.Count >= 500 ? " of meer" : "") + " " + wat + " gevonden. Dit zijn de eerste 10:", "I found " + gevonden.Count + (gevonden.Count >= 500 ? " or more" : "") + " " + wat + ". Here are the first 10:") : Engels.T("Ik heb " + gevonden.Count + " " + wat + " gevonden:", "I found " + gevonden.Count + " " + wat + ":")));
            for (int i = 0; i < laatste.Count; i++)
            {
                Treffer t = laatste[i];
                string map = Path.GetDirectoryName(t.Pad.TrimEnd('\\'));
                antw.Append("\r\n").Append(i + 1).Append(". ").Append(Path.GetFileName(t.Pad.TrimEnd('\\'))).Append(t.Map ? Engels.T(" (map)", " (folder)") : "")
                    .Append(Engels.T(", in ", ", in ")).Append(map == null ? "" : ProgrammasEnMappen.MooiPad(map))
                    .Append(", ").Append(Datum(t.Tijd));
                // Sizes are shown only for files, and only when size was part of the request.
                if (!t.Map && (o.Sorteer == "groot" || o.Minimaal >= 0 || o.Maximaal >= 0)) antw.Append(", ").Append(Grootte(t.Grootte));
            }
            antw.Append("\r\n").Append(Engels.T("Zeg open nummer 1 om het te openen, of open de map van nummer 1.", "Say open number 1 to open it, or open the folder of number 1."));
            // Marks answers that came from the index, which may include places outside the walked
            // folders.
            if (index) antw.Append(Engels.T(" (Gevonden met de zoekindex van Windows.)", " (Found with the Windows search index.)"));
            return antw.ToString();
        }
    }
}
