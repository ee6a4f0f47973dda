using System;

namespace BeldeRel
{
    // De bijbel voorlezen (H19-H21). Nog niet ingevuld (eigen stap).
    internal static class Bijbel
    {
        public static DateTime LaatstTijd = DateTime.MinValue;
        public static void Registreer() { }
        public static int Test(string uitvoer) { return 1; }
    }
}
