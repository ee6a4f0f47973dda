namespace BeldeRel
{
    // Voetbaluitslagen en de stand (I28). Nog niet ingevuld (eigen stap).
    internal static class Voetbal
    {
        public static void Registreer() { }
        public static int Test(string uitvoer) { return 1; }
    }
}
