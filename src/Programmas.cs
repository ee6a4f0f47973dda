using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Programma's starten en sluiten.
    //
    // De klant vraagt in gewone woorden. De zoeker leest alle programma's die
    // op deze computer staan: het Startmenu en de map Apps (waar programma's
    // uit de Microsoft Store altijd naartoe gaan). Zo vindt hij wat op deze
    // computer staat, zonder een vaste lijst met programmanamen.
    //
    // Erbij zitten bijnamen: "rekenmachine" is de CalculatorApp, "kladblok" is
    // notepad.exe, "foto's" is de Foto's-app.
    internal static class Programmas
    {
        private const string Groep = "Programma's en mappen";

        // Bevel aan een venster om zichzelf te sluiten.
        private const uint WM_CLOSE = 0x0010;

        // Woorden die horen bij het besturen van een programma, niet bij een
        // programma zelf: "open het document", "start de timer", "ik wil
        // luisteren".
        private const string GeenProgramma =
            @"^(?:de\s+|het\s+|mijn\s+)?(?:computer|pc|laptop|windows|radio|muziek|timer|wekker\s+om.*|opname|downloaden|download|met\s+.*|dicteren|luisteren|praten|geluid|het geluid|maatje|belderel|documenten|downloads|afbeeldingen|bureaublad|prullenbak|map\s+.*|de map\s+.*|agenda|mijn agenda|kalender|nummer\s+\d+|\d+|bestand\s+.*|website\s+.*|wifi|bluetooth|internet|vergrootglas|verteller|scherm|beeldscherm|cd lade|lade)$";

        // Dit doet Maatje zelf.
        private const string EigenFunctie =
            @"^(?:outlook|outlook classic|nieuwe outlook|de nieuwe outlook|chrome|google chrome|firefox|edge|microsoft edge|brave|opera|vivaldi|browser|de browser|internet|kladblok|rekenmachine|verkenner|taakbeheer|configuratiescherm|mediaspeler|media player|windows media player|mail|e mail|email)$";

        public static void Registreer()
        {
            // The test and the action both call OpenTreffer with threshold 70 on the same
            // question, so the action runs only for a request that passed the test.
            Functies.Speciaal(
                "P28",
                Groep, "Programma openen",
                "open word, start spotify, ik wil werken met excel, kun je paint opstarten",
                20,
                v => OpenTreffer(v, 70) != null,
                v => Open(OpenTreffer(v, 70)));

            // Sluit runs SluitTreffer again itself. The test here only decides whether this entry
            // takes the question.
            Functies.Speciaal(
                "P29",
                Groep, "Programma sluiten",
                "sluit word, word afsluiten, maak kladblok dicht, sluit dit venster, sluit alle programma's",
                5,
                v => SluitTreffer(v) != null,
                Sluit);
        }

        /// <summary>
        /// Null input becomes an empty string, so callers can pass missing text.
        /// </summary>
        static string Norm(string s)
        {
            // De echte apostrof (’) is niet "'" voor een vergelijking, en een
            // vaste tekst past nooit op wat je gesproken hebt.
            return Hulpjes.Normaliseer((s ?? "").Replace('’', '\''));
        }

        // --- De lijst met programma's -------------------------------------------
        private class App
        {
            public string Naam;     // iets wat genoemd kan worden
            public string Norm;     // genormaliseerd
            public string Doel;     // snelkoppeling, programma of app-URL
        }

        private static List<App> apps;
        private static DateTime appsTijd;

        private static List<App> Apps()
        {
            // The list is cached for ten minutes, so a program installed after a scan can stay
            // unfindable until the cache runs out. A scan that found nothing is cached just the
            // same.
            if (apps != null && (DateTime.Now - appsTijd).TotalMinutes < 10)
                return apps;

            var lijst = new List<App>();
            var gezien = new HashSet<string>();

            string[] mappen =
            {
                Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)
            };
            foreach (string map in mappen)
            {
                if (string.IsNullOrEmpty(map) || !Directory.Exists(map)) continue;
                try
                {
                    foreach (string pad in Directory.GetFiles(map, "*.*", SearchOption.AllDirectories))
                    {
                        string ext = Path.GetExtension(pad).ToLowerInvariant();
                        // Only shortcut-like files count as programs. Any other file in the Start
                        // menu is ignored.
                        if (ext != ".lnk" && ext != ".url" && ext != ".appref-ms") continue;

                        string naam = Path.GetFileNameWithoutExtension(pad);
                        // The match is on any part of the name, so every shortcut whose name
                        // merely contains, for example, "help" is left out too.
                        if (Regex.IsMatch(naam, @"uninstall|verwijder|de-?installeer|readme|lees mij|help|website|documentation|release notes|license|licentie", RegexOptions.IgnoreCase))
                            continue;

                        string n = Norm(naam);
                        // Duplicates are judged on the normalized name, and the first one found
                        // wins. The user's Start menu is read before the common one, and both come
                        // before the Apps folder, so a shortcut beats a Store entry with the same
                        // name.
                        if (n.Length == 0 || !gezien.Add(n)) continue;

                        lijst.Add(new App { Naam = naam, Norm = n, Doel = pad });
                    }
                }
                catch { }
            }

            // De map Apps: hier gaan alle programma's uit de Microsoft Store
            // (Word, Excel, Rekenmachine, het Knipprogramma...) heen.
            try
            {
                // This is late-bound COM. If creating or walking the shell fails, the list keeps
                // only the Start-menu entries.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                dynamic map = shell.NameSpace("shell:AppsFolder");
                foreach (dynamic item in map.Items())
                {
                    string naam = item.Name;   // weergavenaam
                    string pad = item.Path;    // AppUserModelID
                    string n = Norm(naam);
                    // An Apps-folder entry whose normalized name already came from a shortcut is
                    // skipped, so the shortcut stays the target for that name.
                    if (n.Length == 0 || string.IsNullOrEmpty(pad) || !gezien.Add(n)) continue;
                    if (Regex.IsMatch(naam, @"uninstall|verwijder", RegexOptions.IgnoreCase)) continue;
                    // The "shell:AppsFolder\" prefix is the marker that Open and StartDoel use to
                    // send the start through explorer.exe instead of shell-executing a file.
                    lijst.Add(new App { Naam = naam, Norm = n, Doel = "shell:AppsFolder\\" + pad });
                }
            }
            catch { }

            // The result replaces the cache even when it is empty.
            apps = lijst;
            appsTijd = DateTime.Now;
            return apps;
        }

        // De bijnamen die de klant gebruikt, ook als het programma anders heet.
        // De sleutel is wat je gezegd hebt, de waarden zijn wat in Apps() staat.
        private static readonly string[,] Bijnamen =
        {
            { "word", "microsoft word|word|winword" },
            { "excel", "microsoft excel|excel" },
            { "powerpoint", "microsoft powerpoint|powerpoint|powerpnt" },
            { "outlook", "outlook" },
            { "rekenmachine", "rekenmachine|calculator|calculatorapp" },
            { "calculator", "rekenmachine|calculator|calculatorapp" },
            { "kladblok", "kladblok|notepad" },
            { "paint", "paint|mspaint" },
            { "knipprogramma", "knipprogramma|snipping tool|knipprogramma en schets|screensketch" },
            { "fotos", "foto s|fotos|photos|microsoft photos" },
            { "foto app", "foto s|fotos|photos" },
            { "klok", "klok|alarmen en klok|alarms clock|clock|time" },
            { "wekker", "klok|alarmen en klok|alarms clock|clock" },
            { "camera", "camera|windowscamera" },
            { "kaarten", "kaarten|maps|windows maps" },
            { "instellingen", "instellingen|settings|systemsettings" },
            { "geluidsrecorder", "geluidsrecorder|spraakrecorder|sound recorder|voice recorder" },
            { "spraakrecorder", "geluidsrecorder|spraakrecorder|sound recorder|voice recorder" },
            { "opdrachtprompt", "opdrachtprompt|command prompt|cmd" },
            { "terminal", "terminal|windows terminal|windowsterminal" },
            { "winkel", "microsoft store|store|winstore" },
            { "store", "microsoft store|store|winstore" },
            { "edge", "microsoft edge|edge|msedge" },
            { "chrome", "google chrome|chrome" },
            { "firefox", "mozilla firefox|firefox" },
            { "mediaspeler", "media player|mediaspeler|windows media player|wmplayer" },
            { "media player", "media player|mediaspeler|windows media player|wmplayer" },
            { "taakbeheer", "taakbeheer|task manager|taskmgr" },
            { "verteller", "verteller|narrator" },
            { "vergrootglas", "vergrootglas|magnifier|magnify" },
            { "spraak naar tekst", "spraak naar tekst|spraaknaartekst" },
            { "audio editor", "kees audio editor|audio editor" },
            { "jaws", "jaws" },
            { "nvda", "nvda" },
            { "teams", "microsoft teams|teams|ms teams" },
            { "whatsapp", "whatsapp" },
            { "spotify", "spotify" }
        };

        // De namen waarop je mag zoeken: wat je gezegd hebt, en als het een
        // bijnaam is ook het echte programma.
        static List<string> Namen(string wat)
        {
            string w = Norm(wat);
            var alles = new List<string> { w };
            for (int i = 0; i < Bijnamen.GetLength(0); i++)
            {
                // A row applies when its key equals what was said or when what was said fully
                // matches one of its alternatives. For example, "notepad" matches the kladblok row
                // and adds "kladblok" and "notepad". The alternatives are joined into a pattern as
                // they stand.
                if (Bijnamen[i, 0] == w || Regex.IsMatch(w, @"^(?:" + Bijnamen[i, 1] + ")$"))
                    foreach (string ander in Bijnamen[i, 1].Split('|'))
                        if (!alles.Contains(ander)) alles.Add(ander);
            }
            return alles;
        }

        // Hoe goed een naam bij wat gezegd is past. Volgorde van wat beter is:
        // precies (100), begint zo (85), zelfde woorden (75), begint ermee (70),
        // alle woorden erin (65), erin voorgekomen (50).
        static int Past(string naam, List<string> gezocht)
        {
            int beste = 0;
            foreach (string nodig in gezocht)
            {
                if (nodig.Length == 0) continue;
                int pas = 0;
                // Worked scores: "word" against "microsoft word" ends with " word" and gives 85.
                // "spoti" against "spotify" is a four-plus-letter prefix and gives 70. "soft"
                // against "microsoft word" gives 0, because the substring rule needs five letters.
                if (naam == nodig) pas = 100;
                else if (naam.StartsWith(nodig + " ") || naam.EndsWith(" " + nodig)) pas = 85;
                else if ((" " + naam + " ").Contains(" " + nodig + " ")) pas = 75;
                else if (nodig.Length >= 4 && naam.StartsWith(nodig)) pas = 70;               // "spoti" -> Spotify
                else
                {
                    bool allemaal = true;
                    foreach (string deel in nodig.Split(' '))
                        if (!(" " + naam + " ").Contains(" " + deel + " ")) { allemaal = false; break; }
                    // The 65 score applies only to multi-word names with every word present. A
                    // single word that is present already scored 75 above.
                    if (allemaal && nodig.Contains(" ")) pas = 65;
                    else if (nodig.Length >= 5 && naam.Contains(nodig)) pas = 50;
                }
                // The highest score over all searched names counts, so a nickname can lift a match
                // that the spoken word alone would miss.
                if (pas > beste) beste = pas;
            }
            return beste;
        }

        // Een venster dat open staat, met het programma erachter.
        private class Venster
        {
            public Process Proces;
            public string Naam;
            public string Titel;
        }

        static App Beste(string wat, int minimaal)
        {
            var gezocht = Namen(wat);
            App beste = null;
            int score = 0;
            foreach (App a in Apps())
            {
                int pas = Past(a.Norm, gezocht);
                // On equal scores the shorter normalized name wins. "paint" against "paint" and
                // "paint 3d" prefers "paint". The first app only replaces the null best when its
                // score is above zero.
                if (pas > score || (pas == score && pas > 0 && beste != null && a.Norm.Length < beste.Norm.Length))
                { score = pas; beste = a; }
            }
            // The threshold is 70 when deciding whether a request is about opening at all, and 50
            // for AlsProgramma, Open and the self-test.
            return score < minimaal ? null : beste;
        }

        // --- Herkennen wat gevraagd wordt --------------------------------------
        // "Open Word", "start de verkenner", "ik wil werken met excel",
        // "kun je paint opstarten". Het woord open/start staat er NIET vóór in
        // alle omschrijvingen: "Word openen" moet óók Word openen.
        public static Antwoord AlsProgramma(Vraag v)
        {
            string prog = OpenTreffer(v, 50);
            return prog == null ? null : Open(prog);
        }

        // Welk programma bedoelt de klant met deze vraag?
        //
        // Eerst verwijderen wat er niets aan het programma zelf zegt:
        // "kun je" aan het begin, en het woord dat het doel is: "open",
        // "starten", "opstarten", "ga naar", "ik wil werken met". Daarná
        // kijken is veiliger dan "starten" schrappen in de zin zelf:
        // "start het startmenu" verdwijnt dan niet tot "het menu".
        //
        // Eén gedeelte achter het woord, niet de rest van de zin:
        //   "open paint"                   paint
        //   "open Microsoft Word"          Microsoft Word
        //   "open spotify"                 spotify
        //   "ik wil werken met excel"      excel
        //   "kun je microsoft word openen" microsoft word
        //   "open documenten"              geen programma
        //   "open nummer 2"                geen programma
        static string OpenTreffer(Vraag v, int minimaal)
        {
            RegexOptions io = RegexOptions.IgnoreCase;
            // Trailing punctuation is removed first, so the patterns can anchor on the last word.
            string s = v.Ruw.Trim().TrimEnd('.', '!', '?').Trim();
            // Beleefd: "Kun je", "Kan je" en "graag" horen niet bij het
            // programma zelf.
            s = Regex.Replace(s, @"^(?:kun\s+je|kan\s+je|wil\s+je|mag\s+ik|graag)\s+(?!open\b|start\b)", "", io);

            // "open het programma Word". Eerst de zinnen met het doelwoord
            // voor het programma.
            var m = Regex.Match(s,
                @"^(?:kun\s+je\s+|kan\s+je\s+|wil\s+je\s+|mag\s+ik\s+|graag\s+)?(?:open|start|lanceer|run|launch|ga\s+naar|ik\s+wil\s+(?:werken\s+met|naar|spelen\s+met)|opstarten|starten|openen)\s+(?:het\s+programma\s+|de\s+app\s+|programma\s+|app\s+|the\s+app\s+|the\s+program\s+)?(.+?)(?:\s+(?:openen|starten|opstarten|op\s+starten|open|starten\s+voor\s+mij|voor\s+mij|voor\s+me|alsjeblieft|graag|please))?$",
                io);
            // De omgekeerde volgorde: "Word openen", "Spotify starten".
            if (!m.Success)
                m = Regex.Match(s,
                    @"^(?:het\s+programma\s+|de\s+app\s+)?(.+?)\s+(?:openen|starten|opstarten)(?:\s+(?:alsjeblieft|graag|voor\s+mij))?$",
                    io);
            // Dit raakt bewust ook mappen ("open documenten") en sites en bestanden.
            if (!m.Success)
                m = Regex.Match(s, @"^(?:open|start)\s+(?:up\s+)?(.+)$|^(.+?)\s+(?:open|starten)$", io);
            if (!m.Success) return null;

            // Group 2 exists only in the last fallback pattern, where the program name can sit
            // before "open". The two groups never both match, so joining them yields the one that
            // did.
            string wat = (m.Groups[1].Value + (m.Groups.Count > 2 ? m.Groups[2].Value : "")).Trim();
            // "een", "de", "het" e.d. weghalen.
            wat = Regex.Replace(wat, @"^(?:het|de|een|mijn|the|my)\s+", "", io).Trim();

            // A single character is never treated as a program name.
            if (wat.Length < 2) return null;
            string n = Norm(wat);
            // Niet bij iets van de computer zelf of een eigen functie van Maatje.
            if (Regex.IsMatch(n, GeenProgramma)) return null;
            if (Regex.IsMatch(n, EigenFunctie)) return null;

            // Websites, paden en bestanden zijn geen programma's, ook al staan
            // ze soms in het Startmenu of de map Apps.
            if (Regex.IsMatch(wat, @"\.(?:nl|com|org|be|net|eu|de|uk)\b|^www\.|\\|/|\.\w{2,4}$", io))
                return null;
            // "Open de map in downloads" en dergelijke openen geen programma.
            if (Regex.IsMatch(n, @"\b(?:in|op|met|naar)\b")) return null;

            // Passen bij een programma dat op deze computer staat. Anders is het
            // iets anders: een nummer, een woord uit een lijst, een afspeellijst.
            if (Beste(wat, minimaal) == null) return null;

            // This returns the spoken text, not the app. Open looks the app up again at threshold
            // 50, which any text that passed here at 70 or 50 also passes.
            return wat;
        }

        private static Antwoord Open(string wat)
        {
            App a = Beste(wat, 50);
            if (a == null)
                return Antwoord.Info(Engels.T(
                    "Ik kan het programma " + wat + " niet vinden op deze computer.",
                    "I can't find the program " + wat + " on this computer."));

            return Antwoord.Nu(() =>
            {
                bool ok;
                // Store apps have no file to shell-execute. explorer.exe is given the shell path
                // instead.
                if (a.Doel.StartsWith("shell:", StringComparison.OrdinalIgnoreCase))
                {
                    // Programma uit de Microsoft Store (Knipprogramma, Rekenmachine...):
                    // explorer opent de app.
                    ok = Hulpjes.Start("explorer.exe", a.Doel);
                }
                else ok = Start(a.Doel);

                return ok
                    ? Engels.T("Ik open " + a.Naam + ".", "Opening " + a.Naam + ".")
                    : Engels.T("Het lukte niet om " + a.Naam + " te openen.", "Couldn't open " + a.Naam + ".");
            });
        }

        private static bool Start(string pad)
        {
            try
            {
                Process p = new Process();
                // UseShellExecute is needed because .lnk, .url and .appref-ms are not executables
                // and only the shell can follow them.
                p.StartInfo = new ProcessStartInfo(pad) { UseShellExecute = true };
                p.Start();
                return true;
            }
            catch { return false; }
        }

        // Het doel van het eerste programma in de lijst waarvan het doel of de
        // naam deel bevat. Geeft null als het er niet is.
        internal static string DoelMet(string deel)
        {
            try
            {
                foreach (App a in Apps())
                    if (a.Doel.IndexOf(deel, StringComparison.OrdinalIgnoreCase) >= 0
                        || a.Naam.IndexOf(deel, StringComparison.OrdinalIgnoreCase) >= 0)
                        return a.Doel;
            }
            catch { }
            // Null also comes back when the scan threw.
            return null;
        }

        // Start een doel uit de lijst, ook een app uit de map Apps. Geeft true
        // als het lukt.
        internal static bool StartDoel(string doel)
        {
            // Null or empty never starts anything.
            if (string.IsNullOrEmpty(doel)) return false;
            if (!doel.StartsWith("shell:", StringComparison.OrdinalIgnoreCase))
                return Start(doel);
            return Hulpjes.Start("explorer.exe", doel);
        }

        // Wat er dan dicht moet: een geopend venster waarvan de titel of het
        // programma bij wat er genoemd is past.
        static List<Venster> Vensters(string wat)
        {
            var gezocht = Namen(wat);
            var gevonden = new List<Venster>();
            int beste = 0;

            int eigen = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Processes without a main window are background work and cannot be closed by
                    // name. Explorer is skipped here because its windows are closed through the
                    // shell with "@verkenner".
                    if (p.Id == eigen || p.MainWindowHandle == IntPtr.Zero) continue;
                    if (p.ProcessName.Equals("explorer", StringComparison.OrdinalIgnoreCase)) continue;
                    string titel = p.MainWindowTitle ?? "";
                    if (titel.Length == 0) continue;

                    string omschrijving = "";
                    // Reading MainModule can throw for some processes, such as elevated ones. Then
                    // the process name stands in.
                    try { omschrijving = p.MainModule.FileVersionInfo.FileDescription ?? ""; } catch { }

                    int pas = Math.Max(Past(Norm(p.ProcessName), gezocht),
                              Math.Max(Past(Norm(omschrijving), gezocht),
                                       Past(Norm(titel), gezocht)));
                    // Staat wat genoemd is letterlijk in de titel, dan telt het ook.
                    if (pas < 50 && Norm(wat).Length >= 4 && Norm(titel).Contains(Norm(wat)))
                        pas = 60;
                    if (pas < 50) continue;

                    var v = new Venster { Proces = p, Titel = titel,
                                          Naam = omschrijving.Length > 0 ? omschrijving : p.ProcessName };
                    // Only the best-scoring windows are kept. Ties are all kept, so two Word
                    // windows both close.
                    if (pas > beste) { beste = pas; gevonden.Clear(); }
                    if (pas == beste) gevonden.Add(v);
                }
                catch { }
            }
            return gevonden;
        }

        // Wat er gesloten moet worden: "@venster" voor het venster dat voorin
        // stond, "@alles" voor alle programma's, "@verkenner" voor alle
        // verkennervensters, anders de naam van het programma.
        static string SluitTreffer(Vraag v)
        {
            RegexOptions io = RegexOptions.IgnoreCase;
            // Fixed phrases are tested on v.T, while program names are taken from the raw text s
            // so their spelling is shown back as said.
            string s = v.Ruw.Trim().TrimEnd('.', '!', '?').Trim();
            string t = v.T;

            // "Dit venster sluiten" sluit het venster dat voorin stond.
            if (Regex.IsMatch(t, @"^(?:sluit|close)\s+(?:dit|het|dat|the|this)\s+(?:venster|scherm|programma|window|program)(?:\s+af)?$|^(?:dit|het)\s+(?:venster|programma)\s+(?:sluiten|afsluiten|dicht)$|^(?:maak|doe)\s+(?:dit|het)\s+(?:venster|programma)\s+dicht$"))
                return "@venster";

            // "Sluit alle programma's" en "sluit alle vensters": sluit netjes af
            // wat op dit moment open staat, en vraagt of er iets bewaard moet worden.
            if (Regex.IsMatch(t, @"^(?:sluit|close)\s+(?:alle|all)\s+(?:programma s|programmas|programma|vensters|apps|programs|windows)(?:\s+af)?$|^(?:alle)\s+(?:programma s|programmas|vensters)\s+(?:sluiten|afsluiten|dicht)$"))
                return "@alles";

            var m = Regex.Match(s,
                @"^(?:kun\s+je\s+|kan\s+je\s+|wil\s+je\s+)?(?:sluit|beëindig|beeindig|stop|close|quit|exit|kill)\s+(?:het\s+programma\s+|de\s+app\s+|programma\s+|app\s+|the\s+app\s+)?(.+?)(?:\s+(?:af|sluiten|afsluiten|dicht|maken|alsjeblieft|graag|please))*$",
                io);
            // "Maak Paint dicht", "doe Paint dicht".
            if (!m.Success)
                m = Regex.Match(s, @"^(?:kun\s+je\s+|kan\s+je\s+|wil\s+je\s+)?(?:maak|doe)\s+(?:het\s+programma\s+)?(.+?)\s+dicht$", io);
            if (!m.Success)
                m = Regex.Match(s,
                    @"^(?:het\s+programma\s+|de\s+app\s+)?(.+?)\s+(?:sluiten|afsluiten|dichtdoen|dicht\s+doen|dichtmaken|dicht\s+maken|beëindigen|beeindigen|stoppen|close)$",
                    io);
            if (!m.Success) return null;
            string wat = Regex.Replace(m.Groups[1].Value.Trim(), @"^(?:het|de|een|mijn|the|my)\s+", "", io).Trim();
            // Only GeenProgramma is applied here, not EigenFunctie, so Maatje's own targets such
            // as kladblok can still be closed by name.
            if (wat.Length < 2 || Regex.IsMatch(Norm(wat), GeenProgramma)) return null;

            // Alle verkennervensters tegelijk.
            if (Regex.IsMatch(Norm(wat), @"^(?:verkenner|explorer|file explorer|alle mappen|mappen|alle verkennervensters)$"))
                return "@verkenner";

            // Moet open staan, of bij een programma op deze computer passen.
            if (Vensters(wat).Count > 0 || Beste(wat, 70) != null) return wat;
            // Of het is een bekende bijnaam.
            for (int i = 0; i < Bijnamen.GetLength(0); i++)
                if (Bijnamen[i, 0] == Norm(wat)) return wat;
            return null;
        }

        static string Hoofdletter(string s)
        {
            // An empty string is returned unchanged, without indexing.
            return s.Length == 0 ? s : char.ToUpper(s[0]) + s.Substring(1);
        }

        // De vensters die bij "Sluit alle programma's" dichtgaan: alles wat
        // open staat met een hoofdvenster, behalve Maatje zelf, de shell en
        // de hulpmiddelen voor schermlezen en vergroten.
        static List<Venster> AlleVensters()
        {
            var gevonden = new List<Venster>();
            int eigen = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id == eigen || p.MainWindowHandle == IntPtr.Zero) continue;
                    if (string.IsNullOrEmpty(p.MainWindowTitle)) continue;
                    string k = p.ProcessName.ToLowerInvariant();
                    // Shell processes, screen readers and the magnifier never close with "all
                    // programs", so the user keeps both the desktop and their assistive tools.
                    if (k == "explorer" || k == "applicationframehost" || k == "textinputhost" ||
                        k == "shellexperiencehost" || k == "searchhost" || k == "startmenuexperiencehost" ||
                        k == "jfw" || k == "nvda" || k == "narrator" || k == "magnify")
                        continue;
                    var v = new Venster { Proces = p, Titel = p.MainWindowTitle };
                    string oms = "";
                    try { oms = p.MainModule.FileVersionInfo.FileDescription ?? ""; } catch { }
                    v.Naam = oms.Length > 0 ? oms : p.ProcessName;
                    gevonden.Add(v);
                }
                catch { }
            }
            return gevonden;
        }

        static Antwoord Sluit(Vraag v)
        {
            string wat = SluitTreffer(v);

            // Alle vensters van de verkenner sluiten.
            if (wat == "@verkenner")
            {
                return Antwoord.Nu(() =>
                {
                    int n = 0;
                    try
                    {
                        dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                        var vensters = new List<dynamic>();
                        // The windows are copied out first because quitting one changes the live
                        // shell collection while it is being walked.
                        foreach (dynamic w in shell.Windows()) vensters.Add(w);
                        foreach (dynamic w in vensters)
                        {
                            try
                            {
                                // shell.Windows() can hold windows that are not from explorer.exe.
                                // Only those whose host is explorer.exe are quit.
                                string pad = (string)w.FullName ?? "";
                                if (Path.GetFileName(pad).Equals("explorer.exe", StringComparison.OrdinalIgnoreCase))
                                { w.Quit(); n++; }
                            }
                            catch { }
                        }
                    }
                    catch { }
                    // The wording depends on the count: one, none, or n windows.
                    return n == 1
                        ? Engels.T("Ik heb de verkenner gesloten.", "I closed File Explorer.")
                        : n == 0
                            ? Engels.T("Er staat geen verkenner open.", "No File Explorer windows are open.")
                            : Engels.T("Ik heb " + n + " verkennervensters gesloten.", "I closed " + n + " File Explorer windows.");
                });
            }

            // "Sluit dit venster" sluit het venster dat op dit moment voorin
            // stond, niet het programma Maatje.
            if (wat == "@venster")
            {
                IntPtr doel = Hulpjes.VorigVenster;
                // A zero handle, or one whose window has since closed, gives an explanation
                // instead of a question.
                if (doel == IntPtr.Zero || !IsWindow(doel))
                    return Antwoord.Info(Engels.T(
                        "Ik weet niet welk venster je bedoelt. Ga eerst naar het venster, en roep Maatje dan op met je sneltoets.",
                        "I don't know which window you mean. Go to the window first, then call Maatje with your shortcut key."));

                // Titles longer than the buffer are cut off. The title only feeds the spoken
                // confirmation.
                var naam = new StringBuilder(512);
                GetWindowText(doel, naam, naam.Capacity);
                string titel = naam.Length > 0 ? naam.ToString() : Engels.T("het venster", "the window");

                return Antwoord.EerstVragen(
                    Engels.T("Ik sluit " + titel + ".", "I'll close " + titel + "."),
                    () =>
                    {
                        // The result of PostMessage is not read, so the reply says closed even
                        // when the window did not respond.
                        PostMessage(doel, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        return Engels.T(
                            "Ik heb " + titel + " gesloten. Was er nog iets niet bewaard, dan vraagt het programma of je het wilt opslaan.",
                            "I closed " + titel + ". If something wasn't saved, the program will ask whether you want to save it.");
                    });
            }

            // For a named program only the best-matching windows are listed; "@alles" takes every
            // eligible window.
            var lijst = wat == "@alles" ? AlleVensters() : Vensters(wat);
            if (lijst.Count == 0)
                return Antwoord.Info(wat == "@alles"
                    ? Engels.T("Er staan geen andere programma's open.", "No other programs are open.")
                    : Engels.T(Hoofdletter(wat) + " staat niet open.", Hoofdletter(wat) + " isn't open."));

            // Elke programmanaam één keer noemen: "2 vensters van Word".
            var namen = new List<string>();
            // The names keep first-seen order, and each program is named once however many windows
            // it has.
            foreach (Venster w in lijst) if (!namen.Contains(w.Naam)) namen.Add(w.Naam);
            string welke = string.Join(Engels.T(" en ", " and "), namen.ToArray());

            string vraag = wat == "@alles"
                ? Engels.T("Ik sluit alle programma's: " + string.Join(", ", namen.ToArray()) + ".",
                          "I'll close all programs: " + string.Join(", ", namen.ToArray()) + ".")
                : lijst.Count > 1
                    ? Engels.T("Ik sluit " + lijst.Count + " vensters van " + welke + ".",
                              "I'll close " + lijst.Count + " windows of " + welke + ".")
                    : Engels.T("Ik sluit " + welke + " (" + lijst[0].Titel + ").",
                              "I'll close " + welke + " (" + lijst[0].Titel + ").");

            Func<string> doen = () =>
            {
                int gelukt = 0;
                foreach (Venster w in lijst)
                {
                    // CloseMainWindow only asks. It returns false when the main window cannot take
                    // the request, and such windows are not counted.
                    try { if (w.Proces.CloseMainWindow()) gelukt++; }   // netjes afsluiten, niet eruit smijten
                    catch { }
                }
                return gelukt == 0
                    ? Engels.T("Het lukte niet om " + welke + " te sluiten.", "Couldn't close " + welke + ".")
                    : Engels.T("Ik heb " + (wat == "@alles" ? "alle programma's" : welke)
                               + " gesloten. Was er nog iets niet bewaard, dan vraagt het programma of je het wilt opslaan.",
                               "I closed " + (wat == "@alles" ? "all programs" : welke)
                               + ". If something wasn't saved, the program will ask whether you want to save it.");
            };

            // Both paths confirm before acting. Closing everything goes through Belangrijk instead
            // of EerstVragen.
            return wat == "@alles"
                ? Antwoord.Belangrijk(vraag, doen)
                : Antwoord.EerstVragen(vraag, doen);
        }

        #region Proef

        // Schrijft een proef van de zoeker en de herkenning naar een bestand.
        public static int Test(string uitvoer)
        {
            var s = new StringBuilder();
            // The report starts with how many programs the scan found, so an empty scan is visible
            // at once.
            s.Append(Apps().Count + " programma's in het Startmenu en de map Apps.\r\n");
            foreach (string w in new[] { "paint", "kladblok", "notepad", "rekenmachine", "opdrachtprompt", "terminal", "edge", "verteller", "instellingen", "word", "knipprogramma" })
            {
                var a = Beste(w, 50);
                s.Append(w + " => " + (a == null ? "(niet gevonden)" : a.Naam + " | " + a.Doel) + "\r\n");
            }
            foreach (string zin in new[] { "open paint", "start de opdrachtprompt", "ik wil werken met kladblok", "kun je paint opstarten", "paint openen", "open documenten", "open nummer 2", "start de timer" })
            {
                // Each sample sentence runs through the same recognition as a real request, at
                // threshold 50.
                string t = OpenTreffer(new Vraag(zin), 50);
                s.Append(zin + " => " + (t ?? "(geen programma)") + "\r\n");
            }
            // UTF-8 without a byte-order mark. The method always returns 0.
            File.WriteAllText(uitvoer, s.ToString(), new UTF8Encoding(false));
            return 0;
        }
        #endregion

        #region Windows-aanroepen
        // PostMessage en niet SendMessage: het venster moet zelf beslissen wat
        // het doet met het melding, en of er iets niet bewaard is.
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr venster, uint bericht, IntPtr w, IntPtr l);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr venster, StringBuilder tekst, int lengte);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr venster, out uint proces);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr venster);
        #endregion
    }
}
