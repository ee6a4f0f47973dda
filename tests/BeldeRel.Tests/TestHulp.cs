using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Settings, MAATJE_INTERNET and the function list are shared: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace BeldeRel.Tests
{
    internal static class TestHulp
    {
        private static Vervanger.Server server;

        /// <summary>
        /// Each test run gets its own empty folder for Maatje's settings and lists (MaatjeMap).
        /// Its own HOME comes from BeldeRel.Tests.csproj; that folder is created here.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void EigenInstellingenMap()
        {
            string map = Path.Combine(Path.GetTempPath(), "maatje-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(map);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", map);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        /// <summary>Starts the internet stand-in (once) and points Maatje at it with MAATJE_INTERNET.</summary>
        public static string Internet()
        {
            if (server == null) server = new Vervanger.Server(Vervanger.Server.VrijePoort());
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", server.Adres);
            return server.Adres;
        }

        /// <summary>No internet: MAATJE_INTERNET points at a port where nothing listens.</summary>
        public static void GeenInternet()
        {
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", "http://127.0.0.1:" + Vervanger.Server.VrijePoort());
        }

        private static string opnameMap;

        /// <summary>
        /// Puts a recorder first on PATH for each program or address name: Maatje's shell start of that name
        /// then writes "name arguments" to a log instead of opening a Windows program.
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

        /// <summary>The path of the recorder for this name (after NeemStartsOp).</summary>
        public static string Waar(string naam) { return Path.Combine(opnameMap, naam); }

        /// <summary>What was started since NeemStartsOp, one line per start (after a short wait for the recorder).</summary>
        public static string Starts()
        {
            string log = Path.Combine(opnameMap, "starts.txt");
            for (int i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>Runs BeldeRel.exe with Mono (as a user starts it) and returns the exit code.</summary>
        public static int Draai(string omgeving, params string[] argumenten)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BeldeRel.exe") + "\" " +
                string.Join(" ", Array.ConvertAll(argumenten, a => "\"" + a + "\""))) { UseShellExecute = false };
            if (omgeving != null) { string[] kv = omgeving.Split(new[] { '=' }, 2); psi.EnvironmentVariables[kv[0]] = kv[1]; }
            using (Process p = Process.Start(psi)) { p.WaitForExit(); return p.ExitCode; }
        }

        /// <summary>Sets settings to a value for a while (null = removed) and puts them back afterwards.</summary>
        public static void Met(string[] namen, string[] waarden, Action doe)
        {
            var oud = new string[namen.Length];
            for (int i = 0; i < namen.Length; i++) { oud[i] = Hulpjes.Instelling(namen[i], null); Hulpjes.ZetInstelling(namen[i], waarden[i]); }
            try { doe(); }
            finally { for (int i = 0; i < namen.Length; i++) Hulpjes.ZetInstelling(namen[i], oud[i]); }
        }

        /// <summary>The text of Maatje's answer, as --test-begrijp writes it.</summary>
        public static string Zeg(string zin)
        {
            Antwoord a = Functies.Begrijp(zin);
            return a == null ? null : a.Tekst;
        }
    }
}
