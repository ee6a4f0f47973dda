/*
 * Registers the media commands and carries them out by starting the legacy or the new player,
 * finding media by name, and steering a player window that is already open by sending it key
 * presses. A play request is parsed by SpeelTreffer and handled by Afspelen. Afspelen plays an
 * existing file path, a folder found by ProgrammasEnMappen, or the result of a fuzzy search
 * (ZoekMedia, ZoekMediaIn, Past, Verschil), and every path ends in SpeelLijst. When the search
 * gives no clear winner, the numbered candidates, the chosen player and a timestamp are kept in
 * static fields, so that a numeric reply within five minutes picks one. Control commands find the
 * player window and use Stuur to focus it, press keys and hand focus back to the form that was
 * active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>Muziek en video: de nieuwe Mediaspeler, Windows Media Player, cd-lade, shuffle.</summary>
    internal static partial class MediaPlayer
    {
        private const string Groep = "Media Player";
        /// <summary>
        /// App identity given to the activation manager, both when opening the new player
        /// (OpenNieuw) and when handing it files (SpeelNieuw).
        /// </summary>
        private const string NieuwId = "Microsoft.ZuneMusic_8wekyb3d8bbwe!Microsoft.ZuneMusic";

        /// <summary>
        /// Each entry passes a lambda that is only evaluated when its command runs. Registration
        /// itself touches no player, file or device.
        /// </summary>
        public static void Registreer()
        {
            // A false result from OpenNieuw covers both a failed activation and a COM exception,
            // so the reply always points to installing from the Store.
            Functies.Voeg("W01", Groep, "Mediaspeler openen (nieuw)", "open mediaspeler",
                Functies.W(new[] { "mediaspeler", "media player", "nieuwe media player", "nieuwe mediaspeler" }),
                v => Antwoord.Nu(() => OpenNieuw() ? "Ik open de Mediaspeler." : NieuwOntbreekt()));
            // The predicate accepts either a parsable play phrase or a bare number while a pick
            // list is still pending. Afspelen depends on that: when no choice is pending, it
            // expects SpeelTreffer to match.
            Functies.Speciaal("W02", Groep, "Muziek of een filmpje afspelen, ook als je de naam niet precies weet",
                "speel de map Jaren 80 af in media player, speel zij gelooft in mij af", 15,
                v => SpeelTreffer(v) != null || WachtOpSpeelKeuze(v), Afspelen);
            // OudPad is checked on every call rather than cached, so a player installed through
            // W15 is found without a restart.
            Functies.Voeg("W03", Groep, "Windows Media Player openen (oud)", "open windows media player",
                Functies.W(new[] { "windows media player", "oude media player", "oude mediaspeler", "wmp", "wmplayer" }),
                v => Antwoord.Nu(() => { var pad = OudPad(); if (pad == null) return OudOntbreekt(); return Hulpjes.Start(pad) ? "Ik open Windows Media Player." : "Het lukte niet om Windows Media Player te openen."; }));
            Functies.Voeg("W04", Groep, "Cd afspelen", "cd afspelen",
                Functies.W(new[] { "cd afspelen", "cd+afspel", "cd+speel", "muziek cd", "audio cd" }),
                v => Antwoord.Nu(() => { var pad = OudPad(); if (pad == null) return OudOntbreekt(); return Hulpjes.Start(pad, "/Device:AudioCD") ? "Ik speel de cd af in Windows Media Player." : "Het lukte niet om de cd af te spelen."; }));
            Functies.Voeg("W05", Groep, "Dvd afspelen", "dvd afspelen",
                Functies.W(new[] { "dvd+afspel", "dvd+speel", "film+dvd" }),
                v => Antwoord.Nu(() => { var pad = OudPad(); if (pad == null) return OudOntbreekt(); return Hulpjes.Start(pad, "/Device:DVD") ? "Ik speel de dvd af in Windows Media Player. Lukt het niet? Dan heeft Windows misschien een extra programma nodig om dvd's af te spelen." : "Het lukte niet om de dvd af te spelen."; }));
            Functies.Voeg("W06", Groep, "Cd-lade openen of sluiten", "cd-lade openen, cd-lade dicht",
                Functies.W(new[] { "cd lade", "dvd lade", "lade open", "lade dicht", "uitwerpen", "cd eruit", "cd+uit", "dvd+uit" }),
                v => Antwoord.Nu(() =>
                {
                    // Closing wins only when one of these words appears. Any other phrasing, such
                    // as "cd eruit", opens the tray.
                    var sluiten = v.Bevat("dicht", "sluit", "in schuiven", "erin");
                    int uit;
                    // The MCI string commands return 0 on success and block until done because of
                    // "wait". A nonzero code or an exception (for example when winmm is missing)
                    // is folded into -1 and reported as no CD player.
                    try { uit = mciSendString(sluiten ? "set cdaudio door closed wait" : "set cdaudio door open wait", null, 0, IntPtr.Zero); }
                    catch { uit = -1; }
                    if (uit != 0) return "Ik kan geen cd-speler vinden op deze computer.";
                    return sluiten ? "De cd-lade gaat dicht." : "De cd-lade gaat open.";
                }));
            // Passing true lets shuffle also reach the new player's window when no legacy window
            // is open.
            Functies.Voeg("W07", Groep, "Shuffle: door elkaar afspelen", "shuffle",
                Functies.W(new[] { "shuffle", "willekeurig", "door elkaar", "willekeurige volgorde" }),
                v => StuurNaarSpeler(v, new byte[] { 0x11, 0x48 }, true, "Ik heb shuffle omgezet. Stond het uit, dan staat het nu aan, en andersom."));
            Functies.Voeg("W08", Groep, "Herhalen", "herhalen",
                Functies.W(new[] { "herhaal", "herhalen", "repeat", "opnieuw afspelen" }),
                v => StuurNaarSpeler(v, new byte[] { 0x11, 0x54 }, true, "Ik heb herhalen omgezet. Druk nog eens om een andere stand te kiezen."));
            // Only the legacy player is targeted (ookNieuw is false), which the reply text says
            // too.
            Functies.Voeg("W09", Groep, "Sneller of langzamer afspelen", "sneller afspelen, langzamer afspelen, normale snelheid",
                Functies.W(new[] { "sneller afspelen", "langzamer afspelen", "afspeelsnelheid", "normale snelheid", "trager afspelen" }),
                v =>
                {
                    var normaal = v.Bevat("normaal", "normale", "gewone");
                    var langzamer = v.Bevat("langzamer", "trager");
                    // Normal beats slower, and slower beats the default of faster. For example,
                    // "langzamer afspelen" picks the slower key, and "normale snelheid" picks the
                    // normal key even if "trager" also appears.
                    byte toets = normaal ? (byte)0x4E : langzamer ? (byte)0x53 : (byte)0x47;
                    var tekst = normaal ? "Ik speel weer op normale snelheid af." : langzamer ? "Ik speel langzamer af." : "Ik speel sneller af.";
                    return StuurNaarSpeler(v, new byte[] { 0x11, 0x10, toets }, false, tekst + " Dit werkt in Windows Media Player.");
                });
            Functies.Voeg("W10", Groep, "Volledig scherm", "volledig scherm",
                Functies.W(new[] { "volledig scherm", "schermvullend", "beeldvullend", "groot scherm" }),
                v => StuurNaarSpeler(v, new byte[] { 0x12, 0x0D }, false, "Ik heb volledig scherm omgezet. Druk nog eens om terug te gaan."));
            // These go through OudMetToets and not StuurNaarSpeler, because they start the legacy
            // player when it is not yet running.
            Functies.Voeg("W11", Groep, "Mediabibliotheek openen", "mediabibliotheek",
                Functies.W(new[] { "mediabibliotheek", "muziekbibliotheek", "media bibliotheek" }),
                v => OudMetToets(new byte[] { 0x11, 0x31 }, "Ik open de mediabibliotheek in Windows Media Player."));
            Functies.Voeg("W12", Groep, "Scherm Nu afspelen", "nu afspelen",
                Functies.W(new[] { "nu afspelen", "wat speelt er" }),
                v => OudMetToets(new byte[] { 0x11, 0x33 }, "Ik open Nu afspelen in Windows Media Player."));
            Functies.Voeg("W13", Groep, "Speler stil of weer geluid", "speler stil",
                Functies.W(new[] { "speler stil", "speler+dempen", "media player+stil", "mediaspeler+stil" }),
                v => StuurNaarSpeler(v, new byte[] { 0x76 }, false, "Ik heb het geluid van de speler omgezet. Druk nog eens om het weer om te zetten."));
            Functies.Scherm("W14", Groep, "Standaardspeler voor muziek en video kiezen", "standaardspeler kiezen",
                "ms-settings:defaultapps", "Ik open de standaard-apps. Kies daar bij Muziekspeler en Videospeler welke speler je wilt: de Mediaspeler of Windows Media Player.",
                new[] { "standaardspeler", "standaard speler", "standaard muziekspeler", "standaard videospeler", "standaard mediaspeler" });
            Functies.Voeg("W15", Groep, "Windows Media Player installeren", "windows media player installeren",
                Functies.W(new[] { "windows media player+install", "windows media player+aanzet", "windows media player+terug", "oude media player+install", "wmp+install" }),
                v =>
                {
                    // Returns at once when the executable already exists, so no elevation prompt
                    // is shown.
                    if (OudPad() != null) return Antwoord.Info("Windows Media Player staat al op je computer. Typ open windows media player.");
                    // The install only starts after the user confirms. The background task reports
                    // its own final message, while the text below is the immediate reply.
                    return Antwoord.EerstVragen("Ik installeer Windows Media Player. Dat kan een paar minuten duren.", () =>
                    {
                        Hulpjes.InAchtergrond(() =>
                        {
                            // Both DISM commands run in one elevated shell joined by "&", so the
                            // second runs whatever the first returns.
                            var uit = Hulpjes.AlsBeheerder("dism /online /add-capability /capabilityname:Media.WindowsMediaPlayer~~~~0.0.12.0 /norestart & dism /online /enable-feature /featurename:WindowsMediaPlayer /all /norestart");
                            // Success is not read from DISM output but found by checking again
                            // whether the executable now exists, so a step that needs a reboot
                            // reports as a failure with a reboot hint.
                            return uit.Geweigerd ? "Je hebt geen toestemming gegeven, dus ik heb niets geinstalleerd." : OudPad() != null ? "Klaar! Windows Media Player staat op je computer. Typ open windows media player." : "Het lukte niet om Windows Media Player te installeren. Probeer het via Optionele onderdelen in Instellingen. Misschien moet je de computer eerst opnieuw opstarten.";
                        });
                        return "Ik ben Windows Media Player aan het installeren. Windows vraagt zo om toestemming. Kies dan Ja.";
                    });
                });
            Functies.Voeg("W16", Groep, "Mediaspeler installeren of bijwerken", "mediaspeler installeren",
                Functies.W(new[] { "mediaspeler+install", "media player+install", "nieuwe media player+install", "nieuwe mediaspeler+install", "mediaspeler+bijwerk", "media player+bijwerk", "mediaspeler+update" }),
                v => Functies.OpenScherm("ms-windows-store://pdp/?ProductId=9WZDNCRFJ3PT", "Ik open de Mediaspeler in de Microsoft Store. Daar kun je hem installeren of bijwerken."));
            Functies.Scherm("W17", Groep, "Optionele onderdelen van Windows", "optionele onderdelen",
                "ms-settings:optionalfeatures", "Ik open Optionele onderdelen. Daar kun je onder andere Windows Media Player aan of uit zetten.", new[] { "optionele onderdelen", "optionele functies" });
            Functies.Voeg("W18", Groep, "Welke spelers heb ik", "welke spelers heb ik",
                Functies.W(new[] { "welke speler", "welke media player", "spelers" }),
                v => Antwoord.Nu(() =>
                {
                    // Only the legacy player's presence is checked. The sentence about the new
                    // player is fixed text.
                    var oud = OudPad() != null;
                    return "Je hebt " + (oud ? "Windows Media Player" : "geen Windows Media Player") + ". De nieuwe Mediaspeler zit standaard in Windows 11. Afspelen, pauze en volgend nummer werken in allebei. Typ help media voor alles wat ik met de spelers kan.";
                }));
        }

        // --- spelers ---

        private static string OudPad()
        {
            // Returns the first wmplayer.exe found, checking the 32-bit Program Files folder
            // before the native one, or null when neither exists. If the ProgramFiles(x86)
            // variable is absent, both candidates are the same path.
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string pf86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? pf;
            var kandidaten = new[] { System.IO.Path.Combine(pf86, "Windows Media Player\\wmplayer.exe"), System.IO.Path.Combine(pf, "Windows Media Player\\wmplayer.exe") };
            foreach (var k in kandidaten) if (System.IO.File.Exists(k)) return k;
            return null;
        }
        /// <summary>
        /// Shared "not installed" reply for every command that needs the legacy player.
        /// </summary>
        private static string OudOntbreekt() { return "Windows Media Player staat niet op deze computer. Typ windows media player installeren, dan zet ik hem erop."; }
        private static string NieuwOntbreekt() { return "Ik kan de Mediaspeler niet vinden. Typ mediaspeler installeren, dan open ik hem in de Microsoft Store."; }

        /// <summary>
        /// Launches the new player through COM activation with no arguments. An HRESULT of 0 is
        /// success. Any exception, for example when the activation class cannot be created, becomes
        /// false.
        /// </summary>
        private static bool OpenNieuw()
        {
            try { uint pid; var m = (IApplicationActivationManager)new ApplicationActivationManagerCom(); return m.ActivateApplication(NieuwId, null, 0, out pid) == 0; }
            catch { return false; }
        }

        /// <summary>
        /// Hands files to the new player via ActivateForFile. Each path becomes a shell ID list,
        /// the lists are bundled into a shell item array, and the array is activated with the
        /// "open" verb. Paths that ILCreateFromPath cannot resolve are skipped silently, and false
        /// is returned when none remain or any step fails.
        /// </summary>
        private static bool SpeelNieuw(List<string> bestanden)
        {
            var paden = new List<IntPtr>();
            IntPtr reeks = IntPtr.Zero;
            try
            {
                // Pointers are collected before anything can fail, so the finally block frees
                // exactly the ID lists that were created.
                foreach (var b in bestanden) { var p = ILCreateFromPath(b); if (p != IntPtr.Zero) paden.Add(p); }
                if (paden.Count == 0) return false;
                // A nonzero HRESULT means no array was made. The finally block only releases reeks
                // when it is not zero.
                if (SHCreateShellItemArrayFromIDLists((uint)paden.Count, paden.ToArray(), out reeks) != 0) return false;
                var m = (IApplicationActivationManager)new ApplicationActivationManagerCom();
                uint pid;
                return m.ActivateForFile(NieuwId, reeks, "open", out pid) == 0;
            }
            catch { return false; }
            finally
            {
                // This code owns the array reference and each ID list, and must release both on
                // every path, including early returns and exceptions.
                if (reeks != IntPtr.Zero) Marshal.Release(reeks);
                foreach (var p in paden) ILFree(p);
            }
        }

        /// <summary>Een kleine WPL-afspeellijst, zodat meerdere bestanden achter elkaar spelen.</summary>
        private static string MaakAfspeellijst(List<string> bestanden)
        {
            // A fixed file name in the temp folder, overwritten on every call. A second playlist
            // replaces the first while a player may still be reading it.
            string pad = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BeldeRel afspeellijst.wpl");
            var s = new System.Text.StringBuilder();
            s.Append("<?wpl version=\"1.0\"?>\r\n<smil>\r\n<head><title>BeldeRel</title></head>\r\n<body>\r\n<seq>\r\n");
            // SecurityElement.Escape turns &, <, >, quotes and apostrophes into XML entities, so
            // paths such as "Rock & Roll.mp3" keep the file valid.
            foreach (var b in bestanden) s.Append("<media src=\"" + System.Security.SecurityElement.Escape(b) + "\"/>\r\n");
            s.Append("</seq>\r\n</body>\r\n</smil>\r\n");
            // Written as UTF-8 without a byte-order mark, so the XML declaration is the first
            // thing in the file.
            System.IO.File.WriteAllText(pad, s.ToString(), new UTF8Encoding(false));
            return pad;
        }

        // --- zoeken en spelen ---

        private static readonly string[] MediaSoorten = { ".mp3", ".wma", ".wav", ".m4a", ".aac", ".flac", ".ogg", ".opus", ".mid", ".midi", ".mp4", ".m4v", ".wmv", ".avi", ".mkv", ".mov", ".mpg", ".mpeg", ".3gp", ".webm", ".m3u", ".m3u8", ".wpl", ".asx" };
        /// <summary>
        /// Words dropped from a search before scoring, so "het liedje van Queen" searches only
        /// "queen". Comparison is exact after Schoon, so these must be lowercase and without
        /// accents.
        /// </summary>
        private static readonly string[] Vulwoorden = { "het", "de", "een", "liedje", "liedjes", "nummer", "nummertje", "bestand", "filmpje", "film", "video", "muziek", "plaat", "album", "van", "door", "mijn", "dat", "die", "the", "a", "song", "track", "file", "movie", "music", "by", "my", "from" };

        /// <summary>Zegt het deze opdracht? Dan geven we speler en onderwerp terug: "oud"/"nieuw"/"" (de standaard, of een keuzeronde), plus het onderwerp.</summary>
        private static string[] SpeelTreffer(Vraag v)
        {
            // First form: an explicit player. The lazy title group stops at the first " in/met
            // <player>" that ends the text. For example, "speel de map Jaren 80 af in media
            // player" gives title "de map Jaren 80" and player "media player", which maps to
            // "nieuw".
            var commando = System.Text.RegularExpressions.Regex.Match(v.Ruw, @"^\s*(?:speel|open|start)\s+(.+?)\s+(?:af\s+)?(?:in|met)\s+(?:de\s+)?(oude\s+(?:media player|mediaspeler)|windows media player|wmp|nieuwe\s+(?:media player|mediaspeler)|media player|mediaspeler)\s*(?:af)?\s*[.!]?\s*$", RegexOptions.IgnoreCase);
            if (commando.Success)
            {
                var naamSpeler = commando.Groups[2].Value.ToLowerInvariant();
                // Only the "oude", "windows" and "wmp" forms choose the legacy player. Plain
                // "media player" and "mediaspeler" choose the new one.
                var speler = naamSpeler.StartsWith("oude") || naamSpeler.StartsWith("windows") || naamSpeler == "wmp" ? "oud" : "nieuw";
                return new[] { speler, commando.Groups[1].Value.Trim() };
            }
            // Second form: free phrasing with no player, such as "speel X af", "luister naar X" or
            // "ik wil X horen". Only one alternative can match, so at most one of groups 1 to 4 is
            // non-empty.
            var m = System.Text.RegularExpressions.Regex.Match(v.Ruw,
                @"^\s*(?:(?:kun\s+je\s+|wil\s+je\s+)?(?:speel|draai)\s+(.+?)(?:\s+(?:voor\s+me\s+)?af)?|(?:ik\s+wil\s+)?luisteren\s+naar\s+(.+?)|luister\s+naar\s+(.+?)|ik\s+wil\s+(.+?)\s+(?:horen|zien|kijken|luisteren))\s*[.!?]?\s*$",
                RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // The unmatched groups are empty strings, so joining all four gives the one that
                // matched.
                var onderwerp = (m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value).Trim();
                // Generic or control words are not titles. "speel muziek", "speel verder" and
                // "speel de volgende" return null, so play does not claim them.
                if (System.Text.RegularExpressions.Regex.IsMatch(Hulpjes.Normaliseer(onderwerp), @"^(?:de\s+|wat\s+|een\s+beetje\s+)?(?:muziek|iets|wat|verder|maar|alles|sneller|langzamer|trager|normaal|opnieuw|willekeurig|door\s+elkaar|shuffle|volgend.*|vorig.*|de\s+volgende|de\s+vorige|af|pauze)$")) return null;
                // Phrases about undoing or about file and folder view settings return null as
                // well, so a sentence that merely starts with "speel" or "draai" is not read as a
                // media title.
                if (System.Text.RegularExpressions.Regex.IsMatch(Hulpjes.Normaliseer(onderwerp), @"\b(?:terug|ongedaan|verborgen|extensies?|bestandsextensies?|systeembestanden|statusbalk|selectievak\w*|navigatievenster|voorbeeldvenster|detailvenster|miniatuur|miniaturen|bestanden|mappen|instellingen?)\b")) return null;
                // An empty player string means the default player, which SpeelLijst reports as "je
                // standaardspeler".
                return new[] { "", onderwerp };
            }
            return null;
        }

        /// <summary>
        /// One search hit. IsMap marks a folder, which is later expanded into all the media beneath
        /// it. Score orders the list and decides whether a pick list is needed.
        /// </summary>
        private class Kandidaat
        {
            public string Pad;
            public bool IsMap;
            public double Score;
        }

        /// <summary>
        /// Pending pick list from KiesUitGevonden with the player it was asked for and when it was
        /// shown. It is cleared by a pick or by any new play request.
        /// </summary>
        private static List<Kandidaat> speelKeuzes;
        private static string speelSpeler;
        private static DateTime speelKeuzeTijd;

        private static bool WachtOpSpeelKeuze(Vraag v)
        {
            // A pending list counts only for five minutes, and only for replies that are just a
            // number, optionally after "nummer", such as "3" or "nummer 3".
            return speelKeuzes != null && (DateTime.Now - speelKeuzeTijd).TotalMinutes < 5 && Regex.IsMatch(v.T, @"^(?:nummer\s+)?\d+$");
        }

        /// <summary>Kleine letters zonder accenten en leestekens, zodat namen goed te vergelijken zijn.</summary>
        internal static string Schoon(string t)
        {
            // Lowercases, decomposes accented letters (FormD) and drops the combining marks, turns
            // every other non-letter or non-digit into a space, then collapses spaces. For
            // example, "Café-Del Mar!" becomes "cafe del mar". Null gives an empty string.
            var s = (t ?? "").ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder();
            foreach (char c in s) if (char.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(char.IsLetterOrDigit(c) ? c : ' ');
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Levenshtein edit distance: d[i,j] is the least number of single-character inserts,
        /// deletes or substitutions that turn the first i characters of a into the first j of b.
        /// For example, "musiek" and "muziek" differ by 1. The table is (a+1)×(b+1), so cost grows
        /// with both lengths.
        /// </summary>
        internal static int Verschil(string a, string b)
        {
            var d = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
                for (int j = 1; j <= b.Length; j++)
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            return d[a.Length, b.Length];
        }

        /// <summary>Past een kandidaat bij zoekwoorden: woorden uit de naam winnen het van woorden uit de mappen erboven.</summary>
        private static double Past(string[] zoek, string naam, string bovenmappen)
        {
            // Returns 0 for no search words rather than dividing by zero.
            if (zoek.Length == 0) return 0;
            var wa = naam.Split(' ');
            double punten = 0;
            foreach (var w in zoek)
            {
                bool hard = false, bijna = false;
                foreach (var a in wa)
                {
                    if (a.Length == 0) continue;
                    // A strong hit is an equal word, a name word starting with the search word,
                    // or, for search words of four or more letters, a name word containing it. One
                    // strong hit ends the inner loop.
                    if (a == w || a.StartsWith(w) || (w.Length >= 4 && a.Contains(w))) { hard = true; break; }
                    // A near hit needs a search word of at least 4 letters, a length difference of
                    // no more than 2, and an edit distance of at most 1, or at most 2 from 7
                    // letters up. For example, "musiek" against "muziek" has distance 1 and scores
                    // 0.75.
                    if (w.Length >= 4 && Math.Abs(a.Length - w.Length) <= 2 && Verschil(a, w) <= (w.Length >= 7 ? 2 : 1)) bijna = true;
                }
                // Points per search word are 1 for a strong hit, 0.75 for a near hit, and 0.5 when
                // a word in a parent folder name starts with it. The spaces added around
                // bovenmappen make that a word-start test.
                if (hard) punten += 1; else if (bijna) punten += 0.75; else if ((" " + bovenmappen + " ").Contains(" " + w)) punten += 0.5;
            }
            double score = punten / zoek.Length;
            // Bonus for the whole search phrase in order. For example, search "jaren 80" against
            // name "jaren 80 hits" gives (1+1)/2 = 1, plus 0.2 = 1.2.
            if (naam.Contains(string.Join(" ", zoek))) score += 0.2;
            return score;
        }

        private static List<Kandidaat> ZoekMedia(string wat)
        {
            var zoek = new List<string>();
            // If every word is a filler, the filler words are kept instead, so "speel de film"
            // still searches for something.
            foreach (var w in Schoon(wat).Split(' '))
                if (w.Length > 0 && Array.IndexOf(Vulwoorden, w) < 0) zoek.Add(w);
            if (zoek.Count == 0)
                foreach (var w in Schoon(wat).Split(' ')) if (w.Length > 0) zoek.Add(w);
            var woorden = zoek.ToArray();
            var uit = new List<Kandidaat>();
            if (woorden.Length == 0) return uit;

            // Roots are searched in this order, plus OneDrive and any ready removable or network
            // drives. Entries that are empty or missing are skipped later.
            var mappen = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos),
                BestandFuncties.DownloadMap(),
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            string eigen = Environment.GetEnvironmentVariable("OneDrive");
            if (!string.IsNullOrEmpty(eigen)) mappen.Add(eigen);
            // daarnaast: usb-sticks en netwerkschijven, want daar staan andere bestanden dan op je eigen computer
            foreach (var d in System.IO.DriveInfo.GetDrives())
            {
                // A drive that throws while being inspected (for example one that was just
                // removed) is skipped, not fatal.
                try { if (d.DriveType == System.IO.DriveType.Removable || d.DriveType == System.IO.DriveType.Network) if (d.IsReady) mappen.Add(d.RootDirectory.FullName); } catch { }
            }
            // Case-insensitive set of visited folders, so a folder reached through two roots (such
            // as Documents inside OneDrive) is scanned once.
            var gezien = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // One stopwatch and one counter are shared across all roots, so the 10-second and
            // 80,000-entry limits cover the whole search, not each root.
            var klok = Stopwatch.StartNew();
            int bekeken = 0;
            foreach (var m in mappen)
            {
                if (string.IsNullOrEmpty(m) || !System.IO.Directory.Exists(m)) continue;
                ZoekMediaIn(m, woorden, "", 0, uit, gezien, klok, ref bekeken);
            }
            // Sorts highest score first. On equal scores, the shorter file or folder name goes
            // first, as it is the closer match.
            uit.Sort((a, b) => {
                int c = b.Score.CompareTo(a.Score);
                return c != 0 ? c : System.IO.Path.GetFileName(a.Pad).Length.CompareTo(System.IO.Path.GetFileName(b.Pad).Length);
            });
            return uit;
        }

        /// <summary>
        /// Depth-first scan that adds files scoring at least 0.6 and folders scoring at least 0.75
        /// that hold media. Parent folder names are passed down in boven, so a file inside a
        /// matching folder also earns the 0.5 folder points.
        /// </summary>
        private static void ZoekMediaIn(string map, string[] zoek, string boven, int diepte, List<Kandidaat> uit, Dictionary<string, bool> gezien, Stopwatch klok, ref int bekeken)
        {
            // Stops below depth 9, after 80,000 files and folders counted, or after 10 seconds.
            // Results found so far are kept.
            if (diepte > 9 || bekeken > 80000 || klok.ElapsedMilliseconds > 10000) return;
            if (gezien.ContainsKey(map)) return;
            gezien[map] = true;
            var naamMap = System.IO.Path.GetFileName(map.TrimEnd('\\'));
            // Skips system, recycle-bin, app-data and developer folders by name. This check
            // applies to roots too, so a root named "Windows" would be skipped.
            if (Regex.IsMatch(naamMap, @"^(?:\$Recycle\.Bin|System Volume Information|AppData|Windows|node_modules|\.git)$", RegexOptions.IgnoreCase)) return;
            try
            {
                foreach (var f in System.IO.Directory.GetFiles(map))
                {
                    bekeken++;
                    if (Array.IndexOf(MediaSoorten, System.IO.Path.GetExtension(f).ToLowerInvariant()) < 0) continue;
                    double score = Past(zoek, Schoon(System.IO.Path.GetFileNameWithoutExtension(f)), boven);
                    // Only files with an extension from MediaSoorten are scored. The extension is
                    // lowercased first, so ".MP3" matches.
                    if (score >= 0.6) uit.Add(new Kandidaat { Pad = f, Score = score });
                }
                foreach (var sub in System.IO.Directory.GetDirectories(map))
                {
                    bekeken++;
                    // Hidden and system subfolders are skipped, and so is any subfolder whose
                    // attributes cannot be read.
                    try { if ((new System.IO.DirectoryInfo(sub).Attributes & (System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System)) != 0) continue; } catch { continue; }
                    var naam = Schoon(System.IO.Path.GetFileName(sub));
                    double map_score = Past(zoek, naam, boven);
                    // A folder needs 0.75 instead of 0.6, and loses 0.05, so an equally named file
                    // ranks above its folder.
                    if (map_score >= 0.75)
                    {
                        var inMap = new List<string>();
                        // A maximum of 1 only checks that the folder holds at least one media file
                        // somewhere below it.
                        VerzamelMedia(sub, inMap, 1);
                        if (inMap.Count > 0) uit.Add(new Kandidaat { Pad = sub, IsMap = true, Score = map_score - 0.05 });
                    }
                    // The recursion runs whether or not the folder itself matched, so deeper hits
                    // are still found. An access error in a folder ends only that folder's loop,
                    // through the catch below.
                    ZoekMediaIn(sub, zoek, (boven + " " + naam).Trim(), diepte + 1, uit, gezien, klok, ref bekeken);
                }
            }
            catch { }
        }

        /// <summary>Nog niet duidelijk? Dan kiest de gebruiker het: een nummer in het gesprek, geen naam raden.</summary>
        private static Antwoord KiesUitGevonden(string speler, string wat, List<Kandidaat> gevonden)
        {
            // An empty result gives an informational reply in the current language and stores no
            // pick list.
            if (gevonden.Count == 0)
                return Antwoord.Info(Engels.T("Ik kan niets vinden dat lijkt op " + wat + ". Ik heb gezocht in je muziek, video's, downloads, documenten, bureaublad, OneDrive, usb-sticks en netwerkschijven. Probeer een ander woord uit de naam.",
                    "I can't find anything like " + wat + ". I searched your music, videos, downloads, documents, desktop, OneDrive, USB sticks and network drives. Try another word from the name."));
            // Plays directly when there is a single hit or the top score leads the second by at
            // least 0.15. For example, 1.2 against 1.0 plays the first, while 1.0 against 0.9
            // lists them.
            if (gevonden.Count == 1 || gevonden[0].Score - gevonden[1].Score >= 0.15) return SpeelKandidaat(speler, gevonden[0]);
            // At most nine choices are shown, so every valid reply is a single digit from 1 to 9.
            var toon = gevonden.GetRange(0, Math.Min(9, gevonden.Count));
            speelKeuzes = toon;
            speelSpeler = speler;
            speelKeuzeTijd = DateTime.Now;
            var sb = new StringBuilder(Engels.T("Ik vond meer dingen die lijken op " + wat + ". Welke bedoel je? Typ het nummer.",
                "I found several things like " + wat + ". Which one do you mean? Type the number."));
            for (int i = 0; i < toon.Count; i++)
            {
                // The parent folder name is shown so that files with the same name can be told
                // apart. TrimEnd handles folder paths that end in a backslash.
                var map = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(toon[i].Pad.TrimEnd('\\')) ?? "");
                sb.Append("\r\n").Append(i + 1).Append(". ").Append(toon[i].IsMap ? Engels.T("de map ", "the folder ") : "")
                  .Append(toon[i].IsMap ? System.IO.Path.GetFileName(toon[i].Pad) : System.IO.Path.GetFileNameWithoutExtension(toon[i].Pad))
                  .Append(map.Length > 0 ? Engels.T(", in de map ", ", in the folder ") + map : "");
            }
            return Antwoord.Info(sb.ToString());
        }

        private static Antwoord SpeelKandidaat(string speler, Kandidaat k)
        {
            List<string> bestanden = new List<string>();
            string beschrijving;
            // A folder is expanded into up to 1,000 media files in sorted order. A single file is
            // played by itself.
            if (k.IsMap) { VerzamelMedia(k.Pad, bestanden); beschrijving = "de map " + System.IO.Path.GetFileName(k.Pad); }
            else { bestanden.Add(k.Pad); beschrijving = System.IO.Path.GetFileNameWithoutExtension(k.Pad); }
            return SpeelLijst(speler, bestanden, beschrijving);
        }

        private static Antwoord Afspelen(Vraag v)
        {
            // A numeric reply is treated as a pick only when it is not also a play phrase. An
            // out-of-range number keeps the list active so the user can try again.
            if (SpeelTreffer(v) == null && WachtOpSpeelKeuze(v))
            {
                if (v.Getal < 1 || v.Getal > speelKeuzes.Count) return Antwoord.Info("Typ een nummer van 1 tot en met " + speelKeuzes.Count + ".");
                var gekozen = speelKeuzes[v.Getal - 1];
                var spelerKeuze = speelSpeler;
                // Cleared before playing, so the same number typed again does not replay.
                speelKeuzes = null;
                return SpeelKandidaat(spelerKeuze, gekozen);
            }
            // Any new play request discards an older pick list.
            speelKeuzes = null;
            var delen = SpeelTreffer(v);
            string speler = delen[0];
            // Straight and curly double quotes around the title are removed, so quoted names and
            // paths still match.
            string wat = delen[1].Trim('"', '“', '”');
            var naam = Hulpjes.Normaliseer(wat);

            // cd en dvd: de speler zelf brengt ze in beeld
            if (naam == "cd" || naam == "de cd" || naam == "dvd" || naam == "de dvd")
            {
                // Both "dvd" and "de dvd" end in "dvd". Everything else in this branch is a CD.
                bool dvd = naam.EndsWith("dvd");
                return Antwoord.Nu(() => { var pad = OudPad(); if (pad == null) return OudOntbreekt(); return Hulpjes.Start(pad, dvd ? "/Device:DVD" : "/Device:AudioCD") ? "Ik speel de " + (dvd ? "dvd" : "cd") + " af in Windows Media Player." : "Het lukte niet."; });
            }

            var bestanden = new List<string>();
            string beschrijving;
            // A leading "map" or "de map" is removed for folder lookup and fuzzy search. The raw
            // text is still used for the file-exists test.
            var opgeschoond = Regex.Replace(wat, @"^(?:de\s+)?map\s+", "", RegexOptions.IgnoreCase);
            // An existing file path plays as given, expanded to a full path so the player does not
            // depend on the current directory.
            if (System.IO.File.Exists(wat)) { bestanden.Add(System.IO.Path.GetFullPath(wat)); beschrijving = System.IO.Path.GetFileName(wat); }
            else
            {
                // ProgrammasEnMappen is asked first. A known folder wins over the fuzzy media
                // search, and a result with Keuzes asks for the full path instead.
                var plek = ProgrammasEnMappen.ZoekPlek(opgeschoond, true);
                if (plek != null && plek.Pad != null && System.IO.Directory.Exists(plek.Pad))
                {
                    VerzamelMedia(plek.Pad, bestanden); beschrijving = "de map " + ProgrammasEnMappen.MooiPad(plek.Pad);
                    if (bestanden.Count == 0) return Antwoord.Info("In " + beschrijving + " staan geen muziekbestanden of filmpjes.");
                }
                else if (plek != null && plek.Keuzes != null)
                    return Antwoord.Info("Ik vond meer mappen met die naam. Zeg de hele plek, bijvoorbeeld: speel documenten\\" + opgeschoond + " af in media player.");
                else return KiesUitGevonden(speler, wat, ZoekMedia(opgeschoond));
            }
            return SpeelLijst(speler, bestanden, beschrijving);
        }

        private static Antwoord SpeelLijst(string speler, List<string> bestanden, string beschrijving)
        {
            // "oud", "nieuw" and "" map to the legacy player, the new player and the default
            // association. The description and count are computed now, and the launch happens
            // inside Antwoord.Nu.
            string wie = speler == "oud" ? "Windows Media Player" : speler == "nieuw" ? "de Mediaspeler" : "je standaardspeler";
            string aantal = bestanden.Count > 1 ? " (" + bestanden.Count + " bestanden)" : "";
            return Antwoord.Nu(() =>
            {
                if (speler == "oud")
                {
                    var pad = OudPad();
                    if (pad == null) return OudOntbreekt();
                    // één bestand kan direct, meer dan één wordt een afspeellijst: anders speelt de map niet
                    string bron = bestanden.Count == 1 ? bestanden[0] : MaakAfspeellijst(bestanden);
                    return Hulpjes.Start(pad, "/Play \"" + bron + "\"") ? "Ik speel " + beschrijving + aantal + " af in " + wie + "." : "Het lukte niet om af te spelen.";
                }
                if (speler == "nieuw")
                {
                    // A false result here may also mean the files could not be resolved, but the
                    // reply always says the new player is missing.
                    if (!SpeelNieuw(bestanden)) return NieuwOntbreekt();
                    return "Ik speel " + beschrijving + aantal + " af in " + wie + ".";
                }
                // One file is opened through its default file association.
                if (bestanden.Count == 1)
                    return Hulpjes.Start(bestanden[0]) ? "Ik speel " + beschrijving + " af in " + wie + "." : "Het lukte niet om af te spelen.";
                // meer bestanden: eerst de nieuwe speler, anders een afspeellijst
                if (!SpeelNieuw(bestanden) && !Hulpjes.Start(MaakAfspeellijst(bestanden))) return "Het lukte niet om af te spelen.";
                return "Ik speel " + beschrijving + aantal + " af.";
            });
        }

        /// <summary>
        /// Default cap of 1,000 files so a large folder tree cannot produce an unbounded list.
        /// </summary>
        private static void VerzamelMedia(string map, List<string> bestanden) { VerzamelMedia(map, bestanden, 1000); }

        /// <summary>
        /// Collects media depth-first. The files of a folder come first, sorted without regard to
        /// case, then each subfolder in sorted order. It stops as soon as the list reaches the
        /// maximum. An unreadable folder ends only its own branch. The order gives a stable album
        /// or track sequence for playback.
        /// </summary>
        private static void VerzamelMedia(string map, List<string> bestanden, int maximum)
        {
            if (bestanden.Count >= maximum) return;
            try
            {
                var bestandenHier = new List<string>(System.IO.Directory.GetFiles(map));
                bestandenHier.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (var f in bestandenHier)
                {
                    if (bestanden.Count >= maximum) return;
                    if (Array.IndexOf(MediaSoorten, System.IO.Path.GetExtension(f).ToLowerInvariant()) >= 0) bestanden.Add(f);
                }
                var submappen = new List<string>(System.IO.Directory.GetDirectories(map));
                submappen.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (var sub in submappen) { if (bestanden.Count >= maximum) return; VerzamelMedia(sub, bestanden, maximum); }
            }
            catch { }
        }

        /// <summary>
        /// First-match lookup by name. The roots are searched in order and the first file found
        /// wins, with no scoring.
        /// </summary>
        private static string ZoekBestand(string naam)
        {
            var zoek = naam.ToLowerInvariant();
            var plekken = new[] { Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), BestandFuncties.DownloadMap(), Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Environment.GetFolderPath(Environment.SpecialFolder.Personal) };
            foreach (var p in plekken) { var uit = ZoekIn(p, zoek, 0); if (uit != null) return uit; }
            return null;
        }

        private static string ZoekIn(string map, string zoek, int diepte)
        {
            // Search depth is limited to six levels below each root. A missing folder path gives
            // null.
            if (diepte > 6 || string.IsNullOrEmpty(map)) return null;
            try
            {
                foreach (var f in System.IO.Directory.GetFiles(map))
                {
                    var naam = System.IO.Path.GetFileName(f).ToLowerInvariant();
                    if (Array.IndexOf(MediaSoorten, System.IO.Path.GetExtension(f).ToLowerInvariant()) < 0) continue;
                    // Matches the full file name, the name without extension, or any substring of
                    // the name, all in lowercase. The first file in enumeration order that matches
                    // is returned.
                    if (naam == zoek || System.IO.Path.GetFileNameWithoutExtension(naam) == zoek || naam.Contains(zoek)) return f;
                }
                foreach (var sub in System.IO.Directory.GetDirectories(map)) { var u = ZoekIn(sub, zoek, diepte + 1); if (u != null) return u; }
            }
            catch { }
            return null;
        }

        // --- speler besturen ---

        private static IntPtr VensterNieuw()
        {
            // Finds the new player by the title of a visible top-level window: exactly "Media
            // Player" or "Mediaspeler", or a title ending in " - " followed by one of those.
            // Returning false from the callback stops the enumeration at the first match.
            IntPtr gevonden = IntPtr.Zero;
            EnumWindows((h, x) => {
                if (!IsWindowVisible(h)) return true;
                var sb = new StringBuilder(256);
                GetWindowText(h, sb, sb.Capacity);
                var titel = sb.ToString();
                if (titel == "Media Player" || titel == "Mediaspeler" || titel.EndsWith(" - Media Player") || titel.EndsWith(" - Mediaspeler")) { gevonden = h; return false; }
                return true;
            }, IntPtr.Zero);
            return gevonden;
        }

        private static IntPtr VensterOud()
        {
            // Returns the main window of the first running wmplayer process that has one.
            // Processes that exit or deny access while being read are skipped.
            foreach (var p in Process.GetProcessesByName("wmplayer")) { try { if (p.MainWindowHandle != IntPtr.Zero) return p.MainWindowHandle; } catch { } }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Chooses the target window and then sends the keys. Naming the legacy player (wilOud)
        /// rules out the new one. Naming the new one only counts when the legacy player is not
        /// named, which matters because "windows media player" also contains "media player".
        /// </summary>
        private static Antwoord StuurNaarSpeler(Vraag v, byte[] toetsen, bool ookNieuw, string tekst)
        {
            bool wilOud = v.Bevat("windows media player", "oude", "wmp");
            bool wilNieuw = !wilOud && v.Bevat("mediaspeler", "media player");
            return Antwoord.Nu(() =>
            {
                IntPtr doel = IntPtr.Zero;
                // With no player named, the legacy window is tried first, and the new player's
                // window only when ookNieuw allows it. For example, shuffle with both players open
                // goes to the legacy one.
                if (!wilNieuw) doel = VensterOud();
                if (doel == IntPtr.Zero && !wilOud && ookNieuw) doel = VensterNieuw();
                // An action that only works in the legacy player, asked for the new player, gets a
                // specific refusal instead of the generic "no player open" reply.
                if (doel == IntPtr.Zero && !wilOud && !ookNieuw && wilNieuw) return "Dit werkt alleen in Windows Media Player, niet in de nieuwe Mediaspeler.";
                if (doel == IntPtr.Zero) return "Ik zie geen speler die open staat. Start eerst iets, bijvoorbeeld: speel de map Muziek af in media player.";
                Stuur(doel, toetsen);
                return tekst;
            });
        }

        /// <summary>
        /// Sends keys to the legacy player and starts it first if needed. The reply for a cold
        /// start comes back in two stages: an immediate message, then the background task's result.
        /// </summary>
        private static Antwoord OudMetToets(byte[] toetsen, string tekst)
        {
            return Antwoord.Nu(() =>
            {
                var pad = OudPad();
                if (pad == null) return OudOntbreekt();
                var doel = VensterOud();
                if (doel != IntPtr.Zero) { Stuur(doel, toetsen); return tekst; }
                Hulpjes.Start(pad);
                var ui = Hulpjes.UiContext;
                // Without a UI context the keys cannot be sent from the background thread, so the
                // user is asked to repeat the request once the player is up.
                if (ui == null) return "Windows Media Player start op. Vraag het zo nog eens.";
                Hulpjes.InAchtergrond(() => {
                    IntPtr gevonden = IntPtr.Zero;
                    // Polls every 300 ms, up to 20 times (about 6 seconds), for the new process's
                    // main window.
                    for (int i = 0; i < 20 && gevonden == IntPtr.Zero; i++) { System.Threading.Thread.Sleep(300); gevonden = VensterOud(); }
                    if (gevonden == IntPtr.Zero) return "Windows Media Player start op. Vraag het zo nog eens.";
                    // Extra pause after the window appears, before keys are sent to it.
                    System.Threading.Thread.Sleep(800);
                    // Stuur reads the active form and changes focus, so it runs through the UI
                    // context. Send waits until it has finished before the result text is
                    // returned.
                    ui.Send(_ => Stuur(gevonden, toetsen), null);
                    return tekst;
                });
                return "Ik start Windows Media Player. Ik zeg het als hij klaar is.";
            });
        }

        private static void Stuur(IntPtr venster, byte[] toetsen)
        {
            // The form that was active beforehand is remembered, so focus can be returned to it
            // afterwards.
            var actief = System.Windows.Forms.Form.ActiveForm;
            // The ShowWindow call runs only when the window is minimized.
            if (IsIconic(venster)) ShowWindow(venster, 9);
            Hulpjes.Toetsen(new byte[] { 0x12 });
            SetForegroundWindow(venster);
            // The pauses let the focus change finish before the keys arrive, and let the player
            // handle them before focus moves back.
            System.Threading.Thread.Sleep(250);
            Hulpjes.Toetsen(toetsen);
            System.Threading.Thread.Sleep(150);
            // Focus is only given back when one of this program's forms was active. Otherwise the
            // player stays in front.
            if (actief != null) { Hulpjes.Toetsen(new byte[] { 0x12 }); SetForegroundWindow(actief.Handle); }
        }

        /// <summary>
        /// COM interface for activating store apps. PreserveSig returns each HRESULT as an int
        /// instead of throwing. The methods must stay in this order because COM calls them by
        /// vtable slot, which is also why ActivateForProtocol is declared.
        /// </summary>
        [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationActivationManager
        {
            [PreserveSig] int ActivateApplication([MarshalAs(UnmanagedType.LPWStr)] string appId, [MarshalAs(UnmanagedType.LPWStr)] string argumenten, int opties, out uint proces);
            [PreserveSig] int ActivateForFile([MarshalAs(UnmanagedType.LPWStr)] string appId, IntPtr bestanden, [MarshalAs(UnmanagedType.LPWStr)] string werkwoord, out uint proces);
            [PreserveSig] int ActivateForProtocol([MarshalAs(UnmanagedType.LPWStr)] string appId, IntPtr adressen, out uint proces);
        }

        /// <summary>
        /// The ID list returned here must be released with ILFree, as SpeelNieuw does in its
        /// finally block.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr ILCreateFromPath(string pad);
        [DllImport("shell32.dll")] private static extern void ILFree(IntPtr lijst);
        [DllImport("shell32.dll")] private static extern int SHCreateShellItemArrayFromIDLists(uint aantal, IntPtr[] lijsten, out IntPtr reeks);
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr venster);
        [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr venster, int stand);
        [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr venster);
        [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr venster);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr venster, StringBuilder tekst, int lengte);
        /// <summary>
        /// Callback signature for EnumWindows. Returning true continues the enumeration and false
        /// stops it.
        /// </summary>
        private delegate bool VensterTeller(IntPtr venster, IntPtr extra);
        [DllImport("user32.dll")] private static extern bool EnumWindows(VensterTeller teller, IntPtr extra);
        /// <summary>
        /// Sends an MCI command string and returns 0 on success. The reply buffer is not used here,
        /// so null and a length of 0 are passed.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)] private static extern int mciSendString(string opdracht, StringBuilder antwoord, int lengte, IntPtr venster);
    }
}
