/*
 * Turns typed Dutch file commands into confirmed file actions: copy, move, zip, unzip, desktop
 * shortcut, rename, delete and listing a zip's contents. Registreer hooks a regex-based test and a
 * handler for each command into Functies. Handlers build a Klus through Begin or BeginMetBron.
 * GaDoor then resolves the names to paths with VindItem, VindDeel or VindIn, and the destination
 * with ProgrammasEnMappen.ZoekPlek. When a name or place is ambiguous or missing, the job is
 * parked in the static field wachtend and resumed by GaVerder on the next reply. Voorstel finally
 * asks for confirmation and runs the real work in a delegate, mostly through
 * Hulpjes.InAchtergrond.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // Alles wat met bestanden en mappen te maken heeft: iets op een andere plek zetten,
    // kopieren, zippen, uitpakken, een nieuwe naam geven, wegdoen, een snelkoppeling maken,
    // en vragen wat er in een zip-bestand zit.
    static class BestandFuncties
    {
        /// <summary>
        /// Group label passed with every registration in Registreer.
        /// </summary>
        const string Groep = "Bestanden";

        /// <summary>
        /// The one job waiting for a reply, such as a number from a choice list or a destination.
        /// Begin, BeginMetPaden and GaVerder clear it, and so does the callback handed to
        /// Functies.Wacht. Because there is only one slot, a new command always replaces whatever
        /// was pending.
        /// </summary>
        static Klus wachtend;

        /// <summary>
        /// Registers the eight commands. Each gets a test lambda that returns true when the request
        /// fits, and a handler lambda that builds the Antwoord.
        /// </summary>
        public static void Registreer()
        {
            // F01 also fires when a pending job accepts the text as a reply, so the copy command
            // doubles as the route back into GaVerder. ZipTreffer must find nothing, so that
            // "kopieer X naar een zip" goes to F03 instead.
            Functies.Speciaal("F01", Groep, "Kopiëren naar", "kopieer brief.docx naar de usb-stick, kopieer alle foto's van de usb-stick naar afbeeldingen", 6,
                v => (KopieerTreffer(v).Success && ZipTreffer(v) == null) || WachtOpAntwoord(v),
                v =>
                {
                    // Repeats the copy test to tell a fresh copy command apart from a reply to a
                    // pending job, since either can make the test lambda true.
                    if (!(KopieerTreffer(v).Success && ZipTreffer(v) == null)) return GaVerder(v);
                    var g = KopieerTreffer(v);
                    // The target group is optional, and null then makes GaDoor ask where to.
                    // Passing true as zeker keeps the request even when the name is not found
                    // anywhere yet.
                    return BeginMetBron("kopieer", g.Groups[1].Value, g.Groups[2].Success ? g.Groups[2].Value : null, true);
                });

            // VerplaatsDelen returns null for anything it cannot read as a move, so it serves as
            // both test and parser.
            Functies.Speciaal("F02", Groep, "Verplaatsen naar", "verplaats brief.docx naar documenten, verplaats brief van downloads naar documenten, verplaats alle foto's uit downloads naar afbeeldingen, zet rapport in de map Werk, knip brief en plak in documenten", 6,
                v => VerplaatsDelen(v) != null,
                v =>
                {
                    var d = VerplaatsDelen(v);
                    // The third element is "zeker" or "twijfel". With "twijfel", BeginMetBron
                    // returns null when no matching file exists, instead of reporting it missing.
                    return BeginMetBron("verplaats", d[0], d[1], d[2] == "zeker");
                });

            Functies.Speciaal("F03", Groep, "Gecomprimeerde (gezipte) map maken", "maak een zip van de map Vakantie", 6,
                v => ZipTreffer(v) != null,
                v =>
                {
                    var d = ZipTreffer(v);
                    // d[0] is what to zip and d[1] an optional destination, such as "de
                    // usb-stick", or null.
                    return Begin("zip", d[0], d[1], null);
                });

            Functies.Speciaal("F04", Groep, "Zip uitpakken", "pak vakantie.zip uit", 6,
                v => UitpakTreffer(v).Success,
                v =>
                {
                    var g = UitpakTreffer(v);
                    // Group 2 only succeeds with "naar/in/op ..." after "uit". Otherwise met stays
                    // null and Voorstel unpacks next to the zip.
                    string met = g.Groups[2].Success ? g.Groups[2].Value : null;
                    return Begin("uitpak", g.Groups[1].Value, met, null);
                });

            // Only group 1 is used. A trailing "op het bureaublad" is absorbed by the pattern
            // because the shortcut always goes on the desktop.
            Functies.Speciaal("F05", Groep, "Snelkoppeling op het bureaublad maken", "maak een snelkoppeling van de map Werk", 6,
                v => SnelkoppelingTreffer(v).Success,
                v => Begin("snelkoppeling", SnelkoppelingTreffer(v).Groups[1].Value, null, null));

            Functies.Speciaal("F06", Groep, "Naam van een bestand of map veranderen", "hernoem brief.docx naar sollicitatie", 6,
                v => HernoemTreffer(v).Success,
                v =>
                {
                    var g = HernoemTreffer(v);
                    // The new name loses surrounding spaces and quotes, then a final period or
                    // exclamation mark. Example: hernoem brief.docx naar "sollicitatie". gives
                    // sollicitatie.
                    return Begin("hernoem", g.Groups[1].Value, null,
                        g.Groups[2].Value.Trim().Trim('"', '“', '”').TrimEnd('.', '!'));
                });

            Functies.Speciaal("F07", Groep, "Bestand of map naar de prullenbak", "gooi brief.docx weg", 6,
                v => WegTreffer(v).Success,
                v =>
                {
                    var g = WegTreffer(v);
                    // "zet ... weg" can mean other things than deleting. The handler returns null
                    // instead of a delete proposal when all three hold: the whole sentence has
                    // that shape, the object has no quote, comma or " en ", and VindItem finds
                    // nothing by that name.
                    if (Regex.IsMatch(v.Ruw, @"^\s*zet\s.+\sweg\s*[.!]?\s*$", RegexOptions.IgnoreCase)
                        && !Regex.IsMatch(g.Groups[1].Value, @"[""“,]|\s+en\s+")
                        && VindItem(g.Groups[1].Value).Count == 0)
                        return null;
                    return Begin("weg", g.Groups[1].Value, null, null);
                });

            Functies.Speciaal("F08", Groep, "Wat zit er in een zip", "wat zit er in vakantie.zip", 6,
                v => InhoudTreffer(v).Success,
                v =>
                {
                    // InhoudTreffer only matches names ending in .zip, so group 1 always carries
                    // that extension.
                    var g = InhoudTreffer(v);
                    return Begin("inhoud", g.Groups[1].Value, null, null);
                });
        }

        // "kopieer brief.docx naar usb-stick". Ook "dupliceer ...", omdat dat datzelfde doet.
        static Match KopieerTreffer(Vraag v)
        {
            // Group 1 is lazy, so the text splits at the first " naar ". "kopieer a naar b naar c"
            // gives source "a" and target "b naar c". Without " naar ", group 2 fails and the
            // target stays open.
            return Regex.Match(v.Ruw, @"^\s*(?:kopieer|kopiëer|kopieren|kopiëren|dupliceer)\s+(.+?)(?:\s+naar\s+(.+?))?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns { source, target or null, "zeker" or "twijfel" }, or null when the sentence is
        /// not a move. The forms are tried from most to least specific, and the first hit wins.
        /// </summary>
        static string[] VerplaatsDelen(Vraag v)
        {
            var o = RegexOptions.IgnoreCase;
            // Sentences about an appointment are left to other commands.
            if (Regex.IsMatch(v.Ruw, @"\bafspraak\b|\bappointment\b", o)) return null;
            // Removes a polite opening and a closing such as "alsjeblieft". "kun je brief naar
            // documenten verplaatsen alsjeblieft." becomes "brief naar documenten verplaatsen".
            var p = Regex.Replace(v.Ruw.Trim().TrimEnd('.', '!').Trim(), @"^(?:kun\s+je|kan\s+je|wil\s+je|graag)\s+", "", o);
            p = Regex.Replace(p, @"\s+(?:voor\s+mij|alsjeblieft|graag)$", "", o);
            Match m;
            // "knip X en plak (het) in Y" is always treated as a certain move.
            m = Regex.Match(p, @"^knip\s+(.+?)\s+en\s+(?:plak|zet)\s+(?:het\s+|hem\s+|ze\s+|die\s+|dat\s+)?(?:in|naar|op)\s+(.+)$", o);
            if (m.Success) return new[] { m.Groups[1].Value, m.Groups[2].Value, "zeker" };
            // "zet/doe/stop X in de map Y" could mean something else, so it is only "twijfel". The
            // target keeps "de map ..." so ZoekPlek receives the full phrase.
            m = Regex.Match(p, @"^(?:zet|doe|stop)\s+(.+?)\s+in\s+((?:de\s+)?(?:sub)?map\s+.+)$", o);
            if (m.Success) return new[] { m.Groups[1].Value, m.Groups[2].Value, "twijfel" };
            // Only one of the two alternatives matches, and the groups of the other have an empty
            // Value. Concatenating 1+3 and 2+4 therefore picks whichever pair matched. Endings
            // with brengen or slepen are marked "twijfel".
            m = Regex.Match(p, @"^(.+?)\s+(?:verplaatsen|verhuizen)\s+naar\s+(.+)$|^(.+?)\s+naar\s+(.+?)\s+(?:verplaatsen|verhuizen|brengen|slepen)$", o);
            if (m.Success) return new[] { m.Groups[1].Value + m.Groups[3].Value, m.Groups[2].Value + m.Groups[4].Value, Regex.IsMatch(p, @"\s(?:brengen|slepen)$", o) ? "twijfel" : "zeker" };
            m = Regex.Match(p, @"^(verplaats|verhuis|verschuif|breng|sleep)\s+(.+)$", o);
            if (!m.Success) return null;
            // Only verplaats and verhuis count as certain. Verschuif, breng and sleep are
            // doubtful.
            string zekerheid = Regex.IsMatch(m.Groups[1].Value, @"^(?:verplaats|verhuis)$", o) ? "zeker" : "twijfel";
            string rest = m.Groups[2].Value;
            // Unlike KopieerTreffer, this splits at the last " naar ". "verplaats a naar b naar c"
            // gives "a naar b" and "c". Adding 6 skips the length of " naar ".
            int i = rest.LastIndexOf(" naar ", StringComparison.OrdinalIgnoreCase);
            if (i > 0) return new[] { rest.Substring(0, i), rest.Substring(i + 6), zekerheid };
            // With no " naar ", falls back to "X in de map Y".
            var m2 = Regex.Match(rest, @"^(.+?)\s+in\s+((?:de\s+)?(?:sub)?map\s+.+)$", o);
            if (m2.Success) return new[] { m2.Groups[1].Value, m2.Groups[2].Value, zekerheid };
            // A null target makes GaDoor ask "Waar naartoe?".
            return new[] { rest, (string)null, zekerheid };
        }

        /// <summary>
        /// Handles source phrases that name a folder ("brief uit downloads") or a whole set ("alle
        /// foto's uit downloads"). Anything else goes on to Begin.
        /// </summary>
        static Antwoord BeginMetBron(string soort, string watTekst, string doelTekst, bool zeker)
        {
            var o = RegexOptions.IgnoreCase;
            string naamBron = watTekst.Trim().Trim('"', '“', '”');
            string bronMap = null;
            // Every "van/uit/in/op" followed by text is a candidate split point. The loop tries
            // the last one first and stops at the first tail that resolves to an existing
            // directory. In "foto's uit vakantie uit downloads", "downloads" is checked before
            // "vakantie uit downloads".
            var mm = Regex.Matches(naamBron, @"\s+(?:van|uit|in|op)\s+(?=\S)", o);
            for (int i = mm.Count - 1; i >= 0; i--)
            {
                var p = ProgrammasEnMappen.ZoekPlek(naamBron.Substring(mm[i].Index + mm[i].Length), true);
                if (p != null && p.Pad != null && Directory.Exists(p.Pad))
                {
                    bronMap = p.Pad;
                    naamBron = naamBron.Substring(0, mm[i].Index).Trim();
                    break;
                }
            }

            // "alle", "al de" or "al mijn" asks for every matching file directly inside bronMap.
            var al = Regex.Match(naamBron, @"^(?:alle|al\s+de|al\s+mijn)\s+(.+)$", o);
            if (al.Success)
            {
                // A set without a folder cannot be resolved, so the user is asked to name one.
                if (bronMap == null) return Antwoord.Info("Uit welke map? Zeg bijvoorbeeld: " +
                    (soort == "kopieer" ? "kopieer" : "verplaats") + " alle foto's uit downloads naar afbeeldingen.");
                string cat;
                string wat = al.Groups[1].Value.Trim();
                // An empty extension list means every file. For other words, Zoeken.ExtensiesVoor
                // supplies the list, and null means the word was not understood.
                var exts = Regex.IsMatch(wat, @"^(?:bestanden|dingen|files)$", o) ? new List<string>() : Zoeken.ExtensiesVoor(wat, out cat);
                if (exts == null) return Antwoord.Info("Welke bestanden? Zeg bijvoorbeeld: alle foto's, alle pdf's, alle muziek, alle documenten, of alle bestanden.");
                var paden = new List<string>();
                try
                {
                    // Only files directly in bronMap count, not subfolders, and hidden or system
                    // files are skipped. Extensions are lowercased before lookup, so they match
                    // only entries written in lower case with the dot.
                    foreach (string p in Directory.GetFiles(bronMap))
                    {
                        if ((File.GetAttributes(p) & (FileAttributes.Hidden | FileAttributes.System)) != 0) continue;
                        if (exts.Count == 0 || exts.Contains(Path.GetExtension(p).ToLowerInvariant())) paden.Add(p);
                    }
                }
                catch { }
                if (paden.Count == 0) return Antwoord.Info("Ik vind geen " + wat + " in " + ProgrammasEnMappen.MooiPad(bronMap) + ".");
                return BeginMetPaden(soort, paden, doelTekst);
            }

            if (bronMap != null)
            {
                // VindIn searches below the named folder only. Several hits park the job with
                // Keuzes set, and since WachtOpPlek is false, the chosen path is added to Bronnen
                // when the user answers.
                var gevonden = VindIn(bronMap, naamBron);
                if (gevonden.Count == 0) return Antwoord.Info("Ik vind " + naamBron + " niet in " + ProgrammasEnMappen.MooiPad(bronMap) + ".");
                if (gevonden.Count > 1)
                {
                    wachtend = new Klus { Soort = soort, DoelTekst = doelTekst, Keuzes = gevonden };
                    Functies.Wacht("bestand", delegate { wachtend = null; });
                    return Antwoord.Info(Keuzelijst("Ik heb " + gevonden.Count + " dingen gevonden met " + naamBron + " in de naam. Welke bedoel je? Typ het nummer.", gevonden));
                }
                return BeginMetPaden(soort, gevonden, doelTekst);
            }

            // An uncertain command with no matching file anywhere returns null rather than a "not
            // found" message.
            if (!zeker && VindItem(naamBron).Count == 0 && VindDeel(naamBron).Count == 0) return null;
            return Begin(soort, naamBron, doelTekst, null);
        }

        /// <summary>
        /// Starts from paths that are already resolved, so GaDoor skips name searching and goes
        /// straight to the destination.
        /// </summary>
        static Antwoord BeginMetPaden(string soort, List<string> paden, string doelTekst)
        {
            wachtend = null;
            var k = new Klus { Soort = soort, DoelTekst = doelTekst };
            k.Bronnen.AddRange(paden);
            return GaDoor(k);
        }

        // Zelfde soort zoektocht als VindItem, maar dan vanaf een bekende map: je zegt waar iets
        // ongeveer zit, en ik hoef niet de hele computer door te zoeken. Het kan ook verder
        // omlaag - "foto's uit vakantie 2024" hoeft niet direct onder downloads te staan.
        static List<string> VindIn(string map, string naam)
        {
            // Exact name matches go in uit, and entries containing every search word go in deel.
            // Exact matches always win over partial ones.
            var uit = new List<string>();
            var deel = new List<string>();
            // Underscores and hyphens become spaces before normalising, so "vakantie_2024" yields
            // the words "vakantie" and "2024".
            var woorden = Hulpjes.Normaliseer(naam.Replace('_', ' ').Replace('-', ' ')).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (woorden.Length == 0) return uit;
            var plan = new Queue<KeyValuePair<string, int>>();
            plan.Enqueue(new KeyValuePair<string, int>(map, 0));
            int bekeken = 0;
            // A breadth-first walk, stopping after 5000 folders have been examined even if the
            // queue still holds more.
            while (plan.Count > 0 && bekeken < 5000)
            {
                var p = plan.Dequeue();
                bekeken++;
                try
                {
                    var alles = new List<string>(Directory.GetFiles(p.Key));
                    var submappen = Directory.GetDirectories(p.Key);
                    alles.AddRange(submappen);
                    foreach (string pad in alles)
                    {
                        string naamIn = Path.GetFileName(pad);
                        // An entry equal to the name, with or without its extension, counts as
                        // exact. The continue keeps it out of the partial list.
                        if (string.Equals(naamIn, naam, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(Path.GetFileNameWithoutExtension(naamIn), naam, StringComparison.OrdinalIgnoreCase)) { uit.Add(pad); continue; }
                        // Dots are also turned into spaces in the entry name, so
                        // "Vakantie-2024.zip" normalises to words that can contain both "vakantie"
                        // and "2024".
                        string nn = Hulpjes.Normaliseer(naamIn.Replace('_', ' ').Replace('-', ' ').Replace('.', ' '));
                        bool allemaal = true;
                        foreach (string w in woorden) if (!nn.Contains(w)) { allemaal = false; break; }
                        if (allemaal) deel.Add(pad);
                    }
                    // Only folders at depth 0 to 2 queue their children, so the deepest folder
                    // listed is three levels below the start.
                    if (p.Value < 3) foreach (string sm in submappen)
                    {
                        // Hidden, system and reparse-point folders are never queued. A folder
                        // whose attributes cannot be read is skipped too.
                        try { if ((File.GetAttributes(sm) & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) != 0) continue; } catch { continue; }
                        plan.Enqueue(new KeyValuePair<string, int>(sm, p.Value + 1));
                    }
                }
                catch { }
            }
            // At most 9 results come back, which keeps any choice list to single digits.
            if (uit.Count > 0) return uit.GetRange(0, Math.Min(9, uit.Count));
            return deel.GetRange(0, Math.Min(9, deel.Count));
        }

        // Zoekt op (een deel van) de naam in de bekende mappen: bureaublad, documenten,
        // downloads, muziek, afbeeldingen en video's.
        public static List<string> VindDeel(string tekst)
        {
            // Leading words like "het bestand", "de map" or "mijn" are removed, so "het bestand
            // brief" searches for "brief".
            string naam = Regex.Replace(tekst.Trim().Trim('"', '“', '”'), @"^(?:het\s+bestand\s+|de\s+map\s+|bestand\s+|map\s+|het\s+|de\s+|mijn\s+)", "", RegexOptions.IgnoreCase).Trim();
            var uit = new List<string>();
            // Names of fewer than 3 characters after normalising return nothing, so one or two
            // letters never start a partial search.
            if (Hulpjes.Normaliseer(naam).Length < 3) return uit;

            // Downloads comes from DownloadMap, not a SpecialFolder value. Unlike VindItem,
            // OneDrive and removable drives are not included here.
            var plekken = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                DownloadMap(),
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
            };
            foreach (string p in plekken)
            {
                if (string.IsNullOrEmpty(p) || !Directory.Exists(p)) continue;
                // Each folder can give up to 9 hits. Duplicates are dropped, and the loop stops
                // once 9 are collected across folders.
                foreach (string g in VindIn(p, naam)) if (!uit.Contains(g)) uit.Add(g);
                if (uit.Count >= 9) break;
            }
            return uit.GetRange(0, Math.Min(9, uit.Count));
        }

        // De woorden waarmee iemand een zip-bestand of een gezipte map kan bedoelen.
        const string ZipWoorden = @"(?:zip|zipbestand|zip-bestand|zip bestand|zipmap|gezipte map|gecomprimeerde(?:\s+\(gezipte\))?\s+map|gecomprimeerd bestand)";

        // "maak een zip van X", "zip X", "comprimeer X", "zet X in een zip".
        static string[] ZipTreffer(Vraag v)
        {
            // Requests about unpacking never count as zipping, which leaves them to F04.
            if (v.Bevat("uitpak", "pak uit", "unzip", "uit elkaar")) return null;
            string r = v.Ruw.Trim().TrimEnd('.', '!');
            Match m;
            string wat = null;
            // First form: "maak (een) zip van/met/voor X".
            m = Regex.Match(r, @"^\s*(?:maak|creëer|creeer)\s+(?:een\s+)?" + ZipWoorden + @"\s+(?:van|met|voor)\s+(.+)$", RegexOptions.IgnoreCase);
            if (m.Success) wat = m.Groups[1].Value;
            else
            {
                // Second form: a leading verb such as "zip X" or "comprimeer X".
                m = Regex.Match(r, @"^\s*(?:zip|comprimeer|comprimeren)\s+(.+)$", RegexOptions.IgnoreCase);
                if (m.Success) wat = m.Groups[1].Value;
                else
                {
                    // Third form: "zet X in een zip ...". Group 2 keeps the text after the zip
                    // word, so "zet foto's in een zip naar de usb-stick" gives "foto's" + " naar
                    // de usb-stick".
                    m = Regex.Match(r, @"^\s*(?:stuur|verzend|zet|pak|stop|kopieer)\s+(.+?)\s+(?:naar|in|als)\s+(?:een\s+)?" + ZipWoorden + @"(.*)$", RegexOptions.IgnoreCase);
                    if (m.Success) wat = m.Groups[1].Value + m.Groups[2].Value;
                }
            }
            if (wat == null) return null;
            // Removes any remaining "in een zip"-style phrase, for instance from "zip foto's als
            // zip".
            wat = Regex.Replace(wat, @"\s+(?:naar|in|als)\s+(?:een\s+)?" + ZipWoorden + @"\b", "", RegexOptions.IgnoreCase).Trim();
            string naarZip = null;
            // A target is split off only when it starts with a recognised place word or drive
            // letter. "foto's naar de usb-stick" gives wat "foto's" and naarZip "de usb-stick".
            var uit = Regex.Match(wat, @"^(.+?)\s+(?:naar|op|in)\s+((?:de\s+|het\s+|mijn\s+)?(?:usb|schijf|map|[a-zA-Z]:|bureaublad|documenten|downloads|muziek|afbeeldingen|video|onedrive).*)$", RegexOptions.IgnoreCase);
            if (uit.Success) { wat = uit.Groups[1].Value; naarZip = uit.Groups[2].Value; }
            return new[] { wat, naarZip };
        }

        static Match UitpakTreffer(Vraag v)
        {
            // "pak X uit" with an optional "naar/in/op Y" after "uit". "pak vakantie.zip uit naar
            // documenten" gives "vakantie.zip" and "documenten".
            var m = Regex.Match(v.Ruw, @"^\s*(?:pak|unzip)\s+(.+?)\s+uit(?:\s+(?:naar|in|op)\s+(.+?))?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (m.Success) return m;
            // Ook zonder "pak" ervoor: "uitpakken ...", "unzip ...", "alles uitpakken ...".
            return Regex.Match(v.Ruw, @"^\s*(?:uitpakken|unzip|alles uitpakken)\s+(?:van\s+)?(.+?)(?:\s+(?:naar|in|op)\s+(.+?))?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        static Match SnelkoppelingTreffer(Vraag v)
        {
            // Group 1 stops before an optional "op (het/mijn) bureaublad", so that phrase never
            // becomes part of the name.
            return Regex.Match(v.Ruw, @"^\s*(?:maak|zet)\s+(?:een\s+)?snelkoppeling\s+(?:van|naar|voor)\s+(.+?)(?:\s+op\s+(?:het\s+|mijn\s+)?bureaublad)?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        static Match HernoemTreffer(Vraag v)
        {
            // Gaat het over een afspraak, dan is het geen bestand.
            if (Regex.IsMatch(v.Ruw, @"\bafspraak\b|\bappointment\b", RegexOptions.IgnoreCase)) return Match.Empty;
            // The lazy first group splits at the first " naar " or " in ". "verander de naam van
            // brief in memo" gives "brief" and "memo".
            var m = Regex.Match(v.Ruw, @"^\s*(?:hernoem|wijzig de naam van|verander de naam van)\s+(.+?)\s+(?:naar|in)\s+(.+?)\s*$", RegexOptions.IgnoreCase);
            if (m.Success) return m;
            // Second form: "geef X de naam Y".
            return Regex.Match(v.Ruw, @"^\s*geef\s+(.+?)\s+de naam\s+(.+?)\s*$", RegexOptions.IgnoreCase);
        }

        static Match WegTreffer(Vraag v)
        {
            // Match.Empty has Success false, so F07's test fails for appointments.
            if (Regex.IsMatch(v.Ruw, @"\bafspraak\b|\bappointment\b", RegexOptions.IgnoreCase)) return Match.Empty;
            var m = Regex.Match(v.Ruw, @"^\s*(?:gooi|zet)\s+(.+?)\s+(?:weg|in de prullenbak|naar de prullenbak)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            // "zet ... weg" whose object mentions an Explorer or taskbar item, such as "de
            // taakbalk", is not treated as deleting a file. When m failed, its group is empty and
            // this check is false.
            bool instelling = Regex.IsMatch(v.Ruw, @"^\s*zet\s.+\sweg\s*[.!]?\s*$", RegexOptions.IgnoreCase)
                && Regex.IsMatch(Hulpjes.Normaliseer(m.Groups[1].Value), @"\b(?:verborgen|extensies?|bestandsextensies?|systeembestanden|statusbalk|selectievak\w*|vinkjes|navigatievenster|voorbeeldvenster|detailvenster|miniatuur|miniaturen|lege stations|lege schijven|stationsletters?|schijfletters?|recente|veelgebruikte|menubalk|pictogram\w*|iconen|bibliothe\w*|taakbalk|zoekvak|meldingen|widgets?|geluid|sneltoets)\b");
            // "gooi de prullenbak weg" is excluded, so the recycle bin itself is never the object.
            if (m.Success && !instelling && !Regex.IsMatch(m.Groups[1].Value, @"^(?:de\s+)?prullenbak$", RegexOptions.IgnoreCase)) return m;
            // "verwijder" only counts when followed by "bestand" or "map", so a bare "verwijder X"
            // is not taken as a file delete.
            return Regex.Match(v.Ruw, @"^\s*verwijder\s+(?:het\s+bestand|de\s+map|bestand|map)\s+(.+?)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
        }

        static Match InhoudTreffer(Vraag v)
        {
            // Only answers when the named item ends in .zip, optionally followed by ?, . or !.
            return Regex.Match(v.Ruw, @"^\s*wat\s+(?:zit|staat)\s+er\s+in\s+(.+?\.zip)\s*[?.!]?\s*$", RegexOptions.IgnoreCase);
        }

        // Of we wachten op een antwoord en dit daar een lijkt: een nummer uit de keuzelijst,
        // of een plek zoals "naar documenten", "in de map Werk" of "d:\back-up".
        static bool WachtOpAntwoord(Vraag v)
        {
            // Without a pending job, nothing counts as a reply.
            if (wachtend == null) return false;
            // With a choice list open, only a bare number or "nummer N" is accepted.
            if (wachtend.Keuzes != null) return Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$");
            // When a destination is awaited, the text must start with naar/in/op or a drive letter
            // like "d:".
            return wachtend.WachtOpPlek && (Regex.IsMatch(v.Ruw, @"^\s*(?:naar|in|op)\s+", RegexOptions.IgnoreCase)
                                         || Regex.IsMatch(v.Ruw, @"^\s*[a-zA-Z]:", RegexOptions.IgnoreCase));
        }

        static Antwoord Begin(string soort, string watTekst, string doelTekst, string nieuweNaam)
        {
            // A fresh command drops any pending job. Names go to NogZoeken, and GaDoor resolves
            // them in order.
            wachtend = null;
            var k = new Klus { Soort = soort, DoelTekst = doelTekst, NieuweNaam = nieuweNaam };
            // Meerdere bestanden tegelijk mag: "kopieer A en B naar C", "maak een zip van A, B
            // en C", of met aanhalingstekens om elke naam.
            k.NogZoeken.AddRange(SplitsBronnen(watTekst));
            return GaDoor(k);
        }

        // Het antwoord op "naar waar?" of "welke bedoel je?".
        static Antwoord GaVerder(Vraag v)
        {
            // The pending job is taken out before anything else, so a failing path does not leave
            // it waiting by accident.
            var k = wachtend;
            wachtend = null;
            if (k == null) return null;
            if (k.Keuzes != null)
            {
                // An out-of-range number puts the job back and registers the wait again, keeping
                // the same list open.
                if (v.Getal < 1 || v.Getal > k.Keuzes.Count)
                {
                    wachtend = k;
                    Functies.Wacht("bestand", delegate { wachtend = null; });
                    return Antwoord.Info("Typ een nummer van 1 tot en met " + k.Keuzes.Count + ".");
                }
                string gekozen = k.Keuzes[v.Getal - 1];
                k.Keuzes = null;
                // If the list was of places, the chosen entry becomes the destination. Otherwise
                // it is a source, and GaDoor goes on with any names still in NogZoeken. "kopieer a
                // en b": choosing 2 for a adds that path, then b is searched.
                if (k.WachtOpPlek) { k.Doel = gekozen; k.WachtOpPlek = false; } else k.Bronnen.Add(gekozen);
                return GaDoor(k);
            }
            var m = Regex.Match(v.Ruw, @"^\s*(?:naar|in|op)\s+(.+?)\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            // "naar documenten" gives "documenten". Text without such a word, like "d:\back-up",
            // is used whole, and GaDoor resolves it because Doel is still null.
            k.DoelTekst = m.Success ? m.Groups[1].Value : v.Ruw.Trim();
            k.WachtOpPlek = false;
            return GaDoor(k);
        }

        static Antwoord GaDoor(Klus k)
        {
            // Names are resolved one at a time, taken from the front. On ambiguity the job pauses
            // with the rest still queued, and GaVerder resumes it.
            while (k.NogZoeken.Count > 0)
            {
                string naam = k.NogZoeken[0];
                k.NogZoeken.RemoveAt(0);
                // VindItem looks for exact names first. VindDeel's partial matches are only used
                // when there are none.
                var gevonden = VindItem(naam);
                if (gevonden.Count == 0) gevonden = VindDeel(naam);
                if (gevonden.Count == 0) return Antwoord.Info("Ik kan " + naam + " niet vinden. Zeg de hele plek, bijvoorbeeld: documenten\\" + naam + ". Of D:\\Werk\\" + naam + ".");
                if (gevonden.Count > 1)
                {
                    k.Keuzes = gevonden;
                    wachtend = k;
                    Functies.Wacht("bestand", delegate { wachtend = null; });
                    return Antwoord.Info(Keuzelijst("Ik heb " + gevonden.Count + " dingen gevonden die " + naam + " heten. Welke bedoel je? Typ het nummer.", gevonden));
                }
                k.Bronnen.Add(gevonden[0]);
            }

            // Only copy and move must have a destination. Zip and unzip fall back to the source's
            // own folder.
            bool eenPlek = k.Soort == "kopieer" || k.Soort == "verplaats";
            if (k.Doel == null && k.DoelTekst != null)
            {
                // The destination text is resolved once. After that Doel is set, so resuming the
                // job skips this block.
                var plek = ProgrammasEnMappen.ZoekPlek(k.DoelTekst, true);
                if (plek == null) return Antwoord.Info("Die plek kan ik niet vinden. Zeg bijvoorbeeld: naar documenten, naar de usb-stick, of naar D:\\Werk.");
                if (plek.Fout != null) return Antwoord.Info(plek.Fout);
                // Several matching places park the job with WachtOpPlek set, so the chosen number
                // becomes Doel.
                if (plek.Keuzes != null)
                {
                    k.Keuzes = plek.Keuzes;
                    k.WachtOpPlek = true;
                    wachtend = k;
                    Functies.Wacht("bestand", delegate { wachtend = null; });
                    return Antwoord.Info(Keuzelijst("Ik heb " + plek.Keuzes.Count + " plekken gevonden die zo heten. Welke bedoel je? Typ het nummer.", plek.Keuzes));
                }
                k.Doel = plek.Pad;
            }
            // Copy or move with no destination at all asks for one and waits for a "naar ..."
            // reply.
            if (eenPlek && k.Doel == null)
            {
                k.WachtOpPlek = true;
                wachtend = k;
                Functies.Wacht("bestand", delegate { wachtend = null; });
                return Antwoord.Info("Waar naartoe? Typ bijvoorbeeld: naar documenten, naar de usb-stick, naar de map Werk, of naar D:\\Back-up.");
            }

            return Voorstel(k);
        }

        static string Keuzelijst(string begin, List<string> paden)
        {
            // Numbering starts at 1 and follows list order, which is why GaVerder picks
            // Keuzes[Getal - 1].
            var sb = new StringBuilder(begin);
            for (int i = 0; i < paden.Count; i++)
                sb.Append("\r\n").Append(i + 1).Append(". ").Append(ProgrammasEnMappen.MooiPad(paden[i]));
            return sb.ToString();
        }

        // Één naam, of meer: "A en B" / "A, B" / "A, B en C". Maar "Tom en Jerry.pdf" is er
        // gewoon een, ook al staat er "en" in: eerst kijken of de hele naam bestaat, en pas
        // dan splitsen in losse namen.
        static List<string> SplitsBronnen(string tekst)
        {
            // Quoted names take priority. '"a b" en "c"' gives "a b" and "c", without splitting on
            // the space or on " en ".
            tekst = tekst.Trim().TrimEnd('.', '!');
            var uit = new List<string>();
            var aanhalingen = Regex.Matches(tekst, "\"([^\"]+)\"|“([^”]+)”");
            if (aanhalingen.Count > 0)
            {
                foreach (Match am in aanhalingen) uit.Add((am.Groups[1].Success ? am.Groups[1].Value : am.Groups[2].Value).Trim());
                return uit;
            }
            // If the whole text is an existing item, or has no comma or " en ", it stays one name.
            // This runs a full VindItem search before any split is tried.
            if (VindItem(tekst).Count > 0 || !Regex.IsMatch(tekst, @",|\s+en\s+", RegexOptions.IgnoreCase))
            {
                uit.Add(tekst);
                return uit;
            }
            // "A, B en C" splits into A, B and C. Empty pieces are dropped.
            foreach (string deel in Regex.Split(tekst, @"\s*,\s*|\s+en\s+", RegexOptions.IgnoreCase))
                if (deel.Trim().Length > 0) uit.Add(deel.Trim());
            return uit;
        }

        // Een bestand of map op de naam gezocht - eerst een volledig pad, dan de bekende
        // mappen (bureaublad, documenten, downloads, muziek, afbeeldingen, video's, OneDrive
        // en een eventuele usb-stick).
        public static List<string> VindItem(string tekst)
        {
            var uit = new List<string>();
            string naam = Regex.Replace(tekst.Trim().Trim('"', '“', '”'), @"^(?:het\s+bestand\s+|de\s+map\s+|bestand\s+|map\s+|het\s+|de\s+|mijn\s+)", "", RegexOptions.IgnoreCase).Trim();
            if (naam.Length == 0) return uit;
            // A drive or network path is only checked for existence. If it does not exist, no
            // other search happens.
            if (Regex.IsMatch(naam, @"^[a-zA-Z]:\\") || naam.StartsWith(@"\\"))
            {
                if (File.Exists(naam) || Directory.Exists(naam)) uit.Add(Path.GetFullPath(naam));
                return uit;
            }
            // Een naam met een schuine streep in het midden ("documenten\brief.docx") wordt
            // eerst als plek opgezocht.
            if (naam.IndexOfAny(new[] { '\\', '/' }) > 0)
            {
                var zelf = ProgrammasEnMappen.ZoekPlek(naam, true);
                if (zelf != null && zelf.Pad != null && (File.Exists(zelf.Pad) || Directory.Exists(zelf.Pad))) { uit.Add(zelf.Pad); return uit; }
            }
            // Precies de naam van een bekende map telt alleen als die map echt bestaat; anders
            // zoeken we verder naar bestanden met die naam.
            var vasteMap = ProgrammasEnMappen.ZoekPlek(naam, false);
            // Only a name that is itself one of the standard folders returns that folder.
            // Otherwise the search looks for files and folders with that name.
            if (vasteMap != null && vasteMap.Pad != null && Directory.Exists(vasteMap.Pad)
                && Regex.IsMatch(naam, @"^(?:mijn\s+)?(?:bureaublad|documenten|downloads|muziek|afbeeldingen|foto'?s|video'?s|videos|onedrive)$", RegexOptions.IgnoreCase))
            {
                uit.Add(vasteMap.Pad);
                return uit;
            }

            // Shared across all starting points, so a folder reached from two of them is searched
            // once. Keys ignore case.
            var gezien = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            int bekeken = 0;
            var plannen = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                DownloadMap(),
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
            };
            string onedrive = Environment.GetEnvironmentVariable("OneDrive");
            // The OneDrive folder comes from the environment variable of that name, when it is
            // set.
            if (!string.IsNullOrEmpty(onedrive)) plannen.Add(onedrive);
            foreach (DriveInfo d in DriveInfo.GetDrives())
                try { if (d.DriveType == DriveType.Removable && d.IsReady) plannen.Add(d.RootDirectory.FullName); } catch { }
            foreach (string plek in plannen)
            {
                if (string.IsNullOrEmpty(plek) || !Directory.Exists(plek)) continue;
                // Depth 8 and the shared bekeken counter bound the total work. The search stops at
                // 9 hits or once more than 30000 folders have been visited.
                Zoek(plek, naam, 8, uit, gezien, ref bekeken);
                if (uit.Count >= 9) break;
                if (bekeken > 30000) break;
            }
            return uit;
        }

        // Verborgen mappen en systeemmappen (zoals AppData) worden overgeslagen. Het zoeken
        // stopt bij 9 treffers of na 30000 mappen.
        static void Zoek(string map, string naam, int diepte, List<string> uit, Dictionary<string, bool> gezien, ref int bekeken)
        {
            // Each call spends one unit of bekeken and marks the folder as seen. With diepte
            // starting at 8, the start folder and eight levels below it are listed.
            if (diepte < 0 || uit.Count >= 9 || bekeken > 30000 || gezien.ContainsKey(map)) return;
            gezien[map] = true;
            bekeken++;
            try
            {
                foreach (string pad in Directory.GetFiles(map))
                {
                    string n = Path.GetFileName(pad);
                    // A file matches on its full name or its name without the extension, so
                    // "brief" finds "brief.docx".
                    if (string.Equals(n, naam, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(n), naam, StringComparison.OrdinalIgnoreCase))
                        if (!uit.Contains(pad)) uit.Add(pad);
                    if (uit.Count >= 9) return;
                }
                foreach (string sub in Directory.GetDirectories(map))
                {
                    // Folders are checked after the files. Hidden, system and reparse-point
                    // folders are neither matched nor entered.
                    try { if ((File.GetAttributes(sub) & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) != 0) continue; } catch { continue; }
                    // A folder only matches on its full name. It is added before its own contents
                    // are searched.
                    if (string.Equals(Path.GetFileName(sub), naam, StringComparison.OrdinalIgnoreCase) && !uit.Contains(sub)) uit.Add(sub);
                    if (uit.Count >= 9) return;
                    Zoek(sub, naam, diepte - 1, uit, gezien, ref bekeken);
                    if (uit.Count >= 9) return;
                }
            }
            catch { }
        }

        static string Namen(List<string> paden)
        {
            var namen = new List<string>();
            // The trailing backslash is trimmed so folder paths still give their last name.
            foreach (string pad in paden) namen.Add(Path.GetFileName(pad.TrimEnd('\\')));
            if (namen.Count == 1) return namen[0];
            // Several names become "3 dingen: a, b en c".
            return namen.Count + " dingen: " + string.Join(", ", namen.GetRange(0, namen.Count - 1).ToArray()) + " en " + namen[namen.Count - 1];
        }

        static Antwoord Voorstel(Klus k)
        {
            // bronnen and doel are captured by the confirmation delegates, so the work uses
            // exactly what was shown in the question.
            var bronnen = k.Bronnen;
            string naam = Namen(bronnen);
            string doel = k.Doel;

            // Met een hele schijf als bron doen we niets, behalve er een snelkoppeling naar maken.
            if (k.Soort != "snelkoppeling" && k.Soort != "inhoud")
                foreach (string b in bronnen)
                    if (IsSchijf(b)) return Antwoord.Info("Dat kan niet met een hele schijf, zoals " + b + ". Kies een map of een bestand op die schijf.");

            switch (k.Soort)
            {
                case "kopieer": case "verplaats":
                {
                    // A backslash is added to both paths before comparing, so C:\Werk2 is not
                    // taken as inside C:\Werk. Copying C:\Werk to C:\Werk\Oud is refused, since
                    // "C:\Werk\Oud\" starts with "C:\Werk\".
                    foreach (string b in bronnen) if (Directory.Exists(b) && (doel + "\\").StartsWith(b.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase)) return Antwoord.Info("Dat kan niet: je kunt een map niet in zichzelf zetten.");
                    // Moving an item into the folder it already sits in is refused. With several
                    // sources, the reply names the first one already there.
                    if (k.Soort == "verplaats") foreach (string b in bronnen) if (ZelfdeMap(Path.GetDirectoryName(b.TrimEnd('\\')), doel)) return Antwoord.Info(bronnen.Count == 1 ? "Het staat daar al." : Path.GetFileName(b.TrimEnd('\\')) + " staat daar al. Noem alleen wat ergens anders staat.");
                    bool kopie = k.Soort == "kopieer";
                    // Nothing happens until the user confirms. The delegate then starts
                    // KopieerOfVerplaats through Hulpjes.InAchtergrond and immediately returns a
                    // "busy" text.
                    return Antwoord.EerstVragen((kopie ? "Ik kopieer " : "Ik verplaats ") + naam + " naar " + ProgrammasEnMappen.MooiPad(doel) + "." + (Directory.Exists(doel) ? "" : " Die plek bestaat nog niet, die maak ik er ook bij.") + " Staat er al iets met dezelfde naam? Dan overschrijf ik niets, maar geef ik het een nieuwe naam.", delegate
                    {
                        Hulpjes.InAchtergrond(delegate { return KopieerOfVerplaats(bronnen, doel, kopie); });
                        return (kopie ? "Ik ben aan het kopiëren." : "Ik ben aan het verplaatsen.") + " Ik zeg het als ik klaar ben.";
                    });
                }
                case "zip":
                {
                    // Without a destination, the zip goes next to the first source. A folder keeps
                    // its full name as base, a file loses its extension: brief.docx becomes
                    // brief.zip, and the folder Vakantie becomes Vakantie.zip.
                    string plek = doel ?? Path.GetDirectoryName(bronnen[0].TrimEnd('\\'));
                    string basis = Path.GetFileNameWithoutExtension(bronnen[0].TrimEnd('\\'));
                    if (Directory.Exists(bronnen[0])) basis = Path.GetFileName(bronnen[0].TrimEnd('\\'));
                    // UniekeNaam avoids overwriting, turning Vakantie.zip into "Vakantie (2).zip"
                    // when that name is taken. The name is fixed when the question is asked.
                    string zip = UniekeNaam(Path.Combine(plek, basis + ".zip"));
                    return Antwoord.EerstVragen("Ik maak een gezipte map " + Path.GetFileName(zip) + " van " + naam + ", in " + ProgrammasEnMappen.MooiPad(plek) + "." + (Directory.Exists(plek) ? "" : " Die plek bestaat nog niet, die maak ik er ook bij."), delegate
                    {
                        Hulpjes.InAchtergrond(delegate { return Zippen(bronnen, zip); });
                        return "Ik ben aan het zippen. Ik zeg het als ik klaar ben.";
                    });
                }
                case "uitpak":
                {
                    // Exactly one source ending in .zip is accepted.
                    if (bronnen.Count != 1 || !bronnen[0].EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                        return Antwoord.Info("Ik kan alleen zip-bestanden uitpakken. Typ bijvoorbeeld: pak vakantie.zip uit.");
                    string zip = bronnen[0];
                    // Extraction goes into a new folder named after the zip, made unique.
                    // vakantie.zip gives "vakantie", or "vakantie (2)" if that exists.
                    string map = UniekeNaam(Path.Combine(doel ?? Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip)));
                    return Antwoord.EerstVragen("Ik pak " + Path.GetFileName(zip) + " uit in de map " + ProgrammasEnMappen.MooiPad(map) + "." + (doel == null || Directory.Exists(doel) ? "" : " Die plek bestaat nog niet, die maak ik er ook bij."), delegate
                    {
                        Hulpjes.InAchtergrond(delegate
                        {
                            try
                            {
                                PakVeiligUit(zip, map);
                                // The count covers every file under the target folder, including
                                // subfolders.
                                int n = Directory.GetFiles(map, "*", SearchOption.AllDirectories).Length;
                                return "Klaar! Ik heb " + n + (n == 1 ? " bestand" : " bestanden") + " uitgepakt in " + ProgrammasEnMappen.MooiPad(map) + ".";
                            }
                            catch (InvalidDataException) { return "Dit zip-bestand is kapot, of het is geen echt zip-bestand."; }
                            catch (UnauthorizedAccessException) { return "Ik mag op die plek niets neerzetten. Kies een andere plek, bijvoorbeeld: pak het uit naar documenten."; }
                            catch { return "Het lukte niet om de zip uit te pakken."; }
                        });
                        return "Ik ben aan het uitpakken. Ik zeg het als ik klaar ben.";
                    });
                }
                case "snelkoppeling":
                {
                    string bureau = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    var snelkoppelingen = new List<string>();
                    // One shortcut per source, named "X - snelkoppeling.lnk" and made unique
                    // before the question is asked.
                    foreach (string b in bronnen)
                        snelkoppelingen.Add(UniekeNaam(Path.Combine(bureau, Path.GetFileName(b.TrimEnd('\\')) + " - snelkoppeling.lnk")));
                    return Antwoord.EerstVragen("Ik zet een snelkoppeling naar " + naam + " op het bureaublad.", delegate
                    {
                        int gemaakt = 0;
                        for (int i = 0; i < bronnen.Count; i++)
                        {
                            try
                            {
                                // A Windows shell link is created through the COM types in
                                // InternetFuncties and saved as a .lnk file through IPersistFile.
                                var lnk = (InternetFuncties.IShellLinkW)new InternetFuncties.ShellLinkCom();
                                lnk.SetPath(bronnen[i]);
                                // The working folder is the item's parent. For a path with no
                                // parent, GetDirectoryName gives null and "" is used instead.
                                lnk.SetWorkingDirectory(Path.GetDirectoryName(bronnen[i].TrimEnd('\\')) ?? "");
                                ((System.Runtime.InteropServices.ComTypes.IPersistFile)lnk).Save(snelkoppelingen[i], true);
                                gemaakt++;
                            }
                            catch { }
                        }
                        // Failures are counted per item, so even one failed shortcut gives the
                        // partial message.
                        if (gemaakt != bronnen.Count) return "Het lukte niet helemaal om de snelkoppeling te maken.";
                        return "Klaar! De snelkoppeling staat op het bureaublad.";
                    });
                }
                case "hernoem":
                {
                    if (bronnen.Count != 1) return Antwoord.Info("Ik kan maar een ding tegelijk een nieuwe naam geven.");
                    string oud = bronnen[0].TrimEnd('\\');
                    string nieuw = k.NieuweNaam;
                    bool isBestand = File.Exists(oud);
                    // Zonder extensie plakken we de oorspronkelijke erbij, zodat het bestand
                    // gewoon weer opent.
                    string erbij = "";
                    // The old extension is added only to files, and only when the new name has
                    // none. brief.docx renamed to "sollicitatie" becomes sollicitatie.docx.
                    if (isBestand && Path.GetExtension(nieuw).Length == 0 && Path.GetExtension(oud).Length > 0)
                    {
                        nieuw = nieuw + Path.GetExtension(oud);
                        erbij = " De extensie " + Path.GetExtension(oud) + " laat ik staan, anders werkt het bestand niet meer.";
                    }
                    // NaamFout returns a message for a name it rejects, or null.
                    string fout = ProgrammasEnMappen.NaamFout(nieuw);
                    if (fout != null) return Antwoord.Info(fout);
                    string doelPad = Path.Combine(Path.GetDirectoryName(oud), nieuw);
                    // A change only in capitals ("doc" to "Doc") compares equal ignoring case. An
                    // exact ordinal match means nothing changes at all.
                    bool alleenMetHoofdletters = string.Equals(doelPad, oud, StringComparison.OrdinalIgnoreCase);
                    if (string.Equals(doelPad, oud, StringComparison.Ordinal)) return Antwoord.Info("Het heet al " + nieuw + ".");
                    // For a capitals-only change, the "already exists" check is skipped, since the
                    // existing item is the item itself.
                    if (!alleenMetHoofdletters && (File.Exists(doelPad) || Directory.Exists(doelPad))) return Antwoord.Info("Er bestaat daar al iets met de naam " + nieuw + ". Kies een andere naam.");
                    return Antwoord.EerstVragen("Ik verander de naam van " + Path.GetFileName(oud) + " in " + nieuw + "." + erbij, delegate
                    {
                        // Hulpjes.Onthoud is given the reverse rename only after the rename
                        // succeeded.
                        try { Hernoem(oud, doelPad, isBestand); Hulpjes.Onthoud(delegate { Hernoem(doelPad, oud, isBestand); }); return "Klaar! Het heet nu " + nieuw + "."; }
                        catch (IOException) { return "Het lukte niet. Misschien staat het nog open in een ander programma. Sluit het, en probeer het nog eens."; }
                        catch { return "Het lukte niet om de naam te veranderen."; }
                    });
                }
                case "weg":
                {
                    bool nietInPrullenbak = false;
                    foreach (string b in bronnen)
                    {
                        // A network path, any drive that is not Fixed, or any error while checking
                        // marks the request for permanent deletion.
                        try { string w = Path.GetPathRoot(Path.GetFullPath(b)); if (w.StartsWith(@"\\") || new DriveInfo(w).DriveType != DriveType.Fixed) nietInPrullenbak = true; }
                        catch { nietInPrullenbak = true; }
                    }
                    // One such source is enough to send every listed item down the
                    // permanent-delete path, including items on fixed drives.
                    if (nietInPrullenbak) return Antwoord.Belangrijk("Let op: " + naam + " staat op een USB-stick, een andere schijf of in het netwerk. Daar is geen prullenbak. Het wordt echt verwijderd, en je kunt het niet meer terughalen.", delegate
                    {
                        int weg = 0;
                        foreach (string b in bronnen)
                        {
                            // Folders are deleted with their contents. Each failure is skipped and
                            // only counted.
                            try { if (Directory.Exists(b)) Directory.Delete(b, true); else File.Delete(b); weg++; }
                            catch { }
                        }
                        if (weg != bronnen.Count) return "Het lukte niet helemaal. Misschien staat iets nog open in een ander programma.";
                        return "Klaar! Het is verwijderd.";
                    });
                    return Antwoord.Belangrijk("Ik gooi " + naam + " in de prullenbak. Je kunt het daar later nog terughalen.", delegate
                    {
                        int weg = 0;
                        foreach (string b in bronnen)
                        {
                            try
                            {
                                // The Microsoft.VisualBasic FileSystem calls with SendToRecycleBin
                                // move the item to the recycle bin and show only error dialogs.
                                if (Directory.Exists(b)) Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(b, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                                else Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(b, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                                weg++;
                            }
                            catch { }
                        }
                        if (weg != bronnen.Count) return "Het lukte niet helemaal. Misschien staat iets nog open in een ander programma.";
                        return "Klaar! Het staat in de prullenbak.";
                    });
                }
                case "inhoud":
                {
                    // Only the first source is opened. The listing runs right away, with no
                    // confirmation.
                    var bestand = bronnen[0];
                    try
                    {
                        using (ZipArchive arch = ZipFile.OpenRead(bestand))
                        {
                            var lijst = new List<string>();
                            foreach (ZipArchiveEntry e in arch.Entries)
                                if (e.Name.Length > 0) lijst.Add(e.FullName.Replace('/', '\\'));
                            if (lijst.Count == 0) return Antwoord.Info(Path.GetFileName(bestand) + " is leeg.");
                            var sb = new StringBuilder();
                            sb.Append("In ").Append(Path.GetFileName(bestand)).Append(lijst.Count == 1 ? " zit 1 bestand:" : " zitten " + lijst.Count + " bestanden.");
                            if (lijst.Count > 20) sb.Append(" Dit zijn de eerste 20:");
                            // At most 20 entries are shown, and the count in the opening sentence
                            // tells how many there are in total.
                            for (int i = 0; i < Math.Min(20, lijst.Count); i++) sb.Append("\r\n- ").Append(lijst[i]);
                            return Antwoord.Info(sb.ToString());
                        }
                    }
                    catch { return Antwoord.Info("Ik kan niet in " + Path.GetFileName(bestand) + " kijken. Misschien is het geen echt zip-bestand."); }
                }
                default:
                    return Antwoord.Info("Dat snap ik niet.");
            }
        }

        // Pakt uit zonder dat een naam in de zip buiten de doelmap terecht kan komen.
        static void PakVeiligUit(string zip, string map)
        {
            // The base ends in a separator, so the prefix check cannot match a sibling folder like
            // "vakantie2" when the target is "vakantie".
            string basis = Path.GetFullPath(map).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(basis);
            using (ZipArchive arch = ZipFile.OpenRead(zip))
                foreach (ZipArchiveEntry e in arch.Entries)
                {
                    // The entry name is combined with the base and fully resolved. A name such as
                    // "..\x.txt" resolves outside the base and is skipped on the next line.
                    string doel = Path.GetFullPath(Path.Combine(basis, e.FullName));
                    if (!doel.StartsWith(basis, StringComparison.OrdinalIgnoreCase)) continue; 
                    // Entries without a file name only create their folder. Files get their parent
                    // folder first, and an existing file makes ExtractToFile throw.
                    if (e.Name.Length == 0) Directory.CreateDirectory(doel);
                    else { Directory.CreateDirectory(Path.GetDirectoryName(doel)); e.ExtractToFile(doel, false); }
                }
        }

        // Een vrije naam: "naam (2)" voor zips en mappen, "naam - kopie" voor andere bestanden.
        static string UniekeNaam(string pad)
        {
            // A free path is returned unchanged.
            if (!File.Exists(pad) && !Directory.Exists(pad)) return pad;
            string map = Path.GetDirectoryName(pad);
            // Zip files and names without an extension, such as folders, get " (n)". Other files
            // get " - kopie".
            bool zip = pad.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || !Path.HasExtension(pad);
            string basis = Path.GetFileNameWithoutExtension(pad);
            string ext = Path.GetExtension(pad);
            if (!Path.HasExtension(pad)) { basis = Path.GetFileName(pad); ext = ""; }
            for (int i = 2; i < 1000; i++)
            {
                // Numbering starts at 2. brief.docx gives "brief - kopie.docx", then "brief -
                // kopie (3).docx". Werk gives "Werk (2)".
                string kandidaat = Path.Combine(map, zip ? basis + " (" + i + ")" + ext : basis + (i == 2 ? " - kopie" : " - kopie (" + i + ")") + ext);
                if (!File.Exists(kandidaat) && !Directory.Exists(kandidaat)) return kandidaat;
            }
            // After 998 attempts the original path is returned.
            return pad;
        }

        static void KopieerMap(string van, string naar)
        {
            // The first file that already exists or fails to copy throws, and the caller reports
            // that source as failed.
            Directory.CreateDirectory(naar);
            foreach (string f in Directory.GetFiles(van)) File.Copy(f, Path.Combine(naar, Path.GetFileName(f)), false);
            foreach (string sub in Directory.GetDirectories(van))
            {
                // Reparse-point subfolders are not followed, so links in the tree are skipped.
                try { if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) != 0) continue; } catch { continue; }
                KopieerMap(sub, Path.Combine(naar, Path.GetFileName(sub)));
            }
        }

        static bool HaalOrigineelWeg(string pad, bool isMap)
        {
            // Read-only flags are cleared before deleting. Any failure returns false instead of
            // throwing.
            try { if (isMap) { MaakSchrijfbaar(pad); Directory.Delete(pad, true); } else { File.SetAttributes(pad, File.GetAttributes(pad) & ~FileAttributes.ReadOnly); File.Delete(pad); } return true; }
            catch { return false; }
        }

        // Haalt de alleen-lezen-vlag weg, anders lukt het weghalen van de map niet.
        static void MaakSchrijfbaar(string map)
        {
            // The folder's own flag is cleared first, then files and subfolders recursively. Every
            // error is ignored, and reparse points are not entered.
            try { File.SetAttributes(map, File.GetAttributes(map) & ~FileAttributes.ReadOnly); } catch { }
            try
            {
                foreach (string f in Directory.GetFiles(map)) try { File.SetAttributes(f, File.GetAttributes(f) & ~FileAttributes.ReadOnly); } catch { }
                foreach (string sub in Directory.GetDirectories(map))
                {
                    try { if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) != 0) continue; } catch { continue; }
                    MaakSchrijfbaar(sub);
                }
            }
            catch { }
        }

        // Of het pad een hele schijf is, zoals D:\.
        static bool IsSchijf(string pad)
        {
            // True only when the full path equals its root, ignoring trailing slashes. "D:\" gives
            // true, "D:\Werk" gives false, and an invalid path gives false.
            try { string v = Path.GetFullPath(pad); string w = Path.GetPathRoot(v); return !string.IsNullOrEmpty(w) && string.Equals(v.TrimEnd('\\', '/'), w.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }

        static bool ZelfdeMap(string a, string b)
        {
            // GetDirectoryName gives null for a root, and null never counts as the same folder.
            if (a == null || b == null) return false;
            try { return string.Equals(Path.GetFullPath(a).TrimEnd('\\', '/'), Path.GetFullPath(b).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase); }
            catch { return false; }
        }

        // Alleen andere hoofdletters ("doc" → "Doc"): eerst via een tijdelijke naam, want voor
        // Windows is dat dezelfde naam.
        static void Hernoem(string van, string naar, bool isBestand)
        {
            // A capitals-only rename goes via a temporary name: the original plus ".maatje-" and 8
            // hex characters from a new Guid. Then it moves to the final name. The same method
            // undoes a rename, with the arguments swapped.
            if (string.Equals(van, naar, StringComparison.OrdinalIgnoreCase))
            {
                string tijdelijk = van + ".maatje-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                if (isBestand) File.Move(van, tijdelijk); else Directory.Move(van, tijdelijk);
                van = tijdelijk;
            }
            if (isBestand) File.Move(van, naar); else Directory.Move(van, naar);
        }

        /// <summary>
        /// Returns an HRESULT, and 0 means success. The string buffer it hands back must be freed
        /// by the caller.
        /// </summary>
        [DllImport("shell32.dll")] static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid map, uint opties, IntPtr gebruiker, out IntPtr pad);

        // De echte downloadmap volgens Windows. Lukt dat niet, dan gebruiker\Downloads.
        internal static string DownloadMap()
        {
            try
            {
                IntPtr pad;
                // The Guid selects the folder to ask for. The buffer is freed with FreeCoTaskMem
                // right after it is copied into a managed string.
                if (SHGetKnownFolderPath(new Guid("374DE290-123F-4565-9164-39C4925E467B"), 0, IntPtr.Zero, out pad) == 0 && pad != IntPtr.Zero)
                {
                    string uit = Marshal.PtrToStringUni(pad);
                    Marshal.FreeCoTaskMem(pad);
                    if (!string.IsNullOrEmpty(uit)) return uit;
                }
            }
            catch { }
            // Used when the shell call fails, throws or gives an empty string.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        // Kopieren of verplaatsen. Verplaatsen naar een andere schijf gaat door eerst te
        // kopieren en daarna het origineel weg te halen.
        static string KopieerOfVerplaats(List<string> bronnen, string doel, bool kopie)
        {
            // Results are gathered per source: successes, renamed copies, failures with a reason,
            // and copies whose original could not be removed.
            var geslaagd = new List<string>();
            var naam = new List<string>();
            var andere = new List<string>();
            var geen = new List<string>();
            // The destination is created first. If that fails, nothing is copied and a single
            // message is returned.
            try { Directory.CreateDirectory(doel); } catch { return "Ik mag op die plek niets neerzetten. Kies een andere plek."; }
            foreach (string b in bronnen)
            {
                string van = b.TrimEnd('\\');
                string alleen = Path.GetFileName(van);
                // Each item gets a free name in the destination, so nothing is overwritten.
                string nieuw = UniekeNaam(Path.Combine(doel, alleen));
                try
                {
                    bool isMap = Directory.Exists(van);
                    if (kopie)
                    {
                        if (isMap) KopieerMap(van, nieuw);
                        else File.Copy(van, nieuw, false);
                    }
                    else if (string.Equals(Path.GetPathRoot(van), Path.GetPathRoot(nieuw), StringComparison.OrdinalIgnoreCase))
                    {
                        if (isMap) Directory.Move(van, nieuw);
                        else File.Move(van, nieuw);
                    }
                    else
                    {
                        if (isMap) KopieerMap(van, nieuw);
                        else File.Copy(van, nieuw, false);
                        // If the original cannot be removed, the copy stays. The item is listed in
                        // geen and not counted as moved.
                        if (!HaalOrigineelWeg(van, isMap)) { geen.Add(alleen); continue; }
                    }
                    // Reports a changed name, such as "brief.docx heet daar brief - kopie.docx".
                    if (Path.GetFileName(nieuw) != alleen) naam.Add(alleen + " heet daar " + Path.GetFileName(nieuw));
                    geslaagd.Add(alleen);
                }
                catch (UnauthorizedAccessException) { andere.Add(alleen + ", omdat ik daar niets mag neerzetten"); }
                catch (IOException e) { andere.Add(alleen + (e.Message.Contains("disk") || e.Message.Contains("schijf") ? ", omdat er niet genoeg ruimte is" : ", omdat het misschien nog open staat")); }
                catch { andere.Add(alleen); }
            }
            var uit = new StringBuilder();
            if (geslaagd.Count > 0)
                uit.Append("Klaar! ").Append(geslaagd.Count == 1 ? geslaagd[0] + (kopie ? " is gekopieerd" : " is verplaatst") : geslaagd.Count + (kopie ? " dingen zijn gekopieerd" : " dingen zijn verplaatst")).Append(" naar ").Append(ProgrammasEnMappen.MooiPad(doel)).Append(".");
            if (naam.Count > 0) uit.Append(" Er stond al iets met dezelfde naam, dus: ").Append(string.Join("; ", naam.ToArray())).Append(".");
            if (andere.Count > 0) uit.Append(" Het lukte niet bij: ").Append(string.Join("; ", andere.ToArray())).Append(".");
            // With one source, the sentence leaves out the name. With several, it lists those
            // whose original remained.
            if (geen.Count > 0) uit.Append(bronnen.Count == 1 ? " Ik heb het gekopieerd, maar het origineel kon ik niet weghalen. Misschien staat het nog open." : " Bij " + string.Join(", ", geen.ToArray()) + " heb ik het gekopieerd, maar het origineel kon ik niet weghalen. Misschien staat het nog open.");
            return uit.ToString().Trim();
        }

        // Een enkele map wordt gezipt met de map zelf erin; losse bestanden en mappen komen
        // elk los in de zip.
        static string Zippen(List<string> bronnen, string zip)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                // A single folder is zipped with includeBaseDirectory true, so the folder itself
                // is the top entry. Several sources, or a single file, each go into the archive by
                // name.
                if (bronnen.Count == 1 && Directory.Exists(bronnen[0]))
                    ZipFile.CreateFromDirectory(bronnen[0].TrimEnd('\\'), zip, System.IO.Compression.CompressionLevel.Optimal, true);
                else using (ZipArchive arch = ZipFile.Open(zip, ZipArchiveMode.Create))
                    foreach (string b in bronnen)
                    {
                        string van = b.TrimEnd('\\');
                        if (File.Exists(van)) arch.CreateEntryFromFile(van, Path.GetFileName(van), System.IO.Compression.CompressionLevel.Optimal);
                        else VoegMapToe(arch, van, Path.GetFileName(van));
                    }
                long grootte = new FileInfo(zip).Length;
                // Whole megabytes from 1048576 bytes up, otherwise kilobytes with a minimum of 1.
                // 2,500,000 bytes gives "2 megabyte", and 300 bytes gives "1 kilobyte".
                string maat = grootte >= 1048576 ? (grootte / 1048576) + " megabyte" : Math.Max(1, grootte / 1024) + " kilobyte";
                return "Klaar! De gezipte map " + Path.GetFileName(zip) + " staat in " + ProgrammasEnMappen.MooiPad(Path.GetDirectoryName(zip)) + ". Hij is " + maat + " groot.";
            }
            catch (UnauthorizedAccessException) { return "Ik mag op die plek niets neerzetten. Kies een andere plek, bijvoorbeeld: zip het naar documenten."; }
            catch
            {
                // After a failure, a partly written zip is removed where possible.
                try { if (File.Exists(zip)) File.Delete(zip); } catch { }
                return "Het lukte niet om te zippen. Misschien staat er nog iets open in een ander programma.";
            }
        }

        static void VoegMapToe(ZipArchive arch, string map, string binnen)
        {
            // Zip entry names use forward slashes and carry the folder path below the top name.
            foreach (string f in Directory.GetFiles(map)) arch.CreateEntryFromFile(f, binnen + "/" + Path.GetFileName(f), System.IO.Compression.CompressionLevel.Optimal);
            foreach (string sub in Directory.GetDirectories(map)) VoegMapToe(arch, sub, binnen + "/" + Path.GetFileName(sub));
            // An empty folder gets an explicit "name/" entry, so it still appears in the zip.
            if (Directory.GetFiles(map).Length == 0 && Directory.GetDirectories(map).Length == 0) arch.CreateEntry(binnen + "/");
        }

        // Wat er gedaan moet worden, en waar we nog op wachten.
        class Klus
        {
            /// <summary>
            /// One of "kopieer", "verplaats", "zip", "uitpak", "snelkoppeling", "hernoem", "weg" or
            /// "inhoud", the values Voorstel switches on.
            /// </summary>
            public string Soort;
            /// <summary>
            /// The destination as the user typed it. GaDoor resolves it into Doel.
            /// </summary>
            public string DoelTekst;
            /// <summary>
            /// The resolved destination path. Once set, GaDoor no longer looks at DoelTekst.
            /// </summary>
            public string Doel;
            public string NieuweNaam;
            /// <summary>
            /// The choice list currently shown. WachtOpPlek tells whether it holds places or
            /// sources.
            /// </summary>
            public List<string> Keuzes;
            public bool WachtOpPlek;
            /// <summary>
            /// Resolved source paths, in the order they were found or chosen.
            /// </summary>
            public List<string> Bronnen = new List<string>();
            /// <summary>
            /// Names still to be resolved. GaDoor takes them from the front.
            /// </summary>
            public List<string> NogZoeken = new List<string>();
        }
    }
}
