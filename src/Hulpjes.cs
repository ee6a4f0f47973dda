/*
 * General helpers shared by the program: text matching, a tab-separated settings and list store in
 * the user's application-data folder, a per-turn undo stack, starting and running processes, and
 * delivering background results to the UI. Settings are loaded once into a cache, and each change
 * rewrites the whole file under a lock. Undo steps from Onthoud are grouped by the Beurt string
 * reference: a new reference starts a new group, and MaakOngedaan runs the current group newest
 * first while blocking new recordings. Background work runs on its own STA thread and reports
 * through Melder, posted onto UiContext when that has been set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BeldeRel
{
    /// <summary>
    /// Small helpers used everywhere. The Windows ones (sound, screen, registry, keys) are in
    /// Hulpjes.Windows.cs.
    /// </summary>
    internal static partial class Hulpjes
    {
        // ---------------------------------------------------------------- text

        public static string Normaliseer(string tekst) { return MediaPlayer.Schoon(tekst); }

        /// <summary>
        /// The edit distance between a and b, or max + 1 when it is larger than max (without
        /// computing it when the lengths alone already differ too much).
        /// </summary>
        public static int Afstand(string a, string b, int max)
        {
            // Quick rejection: lengths 3 and 9 with max 2 return 3 without computing any distance.
            if (Math.Abs(a.Length - b.Length) > max) return max + 1;
            int d = MediaPlayer.Verschil(a, b);
            // Larger distances are capped: d=5 with max 2 returns 3.
            return d <= max ? d : max + 1;
        }

        public static bool Bevat(string t, params string[] woorden)
        {
            // Plain substring tests, so "aan" also matches inside "gaan"; an empty list gives
            // false.
            foreach (string w in woorden) if (t.Contains(w)) return true;
            return false;
        }

        /// <summary>
        /// Padding with spaces makes it whole-word: "zet volume op" contains "volume", but
        /// "volumes" would not match. Only spaces separate words, so punctuation stays attached.
        /// </summary>
        public static bool Woord(string t, string w) { return (" " + t + " ").Contains(" " + w + " "); }

        public static int ZoekGetal(string t)
        {
            // Takes the first run of digits only: "van 30 naar 40" gives 30.
            Match m = Regex.Match(t ?? "", "[0-9]+");
            if (!m.Success) return -1;
            int g;
            // Digits too large for an int give int.MaxValue, which keeps it apart from -1 (no
            // number).
            return int.TryParse(m.Value, out g) ? g : int.MaxValue;
        }

        public static string LaatsteRegels(string tekst, int aantal)
        {
            var regels = new List<string>();
            // Splitting on both \r and \n leaves empty pieces for \r\n, which the trim test drops
            // together with blank lines.
            foreach (string r in (tekst ?? "").Replace("\0", "").Split('\r', '\n'))
                if (r.Trim().Length > 0) regels.Add(r.Trim());
            // The last aantal non-empty lines, joined with spaces: with 5 lines and aantal 2 it
            // takes the range from index 3, count 2; with fewer lines it takes them all.
            return string.Join(" ", regels.GetRange(Math.Max(0, regels.Count - aantal), Math.Min(aantal, regels.Count)).ToArray());
        }

        // ---------------------------------------------------------------- settings and lists

        private static readonly object instellingSlot = new object();
        /// <summary>
        /// Null until the first read; after that the file is never read again and the cache is the
        /// source.
        /// </summary>
        private static Dictionary<string, string> instellingen;

        public static string MaatjeMap()
        {
            string map = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldeRel");
            // A failure to create the folder is ignored and the path is returned anyway.
            try { Directory.CreateDirectory(map); } catch { }
            return map;
        }

        private static Dictionary<string, string> Instellingen()
        {
            // Takes no lock itself; both callers hold instellingSlot.
            if (instellingen != null) return instellingen;
            var d = new Dictionary<string, string>();
            foreach (string[] rij in LeesLijst("instellingen.txt"))
                if (rij.Length >= 2) d[rij[0]] = rij[1];
            instellingen = d;
            return d;
        }

        /// <summary>The default only when the setting was never saved; a value saved empty stays empty.</summary>
        public static string Instelling(string naam, string standaard = "")
        {
            lock (instellingSlot)
            {
                string w;
                return Instellingen().TryGetValue(naam, out w) ? w : standaard;
            }
        }

        public static void ZetInstelling(string naam, string waarde)
        {
            lock (instellingSlot)
            {
                var d = Instellingen();
                // A null value removes the setting, so Instelling returns the default again, while
                // an empty string is kept as a saved value.
                if (waarde == null) d.Remove(naam); else d[naam] = waarde;
                var lijst = new List<string[]>();
                foreach (var kv in d) lijst.Add(new string[] { kv.Key, kv.Value });
                // The whole dictionary is rewritten on each change; the cache keeps the new value
                // even when writing fails.
                SchrijfLijst("instellingen.txt", lijst);
            }
        }

        private static string Inpakken(string veld)
        {
            // Backslashes are escaped first so the backslashes added for tab, \r and \n are not
            // doubled: a tab becomes \t.
            return (veld ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Uitpakken(string veld)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < veld.Length; i++)
            {
                char c = veld[i];
                if (c == '\\' && i + 1 < veld.Length)
                {
                    char n = veld[++i];
                    // An unknown escape yields the character itself, so \\ becomes \, and a lone
                    // trailing backslash is kept as is.
                    sb.Append(n == 't' ? '\t' : n == 'r' ? '\r' : n == 'n' ? '\n' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>A list in MaatjeMap(): a row per line, fields separated by tabs. No file: an empty list.</summary>
        public static List<string[]> LeesLijst(string bestand)
        {
            var lijst = new List<string[]>();
            try
            {
                string pad = Path.Combine(MaatjeMap(), bestand);
                if (!File.Exists(pad)) return lijst;
                foreach (string regel in File.ReadAllLines(pad, Encoding.UTF8))
                {
                    // Empty lines are skipped, so a row whose single field is empty is not read
                    // back.
                    if (regel.Length == 0) continue;
                    string[] velden = regel.Split('\t');
                    // Fields are split on raw tabs first and unescaped afterwards, so escaped tabs
                    // inside a value survive.
                    for (int i = 0; i < velden.Length; i++) velden[i] = Uitpakken(velden[i]);
                    lijst.Add(velden);
                }
            }
            catch { }
            return lijst;
        }

        public static bool SchrijfLijst(string bestand, List<string[]> lijst)
        {
            try
            {
                string pad = Path.Combine(MaatjeMap(), bestand);
                var regels = new List<string>();
                foreach (string[] rij in lijst) regels.Add(string.Join("\t", Array.ConvertAll(rij, Inpakken)));
                // Writes to a .nieuw file first, in UTF-8 without BOM, then replaces the old file
                // with it.
                File.WriteAllLines(pad + ".nieuw", regels, new UTF8Encoding(false));
                if (File.Exists(pad)) File.Delete(pad);
                File.Move(pad + ".nieuw", pad);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Fields are split on '|' without unescaping or trimming, and blank lines are skipped.
        /// </summary>
        public static List<string[]> LeesLijstMetStreep(string bestand)
        {
            var lijst = new List<string[]>();
            try
            {
                string pad = Path.Combine(MaatjeMap(), bestand);
                if (File.Exists(pad))
                    foreach (string regel in File.ReadAllLines(pad, Encoding.UTF8))
                        if (regel.Trim().Length > 0) lijst.Add(regel.Split('|'));
            }
            catch { }
            return lijst;
        }

        // ---------------------------------------------------------------- undo

        private static readonly List<Action> terugStappen = new List<Action>();
        /// <summary>
        /// The description LaatsteVerandering shows; it is set from Beurt when a group starts.
        /// </summary>
        private static string terugWat;
        /// <summary>
        /// The Beurt reference the current group belongs to.
        /// </summary>
        private static string terugBeurt;
        /// <summary>
        /// Set while MaakOngedaan runs, so that anything undo steps trigger is not recorded as a
        /// new change.
        /// </summary>
        private static bool bezigMetTerug;

        /// <summary>
        /// Compared by reference, not text: assigning a new string object starts a new undo group
        /// even with the same text.
        /// </summary>
        public static string Beurt = "";

        /// <summary>Remembers how to undo a change. Steps from the same turn are undone together.</summary>
        public static void Onthoud(Action terug)
        {
            lock (terugStappen)
            {
                if (bezigMetTerug || terug == null) return;
                // The first step of a new turn discards the previous group, so only the latest
                // turn can be undone.
                if (!ReferenceEquals(terugBeurt, Beurt)) { terugStappen.Clear(); terugBeurt = Beurt; terugWat = Beurt; }
                terugStappen.Add(terug);
            }
        }

        public static string LaatsteVerandering()
        {
            lock (terugStappen)
            {
                if (terugStappen.Count == 0) return null;
                // Null means there is nothing to undo; an empty turn description falls back to a
                // translated generic phrase.
                return string.IsNullOrEmpty(terugWat) ? Engels.T("de laatste verandering", "the last change") : terugWat;
            }
        }

        public static bool MaakOngedaan()
        {
            List<Action> stappen;
            lock (terugStappen)
            {
                // The steps are copied and cleared under the lock but run outside it.
                stappen = new List<Action>(terugStappen);
                terugStappen.Clear();
                bezigMetTerug = true;
            }
            bool goed = stappen.Count > 0;
            try
            {
                // Newest first, so two changes to the same setting end at the value from before
                // the first one.
                for (int i = stappen.Count - 1; i >= 0; i--)
                {
                    // A failing step marks the result false, but the remaining steps still run.
                    try { stappen[i](); } catch { goed = false; }
                }
            }
            finally { lock (terugStappen) bezigMetTerug = false; }
            // Also false when there was nothing to undo.
            return goed;
        }

        // ---------------------------------------------------------------- programs

        public static bool Start(string bestand, string argumenten = "")
        {
            if (string.IsNullOrEmpty(bestand)) return false;
            try
            {
                // A full path that doesn't exist gives false; names like notepad.exe and web
                // addresses are left to the shell to resolve.
                if (Path.IsPathRooted(bestand) && !File.Exists(bestand) && !Directory.Exists(bestand)) return false;
                // The process handle is disposed at once; the program is not waited for.
                using (Process.Start(new ProcessStartInfo(bestand, argumenten ?? "") { UseShellExecute = true })) { }
                return true;
            }
            catch { return false; }
        }

        public static void Open(string adres) { Start(adres); }

        public static bool Draai(string programma, string argumenten)
        {
            string uitvoer;
            return Draai(programma, argumenten, out uitvoer);
        }

        /// <summary>Runs a command-line program hidden and waits at most 2 minutes. True on exit code 0.</summary>
        public static bool Draai(string programma, string argumenten, out string uitvoer)
        {
            uitvoer = "";
            try
            {
                var psi = new ProcessStartInfo(programma, argumenten ?? "")
                {
                    UseShellExecute = false, CreateNoWindow = true,
                    RedirectStandardOutput = true, RedirectStandardError = true
                };
                try
                {
                    // Console programs write in the OEM code page; when that encoding is
                    // unavailable the defaults are kept.
                    Encoding oem = Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
                    psi.StandardOutputEncoding = oem; psi.StandardErrorEncoding = oem;
                }
                catch { }
                using (Process p = Process.Start(psi))
                {
                    // Both streams are read asynchronously before waiting, so a full output pipe
                    // cannot stall the child.
                    var fout = p.StandardError.ReadToEndAsync();
                    var uit = p.StandardOutput.ReadToEndAsync();
                    // 120000 ms is the 2-minute limit; on timeout the process is killed, false is
                    // returned and uitvoer stays empty.
                    if (!p.WaitForExit(120000)) { try { p.Kill(); } catch { } return false; }
                    // Standard output comes first, followed by standard error.
                    uitvoer = uit.Result + fout.Result;
                    return p.ExitCode == 0;
                }
            }
            catch { return false; }
        }

        public static bool Draait(string proces)
        {
            try
            {
                Process[] l = Process.GetProcessesByName(proces);
                // The handles are only needed for the count, so they are disposed right away.
                foreach (Process p in l) p.Dispose();
                return l.Length > 0;
            }
            catch { return false; }
        }

        public static void Stop(string proces)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName(proces))
                {
                    // Each process gets up to 3 seconds to exit after Kill.
                    try { p.Kill(); p.WaitForExit(3000); } catch { }
                    p.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs a cmd command as administrator (Windows asks for consent) and waits for it. The output
        /// goes through a temporary file, as an elevated process can't be redirected.
        /// </summary>
        public static BeheerUitkomst AlsBeheerder(string opdracht)
        {
            var u = new BeheerUitkomst();
            // A unique temp file per call, removed in the finally block.
            string bestand = Path.Combine(Path.GetTempPath(), "maatje-beheer-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                // The parentheses make the redirect cover the whole command, and 2>&1 merges
                // errors in; "sfc /scannow" becomes cmd.exe /c "(sfc /scannow) >
                // "…\maatje-beheer-….txt" 2>&1".
                var psi = new ProcessStartInfo("cmd.exe", "/c \"(" + opdracht + ") > \"" + bestand + "\" 2>&1\"")
                {
                    UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process p = Process.Start(psi))
                {
                    // Waits without a time limit.
                    p.WaitForExit();
                    u.Code = p.ExitCode;
                    u.Gelukt = u.Code == 0;
                }
                if (File.Exists(bestand))
                {
                    byte[] b = File.ReadAllBytes(bestand);
                    // sfc writes UTF-16: then there are zero bytes between the letters.
                    bool utf16 = b.Length > 1 && (b[1] == 0 || (b[0] == 0xFF && b[1] == 0xFE));
                    u.Uitvoer = utf16 ? Encoding.Unicode.GetString(b) : Encoding.Default.GetString(b);
                }
            }
            catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == 1223) { u.Geweigerd = true; }
            catch { u.Mislukt = true; }
            finally { try { File.Delete(bestand); } catch { } }
            return u;
        }

        public static bool InKladblok(string titel, string tekst)
        {
            try
            {
                // Characters that are invalid in file names become underscores: "a/b" gives a_b.
                string naam = string.Join("_", (titel ?? "Maatje").Split(Path.GetInvalidFileNameChars()));
                string map = Path.Combine(Path.GetTempPath(), "Maatje");
                Directory.CreateDirectory(map);
                string pad = Path.Combine(map, naam + ".txt");
                // Written with a BOM so Notepad opens it as UTF-8; a second call with the same
                // title overwrites the file.
                File.WriteAllText(pad, tekst ?? "", new UTF8Encoding(true));
                return Start("notepad.exe", "\"" + pad + "\"");
            }
            catch { return false; }
        }

        public static bool Powercfg(string instelling, int minuten)
        {
            // Sets both the plugged-in (-ac) and battery (-dc) variant; only the plugged-in result
            // is returned.
            bool ac = Draai("powercfg.exe", "/change " + instelling + "-ac " + minuten);
            Draai("powercfg.exe", "/change " + instelling + "-dc " + minuten);
            return ac;
        }

        // ---------------------------------------------------------------- window and background

        public static SynchronizationContext UiContext;
        /// <summary>
        /// Receives messages from background work; always called through Meld.
        /// </summary>
        public static Action<string> Melder;
        public static Action<string> LetterlijkMelder;
        public static IntPtr VorigVenster = IntPtr.Zero;
        public static string LaatsteAntwoord = "";
        public static Action Ververs;
        public static Action<string> OpenTekst;
        public static Action OpenSneltoets;
        public static Func<bool> SneltoetsWeg;
        public static Func<string> SneltoetsTekst;

        public static void InAchtergrond(Func<string> werk)
        {
            // An exception becomes a generic message, and a null or empty result reports nothing.
            var t = new Thread(() =>
            {
                string uit;
                try { uit = werk(); }
                catch { uit = "Er ging iets mis."; }
                if (!string.IsNullOrEmpty(uit)) MeldVanuitAchtergrond(uit);
            });
            // A background thread does not keep the process alive at exit.
            t.IsBackground = true;
            // STA so the work can use the clipboard and COM.
            try { t.SetApartmentState(ApartmentState.STA); } catch { }
            t.Start();
        }

        public static void MeldVanuitAchtergrond(string tekst) { Meld(Melder, tekst); }

        public static void MeldLetterlijkVanuitAchtergrond(string tekst) { Meld(LetterlijkMelder, tekst); }

        private static void Meld(Action<string> melder, string tekst)
        {
            try
            {
                if (melder == null) return;
                // With a UI context the call is posted asynchronously and exceptions inside it are
                // swallowed; without one melder runs on the calling thread.
                if (UiContext != null) UiContext.Post(delegate { try { melder(tekst); } catch { } }, null);
                else melder(tekst);
            }
            catch { }
        }

        /// <summary>Ends a self-test: the total line, the report written to uitvoer; 0 when all checks passed, else 1.</summary>
        public static int TestEinde(StringBuilder sb, int fouten, string uitvoer)
        {
            // Ends the report with "Alles goed." or, for example, "2 fout(en).".
            sb.Append(fouten == 0 ? "Alles goed." : fouten + " fout(en).").Append("\r\n");
            // Overwrites the output file, as UTF-8 with a BOM.
            File.WriteAllText(uitvoer, sb.ToString(), new UTF8Encoding(true));
            return fouten == 0 ? 0 : 1;
        }
    }
}
