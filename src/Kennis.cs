using System;

namespace BeldeRel
{
    // Kennisvragen, woonplaats, weer en nieuws (I26, I27, I10, I11). Nog niet ingevuld (eigen stap).
    internal static class Kennis
    {
        public static DateTime WikiTijd = DateTime.MinValue;
        public static void Registreer() { }
        public static Antwoord AlsKennisvraag(Vraag v) { return null; }
        public static string SchonePlaats(string tekst) { return (tekst ?? "").Trim(); }
        public static int Test(string uitvoer) { return 1; }
    }
}
