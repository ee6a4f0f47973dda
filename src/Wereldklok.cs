using System.Collections.Generic;

namespace BeldeRel
{
    // Wereldklok, atoomklok en zomertijd (H23-H25). Nog niet ingevuld (eigen stap).
    internal static class Wereldklok
    {
        public static void Registreer() { }
        public static Antwoord KlokGelijkZetten() { return Antwoord.Info("Het lukte niet om dit te starten."); }
        public static Dictionary<string, string> LandenMetWerelddeel() { return new Dictionary<string, string>(); }
        public static int Test(string uitvoer) { return 1; }
    }
}
