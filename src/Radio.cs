namespace BeldeRel
{
    /// <summary>Een radiozender, of een tijdelijke uitzending (een podcast-aflevering) die niet bewaard wordt.</summary>
    class Zender
    {
        public string Naam = "";
        public string Url = "";
        public string[] Woorden = new string[0];
        public bool Tijdelijk;
    }

    // Radio luisteren (G14-G18, G24-G26). Nog niet ingevuld (eigen stap).
    internal static class Radio
    {
        public static void Registreer() { }
        public static string Speel(Zender z) { return null; }
        public static int Test(string uitvoer) { return 1; }
        public static int TestOmzetten(string uitvoer, string[] ids) { return 1; }
        public static int TestSpeel(string uitvoer, string[] ids) { return 1; }
    }
}
