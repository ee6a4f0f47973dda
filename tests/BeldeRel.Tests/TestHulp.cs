using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Instellingen, MAATJE_INTERNET en de functielijst zijn gedeeld: de tests draaien na elkaar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace BeldeRel.Tests
{
    /// <summary>Gedeelde hulp voor de tests: de internetvervanger en Maatje's antwoord op een zin.</summary>
    internal static class TestHulp
    {
        private static Vervanger.Server server;

        /// <summary>
        /// Elke testrun krijgt een eigen, lege map voor Maatje's instellingen en lijsten (MaatjeMap).
        /// Zijn eigen HOME krijgt hij van BeldeRel.Tests.csproj; hier wordt die map gemaakt.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void EigenInstellingenMap()
        {
            string map = Path.Combine(Path.GetTempPath(), "maatje-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(map);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", map);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        /// <summary>Start (eenmalig) de internetvervanger en wijst Maatje erheen met MAATJE_INTERNET.</summary>
        public static string Internet()
        {
            if (server == null) server = new Vervanger.Server(Vervanger.Server.VrijePoort());
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", server.Adres);
            return server.Adres;
        }

        /// <summary>Zonder internet: MAATJE_INTERNET wijst naar een poort waar niets luistert.</summary>
        public static void GeenInternet()
        {
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", "http://127.0.0.1:" + Vervanger.Server.VrijePoort());
        }

        private static string opnameMap;

        /// <summary>
        /// Zet voor elk programma- of adresnaam een opnemer vooraan op PATH: Maatje's shell-start van die naam
        /// schrijft dan "naam argumenten" in een logboek in plaats van een Windows-programma te openen.
        /// </summary>
        public static void NeemStartsOp(params string[] namen)
        {
            if (opnameMap == null)
            {
                opnameMap = Path.Combine(Path.GetTempPath(), "maatje-starts-" + Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(opnameMap);
                File.WriteAllText(Path.Combine(opnameMap, "opnemer"), "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> \"" + Path.Combine(opnameMap, "starts.txt") + "\"\n");
                Process.Start("chmod", "+x \"" + Path.Combine(opnameMap, "opnemer") + "\"").WaitForExit();
                Environment.SetEnvironmentVariable("PATH", opnameMap + ":" + Environment.GetEnvironmentVariable("PATH"));
            }
            foreach (string n in namen)
            {
                string pad = Path.Combine(opnameMap, n);
                if (!File.Exists(pad)) Process.Start("ln", "-s opnemer \"" + pad + "\"").WaitForExit();
            }
            File.Delete(Path.Combine(opnameMap, "starts.txt"));
        }

        /// <summary>Het pad van de opnemer voor deze naam (na NeemStartsOp).</summary>
        public static string Waar(string naam) { return Path.Combine(opnameMap, naam); }

        /// <summary>Wat er sinds NeemStartsOp gestart is, een regel per start (even gewacht op de opnemer).</summary>
        public static string Starts()
        {
            string log = Path.Combine(opnameMap, "starts.txt");
            for (int i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>Draait BeldeRel.exe met Mono (zoals een gebruiker het start) en geeft de afsluitcode.</summary>
        public static int Draai(string omgeving, params string[] argumenten)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BeldeRel.exe") + "\" " +
                string.Join(" ", Array.ConvertAll(argumenten, a => "\"" + a + "\""))) { UseShellExecute = false };
            if (omgeving != null) { string[] kv = omgeving.Split(new[] { '=' }, 2); psi.EnvironmentVariables[kv[0]] = kv[1]; }
            using (Process p = Process.Start(psi)) { p.WaitForExit(); return p.ExitCode; }
        }

        /// <summary>Zet instellingen tijdelijk op een waarde (null = weg) en geeft ze daarna terug.</summary>
        public static void Met(string[] namen, string[] waarden, Action doe)
        {
            var oud = new string[namen.Length];
            for (int i = 0; i < namen.Length; i++) { oud[i] = Hulpjes.Instelling(namen[i], null); Hulpjes.ZetInstelling(namen[i], waarden[i]); }
            try { doe(); }
            finally { for (int i = 0; i < namen.Length; i++) Hulpjes.ZetInstelling(namen[i], oud[i]); }
        }

        /// <summary>De tekst van Maatje's antwoord, zoals --test-begrijp hem schrijft.</summary>
        public static string Zeg(string zin)
        {
            Antwoord a = Functies.Begrijp(zin);
            return a == null ? null : a.Tekst;
        }
    }
}
