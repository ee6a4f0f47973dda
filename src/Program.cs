/*
 * Sets process-wide regex and HTTP settings, then checks the first argument against a chain of
 * "--test-..." switches. Each switch runs one component without a window, writes its result to a
 * file and ends the process with that component's exit code. When no switch matches, it makes the
 * process DPI-aware, turns off legacy accessibility switches and imports the installer's language
 * choice. It then opens the main window. The network settings come first, so every test branch and
 * the window use them.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;

namespace BeldeRel
{
    static class Program
    {
        // Zegt tegen Windows: "Dit programma doet zelf aan schaling, niet wazig maken."
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main(string[] args)
        {
            // Static Regex calls now keep up to 300 parsed patterns cached, instead of the default
            // 15.
            System.Text.RegularExpressions.Regex.CacheSize = 300;

            // POST bodies are sent at once, without waiting for an HTTP 100-Continue reply from
            // the server.
            ServicePointManager.Expect100Continue = false;

            // Allows up to 16 parallel connections to the same host.
            ServicePointManager.DefaultConnectionLimit = 16;

            // Turns off Nagle's algorithm, so small requests go out immediately instead of being
            // held back to be combined.
            ServicePointManager.UseNagleAlgorithm = false;

            // Forceren TLS 1.2
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // Each switch also needs a minimum argument count. With too few arguments the check
            // fails and control falls through to the GUI start. For example, "--test-uitschrijven"
            // with only four arguments opens the main window.
            if (args.Length >= 5 && args[0] == "--test-uitschrijven")
            {
                Environment.Exit(TestUitschrijven(args));
                return;
            }

            if (args.Length >= 3 && args[0] == "--test-begrijp")
            {
                Environment.Exit(TestBegrijp(args));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-radio")
            {
                Environment.Exit(Radio.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-kennis")
            {
                Environment.Exit(Kennis.Test(args[1]));
                return;
            }

            // args[1] is the output file. Every later argument gets one line of the form "input =>
            // explanation". Exceptions are not caught here, and a normal run always exits with 0.
            if (args.Length >= 3 && args[0] == "--test-herinneringen")
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 2; i < args.Length; i++)
                    sb.Append(args[i]).Append(" => ")
                      .Append(Herinneringen.Uitleg(args[i])).Append("\r\n");
                System.IO.File.WriteAllText(args[1], sb.ToString(), new System.Text.UTF8Encoding(false));
                Environment.Exit(0);
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-voetbal")
            {
                Environment.Exit(Voetbal.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-gids")
            {
                Environment.Exit(Gids.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-wereldklok")
            {
                Environment.Exit(Wereldklok.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-programmas")
            {
                Environment.Exit(Programmas.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-bijbel")
            {
                Environment.Exit(Bijbel.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-mail")
            {
                Environment.Exit(Mail.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-weken")
            {
                Environment.Exit(Weken.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-feestdagen")
            {
                Environment.Exit(Feestdagen.Test(args[1]));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-snelheid")
            {
                Environment.Exit(Snelheidstest.Test(args[1]));
                return;
            }

            if (args.Length >= 4 && args[0] == "--test-assistent")
            {
                Environment.Exit(Assistent.Test(args));
                return;
            }

            if (args.Length >= 2 && args[0] == "--test-systeem")
            {
                Environment.Exit(Systeem.Test(args[1]));
                return;
            }

            if (args.Length >= 3 && args[0] == "--test-omzetten")
            {
                // Copies the arguments from index 2 onward. For example, "--test-omzetten out.txt
                // a b" gives ids {"a", "b"}, and args[1] is passed separately.
                string[] ids = new string[args.Length - 2];
                Array.Copy(args, 2, ids, 0, ids.Length);
                Environment.Exit(Radio.TestOmzetten(args[1], ids));
                return;
            }

            if (args.Length >= 3 && args[0] == "--test-speel")
            {
                string[] ids = new string[args.Length - 2];
                Array.Copy(args, 2, ids, 0, ids.Length);
                Environment.Exit(Radio.TestSpeel(args[1], ids));
                return;
            }

            // This must run before any window exists. A failure, such as the call being
            // unavailable, is ignored and the program starts anyway.
            try { SetProcessDPIAware(); } catch { }

            // Sets each legacy accessibility switch to false, so the newer WinForms accessibility
            // behaviour is used. This happens before any control is created.
            foreach (string _sw in new string[]{
                "Switch.UseLegacyAccessibilityFeatures",
                "Switch.UseLegacyAccessibilityFeatures.2",
                "Switch.UseLegacyAccessibilityFeatures.3",
                "Switch.UseLegacyAccessibilityFeatures.4"})
            {
                try { AppContext.SetSwitch(_sw, false); } catch { }
            }

            // Runs before the main window is created.
            TaalVanInstallatie();

            Application.EnableVisualStyles();
            // Must be called before the first window is created, otherwise WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HoofdVenster());
        }

        // Neemt de taal over die bij de installatie in taal.txt is gezet, en ruimt het bestand op
        private static void TaalVanInstallatie()
        {
            try
            {
                // taal.txt is looked up next to the executable, not in the current directory.
                string pad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taal.txt");
                if (!File.Exists(pad)) return;
                // Trimmed and lowercased, so " NL\r\n" becomes "nl". Any value other than "nl" or
                // "en" is ignored, but the file is still deleted. If an exception occurs, it is
                // swallowed and the file may stay.
                string taal = File.ReadAllText(pad).Trim().ToLowerInvariant();
                if (taal == "nl" || taal == "en")
                    Hulpjes.ZetInstelling("taal", taal);
                File.Delete(pad);
            }
            catch { }
        }

        /// <summary>
        /// args[1] is the output file, and args[2] onward are phrases. A fixed three-item trial
        /// list and the Proef flag are installed before any phrase is processed. Each phrase gives
        /// one line "phrase =&gt; text". If an exception occurs, the lines written so far are saved
        /// with "FOUT: " and the exception, and the method returns 1.
        /// </summary>
        private static int TestBegrijp(string[] argumenten)
        {
            System.Text.StringBuilder uitvoer = new System.Text.StringBuilder();
            try
            {
                Afstandsbediening.ZetProefLijst(new System.Collections.Generic.List<Afstandsbediening.Item>() {
                    new Afstandsbediening.Item() { Naam = "Marie", IkHelp = true, HelptMij = true },
                    new Afstandsbediening.Item() { Naam = "Jaap", IkHelp = false, HelptMij = true },
                    new Afstandsbediening.Item() { Naam = "Beneden", Computer = true, IkHelp = true } });
                Afstandsbediening.Proef = true;
                for (int i = 2; i < argumenten.Length; i++)
                {
                    // Gedaan is reset for each phrase, so a flag set by an earlier phrase cannot
                    // trigger Doe for the current one.
                    Afstandsbediening.Gedaan = false;
                    Antwoord a = Functies.Begrijp(argumenten[i]);
                    string tekst = a.Tekst;
                    // Doe runs only when Gedaan became true during this Begrijp call, no text came
                    // back, and a Doe action exists. Its return value becomes the reported text.
                    if (Afstandsbediening.Gedaan && string.IsNullOrEmpty(tekst) && a.Doe != null) tekst = a.Doe();
                    uitvoer.Append(argumenten[i]).Append(" => ").Append(tekst).Append("\r\n");
                }
                File.WriteAllText(argumenten[1], uitvoer.ToString(), new System.Text.UTF8Encoding(false));
                return 0;
            }
            catch (System.Exception ex)
            {
                File.WriteAllText(argumenten[1], uitvoer.ToString() + "FOUT: " + ex, new System.Text.UTF8Encoding(false));
                return 1;
            }
        }

        /// <summary>
        /// Reads args[1] as 16 kHz mono audio, filters noise from it and passes it, with args[2]
        /// and args[3], to Herkenner.Uitschrijven. The caller guarantees five arguments. On an
        /// exception, args[4] receives "FOUT: " plus the exception, and the method returns 1.
        /// </summary>
        private static int TestUitschrijven(string[] argumenten)
        {
            try
            {
                float[] monster = Ruisfilter.Toepassen(WavLezer.Lees16kMono(argumenten[1]));
                string hypothese = Herkenner.Uitschrijven(argumenten[2], monster, argumenten[3], null);
                File.WriteAllText(argumenten[4], hypothese, new System.Text.UTF8Encoding(false));
                return 0;
            }
            catch (System.Exception ex)
            {
                File.WriteAllText(argumenten[4], "FOUT: " + ex, new System.Text.UTF8Encoding(false));
                return 1;
            }
        }
    }
}
