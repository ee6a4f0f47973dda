using System;
using System.Collections.Generic;

namespace BeldeRel
{
    // De tv- en radiogids zelf (G19-G22) en de herinneringen. Nog niet ingevuld (eigen stap).
    internal static partial class Gids
    {
        public static void Registreer() { }
        public static int Test(string uitvoer) { return 1; }
        public static List<Uitzending> ZoekPrecies(string titel, int dagen) { return new List<Uitzending>(); }
        public static List<Uitzending> Zoek(string wat, int dagen, bool radio, out bool meer) { meer = false; return new List<Uitzending>(); }
        public static string MaakHerinneringVoorProgramma(string naam) { return null; }
        public static bool BewaarHerinnering(DateTime moment, string tekst) { return false; }
        public static List<string> KomendeHerinneringen() { return new List<string>(); }
        public static string VerwijderHerinnering(string zoek) { return null; }
    }
}
